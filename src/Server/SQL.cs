/*
 * Holds two kinds of data for the game server. The sheet-backed loaders (the Excel classes) copy
 * rows from a Sheet's dicViewer into a dictionary keyed by row key when init runs, and then answer
 * lookups from memory. Database rows are plain classes mapped to tables in the gamedb schema. Each
 * has a SQL<T> subclass, an Entity Framework Core context on Npgsql, which mostly stages inserts
 * and updates until SaveChanges and adds per-table queries, most of them filtered by user_id. init
 * must run on a loader before its getters, and the caller must save a context's staged changes.
 */
using Npgsql.EntityFrameworkCore.PostgreSQL;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Data;
using Server.Git;
using System.Numerics;


namespace Server.SQL
{
    /// <summary>
    /// Loaded from the RandomRewardData sheet; the getters read the dictionary that init builds and
    /// fail until init has run.
    /// </summary>
    public class RandomRewardDataExcel
    {
        public string sheetName = "RandomRewardData";

        Dictionary<long,RandomRewardData> randomRewardData;

        /// <summary>
        /// This uses the dictionary indexer, so an unknown key throws KeyNotFoundException rather
        /// than returning null.
        /// </summary>
        public RandomRewardData getRandomRewardData(long key)
        {
            return randomRewardData[key];
        }
        public List<RandomRewardData> getRandomRewardData()
        {
            return randomRewardData.Values.ToList();
        }
        /// <summary>
        /// Scans every row and collects those whose group equals the argument; no match gives an
        /// empty list, and the order follows the dictionary's enumeration.
        /// </summary>
        public List<RandomRewardData> getRandomRewardDataGroup(int group)
        {
            List<RandomRewardData> returnValue = new List<RandomRewardData>();
            foreach(var data in randomRewardData)
            {
                if(data.Value.group == group)
                {
                    returnValue.Add(data.Value);
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Replaces any earlier dictionary, so calling init again reloads from scratch. Each
        /// numeric cell passes through an int cast, so reward, prob and return_count must fit that
        /// range.
        /// </summary>
        public void init(Sheet data)
        {
            randomRewardData = new Dictionary<long,RandomRewardData>();
            foreach (var value in data.dicViewer)
            {
                RandomRewardData _data = new RandomRewardData();

                _data.index = value.Key;

                _data.group = (int)value.Value["group"];
                _data.reward = (int)value.Value["reward"];
                _data.prob = (int)value.Value["prob"];
                _data.reward_item_type = (eRewardItemType)value.Value["reward_item_type"];
                _data.return_count = (int)value.Value["return_count"];
                randomRewardData.Add(value.Key, _data);
            }
        }
    }

    /// <summary>
    /// A per-user reset-shop row whose name through buy_count columns mirror ResetShopItemData,
    /// with count and end_date added. user_id has JsonIgnore, so it stays out of Newtonsoft.Json
    /// output.
    /// </summary>
    [Table("reset_shop_item", Schema = "gamedb")]
    public class ResetShopItem
    {
        [JsonIgnore]
        public long user_id { get; set; }
        public long id { get; set; }
        public long reset_shop_item_data_id { get; set; }
        
        public string name { get; set; }
        public long shop_index { get; set; }
        public eBuyType buy_type { get; set; }
        public int buy { get; set; }
        public long reward { get; set; }
        public int buy_count { get; set; }
        public int count { get; set; }
        public DateTime end_date { get; set; }
    }
    public class ResetShopItemSQL : SQL<ResetShopItem>
    {
        public override DbSet<ResetShopItem> table { get; set; }

        /// <summary>
        /// Stages the row as modified; nothing reaches the database until SaveChanges is called.
        /// </summary>
        public void Update(ResetShopItem ResetShopItem)
        {
            table.Update(ResetShopItem);
        }
        public override List<ResetShopItem> SelectUid(long user_id)
        {
            // Only unexpired rows are returned: end_date must be later than the current UTC time,
            // so stored end_date values are compared as UTC.
            return table.Where(data => data.user_id == user_id && data.end_date > DateTime.UtcNow).ToList();
        }
    }


    public class ResetShopItemData
    {
        [Key]
        public long index { get; set; }
        public string name { get; set; }
        public long shop_index { get; set; }
        public eBuyType buy_type { get; set; }
        public int buy { get; set; }
        public long reward { get; set; }
        public int buy_count { get; set; }
    }


    public class ResetShopItemDataExcel
    {
        public string sheetName = "ResetShopItemData";

        Dictionary<long,ResetShopItemData> resetShopItemData;

        public ResetShopItemData getResetShopItemData(long key)
        {
            return resetShopItemData[key];
        }
        public List<ResetShopItemData> getResetShopItemData()
        {
            return resetShopItemData.Values.ToList();
        }
        /// <summary>
        /// shop_index and reward are long properties but pass through an int cast, so their sheet
        /// values are limited to the int range.
        /// </summary>
        public void init(Sheet data)
        {
            resetShopItemData = new Dictionary<long,ResetShopItemData>();
            foreach (var value in data.dicViewer)
            {
                ResetShopItemData _data = new ResetShopItemData();

                _data.index = value.Key;

                _data.name = (string)value.Value["name"];
                _data.shop_index = (int)value.Value["shop_index"];
                _data.buy_type = (eBuyType)value.Value["buy_type"];
                _data.buy = (int)value.Value["buy"];
                _data.reward = (int)value.Value["reward"];
                _data.buy_count = (int)value.Value["buy_count"];
                resetShopItemData.Add(value.Key, _data);
            }
        }
    }
    public class RewardData
    {
        [Key]
        public long index { get; set; }
        public eRewardItemType reward_item_type { get; set; }

        public long return_item { get; set; }
        public int return_count { get; set; }
    }
    public class RewardDataExcel
    {
        public string sheetName = "RewardData";

        Dictionary<long, RewardData> rewardData;

        public RewardData getRewardData(long key)
        {
            return rewardData[key];
        }
        public List<RewardData> getRewardData()
        {
            return rewardData.Values.ToList();
        }
        /// <summary>
        /// Follows the same pattern as the other loaders: a fresh dictionary with one entry per
        /// sheet row, keyed by the row key.
        /// </summary>
        public void init(Sheet data)
        {
            rewardData = new Dictionary<long, RewardData>();
            foreach (var value in data.dicViewer)
            {
                RewardData _data = new RewardData();

                _data.index = value.Key;

                _data.reward_item_type = (eRewardItemType)value.Value["reward_item_type"];
                _data.return_item = (int)value.Value["return_item"];
                _data.return_count = (int)value.Value["return_count"];
                rewardData.Add(value.Key, _data);
            }
        }
    }
    /// <summary>
    /// A per-user purchase row for the shop_item table; user_id is hidden from JSON output.
    /// </summary>
    [Table("shop_item", Schema = "gamedb")]
    public class ShopItem
    {
        [JsonIgnore]
        public long user_id { get; set; }
        public long id { get; set; }
        public long shop_item_data_id { get; set; }
        public DateTime buy_date { get; set; }
    }
    public class ShopItemSQL : SQL<ShopItem>
    {
        public override DbSet<ShopItem> table { get; set; }

        public void Update(ShopItem ShopItem)
        {
            table.Update(ShopItem);
        }
        public override List<ShopItem> SelectUid(long user_id)
        {
            // Returns every row for the user, regardless of buy_date.
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }


    /// <summary>
    /// BuyShopItem reads buy_type to choose between gold, cash and money, uses buy as the price,
    /// and passes reward to the ItemManager.
    /// </summary>
    public class ShopItemData
    {
        [Key]
        public long index { get; set; }
        public eBuyType buy_type { get; set; }
        public int buy { get; set; }
        public long reward { get; set; }
    }


    public class ShopItemDataExcel
    {
        public string sheetName = "ShopItemData";

        Dictionary<long,ShopItemData> shopItemData;

        public ShopItemData getShopItemData(long key)
        {
            return shopItemData[key];
        }
        public List<ShopItemData> getShopItemData()
        {
            return shopItemData.Values.ToList();
        }
        public void init(Sheet data)
        {
            shopItemData = new Dictionary<long,ShopItemData>();
            foreach (var value in data.dicViewer)
            {
                ShopItemData _data = new ShopItemData();

                _data.index = value.Key;

                _data.buy_type = (eBuyType)value.Value["buy_type"];
                _data.buy = (int)value.Value["buy"];
                _data.reward = (int)value.Value["reward"];
                shopItemData.Add(value.Key, _data);
            }
        }
    }

    /// <summary>
    /// Each entity type gets its own DbContext subclass that exposes one DbSet as table. The
    /// subclasses are separate contexts, so saving one does not save another.
    /// </summary>
    public abstract class SQL<T> : DbContext where T : class
    {
        public abstract DbSet<T> table { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A connection already set up by whoever built the options is kept; otherwise
            // Statics.SQL_URL is used.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseNpgsql(System.Statics.SQL_URL);
            }
        }
        /// <summary>
        /// Insert and its list overload only add rows to the change tracker; they reach the
        /// database when SaveChanges is called.
        /// </summary>
        public void Insert(T newData)
        {
            table.Add(newData);
        }
        public void Insert(List<T> newData)
        {
            table.AddRange(newData);
        }
        /// <summary>
        /// Loads the whole table into memory.
        /// </summary>
        public List<T> Select()
        {
            return table.ToList();
        }
        /// <summary>
        /// Each subclass defines how to fetch one user's rows; UserSQL and DynamicDataSQL return
        /// null instead.
        /// </summary>
        public abstract List<T> SelectUid(long user_id);
        /// <summary>
        /// Every read of this property begins a new transaction, and the caller owns it and must
        /// commit or dispose it.
        /// </summary>
        public Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction Transaction
        {
            get
            {
                return Database.BeginTransaction();
            }
        }
    }

    /// <summary>
    /// id and mail have JsonIgnore, so a serialized User carries only uuid, nickname and the three
    /// balances.
    /// </summary>
    [Table("user", Schema = "gamedb")]
    public class User
    {
        [JsonIgnore]
        public long id { get; set; }
        public string uuid { get; set; }
        [JsonIgnore]
        public string mail { get; set; }
        public string nickname { get; set; }
        public long gold { get; set; }
        public long free_cash { get; set; }
        public long pay_cash { get; set; }

        /// <summary>
        /// Spends free_cash first and takes any remainder from pay_cash, changing nothing unless
        /// the two together cover the price. With free 30 and pay 50, a buy of 50 makes total -20
        /// and pay 30, ending with free 0, pay 30 and true. A buy of 100 makes pay -20, so it
        /// returns false and both balances stay. A price of 0 succeeds at once.
        /// </summary>
        public bool buyCash(long buy)
        {
            if (buy == 0) return true;

            long total = free_cash;
            long pay = pay_cash;

            total -= buy;

            if (total < 0) 
            {
                pay += total;
                total = 0;
            }
            if (pay >= 0)
            {
                free_cash = total;
                pay_cash = pay;

                return true;
            }
            return false;
        }
    }
    public class UserSQL : SQL<User>
    {
        public override DbSet<User> table { get; set; }

        public User SelectUuid(string uuid)
        {
            // SingleOrDefault returns null when no row has the uuid and throws
            // InvalidOperationException if several rows do.
            return table.SingleOrDefault(data => data.uuid == uuid);
        }
        public User SelectMail(string mail)
        {
            return table.SingleOrDefault(data => data.mail == mail);
        }
        public void Update(User user)
        {
            table.Update(user);
        }

        public override List<User> SelectUid(long user_id)
        {
            // There is no per-user list here; use SelectUuid or SelectMail to fetch one user.
            return null;
        }
    }

    [Table("deck_info", Schema = "gamedb")]
    public class DeckInfo
    {
        public long id { get; set; }
        [JsonIgnore]
        public long user_id { get; set; }
        public int deck_type { get; set; }
        /// <summary>
        /// Nine unit slots, each 0 when empty, which DeckChange reads and writes as one nine-entry
        /// array.
        /// </summary>
        public long deck_unit0_id { get; set; }
        public long deck_unit1_id { get; set; }
        public long deck_unit2_id { get; set; }
        public long deck_unit3_id { get; set; }
        public long deck_unit4_id { get; set; }
        public long deck_unit5_id { get; set; }
        public long deck_unit6_id { get; set; }
        public long deck_unit7_id { get; set; }
        public long deck_unit8_id { get; set; }
    }
    public class DeckInfoSQL : SQL<DeckInfo>
    {
        public override DbSet<DeckInfo> table { get; set; }

        public void Update(DeckInfo deckInfo)
        {
            table.Update(deckInfo);
        }
        public override List<DeckInfo> SelectUid(long user_id)
        {
            // Returns all of the user's decks; DeckChange searches them for the requested deck id.
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }

    [Table("deck_unit_info", Schema = "gamedb")]
    public class DeckUnitInfo
    {
        public long id { get; set; }
        [JsonIgnore]
        public long user_id { get; set; }
        public long unit_data_id { get; set; }
        /// <summary>
        /// Six equipment slots indexed by EquipmentData.part 0 to 5; each holds an Equipment id or
        /// 0, and that item's equip_unit mirrors it.
        /// </summary>
        public long equip0_id { get; set; }
        public long equip1_id { get; set; }
        public long equip2_id { get; set; }
        public long equip3_id { get; set; }
        public long equip4_id { get; set; }
        public long equip5_id { get; set; }
    }
    public class DeckUnitInfoSQL : SQL<DeckUnitInfo>
    {
        public override DbSet<DeckUnitInfo> table { get; set; }

        public DeckUnitInfo SelectItem(long user_id, long id)
        {
            return table.SingleOrDefault(data => data.user_id == user_id && data.id == id);
        }
        public void Update(DeckUnitInfo deckUnitInfo)
        {
            table.Update(deckUnitInfo);
        }
        public override List<DeckUnitInfo> SelectUid(long user_id)
        {
            // DeckChange checks the requested unit ids against this list.
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }

    [Table("equipment", Schema = "gamedb")]
    public class Equipment
    {
        public long id { get; set; }
        [JsonIgnore]
        public long user_id { get; set; }
        public long equipment_data_id { get; set; }
        /// <summary>
        /// The id of the DeckUnitInfo wearing this item, or 0 when none; EquipChange keeps it in
        /// step with the unit's slot.
        /// </summary>
        public long equip_unit { get; set; }
        public int rand_stats { get; set; }
    }
    public class EquipmentSQL : SQL<Equipment>
    {
        public override DbSet<Equipment> table { get; set; }

        /// <summary>
        /// Filters by user_id as well as id, so another user's item yields null.
        /// </summary>
        public Equipment SelectItem(long user_id, long id)
        {
            return table.SingleOrDefault(data => data.user_id == user_id && data.id == id);
        }
        public void Update(Equipment equipment)
        {
            table.Update(equipment);
        }
        public override List<Equipment> SelectUid(long user_id)
        {
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }

    [Table("consumable_item", Schema = "gamedb")]
    public class ConsumableItem
    {
        public long id { get; set; }
        [JsonIgnore]
        public long user_id { get; set; }
        public long consumable_item_data_id { get; set; }
        public int count { get; set; }
    }
    public class ConsumableItemSQL : SQL<ConsumableItem>
    {
        public override DbSet<ConsumableItem> table { get; set; }

        public override List<ConsumableItem> SelectUid(long user_id)
        {
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }

    [Table("etc_item", Schema = "gamedb")]
    public class EtcItem
    {
        public long id { get; set; }
        [JsonIgnore]
        public long user_id { get; set; }
        public long etc_item_data_id { get; set; }
        public int count { get; set; }
    }
    public class EtcItemSQL : SQL<EtcItem>
    {
        public override DbSet<EtcItem> table { get; set; }

        public override List<EtcItem> SelectUid(long user_id)
        {
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }

    /// <summary>
    /// Named string settings stored as rows of dynamic_data, read by name and overwritten by id.
    /// </summary>
    [Table("dynamic_data", Schema = "gamedb")]
    public class DynamicData
    {
        public long id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }
    public class DynamicDataSQL : SQL<DynamicData>
    {
        public override DbSet<DynamicData> table { get; set; }

        public DynamicData SelectName(string name)
        {
            // Looks up a setting by name; a missing name gives null, and duplicate names throw.
            return table.SingleOrDefault(data => data.name == name);
        }
        /// <summary>
        /// Unlike the other Update methods, this one saves at once. Find returns null for an
        /// unknown id, so the assignment then throws NullReferenceException.
        /// </summary>
        public void Update(long id, string value)
        {
            table.Find(id).value = value;
            SaveChanges();
        }
        public override List<DynamicData> SelectUid(long user_id)
        {
            return null;
        }
    }

    /// <summary>
    /// group ties rows into a set that getRandomRewardDataGroup fetches together; prob, reward and
    /// return_count are copied straight from the sheet.
    /// </summary>
    public class RandomRewardData
    {
        [Key]
        public long index { get; set; }
        public int group { get; set; }
        public int reward { get; set; }
        public int prob { get; set; }
        public eRewardItemType reward_item_type { get; set; }
        public int return_count { get; set; }
    }

    public class EquipmentData
    {
        [Key]
        public long index { get; set; }
        /// <summary>
        /// The slot number EquipChange uses to choose between equip0_id and equip5_id.
        /// </summary>
        public int part { get; set; }
    }
    public class EquipmentDataExcel
    {
        public string sheetName = "EquipmentData";

        Dictionary<long, EquipmentData> equipmentData;

        /// <summary>
        /// EquipChange calls this with an item's equipment_data_id; an id missing from the sheet
        /// throws KeyNotFoundException.
        /// </summary>
        public EquipmentData getEquipmentData(long key)
        {
            return equipmentData[key];
        }
        public void init(Sheet data)
        {
            equipmentData = new Dictionary<long, EquipmentData>();
            foreach (var value in data.dicViewer)
            {
                EquipmentData _data = new EquipmentData();

                _data.index = value.Key;

                _data.part = (int)value.Value["part"];
                equipmentData.Add(value.Key, _data);
            }
        }
    }

    public class ConsumableItemData
    {
        [Key]
        public long index { get; set; }
        public eItemType item_type { get; set; }
        public int reward { get; set; }
    }
    public class ConsumableItemDataExcel
    {
        public string sheetName = "ConsumableItemData";

        Dictionary<long, ConsumableItemData> consumableItemData;

        public ConsumableItemData getConsumableItemData(long key)
        {
            return consumableItemData[key];
        }
        /// <summary>
        /// Builds the ConsumableItemData dictionary, reading reward through an int cast.
        /// </summary>
        public void init(Sheet data)
        {
            consumableItemData = new Dictionary<long, ConsumableItemData>();
            foreach (var value in data.dicViewer)
            {
                ConsumableItemData _data = new ConsumableItemData();

                _data.index = value.Key;

                _data.item_type = (eItemType)value.Value["item_type"];
                _data.reward = (int)value.Value["reward"];
                consumableItemData.Add(value.Key, _data);
            }
        }
    }
}
