/*
 * Records of single player actions, each turning its own fields into the server's Action message.
 * Each concrete record implements GetActionType to report its PlayerActionType, Reset to clear
 * fields, and OnSerialize to create one sub-message and store it on the Action passed by
 * reference. Goods lists go through GoodsUtils.ExportServerDataFromGoodsEntity, and order details
 * go through a private ParseOrders in each order record. The four payment records inherit OrderId
 * from PARPayOrderBase and all write into PayRecvReward. Most records only copy fields, but
 * PARPayResourcesRewardReceived and PARHeroLevelUp also read BubbleModule, HeroModule and
 * OrderModule while serializing.
 */
using Clientproto;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Order;
using System.Collections.Generic;
using System.Linq;

namespace Hotfix.Game.Modules.Player.Actions
{
    /// <summary>
    /// Carries an order being made and the materials spent on it. Details must be set before
    /// serializing because ParseOrders reads it without a null check.
    /// </summary>
    public class PARMakeOrder : PlayerActionRecord
    {
        public OrderDetails Details;
        /// <summary>
        /// Both maps are copied whole into the message's SubMaterials and Materials maps. Reset
        /// clears them in place instead of replacing them.
        /// </summary>
        public Dictionary<int, int> SubMaterials = new Dictionary<int, int>();
        public Dictionary<int, int> Materials = new Dictionary<int, int>();

        public override PlayerActionType GetActionType() => PlayerActionType.MakeOrder;

        public override void Reset()
        {
            SubMaterials.Clear();
            Materials.Clear();
            Details = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // A fresh ActionMakeOrder is created on each call, so serializing twice does not pile
            // up entries from an earlier call.
            serverActionData.MakeOrder = new ActionMakeOrder();
            // Add with a dictionary argument adds every key-value pair of that dictionary to the
            // message map.
            serverActionData.MakeOrder.SubMaterials.Add(SubMaterials);
            serverActionData.MakeOrder.Materials.Add(Materials);
            serverActionData.MakeOrder.Order = ParseOrders();
        }

        /// <summary>
        /// Maps OrderDetails to the wire type field by field, sending CoolEndTime as CdEndTime.
        /// PAROrderDispatch and PARRecvOrder repeat the same mapping.
        /// </summary>
        Clientproto.Order ParseOrders()
        {
            return new Clientproto.Order()
            {
                Id = Details.Id,
                Interval = Details.Interval,
                Recipe = Details.Recipe,
                ItemIndex = Details.ItemIndex,
                BeginTime = Details.BeginTime,
                CdEndTime = Details.CoolEndTime
            };
        }
    }

    /// <summary>
    /// Records choosing a card in the manual shop's scratch card, with the power total, the card
    /// state and its time, and the resource change that came with it.
    /// </summary>
    public class PARManualShopScratcher : PlayerActionRecord
    {
        public int ChooseIndex;
        public int TotalPower;
        public long CardTime;
        public EmActionGiftType ItemType;
        public EmActionShopCardStatus State;

        /// <summary>
        /// Sent as Timestamp, while CardTime is sent as StatusTime.
        /// </summary>
        public long CurTime;

        public override PlayerActionType GetActionType() => PlayerActionType.ManualShopScratcher;

        public override void Reset()
        {
            CardTime = 0;
            CurTime = 0;
            ChooseIndex = 0;
            TotalPower = 0;
            ResourceChange = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // Builds the whole sub-message in one initializer: ChooseIndex becomes Index and
            // TotalPower becomes TotalAction. ResourceData is null after Reset unless a change was
            // assigned.
            serverActionData.ActionShopOpenCard = new ActionActionShopOpenCard()
            {
                Index = ChooseIndex,
                TotalAction = TotalPower,
                CardStatus = State,
                StatusTime = CardTime,
                Timestamp = CurTime,
                ResourceData = ResourceChange,
            };
        }

        /// <summary>
        /// Public field that Reset sets to null and OnSerialize sends as ResourceData.
        /// </summary>
        public ResourceChangeInAction ResourceChange;
    }

    /// <summary>
    /// Records a refresh of the scratch card's state. State and CardTime go into the message as
    /// CardStatus and StatusTime.
    /// </summary>
    public class PARManualShopScratcherRefresh : PlayerActionRecord
    {
        public long CurTime;
        public EmActionShopCardStatus State;
        public long CardTime;

        public override PlayerActionType GetActionType() => PlayerActionType.ManualShopScratcherRefresh;

