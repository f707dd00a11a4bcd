/*
 * Builds one shop entry from a shop config record, tracks how many purchases remain, and defines
 * the order entries sort in. Coin-page entries take their icon from the shop textures folder.
 * Other entries get their image path and category from the goods config of their reward item
 * through ResetInfo. CompareTo puts entries whose state is None last and lets free gifts that
 * still have stock go first; all other ties fall back to ascending ShopId.
 */
using System;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.ShopConf;

namespace Hotfix.Game.Modules.Shop
{
    public class ShopItemObj : IComparable<ShopItemObj>
    {
        public string Path;
        public readonly int ShopId; //商品ID
        public string ItemName; //名字
        public string Desc; //描述
        public int CostNum; //消耗货币，如果有消耗货币，那么此商品为支付商品
        public int RewardItem; //商品物品ID
        public int GetNumOnce; //一次获得商品数量
        public readonly ShopType ShopPageType; //商品商店类型
        public readonly int Refresh; //刷新时间
        public ShopItemType CommodityType; //奖励类型
        public ShopItemStateType StateType; //商品状态
        public readonly ShopItemCostType CostType; //货币类型
        public readonly int LimitArea; //控制区域
        public readonly int LimitItemId; //购买物品ID
        public bool IsExchange = false;
        public int Gap; //间距，用于调整左右UI间距
        public readonly int OriginalNum; //可购买数量
        public int BuyTimes; //当日购买次数
        public readonly string LockDescId; //到达目标提示,对应文言ID
        public readonly int Hide; //隐藏
        public readonly int Energy; //能量来源


        /// <summary>
        /// Can go negative if BuyTimes exceeds OriginalNum; for example 3 allowed and 1 bought
        /// gives 2.
        /// </summary>
        public int LeftNum
        {
            get { return OriginalNum - BuyTimes; }
        }


        public ShopItemObj(ShopConf_Shop_Record record)
        {
            ShopPageType = (ShopType)record.Type;
            ShopId = record.Id;
            ItemName = record.Describe;
            Desc = record.Hint;
            CostType = (ShopItemCostType)record.ConsumeType;
            CostNum = record.ConsumeNum;
            RewardItem = record.RewardItem;
            GetNumOnce = record.Amount;
            OriginalNum = record.Frequency;
            BuyTimes = 0;
            LimitArea = record.LimitArea;
            LimitItemId = record.LimitItemId;
            LockDescId = record.Text;
            Refresh = record.Refresh;
            Hide = record.Hide;
            Energy = record.Energy;

            // Coin entries skip ResetInfo, so ItemName stays the record's Describe and the goods
            // config is never read.
            if (ShopPageType == ShopType.Coin)
            {
                CommodityType = ShopItemType.Coin;
                Path = PathUtils.Combine("Assets/Bundles/UI/UICommon/Shop/Textures/", record.Icon);
            }
            else ResetInfo();
        }

        /// <summary>
        /// Only the assigned fields are copied; readonly fields not set here, such as ShopPageType,
        /// Refresh, Hide and Energy, keep their default values, and Gap and IsExchange are not
        /// carried over.
        /// </summary>
        public ShopItemObj(ShopItemObj obj)
        {
            ShopId = obj.ShopId;
            Path = obj.Path;
            ItemName = obj.ItemName;
            Desc = obj.Desc;
            CostNum = obj.CostNum;
            RewardItem = obj.RewardItem;
            GetNumOnce = obj.GetNumOnce;
            BuyTimes = obj.BuyTimes;
            OriginalNum = obj.OriginalNum;
            LimitArea = obj.LimitArea;
            CommodityType = obj.CommodityType;
            StateType = obj.StateType;
            CostType = obj.CostType;
        }

        public void ResetInfo(bool resetName = false)
        {
            // With no reward item, Path and CommodityType keep whatever they held before.
            if (RewardItem <= 0) return;
            GoodsConf_Goods_Record goodsConfig = GoodsUtils.GetGoodsConfig(RewardItem);
            Path = PathUtils.Combine("Assets/Bundles/Objects/", goodsConfig.Resource);
            if (resetName) ItemName = goodsConfig.Name;
            // A zero or negative cost makes the entry a free gift whatever its goods type;
            // otherwise seeds packages become Seed, treasure boxes Box, and everything else Props.
            if (CostNum <= 0) CommodityType = ShopItemType.FreeGift;
            else
            {
                switch ((GoodsTypeDef)goodsConfig.GoodType)
                {
                    case GoodsTypeDef.SeedsPackage:
                        CommodityType = ShopItemType.Seed;
                        break;
                    case GoodsTypeDef.TreasureBox:
                        CommodityType = ShopItemType.Box;
                        break;
                    default:
                        CommodityType = ShopItemType.Props;
                        break;
                }
            }
        }


        public int CompareTo(ShopItemObj other)
        {
            // Two entries that both have state None are ordered by ascending ShopId.
            if (StateType == ShopItemStateType.None && StateType == other.StateType)
            {
                if (ShopId > other.ShopId) return 1;
                return ShopId < other.ShopId ? -1 : 0;
            }

            // An entry with state None sorts after any entry with another state.
            if (StateType == ShopItemStateType.None) return 1;
            if (other.StateType == ShopItemStateType.None) return -1;
            // Between two free gifts, both in stock sort by ShopId and an in-stock one goes before
            // a sold-out one; two sold-out gifts compare equal.
            if (CommodityType == ShopItemType.FreeGift || other.CommodityType == ShopItemType.FreeGift)
            {
                int selfLeftNum = LeftNum, otherLeftNum = other.LeftNum;
                if (CommodityType == other.CommodityType)
                {
                    if (selfLeftNum > 0 && otherLeftNum > 0)
                    {
                        if (ShopId > other.ShopId) return 1;
                        return ShopId < other.ShopId ? -1 : 0;
                    }

                    if (selfLeftNum <= 0)
                    {
                        return otherLeftNum <= 0 ? 0 : 1;
                    }
                    return -1;
                }

                // A free gift with stock goes before a non-free entry, but a sold-out free gift
                // compares equal to it instead of sorting by id.
                if (CommodityType == ShopItemType.FreeGift)
                {
                    return selfLeftNum <= 0 ? 0 : -1;
                }

                if (other.CommodityType == ShopItemType.FreeGift)
                {
                    return otherLeftNum <= 0 ? 0 : 1;
                }
            }
            
            // Reached when neither entry is a free gift, so they are ordered by ascending ShopId.
            if (ShopId > other.ShopId) return 1;
            return ShopId < other.ShopId ? -1 : 0;
        }
    }
}
