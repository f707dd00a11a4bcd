/*
 * Tracks the player's food orders for scene 1 in a dictionary keyed by order id, filled from
 * server data on the scene's first load. After entering the scene it places a random recipe on
 * every free order, starts a 5-second timer that reruns that check, and registers recipe-unlock
 * and main-task triggers. Each order follows PlaceOrder, which assigns a recipe and character;
 * Cooking, which stamps the begin time and deducts materials; and CookingComplete, which drops the
 * food near the order's entity and starts a cool-down. All timing compares OrderDetails fields
 * with the game server stamp, and each step dispatches UI events and records a player action
 * report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Clientproto;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Order;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.NpcConf;
using XlsxConvert.Auto.OrderConf;

namespace Hotfix.Game.Modules.Order
{
    /// <summary>
    /// Owns the order dictionary for the main scene and drives each order through free, placed,
    /// making, complete and cooling, using the neighbouring modules for characters, materials,
    /// goods and activity rewards.
    /// </summary>
    public class OrderModule : ModuleBase
    {
        private PlayerActionReportModule _playerActionReportModule;
        private Timer _timer;
        private PlayerModule _playerModule;
        private UiBlockingModule _blockingModule;

        /// <summary>
        /// Each key equals the OrderDetails.Id stored under it. CreateNewOrder relies on the ids
        /// running 1..Count with no gaps.
        /// </summary>
        private readonly Dictionary<int, OrderDetails>
            _orders = new Dictionary<int, OrderDetails>(); // 订单信息：订单ID，当前食谱ID,当前订单冷却结束时间戳

        private GoodsModule _goodsModule;
        private NpcModule _npcModule;
        private HeroModule _heroModule;
        private ActivityModule _activityModule;
        /// <summary>
        /// Read when the field is initialised, before OnActivate runs, so the config reader is
        /// available to every method.
        /// </summary>
        private readonly IConfigReader _configReader = GameApp.Instance().GetConfigReader();

        /// <summary>
        /// -1 means nothing is selected. GetCurrentCreateOrder then falls back to scanning all
        /// orders.
        /// </summary>
        private int _currentSelectOrder = -1;

        /// <summary>
        /// Resolves every module this class calls into. Event handlers and public methods assume
        /// these fields are set, so they must not run before activation.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            _playerModule = HotfixApp.Instance().GetModuleManager().GetModule<PlayerModule>();
            _blockingModule = GetModule<UiBlockingModule>();

            _npcModule = HotfixApp.Instance().GetModuleManager().GetModule<NpcModule>();
            _playerActionReportModule = HotfixApp.Instance().GetModuleManager().GetModule<PlayerActionReportModule>();
            _heroModule = HotfixApp.Instance().GetModuleManager().GetModule<HeroModule>();
            _goodsModule = GetModule<GoodsModule>();

            _activityModule = GetModule<ActivityModule>();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Removes every trigger collected in _uts by RegisterSceneLevelTriggers, so a later
            // activation does not leave stale triggers behind.
            UnregisterPopupTriggers();
        }

        public Dictionary<int, OrderDetails> GetAllOrders()
        {
            return _orders;
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var context = e.GetContext<LoadSceneContext>();
            // Orders are read only on the first load of a scene, and only for scene id 1. Reloads
            // and other scenes leave the dictionary untouched.
            if (!context.FirstLoad) return;

            var data = context.Data; // Pb.Scene
            if (data.SceneId != 1) return;

            LoadOrder(data.Orders);
        }

        /// <summary>
        /// Merges server orders into _orders. Unknown ids get a new OrderDetails. Known ids have
        /// their recipe, times, interval and drop count overwritten in place, so objects already
        /// handed out stay current. The NPC module is told each order's item index either way.
        /// </summary>
        private void LoadOrder(IDictionary<int, Clientproto.Order> orders)
        {
            foreach (var item in orders)
            {
                _npcModule.SetNpcOrderId(item.Value.Id, item.Value.ItemIndex);

                if (!_orders.TryGetValue(item.Value.Id, out var orderDetails))
                {
                    var details = new OrderDetails(item.Value.Id);
                    details.UpdateOrders(item.Value.Recipe, item.Value.BeginTime, item.Value.CdEndTime,
                        item.Value.ItemIndex);
                    details.Interval = item.Value.Interval;
                    //初始化掉落次数
                    details.DropLeftTimes = item.Value.DropLeftTimes;
                    _orders.Add(item.Value.Id, details);
                }
                else
                {
                    orderDetails.Recipe = item.Value.Recipe;
                    orderDetails.BeginTime = item.Value.BeginTime;
                    orderDetails.CoolEndTime = item.Value.CdEndTime;
                    orderDetails.Interval = item.Value.Interval;
                    orderDetails.DropLeftTimes = item.Value.DropLeftTimes;
                }
            }

            // Fired once after the whole merge, so the UI counts orders only after every entry is
            // in.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.UpdateOrderNumber);
        }

        /// <summary>
        /// 检查订单并且更新订单
        /// </summary>
        private void CheckOrdersAndUpdateOrders()
        {
            //解锁检查
            var blockInfo = _blockingModule.GetLockState(UIDef.UiBlockType.OrderUi);
            // While the order UI is locked, no order is given a recipe, and the timer-driven calls
            // do nothing.
            if (!blockInfo.IsUnLocked()) return;

            foreach (var item in _orders)
            {
                //订单是否已经可以继续制作了
                if (OrderIsFree(item.Value.Id))
                {
                    // RandomRecipe returns 0 when no recipe qualifies. The order then stays free
                    // and is tried again on the next check.
                    int recipeId = RandomRecipe();
                    if (recipeId > 0)
                    {
                        // PlaceOrder can still refuse, for example when no character is free, and
                        // leave the order free.
                        PlaceOrder(item.Value.Id, recipeId);
                    }
                }
            }
        }

        /// <summary>
        /// 当前订单数量
        /// </summary>
        /// <returns></returns>
        public int GetCurrentOrderNumber()
        {
            // Counts every order slot, including free and cooling ones, not just orders with a
            // recipe.
            return _orders.Keys.Count;
        }

        /// <summary>
        /// 获取最大订单数量
        /// </summary>
        /// <returns></returns>
        public int GetOrderMaxNumber()
        {
            return FunctionUtils.GetIntValue(FunctionTypeIdDef.OrderMaxLimitCount);
        }


        /// <summary>
        /// 检查食谱所需食材是否足够
        /// </summary>
        /// <returns></returns>
        public bool CheckMaterialIsEnough(int orderId)
        {
            // Returns false when the order is unknown, has no recipe or has no material config,
            // because ParseOrderMaterial then yields null. A material the player has never held
            // counts as zero. Example: config "101_2|102_1" with 2 of goods 101 and none of 102
            // fails on 102. A parsed list that ends up empty returns true.
            var materialModule = HotfixApp.Instance().GetModuleManager().GetModule<MaterialModule>();
            var materialList = ParseOrderMaterial(orderId);
            if (materialList == null) return false;
            foreach (var item in materialList)
            {
                var materialObj = materialModule.GetMaterialById(item.GoodsId);
                if (materialObj == null)
                {
                    return false;
                }

                if (materialObj.Count < item.GoodsNumber)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 获取缺少的食材（不足以制作订单的食材）
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public List<OrderMaterial> GetLackingMaterial(int orderId)
        {
            var materialModule = HotfixApp.Instance().GetModuleManager().GetModule<MaterialModule>();
            var materialList = ParseOrderMaterial(orderId);
            var result = new List<OrderMaterial>();
            if (materialList == null) return result;
            foreach (var item in materialList)
            {
                var materialObj = materialModule.GetMaterialById(item.GoodsId);
                if (materialObj == null)
                {
                    var temp = new OrderMaterial(item.GoodsId, item.GoodsNumber);
                    result.Add(temp);
                }
                else if (materialObj.Count < item.GoodsNumber)
                {
                    // Only the shortfall is reported. Example: the recipe needs 5, the player
                    // holds 3, so an entry of 2 is added.
                    var temp = new OrderMaterial(item.GoodsId, item.GoodsNumber - materialObj.Count);
                    result.Add(temp);
                }
            }

            return result;
        }

        /// <summary>
        /// 缺乏的食材Id
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public int GetNotFullGoods(int orderId)
        {
            // Returns the first lacking goods id in config order. 0 means nothing is lacking, or
            // the order has no recipe or config.
            var materialModule = HotfixApp.Instance().GetModuleManager().GetModule<MaterialModule>();
            var materialList = ParseOrderMaterial(orderId);
            if (materialList == null) return 0;
            foreach (var item in materialList)
            {
                var materialObj = materialModule.GetMaterialById(item.GoodsId);
                if (materialObj == null)
                {
                    return item.GoodsId;
                }

                if (materialObj.Count < item.GoodsNumber)
                {
                    return item.GoodsId;
                }
            }

            return 0;
        }

        /// <summary>
        /// 解析订单所需食材
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public List<OrderMaterial> ParseOrderMaterial(int orderId)
        {
            // Returns null rather than an empty list when the order is missing, has no recipe or
            // has no material string. Callers treat null as "cannot cook".
            var goodsList = new List<OrderMaterial>();
            if (!_orders.TryGetValue(orderId, out var details))
            {
                return null;
            }

            if (details.Recipe <= 0) return null;
            var materialConfig = OrderUtils.GetRecipeMaterials(details.Recipe);
            if (string.IsNullOrEmpty(materialConfig)) return null;
            // The material string has the form "id_count|id_count". Entries that ParseStringGoods
            // rejects are dropped silently.
            var goodsArray = materialConfig.Split('|');
            foreach (var item in goodsArray)
            {
                var goods = ParseStringGoods(item);
                if (goods != null)
                {
                    goodsList.Add(goods);
                }
            }

            return goodsList;
        }

        /// <summary>
        /// 获取当前正在制作的订单
        /// </summary>
        /// <returns></returns>
        public int GetCurrentCreateOrder()
        {
            // Prefers the selected order if it carries a recipe. Otherwise it returns the first
            // order the dictionary enumerates that has a recipe, and -1 if there is none.
            if (_orders.Keys.Count <= 0) return -1;
            if (_orders.TryGetValue(_currentSelectOrder, out var detils))
            {
                if (detils.Recipe > 0)
                {
                    return _currentSelectOrder;
                }
            }

            foreach (var item in _orders)
            {
                if (item.Value.Recipe > 0)
                {
                    return item.Value.Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// 根据订单Id ,获取订单信息
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public OrderDetails GetOrderById(int orderId)
        {
            // Returns null for an unknown id, so callers must check before reading fields.
            if (!_orders.TryGetValue(orderId, out var orderDetail))
            {
                return null;
            }

            return orderDetail;
        }

        /// <summary>
        /// 下单制作食物
        /// </summary>
        /// <param name="orderId">订单Id</param>
        /// <param name="recipe">食谱Id</param>
        public void PlaceOrder(int orderId, int recipe)
        {
            //获取订单信息
            if (!_orders.TryGetValue(orderId, out var details))
            {
                Logger.Error(LogTagDef.View, "The specified order does not exist, could not produce, order ID：{0}",
                    orderId);
                return;
            }

            //获取特定entityId
            ulong entityId = _npcModule.RandomSelectCharacter();
            // entityId is unsigned, so this test means it equals 0, which RandomSelectCharacter
            // gives when no character is idle.
            if (entityId <= 0)
            {
                Logger.Info(LogTagDef.View, "已经没有空闲的人物接单，请等待人物冷却，orderId:{0}", orderId);
                return;
            }

            //判断订单是否冷却好了
            if (!OrderIsFree(orderId))
            {
                Logger.Info(LogTagDef.View, "订单已经在制作了{0}", orderId);
                return;
            }


            //收餐 刷新订单
            details.UpdateOrders(recipe, 0, 0, entityId);
            _npcModule.SetNpcOrderId(orderId, entityId);
            Logger.Info(LogTagDef.View, "下单成功,请知悉，OrderId:{0},NpcId:{1}", orderId, entityId);
            PlaySoundById(SoundIdDef.PlaceOrder);
            // Listeners receive the same OrderDetails instance that stays in _orders.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.PlaceOrderSuccess, details);

            //  action report
            PAROrderDispatch placeOrderDispatch = new PAROrderDispatch()
            {
                Details = details,
            };
            _playerActionReportModule.AddActionRecord(placeOrderDispatch);
        }



        /// <summary>
        /// 开始制作食物
        /// </summary>
        public void Cooking(int orderId)
        {
            // Checks only that the order exists and that materials suffice. Callers that also need
            // the NoStart state use IsCanCooking.
            if (!_orders.TryGetValue(orderId, out var details)) return;
            //检查是否可以开始制作
            if (!CheckMaterialIsEnough(orderId)) return;
            //开始制作了
            var serverDataStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // The begin time becomes the current server stamp. The recipe and item index are kept,
            // and the cool end is zeroed.
            details.UpdateOrders(details.Recipe, serverDataStamp, 0, details.ItemIndex);

            //制作加速的属性
            HeroAttributeCount countSpeed = _heroModule.GetAttributeCount(NpcAttributeType.Cooking);
            // A positive cooking attribute shortens the stored Interval through GetSubTime.
            // Completion, the free-speed check and the price calculation all read this shortened
            // value.
            if (countSpeed != null && countSpeed.AttributeUp > 0)
            {
                details.Interval = countSpeed.GetSubTime(details.Interval);
            }

            // Cannot be null here, because CheckMaterialIsEnough returned false for a null list.
            var materialList = ParseOrderMaterial(orderId);
            var materialModule = HotfixApp.Instance().GetModuleManager().GetModule<MaterialModule>();
            Dictionary<int, int> subMaterials = new Dictionary<int, int>();
            //扣除食材
            foreach (var item in materialList)
            {
                // Dictionary.Add throws on a goods id that appears twice in the parsed list.
                subMaterials.Add(item.GoodsId, item.GoodsNumber);
                materialModule.SubtractionMaterial(item.GoodsId, item.GoodsNumber);
            }

            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.RefreshOrder, details);

            //  action report
            var materials = materialModule.GetAllMaterials();
            PARMakeOrder placeOrderDispatch = new PARMakeOrder()
            {
                Details = details,
                SubMaterials = subMaterials,
                Materials = materials
            };
            _playerActionReportModule.AddActionRecord(placeOrderDispatch);
        }

        /// <summary>
        /// 完成制作掉落物品，
        /// </summary>
        /// <returns>是否完成制作</returns>
        public bool CookingComplete(int orderId, bool isDirect = false, int dropTimes = 1)
        {
            // Completion needs an order with a recipe and a begin time. Placed but unstarted
            // orders are rejected.
            if (!_orders.TryGetValue(orderId, out var details)) return false;
            if (details.Recipe <= 0) return false;
            //订单还未开始制作
            if (details.BeginTime <= 0) return false;

            var goodsModule = HotfixApp.Instance().GetModuleManager().GetModule<GoodsModule>();
            // The entity at the order's ItemIndex, looked up as a goods entity. Its location is
            // where the dropped food is placed around.
            var npcEntity = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, details.ItemIndex) as GoodsEntity;
            if (npcEntity == null) return false;

            var dispatcher = GameApp.Instance().GetEventDispatcher();
            var serverDataStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Remaining time. Example: begin 1000, interval 300, now 1295 gives 5. With a
            // tolerance of 10, 5 ≤ 10, so the order may complete slightly before the exact end.
            long timer = details.BeginTime + details.Interval - serverDataStamp;
            //本地和服务器允许的误差值可以直接完成订单
            int diffValue = FunctionUtils.GetIntValue(FunctionTypeIdDef.DiffTimeExchangeCompleteOrder);
            if (timer > diffValue)
            {
                return false;
            }

            //检查背包空间是否足够 每次掉一个
            ulong goodsEntityId = 0;

            // Asks for dropTimes free cells near the entity. If there is not enough room, nothing
            // has changed yet and false is returned.
            if (!goodsModule.FindNearBySpace(npcEntity.Location, dropTimes, out var vec2Ints))
            {
                return false;
            }

            foreach (var item in vec2Ints)
            {
                // Direct delivery uses a shorter drop delay, 700 against 1100.
                int dropTime = isDirect ? 700 : 1100;
                //食物逐个掉落
                goodsEntityId = goodsModule.AddSingleGoods(details.Recipe, item, false,
                    dropTime,
                    false);
                
                // 播放掉落动画（是否直接送餐也要使用不同的动画）
                PlayDropFoodAnimation(details, item, isDirect);
                
                // 听一声扔出食物的声音
                PlaySoundById(SoundIdDef.PickOrder);
            }

            //增加活动经验值
            if (isDirect)
            {
                // Activity experience is granted only on direct delivery, once per completion,
                // however many items dropped.
                AddActivity(goodsEntityId, details.Recipe);
            }


            //告知Npc结束工作
            _npcModule.CharacterOrderRecv(details.ItemIndex);
            //下达完成订单
            dispatcher.DispatchEvent(UIEventIdDef.FinishOrder, details);
            dispatcher.DispatchEvent(UIEventIdDef.ChangeSongerData, details.ItemIndex);

            int coolTime = FunctionUtils.GetIntValue(FunctionTypeIdDef.OrderCoolTime);
            // Clearing recipe and begin time makes the cool-down the only thing blocking
            // OrderIsFree. Example: now 5000, coolTime 60 keeps the order busy until the server
            // time reaches 5060.
            details.UpdateOrders(0, 0, serverDataStamp + coolTime);
            dispatcher.DispatchEvent(UIEventIdDef.RefreshOrder, details);

            var goodsEntity = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, goodsEntityId) as GoodsEntity;
            // The completion has already been applied at this point, so a missing goods entity
            // only skips the report and still returns true.
            if (goodsEntity == null)
            {
                return true;
            }

            var goods = GoodsUtils.ExportServerDataFromGoodsEntity(goodsEntity);
            //  action report
            PARRecvOrder placeOrderDispatch = new PARRecvOrder()
            {
                Details = details,
                AddFoodItem = goods
            };
            _playerActionReportModule.AddActionRecord(placeOrderDispatch);
            return true;
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            // Free orders are filled first, then the periodic check starts, then triggers are
            // registered. Each scene entry appends a fresh set of triggers to _uts.
            CheckOrdersAndUpdateOrders();
            StartTimer();
            RegisterSceneLevelTriggers();
        }

        /// <summary>
        /// 播放掉落食物动画
        /// </summary>
        /// <param name="details">要播放掉落动画的食物</param>
        /// <param name="location">掉落后出现的坐标</param>
        /// <param name="isDirect">是否直接送到玩家餐车</param>
        public void PlayDropFoodAnimation(OrderDetails details, Vector2Int location, bool isDirect)
        {
            // The drop event takes lists, but each call sends a single recipe and location.
            var recipes = new List<int>() {details.Recipe};
            var locations = new List<Vector2Int>() {location};

            var order = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, details.ItemIndex) as GoodsEntity;

            // Without the source entity there is no start point for the animation, so nothing is
            // dispatched.
            if (order == null)
            {
                return;
            }

            // The animation length is separate from the drop delay passed to AddSingleGoods in
            // CookingComplete.
            int duration = isDirect ? 200 : 600;
            var context = new DropGoodsContext(duration, order.Location, recipes, locations);

            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.OnDropGoods, context);
        }

        public void SetCurrentSelectOrder(int orderId)
        {
            _currentSelectOrder = orderId;
        }

        public int GetCurrentSelectOrder()
        {
            return _currentSelectOrder;
        }

        /// <summary>
        /// 花费货币加速制作
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns>是否加速成功</returns>
        public bool CookingSpeed(int orderId)
        {
            if (!_orders.TryGetValue(orderId, out var details))
                return false;

            // The price comes from the remaining time and is 0 once the time has elapsed, in which
            // case the speed-up is free and succeeds.
            int payNumber = CalcSpeedPayNumber(orderId);
            //货币转换活动期间使用金币支付
            bool useGold = _activityModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            // During a currency-converter activity the diamond price is multiplied by
            // DiamondToCoinNum and paid in gold. Example: 3 diamonds becomes 3 × DiamondToCoinNum
            // gold.
            payNumber *= useGold ? ActivityModule.DiamondToCoinNum : 1;
            if (useGold && _playerModule.Gold < payNumber) return false;
            if (!useGold && _playerModule.Diamond < payNumber) return false;

            PlaySoundById(SoundIdDef.FinishOrder);
            _playerModule.SubtractionPlayerResources(useGold ? ResourceType.Gold : ResourceType.Diamond, payNumber);
            // With Interval 0, BeginTime + 0 ≤ now holds, so GetOrderState reports Complete and
            // CookingComplete's time check passes.
            details.Interval = 0;
            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.RefreshOrder, details);
            return true;
        }

        /// <summary>
        /// 剩余时间在误差范围内时免费加速
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns>是否加速成功</returns>
        public bool CookingFreeSpeed(int orderId)
        {
            if (!_orders.TryGetValue(orderId, out var details))
                return false;

            var serverDataStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Uses the same tolerance as CookingComplete. Only orders already within it are
            // finished for free.
            long subTimer = details.BeginTime + details.Interval - serverDataStamp;
            int diffValue = FunctionUtils.GetIntValue(FunctionTypeIdDef.DiffTimeExchangeCompleteOrder);
            if (subTimer > diffValue) return false;

            details.Interval = 0;
            PlaySoundById(SoundIdDef.FinishOrder);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.RefreshOrder, details);
            return true;
        }

        /// <summary>
        /// 计算加速价格
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public int CalcSpeedPayNumber(int orderId)
        {
            if (!_orders.TryGetValue(orderId, out var details))
                return 0;

            var serverDataStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            long subTimer = details.BeginTime + details.Interval - serverDataStamp;
            // Elapsed or overdue orders cost nothing. Otherwise the remaining time is converted by
            // GoodsUtils.ExchangeTimeToDiamond.
            if (subTimer <= 0) return 0;

            return GoodsUtils.ExchangeTimeToDiamond(subTimer);
        }

        /// <summary>
        /// 判断订单是否空闲
        /// </summary>
        /// <returns></returns>
        private bool OrderIsFree(int orderId)
        {
            // An unknown id is never free.
            if (!_orders.TryGetValue(orderId, out var details)) return false;

            // A recipe together with an assigned character marks a placed order. The same test is
            // used by GetAllPlaceOrderIds.
            if (details.Recipe > 0 && details.ItemIndex > 0)
            {
                return false;
            }

            var serverTimestamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Busy while the cool-down end is still ahead of the server time. Free once the server
            // time reaches it.
            if (details.CoolEndTime > serverTimestamp)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取制作食物可以收藏的物品
        /// </summary>
        /// <param name="recipeId"></param>
        /// <returns></returns>
        public List<int> GetRecipeRewardItems(int recipeId)
        {
            var orderData = _configReader.GetRecord<OrderConf_Recipe_Record>(nameof(OrderConf_Recipe_Record.Id),
                recipeId);
            if (orderData == null)
            {
                return new List<int>();
            }

            List<int> rewardList = new List<int>();
            // Exhibition holds '|'-separated ids. Each is parsed as an invariant-culture double
            // and truncated, so "12.0" gives 12. Unparseable entries are logged and skipped.
            var idArray = orderData.Exhibition.Split('|');
            foreach (var item in idArray)
            {
                if (!double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out var id))
                {
                    Logger.Error(LogTagDef.Config, "Recipe Config Error,Please Check Recipe:{0}", recipeId);
                }
                else
                {
                    rewardList.Add((int) id);
                }
            }

            return rewardList;
        }

        /// <summary>
        /// 通过订单Id 获取可以收藏的物品
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public List<int> GetRecipeRewardItemsByOrderId(int orderId)
        {
            if (!_orders.TryGetValue(orderId, out var orderDetail))
            {
                return new List<int>();
            }

            if (orderDetail.Recipe > 0)
            {
                return GetRecipeRewardItems(orderDetail.Recipe);
            }

            return new List<int>();
        }

        /// <summary>
        /// 获取订单的状态
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public OrderState GetOrderState(int orderId)
        {
            if (!_orders.TryGetValue(orderId, out var details))
            {
                return OrderState.UnKnow;
            }

            // Any order without a begin time, including free orders with no recipe, reports
            // NoStart.
            if (details.BeginTime <= 0)
            {
                return OrderState.NoStart;
            }

            var serverDataStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Complete as soon as begin + interval has been reached. This does not apply the
            // tolerance used by CookingComplete.
            if (details.BeginTime + details.Interval <= serverDataStamp)
            {
                return OrderState.Complete;
            }

            return OrderState.Making;
        }

        public List<int> GetAllPlaceOrderIds()
        {
            var placeOrderIds = new List<int>();
            foreach (var item in _orders)
            {
                // Collects only orders that have both a recipe and a character, matching the busy
                // test in OrderIsFree.
                if (item.Value.Recipe > 0 && item.Value.ItemIndex > 0)
                {
                    placeOrderIds.Add(item.Value.Id);
                }
            }

            return placeOrderIds;
        }
        public List<int> GetAllOrderIds()
        {
            var placeOrderIds = new List<int>();
            foreach (var item in _orders)
            {
                placeOrderIds.Add(item.Value.Id);
            }

            return placeOrderIds;
        }

        public bool IsCanCooking(int orderId)
        {
            // Cooking is allowed only on a placed order that has not started and whose materials
            // suffice.
            if (GetOrderState(orderId) != OrderState.NoStart)
            {
                return false;
            }

            return CheckMaterialIsEnough(orderId);
        }

        private OrderMaterial ParseStringGoods(string goodsString)
        {
            if (string.IsNullOrEmpty(goodsString)) return null;
            // Expects "id_count". A wrong part count is logged. Non-numeric parts return null
            // without a log.
            var goodsArray = goodsString.Split('_');
            if (goodsArray.Length != 2)
            {
                Logger.Error(LogTagDef.Config, "Food Recipe Config Error,Error Config:{}", goodsString);
                return null;
            }

            if (!int.TryParse(goodsArray[0], out int goodsId) ||
                !int.TryParse(goodsArray[1], out int goodsNumber))
            {
                return null;
            }
            // NeedChangeIdByCrop may substitute another goods id, so callers see the substituted
            // id rather than the config one.
            if (_goodsModule.NeedChangeIdByCrop(goodsId, out var newGoodsId))
            {
                goodsId = newGoodsId;
            }

            return new OrderMaterial(goodsId, goodsNumber);
        }

        /// <summary>
        /// Used by GetCreateRecipeIds so that a recipe already held by any order is not handed out
        /// again.
        /// </summary>
        private bool IsMaking(int recipeId)
        {
            foreach (var item in _orders)
            {
                if (item.Value.Recipe == recipeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 有没有完成的订单
        /// </summary>
        /// <returns></returns>
        public bool HasCompleteOrder()
        {
            foreach (var item in _orders)
            {
                if (GetOrderState(item.Value.Id) == OrderState.Complete)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasMakingOrder()
        {
            // Returns false as soon as any order holding a recipe could start cooking now. Only
            // when none can does it report whether some order is still in the Making state.
            foreach (var item in _orders)
            {
                if (item.Value.Recipe <= 0) continue;
                if (IsCanCooking(item.Value.Id))
                    return false;
            }
            foreach (var item in _orders)
            {
                if (GetOrderState(item.Value.Id) == OrderState.Making)
                {
                    return true;
                }
            }

            return false;
        }

        //提示订单可以制作
        public void FreeCharacterTryToPlace()
        {          
            //解锁检查
            var blockInfo = _blockingModule.GetLockState(UIDef.UiBlockType.OrderUi);
            if (!blockInfo.IsUnLocked()) return;

            // Same pass as CheckOrdersAndUpdateOrders: every free order gets a random recipe while
            // the order UI is unlocked.
            foreach (var item in _orders)
            {
                //订单是否已经可以继续制作了
                if (OrderIsFree(item.Value.Id))
                {
                    int recipeId = RandomRecipe();
                    if (recipeId > 0)
                    {
                        PlaceOrder(item.Value.Id, recipeId);
                    }
                }
            }

        }

        /// <summary>
        /// 创建新订单
        /// </summary>
        /// <returns>新增成功返回true,失败返回false</returns>
        private bool CreateNewOrder()
        {
            //计算订单变化后最大的订单数量
            int maxLimit = OrderUtils.CalcOrderLimitCount();

            // The limit comes from OrderUtils.CalcOrderLimitCount, so each call adds at most one
            // slot and never goes past that limit.
            if (_orders.Keys.Count >= maxLimit)
            {
                return false;
            }

            // Example: with 3 orders the new id is 4. If existing ids were not exactly 1..Count,
            // this id could already exist and Add would throw.
            int newOrderId = _orders.Keys.Count + 1; //订单Id是连续自增的

            //新增加订单
            var details = new OrderDetails(newOrderId);
            _orders.Add(newOrderId, details);

            Logger.Warning(LogTagDef.View, "新增订单上限,当前订单数量为：{0}", _orders.Keys.Count);
            return true;
        }

        /// <summary>
        /// 合成餐車後刷新订单
        /// </summary>
        public void OnMergeCharacter()
        {
            //根据每条训练解锁的厨师加成计算
            int cookingLevelAddOrderLimitCount = OrderUtils.CalcCookingLevelAddLimitCount();
            int orderMaxLimit = OrderUtils.CalcDefaultOrderLimitCount();
            // Subtracts the slots granted by cooking level to get the count owed to the default
            // limit. Example: 5 orders, 2 from cooking, default limit 4: 3 < 4, so one order is
            // created.
            int oldLimitCount = _orders.Keys.Count - cookingLevelAddOrderLimitCount;

            if (orderMaxLimit <= oldLimitCount)
            {
                return;
            }

            // Placement runs right after, so the new slot can be filled immediately.
            CreateNewOrder();
            CheckOrdersAndUpdateOrders();
        }

        /// <summary>
        /// 厨艺等级变化，同步订单界面
        /// </summary>
        /// <param name="npcAttributeType"></param>
        /// <param name="newLevel"></param>
        public void OnCookingLevelUp(NpcPropertyType npcAttributeType, int newLevel)
        {
            if (npcAttributeType != NpcPropertyType.Cooking)
            {
                return;
            }

            int addTime = 0;
            var levelConfig = OrderUtils.GetAttributeLevelConfig(NpcPropertyType.Cooking, newLevel);
            // Each of the three attribute slots adds UP/1000 new orders when it names Cooking,
            // using integer division. Example: UP1 2000 and UP2 500 give 2 + 0 = 2.
            if (levelConfig.Attribute1 != 0 && levelConfig.Attribute1 == (int) NpcPropertyType.Cooking)
            {
                addTime += levelConfig.UP1 / 1000;
            }

            if (levelConfig.Attribute2 != 0 && levelConfig.Attribute2 == (int) NpcPropertyType.Cooking)
            {
                addTime += levelConfig.UP2 / 1000;
            }

            if (levelConfig.Attribute3 != 0 && levelConfig.Attribute3 == (int) NpcPropertyType.Cooking)
            {
                addTime += levelConfig.UP3 / 1000;
            }

            // Each CreateNewOrder call is still capped by the order limit, so later iterations may
            // add nothing.
            for (int i = 0; i < addTime; i++)
            {
                //成功则更新Ui数据
                CreateNewOrder();
            }

            CheckOrdersAndUpdateOrders();
        }

        /// <summary>
        /// 随机食谱
        /// </summary>
        /// <returns></returns>
        private int RandomRecipe()
        {
            var normalRecipe = GetCreateRecipeIds(RecipeType.Normal);

            var advanceRecipe = GetCreateRecipeIds(RecipeType.Advance);

            // When one type has no candidates, the other is used without a weighted draw. If both
            // are empty, the call yields 0.
            if (advanceRecipe.Count <= 0)
            {
                return RandomRecipeInRange(normalRecipe);
            }

            if (normalRecipe.Count <= 0)
            {
                return RandomRecipeInRange(advanceRecipe);
            }

            // The weighted draw decides the type only when both lists have candidates.
            var recipeType = RandomWeightMakeSureRecipeType();

            if (recipeType != RecipeType.Advance)
            {
                return RandomRecipeInRange(normalRecipe);
            }

            return RandomRecipeInRange(advanceRecipe);
        }

        private int RandomRecipeInRange(List<int> ids)
        {
            if (ids.Count <= 0)
            {
                return 0;
            }

            // Recipes appear once per probability point, so the pick is weighted. Example:
            // [A,A,A,B] picks A three times as often as B.
            var rand = RandomUtils.Range(0, ids.Count);
            Logger.Info(LogTagDef.View, "随机食谱ID,下标{0},总食谱数量：{1},确定食谱Id：{2}", rand, ids.Count, ids[rand]);
            return ids[rand];
        }

        private List<int> GetCreateRecipeIds(RecipeType recipeType)
        {
            List<int> recipeIds = new List<int>();
            // Visits recipe records whose Typs field equals the requested type.
            _configReader.TraverseRecords<OrderConf_Recipe_Record>(nameof(OrderConf_Recipe_Record.Typs), (int) recipeType,
                (s) =>
                {
                    // A recipe qualifies only if it is unlocked, all its materials pass the album
                    // check and no order currently holds it.
                    if (!OrderUtils.RecipeIsUnLocked(s.Id))
                        return;
                    if (!IsObtainOrderMaterial(s.Id))
                        return;
                    if (IsMaking(s.Id))
                        return;
                    // A Probability of 0 or less adds nothing, which removes the recipe from the
                    // draw.
                    for (int i = 0; i < s.Probability; i++)
                    {
                        recipeIds.Add(s.Id);
                    }
                });
            return recipeIds;
        }

        private bool IsObtainOrderMaterial(int recipeId)
        {
            var materialConfig = OrderUtils.GetRecipeMaterials(recipeId);
            // A recipe with no material string never qualifies.
            if (string.IsNullOrEmpty(materialConfig)) return false;
            var goodsArray = materialConfig.Split('|');
            PhotoAlbumModule module = GetModule<PhotoAlbumModule>();
            foreach (var item in goodsArray)
            {
                var goods = ParseStringGoods(item);

                if (goods != null)
                {
                    var stateValue = module.TryGetState(goods.GoodsId);
                    // A material whose album state is -1 or Recommend blocks the recipe. Entries
                    // that fail to parse are ignored.
                    if (stateValue==-1 || stateValue == (int) PhotoAlbumState.Recommend)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 根据普通值、进阶值和厨师的进阶加成，按权重随机决定食谱类型
        /// </summary>
        /// <returns></returns>
        private RecipeType RandomWeightMakeSureRecipeType()
        {
            //进阶食谱概率 (进阶值+进阶厨师加成/1000)/（进阶值+进阶厨师加成+普通值）
            var normalValue = FunctionUtils.GetIntValue(FunctionTypeIdDef.OrderRecipeNormalValue);
            var advanceValue = FunctionUtils.GetIntValue(FunctionTypeIdDef.OrderRecipeAdvanceValue);
            // The advance bonus is AttributeUp/1000 of advanceValue, truncated. Example:
            // advanceValue 30 and AttributeUp 500 give 15.
            int advanceAdd = (int) (_heroModule.GetAttributeCount(NpcAttributeType.PremiumCooking).AttributeUp / 1000f *
                                    advanceValue);
            int randomRange = normalValue + advanceValue + advanceAdd;
            int res = RandomUtils.RangeContainsBoundary(0, randomRange);
            // Continuing the example with normalValue 70: the range is 115, a draw below 45 picks
            // Advance and anything else picks Normal.
            if (res >= (advanceValue + advanceAdd))
            {
                return RecipeType.Normal;
            }

            return RecipeType.Advance;
        }


// --------------------------------------------------------------------功能解锁的特殊食谱 普通和进阶------------

        private void RegisterSceneLevelTriggers()
        {
            var utm = GetModule<UniversalTriggerModule>();
            // 本关卡内所有等级变化会解锁食谱的特殊处理
            var list = OrderUtils.ParseAllLevelChangedAddNewRecipes(RecipeConditionType.SceneLevel);
            foreach (var el in list)
            {
                _uts.Add(utm.AddTrigger(TriggerTypeDef.SceneLevelUp,
                    new UTASceneLevelUp(1, el.Condition),
                    new UTHCreateNonOverlayableTopView<RecipeUnLockDialog>(true, TriggerPriorityDef.ShowNewOrder)));
            }

            list = OrderUtils.ParseAllLevelChangedAddNewRecipes(RecipeConditionType.CookingLevel);
            foreach (var el in list)
            {
                // The same unlock dialog is registered for each cooking-level threshold.
                _uts.Add(utm.AddTrigger(TriggerTypeDef.CookingLevelUp,
                    new UTAHeroAttributePropertyLevelUp(AttributeDef.AttributeId.Cook, el.Condition),
                    new UTHCreateNonOverlayableTopView<RecipeUnLockDialog>(true, TriggerPriorityDef.ShowNewOrder)));
            }

            // Finishing a main task reruns order placement, since new recipes may have become
            // available.
            _uts.Add(utm.AddTrigger(TriggerTypeDef.FinishMainTask, UniversalTriggerArgs.Empty, _ =>
            {
                CheckOrdersAndUpdateOrders();
            }));
        }
        
        /// <summary>
        /// Holds every trigger added by RegisterSceneLevelTriggers so UnregisterPopupTriggers can
        /// remove them.
        /// </summary>
        private readonly List<IUniversalTrigger> _uts = new List<IUniversalTrigger>();
        private void UnregisterPopupTriggers()
        {
            var utm = GetModule<UniversalTriggerModule>();
            foreach (var el in _uts)
            {
                utm.RemoveTrigger(el);
            }
            // Clearing the list prevents triggers that are already removed from being removed
            // again later.
            _uts.Clear();
        }

        /// <summary>
        /// 岛屿等级发生变化
        /// 查找是否解锁新订单，不随机解锁订单
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="oldLevel"></param>
        /// <param name="newLevel"></param>
        public void OnMainIsLandLevelChanged(int sceneId, int oldLevel, int newLevel)
        {
            if (sceneId != 1) return;
            // Only the main scene's level matters. The UI is notified only when the level step
            // unlocked at least one recipe.
            var ids = OrderUtils.ParseLevelChangedAddNewRecipes(RecipeConditionType.SceneLevel, oldLevel, newLevel);
            if (ids.Count <= 0) return;
            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.RefreshRecipeUnLock, ids);
        }

        /// <summary>
        /// 厨艺等级变化
        /// </summary>
        /// <param name="npcAttributeType"></param>
        /// <param name="oldLevel"></param>
        /// <param name="newLevel"></param>
        public void OnCookingLevelChanged(NpcPropertyType npcAttributeType, int oldLevel, int newLevel)
        {
            if (npcAttributeType != NpcPropertyType.Cooking)
            {
                return;
            }

            // Only cooking-level changes are considered. An empty range of newly unlocked recipes
            // sends no event.
            var ids = OrderUtils.ParseLevelChangedAddNewRecipes(RecipeConditionType.CookingLevel, oldLevel, newLevel);
            if (ids.Count <= 0) return;
            GameApp.Instance().GetEventDispatcher().DispatchEvent(UIEventIdDef.RefreshRecipeUnLock, ids);
        }

        private void StartTimer()
        {
            // Cancelling first keeps a single live timer when the scene is entered again.
            _timer?.Cancel();
            // Registers CheckOrdersAndUpdateOrders on a 5-second timer.
            _timer = Timer.Register(5f, CheckOrdersAndUpdateOrders);
        }

        private void StopTimer()
        {
            _timer?.Cancel();
            _timer = null;
        }

        private void AddActivity(ulong entityId, int id)
        {
            // The recipe id is looked up as a goods config, and its Activevalue is the amount
            // granted.
            var item = GoodsUtils.GetGoodsConfig(id);
            // 活动
            var context = new ResourceAddEventContext((int) UiBlockingDef.UiBlockType.OrderUi);
            // The reward is tied to the dropped goods entity and tagged with the order UI block
            // type for display.
            context.ResourceAddContexts.Add(new ResourceAddContext(entityId,
                new List<ResourcesContext>()
                {
                    new ResourcesContext(ResourceType.Activity, item.Activevalue),
                }));

            _activityModule.AddActivity(ActivityType.Order,
                item.Activevalue,
                context);
        }

        /// <summary>
        /// 快速送餐添加活动
        /// </summary>
        /// <param name="value"></param>
        public void AddActivity(int value,Vector3 position)
        {
            // Used for quick delivery. The effect plays at a world position instead of being tied
            // to a goods entity, and is sent through the UIPlayEffect event.
            var context = new UIPlayEffectEventContext(position,(int) UiBlockingDef.UiBlockType.OrderUi);
            context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Activity, value));
            _activityModule.AddActivity(ActivityType.Order, value, global::Game.Constant.EventIdDef.UIPlayEffect, context);
        }
    }
}