        public override void Reset()
        {
            CardTime = 0;
            CurTime = 0;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.ActionShopRefreshOpenCard = new ActionActionShopRefreshOpenCard()
            {
                CardStatus = State,
                StatusTime = CardTime,
            };
        }
    }

    /// <summary>
    /// Records buying a gift in the manual shop: the gift type, how many times it was bought and
    /// the resulting resource change.
    /// </summary>
    public class PARManualShopPurchase : PlayerActionRecord
    {
        public EmActionGiftType ItemType;
        public int BuyTimes;
        public ResourceChangeInAction ResourceChange;

        public override PlayerActionType GetActionType() => PlayerActionType.ManualShopPurchase;

        public override void Reset()
        {
            BuyTimes = 0;
            ResourceChange = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // Type, BuyCount and ResourceData map one-to-one from ItemType, BuyTimes and
            // ResourceChange.
            serverActionData.ActionShopBuyGift = new ActionActionShopBuyGift()
            {
                Type = ItemType,
                BuyCount = BuyTimes,
                ResourceData = ResourceChange,
            };
        }
    }

    /// <summary>
    /// Records a manual shop refresh with the new refresh time, the card state and time, and the
    /// card list.
    /// </summary>
    public class PARManualShopRefresh : PlayerActionRecord
    {
        public long CurTime;
        public long ShopRefreshTime;
        public EmActionShopCardStatus State;
        public long CardTime;
        /// <summary>
        /// Reset sets this to null, so it must be assigned again before OnSerialize, whose AddRange
        /// reads it.
        /// </summary>
        public List<int> CardList;

        public override PlayerActionType GetActionType() => PlayerActionType.ManualShopRefresh;

        public override void Reset()
        {
            ShopRefreshTime = 0;
            CardTime = 0;
            CurTime = 0;
            CardList = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.ActionShopRefresh = new ActionActionShopRefresh()
            {
                RefreshTime = ShopRefreshTime,
                CardStatus = State,
                StatusTime = CardTime,
            };
            // The repeated CardList is filled after the initializer with AddRange, appending
            // entries in list order.
            serverActionData.ActionShopRefresh.CardList.AddRange(CardList);
        }
    }

    /// <summary>
    /// Records a merge as the goods entities consumed and produced, each list exported to server
    /// item data in order.
    /// </summary>
    public class PARMergeGoods : PlayerActionRecord
    {
        /// <summary>
        /// Readonly, so the list instances never change. Entries are added from outside and removed
        /// by Reset.
        /// </summary>
        public readonly List<GoodsEntity> InputGoodsCopies = new List<GoodsEntity>();
        public readonly List<GoodsEntity> OutputGoodsCopies = new List<GoodsEntity>();

        public override PlayerActionType GetActionType() => PlayerActionType.MergeGoods;

        public override void Reset()
        {
            InputGoodsCopies.Clear();
            OutputGoodsCopies.Clear();
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.Merge = new ActionMerge();
            // Select applies ExportServerDataFromGoodsEntity to each entity, so InputItemList gets
            // one exported item per input entity. An empty list leaves the repeated field empty.
            serverActionData.Merge.InputItemList.AddRange(
                InputGoodsCopies.Select(GoodsUtils.ExportServerDataFromGoodsEntity));
            serverActionData.Merge.OutputItemList.AddRange(
                OutputGoodsCopies.Select(GoodsUtils.ExportServerDataFromGoodsEntity));
        }
    }

    /// <summary>
    /// Records moved goods. Only ActionMove's OutputItemList is filled from GoodsCopies.
    /// </summary>
    public class PARMoveGoods : PlayerActionRecord
    {
        public readonly List<GoodsEntity> GoodsCopies = new List<GoodsEntity>();

        public override PlayerActionType GetActionType() => PlayerActionType.MoveGoods;

        public override void Reset()
        {
            GoodsCopies.Clear();
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.Move = new ActionMove();
            serverActionData.Move.OutputItemList.AddRange(
                GoodsCopies.Select(GoodsUtils.ExportServerDataFromGoodsEntity));
        }
    }

    /// <summary>
    /// Records receipt of the no-ads purchase for a payment order, identified by the inherited
    /// OrderId.
    /// </summary>
    public class PARNoAdsBuy : PARPayOrderBase
    {
        public int GiftId;
        /// <summary>
        /// Held as long but sent through an explicit int cast. In the default unchecked context, a
        /// value beyond int range keeps only its low 32 bits.
        /// </summary>
        public long ExpireTime;

        public override PlayerActionType GetActionType() => PlayerActionType.PayNoAdsBuy;


