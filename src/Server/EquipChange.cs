/*
 * Equips or unequips one piece of equipment on one of the user's units. It keeps two links in
 * step: the unit's equipN_id slot for the equipment's part, and the equipment's equip_unit
 * back-reference, where 0 means empty. Process loads the user, then the equipment and the unit
 * scoped to that user, and looks up the part in the equipment sheet. It then adjusts the previous
 * wearer, the displaced item and the target slot before staging updates. makeResp saves both
 * contexts before serializing, so the changes are committed only when the response is built.
 */
using NLog;
using Server.SQL;
using Server.System;
using System.Security.Cryptography;

namespace Server.Service
{
    public class EquipChange : AbstractService
    {
        EquipChangeReq req;

        /// <summary>
        /// Commits the equipment context and then the unit context; these are separate DbContext
        /// instances, so each one needs its own SaveChanges.
        /// </summary>
        void SaveSQL()
        {
            Statics.equipmentrSQL.SaveChanges();
            Statics.deckUnitInfoSQL.SaveChanges();
        }
        public override string Process()
        {

            User user = Statics.userSQL.SelectUuid(req.uuid);
            Equipment equip = Statics.equipmentrSQL.SelectItem(user.id, req.equipment_id);
            DeckUnitInfo deck = Statics.deckUnitInfoSQL.SelectItem(user.id,req.unit_id);

            Equipment change_equip = null;

            // Both lookups filter by the user's id, so an item or unit owned by another user also
            // comes back null and ends here with nodata.
            if (equip == null || deck == null) 
            {
                throw new RuntimeException("Not Data", Error.nodata);
            }

            // part picks the slot, mapping 0 to equip0_id through 5 to equip5_id; any other value
            // matches no case below and leaves every slot as it is.
            EquipmentData equip_data = Statics.equipmentExcel.getEquipmentData(equip.equipment_data_id);

            if (req.is_equipment)
            {
                // If the item is worn by a different unit, that unit's slot for this part is
                // cleared first so the item is not listed on two units; an equip_unit equal to the
                // target unit skips this step.
                if (equip.equip_unit != 0 && equip.equip_unit != deck.id)
                {
                    DeckUnitInfo prev_deck = Statics.deckUnitInfoSQL.SelectItem(user.id, equip.equip_unit);
                    switch (equip_data.part)
                    {
                        case 0: prev_deck.equip0_id = 0; break;
                        case 1: prev_deck.equip1_id = 0; break;
                        case 2: prev_deck.equip2_id = 0; break;
                        case 3: prev_deck.equip3_id = 0; break;
                        case 4: prev_deck.equip4_id = 0; break;
                        case 5: prev_deck.equip5_id = 0; break;
                    }
                    Statics.deckUnitInfoSQL.Update(prev_deck);
                }
                // An item already in the target slot is displaced: its equip_unit becomes 0 and it
                // is returned as change_equipment. When the slot holds 0, change_equip stays null.
                switch (equip_data.part)
                {
                    case 0:
                        if (deck.equip0_id != 0)
                        {
                            change_equip = Statics.equipmentrSQL.SelectItem(user.id, deck.equip0_id);
                            change_equip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(change_equip);
                        }
                        deck.equip0_id = equip.id;
                        break;
                    case 1:
                        if (deck.equip1_id != 0)
                        {
                            change_equip = Statics.equipmentrSQL.SelectItem(user.id, deck.equip1_id);
                            change_equip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(change_equip);
                        }
                        deck.equip1_id = equip.id;
                        break;
                    case 2:
                        if (deck.equip2_id != 0)
                        {
                            change_equip = Statics.equipmentrSQL.SelectItem(user.id, deck.equip2_id);
                            change_equip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(change_equip);
                        }
                        deck.equip2_id = equip.id;
                        break;
                    case 3:
                        if (deck.equip3_id != 0)
                        {
                            change_equip = Statics.equipmentrSQL.SelectItem(user.id, deck.equip3_id);
                            change_equip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(change_equip);
                        }
                        deck.equip3_id = equip.id;
                        break;
                    case 4:
                        if (deck.equip4_id != 0)
                        {
                            change_equip = Statics.equipmentrSQL.SelectItem(user.id, deck.equip4_id);
                            change_equip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(change_equip);
                        }
                        deck.equip4_id = equip.id;
                        break;
                    case 5:
                        if (deck.equip5_id != 0)
                        {
                            change_equip = Statics.equipmentrSQL.SelectItem(user.id, deck.equip5_id);
                            change_equip.equip_unit = 0;
                            Statics.equipmentrSQL.Update(change_equip);
                        }
                        deck.equip5_id = equip.id;
                        break;
                }
                // Links the item back to the target unit, completing the pair whose other half was
                // written into the slot above.
                equip.equip_unit = deck.id;
            }
            else
            {
                // Unequipping zeroes the item's back-reference and the requested unit's slot for
                // this part; no other item is displaced, so change_equipment stays null.
                equip.equip_unit = 0;

                switch(equip_data.part)
                {
                    case 0:
                        deck.equip0_id = 0;
                        break;
                    case 1:
                        deck.equip1_id = 0;
                        break;
                    case 2:
                        deck.equip2_id = 0;
                        break;
                    case 3:
                        deck.equip3_id = 0;
                        break;
                    case 4:
                        deck.equip4_id = 0;
                        break;
                    case 5:
                        deck.equip5_id = 0;
                        break;
                }
            }

            // Update only stages these rows, as prev_deck and change_equip were staged above; all
            // of them are written by SaveSQL inside makeResp.
            Statics.equipmentrSQL.Update(equip);
            Statics.deckUnitInfoSQL.Update(deck);
            
           
         

            return makeResp(equip,deck, change_equip);
        }
        public override Protocol ProtocolValue() => Protocol.EquipChange;
        public override Req Requst(string json)
        {
            req = Newtonsoft.Json.JsonConvert.DeserializeObject<EquipChangeReq>(json);
            return req;
        }
        private string makeResp(Equipment equipment,DeckUnitInfo deck_unit_info, Equipment change_equipment)
        {
            // Saving here, before the response is built, means a failing SaveChanges surfaces as
            // an exception instead of a success status.
            SaveSQL();
            EquipChangeResp response = new EquipChangeResp();
            response.status = (int)Error.success;
            response.equipment = equipment;
            response.deck_unit_info = deck_unit_info;
            response.change_equipment = change_equipment;
            return response.ToJson();
        }

    }

    public class EquipChangeReq : Req
    {
        public string uuid;
        public long unit_id;
        public long equipment_id;
        public bool is_equipment; //true면 장착, false면 장비 제거

        public override bool IsReceivedAllField()
        {
            // An empty uuid, or a zero unit or equipment id, fails the field check; is_equipment
            // has no required value.
            if (uuid == "" || unit_id == 0 || equipment_id == 0) return false;
            return true;
        }
    }
    public class EquipChangeResp : Resp
    {
        public Equipment equipment;
        /// <summary>
        /// Null unless an equip pushed another item out of the target slot.
        /// </summary>
        public Equipment change_equipment;
        public DeckUnitInfo deck_unit_info;
    }
}
