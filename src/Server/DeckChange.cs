/*
 * Replaces the nine unit slots of one of the user's decks. Process loads the user, the user's
 * decks and the user's units, and checks that every nonzero unit id in the request belongs to the
 * user. It then finds the deck by id among the user's decks and either returns the deck unchanged
 * or writes all nine slots and saves. The request must hold exactly nine ids; IsReceivedAllField
 * checks this and the slot-by-slot code depends on it.
 */
using Server.SQL;
using Server.System;

namespace Server.Service
{
    public class DeckChange : AbstractService
    {
        DeckChangeReq req;

        void SaveSQL()
        {
            Statics.deckInfoSQL.SaveChanges();
        }
        public override string Process()
        {
            User user = Statics.userSQL.SelectUuid(req.uuid);
           
            List<DeckInfo> deck = Statics.deckInfoSQL.SelectUid(user.id);
            List<DeckUnitInfo> units = Statics.deckUnitInfoSQL.SelectUid(user.id);

            // Zero marks an empty slot and is skipped. Any other id must match one of the user's
            // units, so [5,0,0,0,0,0,0,0,0] passes only if unit 5 belongs to this user.
            for (int i = 0; i < req.deck_unit.Length; i++)
            {
                if (req.deck_unit[i] == 0) continue;
                long unit_id = req.deck_unit[i];
                int idx = units.FindIndex(data => data.id == unit_id);
                if (idx == -1) throw new RuntimeException("Not Unit", Error.nodata);
            }

            int deck_idx = -1;
            // Only the user's own decks are searched, so a deck id owned by someone else leaves
            // deck_idx at -1 and ends in nodata.
            for (int i = 0; i < deck.Count; i++)
            {
                if (deck[i].id == req.deck_id)
                {
                    deck_idx = i;
                    break;
                }
            }
            if (deck_idx == -1) throw new RuntimeException("Not Deck", Error.nodata);
            //중복체크 필요없음

            if (deck[deck_idx].deck_unit0_id == req.deck_unit[0] &&
                deck[deck_idx].deck_unit1_id == req.deck_unit[1] &&
                deck[deck_idx].deck_unit2_id == req.deck_unit[2] &&
                deck[deck_idx].deck_unit3_id == req.deck_unit[3] &&
                deck[deck_idx].deck_unit4_id == req.deck_unit[4] &&
                deck[deck_idx].deck_unit5_id == req.deck_unit[5] &&
                deck[deck_idx].deck_unit6_id == req.deck_unit[6] &&
                deck[deck_idx].deck_unit7_id == req.deck_unit[7] &&
                deck[deck_idx].deck_unit8_id == req.deck_unit[8])
            {
                // All nine slots already equal the request, so the deck is returned without Update
                // or SaveChanges.
                return makeResp(deck[deck_idx]);
            }

            deck[deck_idx].deck_unit0_id = req.deck_unit[0];
            deck[deck_idx].deck_unit1_id = req.deck_unit[1];
            deck[deck_idx].deck_unit2_id = req.deck_unit[2];
            deck[deck_idx].deck_unit3_id = req.deck_unit[3];
            deck[deck_idx].deck_unit4_id = req.deck_unit[4];
            deck[deck_idx].deck_unit5_id = req.deck_unit[5];
            deck[deck_idx].deck_unit6_id = req.deck_unit[6];
            deck[deck_idx].deck_unit7_id = req.deck_unit[7];
            deck[deck_idx].deck_unit8_id = req.deck_unit[8];

            // Update marks the row as modified and SaveSQL commits it; without SaveChanges the new
            // slots would exist only in the context.
            Statics.deckInfoSQL.Update(deck[deck_idx]);
            SaveSQL();
            return makeResp(deck[deck_idx]);
        }
        public override Protocol ProtocolValue() => Protocol.DeckChange;
        public override Req Requst(string json)
        {
            req = Newtonsoft.Json.JsonConvert.DeserializeObject<DeckChangeReq>(json);
            return req;
        }
        private string makeResp(DeckInfo changeDeck)
        {
            DeckChangeResp response = new DeckChangeResp();
            response.status = (int)Error.success;
            response.deck_info = changeDeck;
            return response.ToJson();
        }

    }

    public class DeckChangeReq : Req
    {
        public string uuid;
        public long deck_id;
        public long[] deck_unit;

        public override bool IsReceivedAllField()
        {
            // A length of 9 matches deck_unit0_id through deck_unit8_id; a shorter array would
            // make the index reads in Process throw.
            if (uuid == "" || deck_id == 0 || deck_unit.Length != 9) return false;
            return true;
        }
    }
    public class DeckChangeResp : Resp
    {
        public DeckInfo deck_info;
    }
}