        public override void Reset()
        {
            GiftId = 0;
            ExpireTime = 0;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // Only the NoAds branch of PayRecvReward is set here. The other payment records fill
            // Island, RewardInAction or Worker instead.
            serverActionData.PayRecvReward = new ActionPayRecvReward()
            {
                OrderId = this.OrderId,
                NoAds = new PayNoAdsReward()
                {
                    GiftId = GiftId,
                    ExpireTime = (int)ExpireTime
                }
            };
        }
    }

    /// <summary>
    /// Records the opening of an activity by id and start time, sent as NoviceActOpen with OpenTime
    /// as BeginTime.
    /// </summary>
    public class PAROpenActivity : PlayerActionRecord
    {
        public int ActId;
        public long OpenTime;

        public override PlayerActionType GetActionType() => PlayerActionType.OpenActivity;

        public override void Reset()
        {
            ActId = 0;
            OpenTime = 0;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.NoviceActOpen = new ActionNoviceActOpen
            {
                ActId = ActId,
                BeginTime = OpenTime
            };
        }
    }

    /// <summary>
    /// Records dispatch of an order. Details must be non-null when serializing, because ParseOrders
    /// dereferences it.
    /// </summary>
    public class PAROrderDispatch : PlayerActionRecord
    {
        public OrderDetails Details;

        public override PlayerActionType GetActionType() => PlayerActionType.DispatchOrder;

        public override void Reset()
        {
            Details = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.DispatchOrder = new ActionDispatchOrder()
            {
                Order = ParseOrders(),
            };
        }

        /// <summary>
        /// Same field mapping as PARMakeOrder.ParseOrders, including CoolEndTime to CdEndTime.
        /// </summary>
        Clientproto.Order ParseOrders()
        {
            return new Clientproto.Order()
            {
                Id = Details.Id,
                Interval = Details.Interval,
                Recipe = Details.Recipe,
                ItemIndex = Details.ItemIndex,
                BeginTime = Details.BeginTime,
                CdEndTime = Details.CoolEndTime
            };
        }
    }

    /// <summary>
    /// Records a paid island-shop reward, putting the held Clientproto.Area into the Island branch
    /// of PayRecvReward.
    /// </summary>
    public class PARPayLandReceived : PARPayOrderBase
    {
        public Clientproto.Area Area;

        public override PlayerActionType GetActionType() => PlayerActionType.PayIslandShopRewardReceive;

        public override void Reset()
        {
            Area = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.PayRecvReward = new ActionPayRecvReward()
            {
                OrderId = this.OrderId,
                Island = new PayIslandShopReward()
                {
                    Area = this.Area
                }
            };
        }
    }

    /// <summary>
    /// Records a paid resource reward: amounts added, resulting totals and an optional bubble, all
    /// written into RewardInAction.
    /// </summary>
    public class PARPayResourcesRewardReceived : PARPayOrderBase
    {
        /// <summary>
        /// Pairs of resource type and amount. ResourceAdded feeds AddResources and ResourceTotal
        /// feeds Resources.
        /// </summary>
        public readonly List<(ResourceType, int)> ResourceAdded = new List<(ResourceType, int)>();
        public readonly List<(ResourceType, int)> ResourceTotal = new List<(ResourceType, int)>();
        public BubbleContext Bubble;

        public override PlayerActionType GetActionType() => PlayerActionType.PayResourcesRewardReceive;

        public override void Reset()
        {
            ResourceAdded.Clear();
            ResourceTotal.Clear();
            Bubble = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // Resource starts as an empty instance and is filled below from the two lists. Bubble
            // comes from GetBubbleData and may be null.
            serverActionData.PayRecvReward = new ActionPayRecvReward()
            {
                OrderId = OrderId,
                RewardInAction = new RewardInAction()
                {
                    Bubble = GetBubbleData(),
                    Resource = new ResourceChangeInAction()
                }
            };

            // Reads back the ResourceChangeInAction just attached, so the loops add to the
            // instance that is already in the message.
            var resource = serverActionData.PayRecvReward.RewardInAction.Resource;

            foreach ((ResourceType type, int count) in ResourceAdded)
            {
                // The key is the enum's integer value. For example, a pair (type, 30) adds an
                // entry mapping (int)type to 30. Listing the same type twice repeats that key.
                resource.AddResources.Add((int)type, count);
            }

            foreach ((ResourceType type, int count) in ResourceTotal)
            {
                resource.Resources.Add((int)type, count);
            }
        }

        /// <summary>
        /// Returns null when no bubble was recorded. Otherwise it converts the BubbleContext
        /// through BubbleModule.GetBubbleData.
        /// </summary>
        Clientproto.Bubble GetBubbleData()
        {
            if (Bubble == null) return null;

            return BubbleModule.GetBubbleData(Bubble);
        }
    }

