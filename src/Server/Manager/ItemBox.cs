/*
 * Keeps one user's units, equipment, consumables and other items in memory, loaded from their
 * stores when the box is constructed. Each list is paired with an add list that records what the
 * Add methods brought in since then. The Add overloads update both lists: units are refused when
 * they are duplicates, equipment is always appended, and consumables and other items are merged by
 * data id. SaveSQL then writes the user row, inserts the new rows and saves all four item stores.
 */
using Server.SQL;
using Server.System;
using System.Collections.Generic;

namespace Server.Manager
{
    public class ItemBox
    {
        /// <summary>
        /// Each private list holds everything the user owns, including items added this session;
        /// its public add list holds only what Add brought in and decides what SaveSQL inserts.
        /// </summary>
        private List<DeckUnitInfo> _deckUnitInfo;
        public List<DeckUnitInfo> addDeckUnitInfo;

        private List<Equipment> _equipment;
        public List<Equipment> addEquipment;

        private List<ConsumableItem> _consumableItem;
        public List<ConsumableItem> addConsumableItem;

        private List<EtcItem> _etcItem;
        public List<EtcItem> addEtcItem;

        /// <summary>
        /// The same User object that the owning ItemManager changes, so SaveSQL writes any gold or
        /// cash changes made there.
        /// </summary>
        private User user;

        public List<DeckUnitInfo> deckUnitInfo
        {
            get { return _deckUnitInfo; }
        }
        public List<Equipment> equipment
        {
            get { return _equipment; }
        }
        public List<ConsumableItem> consumableItem
        {
            get { return _consumableItem; }
        }
        public List<EtcItem> etcItem
        {
            get { return _etcItem; }
        }
        
        public ItemBox(User user)
        {
            this.user = user;

            _deckUnitInfo = Statics.deckUnitInfoSQL.SelectUid(user.id);
            _equipment = Statics.equipmentrSQL.SelectUid(user.id);
            _consumableItem = Statics.consumableItemSQL.SelectUid(user.id);
            _etcItem = Statics.etcItemSQL.SelectUid(user.id);

            addDeckUnitInfo = new List<DeckUnitInfo>();
            addEquipment = new List<Equipment>();
            addConsumableItem = new List<ConsumableItem>();
            addEtcItem = new List<EtcItem>();
        }
        
        /// <summary>
        /// The user row is updated and saved first, then the item inserts are queued, and the four
        /// item stores are saved last.
        /// </summary>
        public void SaveSQL()
        {
            Statics.userSQL.Update(user);
            Statics.userSQL.SaveChanges();

            // Units and equipment are inserted straight from their add lists.
            if(addDeckUnitInfo.Count != 0) Statics.deckUnitInfoSQL.Insert(addDeckUnitInfo);
            if (addEquipment.Count != 0) Statics.equipmentrSQL.Insert(addEquipment);
            // For stacked items the add list only decides whether the scan runs: only entries of
            // the main list whose id is 0 are inserted, and merged stacks that already have an id
            // are not inserted here.
            if (addConsumableItem.Count != 0)
            {
                List<ConsumableItem> add = new List<ConsumableItem>();
                foreach (var item in _consumableItem)
                {
                    if (item.id == 0)
                    {
                        add.Add(item);
                    }
                }
                if (add.Count != 0) Statics.consumableItemSQL.Insert(add);
            }
            if (addEtcItem.Count != 0)
            {
                List<EtcItem> add = new List<EtcItem>();
                foreach (var item in _etcItem)
                {
                    if (item.id == 0)
                    {
                        add.Add(item);
                    }
                }
                if (add.Count != 0) Statics.etcItemSQL.Insert(add);
            }

            Statics.deckUnitInfoSQL.SaveChanges();
            Statics.equipmentrSQL.SaveChanges();
            Statics.consumableItemSQL.SaveChanges();
            Statics.etcItemSQL.SaveChanges();
        }

        /// <summary>
        /// A unit already owned, matched by unit_data_id, is refused and false is returned; callers
        /// turn that into a cash payout.
        /// </summary>
        public bool Add(DeckUnitInfo item)
        {
            int index = _deckUnitInfo.FindIndex((n) => n.unit_data_id == item.unit_data_id);

            if (index == -1)
            {
                _deckUnitInfo.Add(item);
                addDeckUnitInfo.Add(item);
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Stops at the first duplicate and returns false; units added before it stay in both
        /// lists.
        /// </summary>
        public bool Add(List<DeckUnitInfo> items)
        {
            foreach (var item in items)
            {
                if (!Add(item)) return false;
            }

            return true;
        }
        /// <summary>
        /// Every piece of equipment is its own row, so there is no merge and the result is always
        /// true.
        /// </summary>
        public bool Add(Equipment item)
        {
            _equipment.Add(item);
            addEquipment.Add(item);

            return true;
        }
        public bool Add(List<Equipment> items)
        {
            foreach (var item in items)
            {
                if (!Add(item)) return false;
            }

            return true;
        }
        /// <summary>
        /// Merges by consumable_item_data_id. Example: owning nothing with data id 7, adding 2
        /// stores that object in both lists. Adding 3 more then raises the shared object to 5 and
        /// skips the second branch, because both lists point at the same object. If id 7 was
        /// already stored with count 10, the first add of 2 makes it 12 and puts the incoming
        /// object in the add list, and a later add of 3 makes it 15 while the add-list entry grows
        /// to 5.
        /// </summary>
        public bool Add(ConsumableItem item)
        {
            int index = _consumableItem.FindIndex((n) => n.consumable_item_data_id == item.consumable_item_data_id);
            int addIndex = addConsumableItem.FindIndex((n) => n.consumable_item_data_id == item.consumable_item_data_id);

            if (index == -1)
            {
                _consumableItem.Add(item);
            }
            else
            {
                _consumableItem[index].count += item.count;
                // The incoming object takes the id of the stack it merged into, so it is nonzero
                // whenever that stack already had an id.
                item.id = _consumableItem[index].id;
            }

            if (addIndex == -1)
            {
                addConsumableItem.Add(item);
            }
            else if (addConsumableItem[addIndex] != _consumableItem[index]) // a new item stands in both lists: counted once
            {
                addConsumableItem[addIndex].count += item.count;
            }

            return true;
        }
        public bool Add(List<ConsumableItem> items)
        {
            foreach (var item in items)
            {
                if (!Add(item)) return false;
            }

            return true;
        }

        /// <summary>
        /// Merges by etc_item_data_id and follows the same rules as the consumable overload above.
        /// </summary>
        public bool Add(EtcItem item)
        {
            int index = _etcItem.FindIndex((n) => n.etc_item_data_id == item.etc_item_data_id);
            int addIndex = addEtcItem.FindIndex((n) => n.etc_item_data_id == item.etc_item_data_id);

            if (index == -1)
            {
                _etcItem.Add(item);
            }
            else
            {
                _etcItem[index].count += item.count;
                item.id = _etcItem[index].id;
            }

            if (addIndex == -1)
            {
                addEtcItem.Add(item);
            }
            else if (addEtcItem[addIndex] != _etcItem[index]) // a new item stands in both lists: counted once
            {
                addEtcItem[addIndex].count += item.count;
            }

            return true;
        }
        public bool Add(List<EtcItem> items)
        {
            foreach (var item in items)
            {
                if (!Add(item)) return false;
            }

            return true;
        }
    }
}
