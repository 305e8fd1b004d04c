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
    public class RandomRewardDataExcel
    {
        public string sheetName = "RandomRewardData";

        Dictionary<long,RandomRewardData> randomRewardData;

        public RandomRewardData getRandomRewardData(long key)
        {
            return randomRewardData[key];
        }
        public List<RandomRewardData> getRandomRewardData()
        {
            return randomRewardData.Values.ToList();
        }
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

        public void Update(ResetShopItem ResetShopItem)
        {
            table.Update(ResetShopItem);
        }
        public override List<ResetShopItem> SelectUid(long user_id)
        {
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
            return table.Where(data => data.user_id == user_id).ToList();
        }
    }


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

    public abstract class SQL<T> : DbContext where T : class
    {
        public abstract DbSet<T> table { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseNpgsql(System.Statics.SQL_URL);
            }
        }
        public void Insert(T newData)
        {
            table.Add(newData);
        }
        public void Insert(List<T> newData)
        {
            table.AddRange(newData);
        }
        public List<T> Select()
        {
            return table.ToList();
        }
        public abstract List<T> SelectUid(long user_id);
        public Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction Transaction
        {
            get
            {
                return Database.BeginTransaction();
            }
        }
    }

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
            return null;
        }
    }
}