    /// <summary>
    /// Base for payment-reward records. Each subclass's OnSerialize copies OrderId into
    /// PayRecvReward.OrderId.
    /// </summary>
    public abstract class PARPayOrderBase : PlayerActionRecord
    {
        public string OrderId;
    }

    /// <summary>
    /// Records a paid worker reward: the worker entity and the Duration, which is sent as
    /// ExpireTime.
    /// </summary>
    public class PARPayWorkerReceived : PARPayOrderBase
    {
        public Hotfix.Game.Entities.Worker Worker;
        public int Duration;

        public override PlayerActionType GetActionType() => PlayerActionType.PayWorkerShopRewardReceive;

        public override void Reset()
        {
            Worker = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // Worker must be non-null here, since its Id, ItemIndex and Expire are read directly.
            // ItemIndex is sent as ItemId.
            serverActionData.PayRecvReward = new ActionPayRecvReward()
            {
                OrderId = this.OrderId,
                Worker = new PayWorkerShopReward()
                {
                    Worker = new Clientproto.Worker()
                    {
                        Id = this.Worker.Id,
                        ItemId = this.Worker.ItemIndex,
                        Expire = this.Worker.Expire
                    },
                    ExpireTime = this.Duration
                }
            };
        }
    }

    /// <summary>
    /// Records an activity payment, sending the activity id and resource change as CommActPay.
    /// </summary>
    public class PARPurchaseVoucher : PlayerActionRecord
    {
        public int ActId;
        /// <summary>
        /// Starts as an empty instance, but Reset sets it to null. After Reset the message gets a
        /// null Resources unless a new instance is assigned.
        /// </summary>
        public ResourceChangeInAction Resource = new ResourceChangeInAction();

        public override PlayerActionType GetActionType() => PlayerActionType.OpenActivity;

        public override void Reset()
        {
            ActId = 0;
            Resource = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.CommActPay = new ActionCommActPay();
            serverActionData.CommActPay.ActId = ActId;
            serverActionData.CommActPay.Resources = Resource;
        }
    }

    /// <summary>
    /// Records a shop purchase: the shop id, the buy count and a reward block passed through as
    /// RewardInAction.
    /// </summary>
    public class PARShopPurchase : PlayerActionRecord
    {
        public int ShopId;
        public int BuyTimes;
        public RewardInAction Reward;

        public override PlayerActionType GetActionType() => PlayerActionType.ShopPurchase;

        public override void Reset()
        {
            ShopId = 0;
            BuyTimes = 0;
            Reward = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.ShopBuy = new ActionShopBuy
            {
                Id = ShopId,
                BuyTimes = BuyTimes,
                RewardInAction = Reward
            };
        }
    }

    /// <summary>
    /// Records a shop refresh with its time, whether it was paid for and the resource change.
    /// </summary>
    public class PARShopRefresh : PlayerActionRecord
    {
        public long ShopRefreshTime;
        public bool IsPay;

        public override PlayerActionType GetActionType() => PlayerActionType.ShopRefresh;

        public override void Reset()
        {
            ShopRefreshTime = 0;
            IsPay = false;
            ResourceChange = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.ShopRefresh = new ActionShopRefresh()
            {
                RefreshTime = ShopRefreshTime,
                IsPay = IsPay,
                ResourceData = ResourceChange,
            };
        }

        /// <summary>
        /// Sent as ResourceData and set to null by Reset.
        /// </summary>
        public ResourceChangeInAction ResourceChange;
    }

    /// <summary>
    /// Records a time-limited gift opening and sends its GiftId as TimeGiftOccur.
    /// </summary>
    public class PARTimeLimitGiftOpen : PlayerActionRecord
    {
        public long OpenTime;
        public int GiftId;

        public override PlayerActionType GetActionType() => PlayerActionType.TimeLimitGiftOpen;

        public override void Reset()
        {
            OpenTime = 0;
            GiftId = 0;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.TimeGiftOccur = new ActionTimeGiftOccur()
            {
                GiftId = GiftId,
            };
        }
    }

    /// <summary>
    /// Records a tree replacement as input and output goods, exported the same way as in
    /// PARMergeGoods.
    /// </summary>
    public class PARTreeReplace : PlayerActionRecord
    {
        public readonly List<GoodsEntity> InputGoodsCopies = new List<GoodsEntity>();
        public readonly List<GoodsEntity> OutputGoodsCopies = new List<GoodsEntity>();

        public override PlayerActionType GetActionType() => PlayerActionType.TreeReplace;

        public override void Reset()
        {
            InputGoodsCopies.Clear();
            OutputGoodsCopies.Clear();
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.TreeReplace = new ActionTreeReplace();
            serverActionData.TreeReplace.InputItemList.AddRange(
                InputGoodsCopies.Select(GoodsUtils.ExportServerDataFromGoodsEntity));
            serverActionData.TreeReplace.OutputItemList.AddRange(
                OutputGoodsCopies.Select(GoodsUtils.ExportServerDataFromGoodsEntity));
        }
    }

    /// <summary>
    /// Records an area unlock with the area id and the goods entities unlocked with it.
    /// </summary>
    public class PARUnlockArea : PlayerActionRecord
    {
        public int AreaId;
        public List<GoodsEntity> GoodsUnlockedCopies = new List<GoodsEntity>();

        public override PlayerActionType GetActionType() => PlayerActionType.UnlockArea;

        public override void Reset()
        {
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.UnlockArea = new ActionUnlockArea
            {
                AreaId = AreaId
            };

            // Each GoodsEntity is exported in list order into ItemList after AreaId is set.
            serverActionData.UnlockArea.ItemList.AddRange(GoodsUnlockedCopies.Select(GoodsUtils.ExportServerDataFromGoodsEntity));
        }
    }

    /// <summary>
    /// Records the unlocking of a function, sending its Id as UnlockFunc.
    /// </summary>
    public class PARUnlockFunc : PlayerActionRecord
    {
        public int Id;

        public override PlayerActionType GetActionType() => PlayerActionType.UnlockFunc;

        public override void Reset()
        {
            Id = 0;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            ActionUnlockFunc unlockFunc = new ActionUnlockFunc
            {
                Id = this.Id,
            };
            serverActionData.UnlockFunc = unlockFunc;
        }
    }

    /// <summary>
    /// Records receiving an order. Only the order built from Details is written to the message.
    /// </summary>
    public class PARRecvOrder : PlayerActionRecord
    {
        public OrderDetails Details;
        public Clientproto.Item AddFoodItem = null;

        public override PlayerActionType GetActionType() => PlayerActionType.RecvOrder;

        public override void Reset()
        {
            AddFoodItem = null;
            Details = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            serverActionData.RecvOrder = new ActionRecvOrder()
            {
                Order = ParseOrders(),
            };
        }

        /// <summary>
        /// Same mapping as the other ParseOrders methods. It throws NullReferenceException if
        /// Details is null, as it is after Reset.
        /// </summary>
        Clientproto.Order ParseOrders()
        {
            return new Clientproto.Order()
            {
                Id = Details.Id,
                Interval = Details.Interval,
                Recipe = Details.Recipe,
                ItemIndex = Details.ItemIndex,
                BeginTime = Details.BeginTime,
                CdEndTime = Details.CoolEndTime
            };
        }
    }

    /// <summary>
    /// Records a hero level-up: the exp book used, how many were spent, the book count and the hero
    /// data, plus figures read from modules at serialize time.
    /// </summary>
    public class PARHeroLevelUp : PlayerActionRecord
    {
        public int BookId;
        public int UseNum;
        public int BookCount;
        public int HeroId;
        public ItemHero Hero;

        public override PlayerActionType GetActionType() => PlayerActionType.HeroLevelUp;

        public override void Reset()
        {
            BookId = 0;
            UseNum = 0;
            BookCount = 0;
            HeroId = 0;
            Hero = null;
        }

        protected override void OnSerialize(ref Action serverActionData)
        {
            // Modules are fetched through the inherited GetModule during serialization. The order
            // number and attribute counts therefore reflect state at that moment, not when the
            // fields were set.
            var heroModule = GetModule<HeroModule>();
            var orderModule = GetModule<OrderModule>();

            var heroLevelUp = new ActionHeroLevelUp
            {
                ExpBookId = BookId,
                SubExpBookNum = UseNum,
                ExpBookNum = BookCount,
                Item = new Clientproto.Item()
                {
                    Id = HeroId,
                    Hero = Hero
                },
                OrderNum = orderModule.GetCurrentOrderNumber()
            };

            // HeroModule receives the message's Attrs and AttrsUp collections directly, after
            // heroLevelUp has been built.
            heroModule.SavePropertyCountToServer(heroLevelUp.Attrs);
            heroModule.SaveAttributeCountToServer(heroLevelUp.AttrsUp);

            // Attached only after both save calls have run on heroLevelUp.
            serverActionData.HeroLevelUp = heroLevelUp;
        }
    }
}
