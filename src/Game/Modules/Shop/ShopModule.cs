/*
 * Runs a shop for each scene. InitShopInfo turns every shop config record into one ShopItemObj and
 * indexes it both by scene and page (MainShopDic) and by scene and shop id (MainShopItemDic); both
 * point to the same objects, so state changed through one shows in the other. On a scene's first
 * load, server buy counts, rolled rewards and the last refresh time are applied. After the scene
 * is entered, a repeating one-second timer refreshes each loaded scene's shop once its refresh
 * period has passed. CheckUnlock rebuilds the visible pages from area and photo-album states,
 * Purchase charges the player, reports the action and grows a reward bubble, and guide-group
 * triggers switch configured items between free and paid.
 */
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Game.Network;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Travel;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.HandbookConf;
using XlsxConvert.Auto.ShopConf;

namespace Hotfix.Game.Modules.Shop
{
    public class ShopModule : ModuleBase
    {
        /// <summary>
        /// Filled only by InitShopInfo, from records with a positive Guide; these shop items stay
        /// free until their guide group completes.
        /// </summary>
        private readonly Dictionary<int, int> _oneTimeFreeDic = new Dictionary<int, int>();   //<shopId, guideGroupId>
        /// <summary>
        /// Scenes whose shop data arrived through OnLoadScene. OnTick refreshes only these, and
        /// each one needs an entry in LastRefreshTimeDic.
        /// </summary>
        private readonly List<int> _sceneIds = new List<int>();
        #region Module
        private AreaModule _areaModule;
        private SceneModule _sceneModule;
        private GuideModule _guideModule;
        private PlayerModule _playerModule;
        private BubbleModule _bubbleModule;
        private PhotoAlbumModule _photoAlbumModule;
        private UniversalTriggerModule _triggerModule;
        private EventLogModule _eventLogModule;
        private PlayerActionReportModule _playerActionReportModule;
        private TravelModule _travelModule;
        #endregion
        
        public readonly Dictionary<int, Dictionary<ShopType, List<ShopItemObj>>> MainShopDic = new Dictionary<int, Dictionary<ShopType, List<ShopItemObj>>>();     // <sceneId, <pageName, list<shopItem>>>
        public readonly Dictionary<int, Dictionary<int, ShopItemObj>> MainShopItemDic = new Dictionary<int, Dictionary<int, ShopItemObj>>();                  // <sceneId, <shopId, shopItem>>
        public readonly Dictionary<int, long> LastRefreshTimeDic = new Dictionary<int, long>();   // <sceneId, time>
        private readonly List<IUniversalTrigger> _triggers = new List<IUniversalTrigger>();
        private readonly Dictionary<int, string> _albumTitleDic = new Dictionary<int, string>();      // <goodsId, albumName>
        private readonly INetworkManager _network = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager();
        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        private readonly IEventDispatcher _dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
        /// <summary>
        /// Next refresh moment of the current scene: its last refresh time plus the period returned
        /// by FunctionUtils.GetIntValue(23).
        /// </summary>
        public long EndRefreshTime => _endRefreshTime;
        public int RefreshCost;
        private Timer _timer;
        private long _endRefreshTime;
        /// <summary>
        /// Starts from the server flag at EnterGame; while it is set, GetFreeGiftNum reports a free
        /// gift for the second scene.
        /// </summary>
        private bool _hasViceIslandRedPoint;
        /// <summary>
        /// Gold gained per diamond when buying by exchange; the divisor in TransDiamondToCoin.
        /// </summary>
        public int DtoCNum;
        
        //refreshVowel
        private ulong _bubbleIndex;
        /// <summary>
        /// Goods ids gathered over successive purchases and sent whole to the bubble each time;
        /// _bubbleIndex is that bubble's id and is 0 while none exists. ResetPurchase clears both.
        /// </summary>
        private readonly List<int> _curBubbleList = new List<int>();
        /// <summary>
        /// False until the first non-free purchase after ResetPurchase; decides whether Purchase
        /// creates a bubble or updates the existing one.
        /// </summary>
        private bool _hasPurchase;

        protected override void OnActivate()
        {
            base.OnActivate();
            _areaModule = GetModule<AreaModule>();
            _sceneModule = GetModule<SceneModule>();
            _guideModule = GetModule<GuideModule>();
            _playerModule = GetModule<PlayerModule>();
            _bubbleModule = GetModule<BubbleModule>();
            _eventLogModule = GetModule<EventLogModule>();
            _photoAlbumModule = GetModule<PhotoAlbumModule>();
            _triggerModule = GetModule<UniversalTriggerModule>();
            _playerActionReportModule = GetModule<PlayerActionReportModule>();
            _travelModule = GetModule<TravelModule>();

            RefreshCost = FunctionUtils.GetIntValue(24);
            DtoCNum = FunctionUtils.GetIntValue(27);
  
            InitShopInfo();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Stops the repeating refresh timer; only ReStartTimer creates it again.
            _timer?.Cancel();
        }

        private void InitShopInfo()
        {
            // Each record becomes one ShopItemObj stored in both dictionaries. A repeated Id
            // within a scene, or a repeated Id that has a Guide, makes Dictionary.Add throw.
            _reader.TraverseAllRecord<ShopConf_Shop_Record>(record =>
            {
                var shopId = record.Id;
                var sceneId = record.Scene;
                var shopItem = new ShopItemObj(record);

                if (!MainShopDic.TryGetValue(sceneId, out var itemDic))
                {
                    itemDic = new Dictionary<ShopType, List<ShopItemObj>>();
                    MainShopDic.Add(sceneId, itemDic);
                }

                if (!MainShopItemDic.TryGetValue(sceneId, out var dic))
                {
                    dic = new Dictionary<int, ShopItemObj>();
                    MainShopItemDic.Add(sceneId, dic);
                }

                // A page key exists only if at least one record uses that page. CheckUnlock and
                // RefreshAll rely on this when they index an item's page directly.
                if (!itemDic.TryGetValue(shopItem.ShopPageType, out var list))
                {
                    list = new List<ShopItemObj>();
                    itemDic.Add(shopItem.ShopPageType, list);
                }
                
                list.Add(shopItem);
                dic.Add(shopId, shopItem);

                if (record.Guide > 0)
                {
                    _oneTimeFreeDic.Add(shopId, record.Guide);
                }
            });
        }

        private void RemoveAllShopDic(int sceneId)
        {
            // Empties each page list but keeps the page keys and leaves MainShopItemDic intact, so
            // the items can be added back.
            if (!MainShopDic.TryGetValue(sceneId, out var itemDic))
            {
                return;
            }

            foreach (var itemDicPair in itemDic)
            {
                itemDicPair.Value.Clear();
            }
        }

        [Event(EventIdDef.EnterGame)]
        public void OnEnterGame(IEvent e)
        {
            var evt = e.GetContext() as EnterGameContext;
            _hasViceIslandRedPoint = evt.Data.HasViceShopRedPoint;
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var evt = e.GetContext() as LoadSceneContext;
            // Only the first load of a scene applies server data, so a reload does not overwrite
            // local buy counts.
            if (!evt.FirstLoad)
            {
                return;
            }

            var sceneId = evt.Data.SceneId;
            var data = evt.Data.ShopData;
            
            if (!_sceneIds.Contains(sceneId))
            {
                _sceneIds.Add(sceneId);
            }

            SetPurchaseTimes(sceneId, data);
            // Must be stored before AfterEnterScene, whose handler indexes LastRefreshTimeDic
            // directly.
            LastRefreshTimeDic[sceneId] = data.LastRefreshTime;
            // Registers the guide triggers again on each first scene load; AddTrigger drops the
            // old ones first.
            AddTrigger();
        }
        
        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            if (!(e.GetContext() is int sceneId))
            {
                return;
            }

            // When another scene is entered, the flag survives only if travel to the second scene
            // is unlocked; entering the second scene clears it.
            if (_hasViceIslandRedPoint)
            {
                if (sceneId != SceneConstDef.SceneId_Second)
                {
                    var sceneConf = _travelModule.GetSceneConfig(SceneConstDef.SceneId_Second);
                    _hasViceIslandRedPoint = _travelModule.IsTravelUnlock(sceneConf.Type, sceneConf.Condition);
                }
                else
                {
                    _hasViceIslandRedPoint = false;
                }
            }

            // Throws KeyNotFoundException if OnLoadScene never stored this scene's time, so the
            // LoadScenePriority40 handling must run first.
            var lastUpdateTime = LastRefreshTimeDic[sceneId];
            _endRefreshTime = lastUpdateTime + FunctionUtils.GetIntValue(23);
            ReStartTimer();
            // CheckUnlock is skipped when the stored time changed after it was read, because a
            // refresh of the current scene through RefreshShop already calls CheckUnlock.
            if (LastRefreshTimeDic[sceneId] == lastUpdateTime)
            {
                CheckUnlock(sceneId);
            }
        }

        [Event(EventIdDef.GoodsCropChange)]
        public void OnCropChange(IEvent e)
        {
            var crop = e.GetContext() as Dictionary<int, int>;
            if (crop == null || crop.Count == 0)
            {
                return;
            }

            // Only the first scene's Material page is remapped; crop maps an old reward goods id
            // to its replacement.
            if (!MainShopDic.TryGetValue(SceneConstDef.SceneId_First, out var mainDic))
            {
                return;
            }

            if (!mainDic.TryGetValue(ShopType.Material, out var list))
            {
                return;
            }

            foreach (var shopItem in list)
            {
                if (crop.TryGetValue(shopItem.RewardItem, out var targetId))
                {
                    shopItem.RewardItem = targetId;
                    shopItem.ResetInfo(true);
                }
            }
        }

        private void SetPurchaseTimes(int sceneId, ShopData shopData)
        {
            if (!MainShopItemDic.TryGetValue(sceneId, out var mainDic))
            {
                return;
            }

            foreach (var dataPair in shopData.ShopBuyData)
            {
                if (mainDic.TryGetValue(dataPair.Key, out var item))
                {
                    item.BuyTimes = dataPair.Value;
                    // LeftNum is read after BuyTimes is applied, and an item with nothing left is
                    // marked NumLocked.
                    if (item.LeftNum == 0)
                    {
                        item.StateType = ShopItemStateType.NumLocked;
                    }
                }
            }
            
            // RandItems holds server-chosen rewards for refresh items and replaces the config
            // reward.
            foreach (var dataPair in shopData.RandItems)
            {
                var id = dataPair.Key;
                if (mainDic.TryGetValue(id, out var item))
                {
                    item.RewardItem = dataPair.Value;
                    item.ResetInfo(true);
                }
            }
        }

        /// <summary>
        /// Moving the last refresh time back brings the next refresh closer. Example: last 1000,
        /// period 3600 and seconds 600 give last 400 and end 4000.
        /// </summary>
        public void RefreshAddSpeed(int seconds)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!LastRefreshTimeDic.TryGetValue(sceneId, out var lastTime))
            {
                return;
            }

            var newTime = lastTime - seconds;
            LastRefreshTimeDic[sceneId] = newTime;
            _endRefreshTime = LastRefreshTimeDic[sceneId] + FunctionUtils.GetIntValue(23);
        }

        private void ReStartTimer()
        {
            _timer?.Cancel();
            // Repeating one-second timer; cancelling first keeps only one timer alive.
            _timer = Timer.Register(1, OnTick, null, true);
        }

        /// <summary>
        /// For each loaded scene past its refresh end, snaps the last refresh time to the latest
        /// period boundary not after now and refreshes once, however many periods were missed.
        /// Example: stamp 10000, last 2000, period 3600 give end 5600 and (10000-5600)%3600 = 800,
        /// so the new last is 9200 and the next end 12800.
        /// </summary>
        private void OnTick()
        {
            var stamp = _network.GetGameServerStamp();
            var currentSceneId = _sceneModule.CurrentSceneId;
            var refreshCD = FunctionUtils.GetIntValue(23);
            foreach (var sceneId in _sceneIds)
            {
                var endRefreshTime = LastRefreshTimeDic[sceneId] + refreshCD;
                if (stamp >= endRefreshTime)
                {
                    var refreshTime = stamp - (stamp - endRefreshTime) % refreshCD;
                    // _endRefreshTime follows only the current scene's schedule.
                    if (_sceneModule.CurrentSceneId == sceneId)
                    {
                        _endRefreshTime = refreshTime + refreshCD;
                    }
                    LastRefreshTimeDic[sceneId] = refreshTime;
                    RefreshShop(false, sceneId);
                    
                    if (sceneId == currentSceneId)
                    {
                        _dispatcher.DispatchEvent((int) EventIdDef.RedPoint_CheckShop);
                    }
                }
            }
        }

        public int GetFreeGiftNum(int sceneId, ShopType type)
        {
            // Works as a flag, not a count: returns 1 when the vice-island red point is pending
            // for the second scene or any Normal free gift is on the page, otherwise 0.
            if (sceneId == SceneConstDef.SceneId_Second && _hasViceIslandRedPoint)
            {
                return 1;
            }

            if (!MainShopDic.TryGetValue(sceneId, out var mainDic) ||
                !mainDic.TryGetValue(type, out var list))
                return 0;

            foreach (var shopItem in list)
            {
                if (shopItem.CommodityType == ShopItemType.FreeGift &&
                    shopItem.StateType == ShopItemStateType.Normal)
                    return 1;
            }

            return 0;
        }

        public bool CouldRefresh()
        {
            return _playerModule.Diamond >= RefreshCost;
        }

        /// <summary>
        /// Gold and diamonds come from the player and tickets from the current scene; any other
        /// type, including None from an unmapped cost type, returns false.
        /// </summary>
        public bool CouldBuy(ResourceType costType, int costNum)
        {
            if (costType == ResourceType.Gold)
            {
                return _playerModule.Gold >= costNum;
            }

            if (costType == ResourceType.Diamond)
            {
                return _playerModule.Diamond >= costNum;
            }
            
            if (costType == ResourceType.TicketLow)
            {
                return _sceneModule.CurrentTicketLow >= costNum;
            }
            
            if (costType == ResourceType.TicketMiddle)
            {
                return _sceneModule.CurrentTicketMiddle >= costNum;
            }
            
            if (costType == ResourceType.TicketHigh)
            {
                return _sceneModule.CurrentTicketHigh >= costNum;
            }

            return false;
        }

        public int TransDiamondToCoin(int costNum)
        {
            // Ceiling division of the gold shortfall by DtoCNum. Example: cost 250, gold 100 and
            // DtoCNum 10 give 149/10+1 = 15 diamonds, which is 150 gold.
            return (costNum - _playerModule.Gold - 1) / DtoCNum + 1;
        }

        /// <summary>
        /// sceneId -1 means the current scene. A paid refresh charges RefreshCost diamonds and
        /// restarts the cycle at server time; a timed refresh reports the time OnTick already
        /// stored.
        /// </summary>
        public void RefreshShop(bool isPay, int sceneId = -1)
        {
            var curScene = _sceneModule.CurrentSceneId;
            var refreshScene = sceneId == -1 ? curScene : sceneId;
            RefreshAll(refreshScene, refreshScene == curScene);
            
            var record = new PARShopRefresh
            {
                ShopRefreshTime = isPay ? _network.GetGameServerStamp() : LastRefreshTimeDic[refreshScene],
                IsPay = isPay
            };
            if (isPay)
            {
                var resource = new ResourceChangeInAction();
                resource.SubResources.Add((int) ResourceType.Diamond, RefreshCost);
                _playerModule.SubtractionPlayerResources(ResourceType.Diamond, RefreshCost);
                record.ResourceChange = resource;
                LastRefreshTimeDic[refreshScene] = record.ShopRefreshTime;
            }
            _playerActionReportModule.AddActionRecord(record);
            
            // Only the current scene has its pages rebuilt and its end time recomputed. Other
            // scenes get their counts reset by RefreshAll, and their pages are rebuilt when
            // CheckUnlock next runs for them.
            if (refreshScene == curScene)
            {
                _endRefreshTime = LastRefreshTimeDic[refreshScene] + FunctionUtils.GetIntValue(23);
                CheckUnlock(refreshScene);
            }
            _dispatcher.DispatchEvent((int) EventIdDef.UpdateShopPanel);
        }

        /// <summary>
        /// Resets every item's buy count and state, with Hide staying Hide. With isResetShopDic,
        /// the pages are refilled and refresh items get a new random reward; an item with no
        /// candidate keeps a RewardItem of 0 or less and is left off its page.
        /// </summary>
        private void RefreshAll(int sceneId, bool isResetShopDic)
        {
            if (isResetShopDic)
            {
                RemoveAllShopDic(sceneId);
            }
            
            foreach (var item in MainShopItemDic[sceneId].Values)
            {
                item.BuyTimes = 0;
                item.StateType = item.StateType == ShopItemStateType.Hide
                    ? ShopItemStateType.Hide
                    : ShopItemStateType.Normal;    //CheckUnlock()会更新状态
                
                //重置数据
                if (isResetShopDic)
                {
                    if (item.StateType == ShopItemStateType.Hide)
                    {
                        MainShopDic[sceneId][item.ShopPageType].Add(item);
                    }
                    else
                    {
                        if (item.Refresh > 0)
                        {
                            var itemId = RandomGoodsId(item.Refresh);
                            item.RewardItem = itemId;
                            if (itemId <= 0)
                            {
                                continue;
                            }

                            item.ResetInfo(true);
                            item.Desc = GetPhotoAlbumTitle(item.Refresh, itemId);
                        }

                        MainShopDic[sceneId][item.ShopPageType].Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are the third goods id of each open photo of albumType. Ids whose album state
        /// is -1 or 2 are dropped, and one survivor is picked uniformly; 0 means there was no
        /// candidate.
        /// </summary>
        private int RandomGoodsId(int albumType)
        {
            var openTabInfo = _photoAlbumModule.GetOpenTabInfo();
            var waitingRandomList = new List<int>();    //[openPhotoId]
            if (!openTabInfo.TryGetValue(albumType, out var openList))
            {
                return 0;
            }
            foreach (var openPhotoId in openList)
            {
                var handbookList = _photoAlbumModule.GetGoodsList(openPhotoId);
                // Photos with fewer than three goods add nothing.
                if (handbookList != null && handbookList.Count > 2)
                {
                    waitingRandomList.Add(handbookList[2]);
                }
            }

            for (var index = 0; index < waitingRandomList.Count; index++)
            {     
                var goodsState = _photoAlbumModule.TryGetState(waitingRandomList[index]);
                if (goodsState == -1 || //can't find goodsId or can't get
                    goodsState == 2)    //locked in page
                {
                    waitingRandomList.RemoveAt(index);
                    // Stepping back keeps the element that shifted into this index from being
                    // skipped.
                    index--;
                }
            }

            if (waitingRandomList.Count <= 0)
            {
                return 0;
            }
            
            // UnityEngine.Random.Range with ints excludes the upper bound, so every index can be
            // picked and none falls outside the list.
            return waitingRandomList[Random.Range(0, waitingRandomList.Count)];
        }

        private string GetPhotoAlbumTitle(int albumType, int goodsId)
        {
            // Only titles that were found are cached, so a missing title is searched again on the
            // next call.
            if (_albumTitleDic.TryGetValue(goodsId, out var title))
            {
                return title;
            }
            
            var openTabInfo = _photoAlbumModule.GetOpenTabInfo();
            if (openTabInfo.TryGetValue(albumType, out var openList))
            {
                foreach (var openPhotoId in openList)
                {
                    var handbookList = _photoAlbumModule.GetGoodsList(openPhotoId);
                    if (handbookList != null && handbookList.Contains(goodsId))
                    {
                        var record = _photoAlbumModule.GetHandBookInfo(openPhotoId);
                        _albumTitleDic.Add(goodsId, record.Name);
                        return record.Name;
                    }
                }
            }
            
            Debug.LogWarning($"ShopModule cannot find PhotoAlbumTitle! GoodsId is {goodsId}");
            // Returns an empty title when none is found; callers store it in Desc as it is.
            return "";
        }

        public void Purchase(int shopId, Vector3 bubblePos, EventIdDef waitEvent, bool isExchange = false)
        {
            var currentSceneId = _sceneModule.CurrentSceneId;
            // Indexes directly, so shopId must belong to the current scene.
            var item = MainShopItemDic[currentSceneId][shopId];
            // Paid items need at least one remaining; free gifts skip the count check.
            if (item.CommodityType != ShopItemType.FreeGift && item.LeftNum - 1 < 0)
            {
                return;
            }

            var prevState = item.StateType;
            // BuyTimes is raised before payment, and if payment fails it is restored together with
            // prevState, leaving the item as it was.
            item.BuyTimes++;
            if (item.LeftNum == 0)
            {
                item.StateType = ShopItemStateType.NumLocked;
            }

            var record = new PARShopPurchase
            {
                ShopId = shopId,
                BuyTimes = item.BuyTimes,
            };
            var reward = new RewardInAction
            {
                Resource = new ResourceChangeInAction()
            };
            if (isExchange)
            {
                // Exchange pays the whole price in gold after buying the shortfall with diamonds.
                var sCost = TransDiamondToCoin(item.CostNum);
                var coinGet = sCost * DtoCNum;
                reward.Resource.SubResources.Add((int) ResourceType.Diamond, sCost);
                reward.Resource.AddResources.Add((int) ResourceType.Gold, coinGet);
                // The net gold change is coinGet minus the price. With the numbers in
                // TransDiamondToCoin, 150 - 250 = -100, which is the player's previous gold.
                if (coinGet - item.CostNum != 0)
                {
                    _playerModule.AddPlayerResources(ResourceType.Gold, coinGet - item.CostNum, 1000);
                }
                _playerModule.SubtractionPlayerResources(ResourceType.Diamond, sCost);
            }
            else
            {
                var costType = GetResourceTypeByShopCostType(item.CostType);
                var costValue = item.CostNum;
                reward.Resource.SubResources.Add((int) costType, costValue);
                if (costType == ResourceType.TicketLow ||
                    costType == ResourceType.TicketMiddle ||
                    costType == ResourceType.TicketHigh)
                {
                    // Tickets are deducted from the scene and other currencies from the player; a
                    // false return triggers the rollback.
                    if (!_sceneModule.SubtractionResources(costType, costValue))
                    {
                        item.BuyTimes--;
                        item.StateType = prevState;
                        return;
                    }
                }
                else if (!_playerModule.SubtractionPlayerResources(costType, costValue))
                {
                    item.BuyTimes--;
                    item.StateType = prevState;
                    return;
                }
            }
            
            if (item.CommodityType == ShopItemType.FreeGift)
            {
                // A free gift pays out GetNumOnce gold instead of adding to the bubble.
                var giftGain = item.GetNumOnce;
                reward.Resource.AddResources.Add((int) ResourceType.Gold, giftGain);
                _playerModule.AddPlayerResources(ResourceType.Gold, giftGain, 1000);
            }
            
            if (item.CommodityType != ShopItemType.FreeGift)
            {
                // The bubble list grows with every purchase until ResetPurchase, so later
                // purchases resend the whole list to the same bubble.
                CreatBubbleContent(shopId);
                if (_hasPurchase)
                {
                    _bubbleModule.ResetBubbleData(_bubbleIndex, _curBubbleList);
                }
                else
                {
                    _hasPurchase = true;
                    _bubbleIndex = _bubbleModule.CreateBubbleToUI(
                        _curBubbleList,
                        bubblePos,
                        (int) waitEvent);
                }

                // The report carries the bubble index and every accumulated id, with the position
                // sent as zero.
                var bubble = new Clientproto.Bubble {Index = _bubbleIndex};
                bubble.Ids.AddRange(_curBubbleList);
                bubble.PosX = 0;
                bubble.PosY = 0;
                bubble.PosZ = 0;
                reward.Bubble = bubble;
            }
            record.Reward = reward;
            _playerActionReportModule.AddActionRecord(record);
            _eventLogModule.LogShopping(shopId, item.ShopPageType.ToString(),
                item.CostType.ToString(), item.CostNum);
            _dispatcher.DispatchEvent((int) EventIdDef.UpdateShopPanel);
            _dispatcher.DispatchEvent((int) EventIdDef.UpdateShopItemPanel, item.ShopId);
        }

        private void CreatBubbleContent(int shopId)
        {
            var curSceneId = _sceneModule.CurrentSceneId;
            var item = MainShopItemDic[curSceneId][shopId];
            // Adds RewardItem GetNumOnce times; for example, GetNumOnce 3 with reward 501 appends
            // 501 three times.
            for (var i = 0; i < item.GetNumOnce; i++)
            {
                _curBubbleList.Add(item.RewardItem);
            }
        }

        public void BubbleToScene()
        {
            // Index 0 means no bubble has been created since the last ResetPurchase.
            if (_bubbleIndex == 0)
            {
                return;
            }

            _bubbleModule.MoveBubbleToScene(_bubbleIndex);
        }

        #region refreshVowel

        /// <summary>
        /// Clears the bubble state, so the next non-free purchase creates a new bubble instead of
        /// updating the old one.
        /// </summary>
        public void ResetPurchase()
        {
            _hasPurchase = false;
            _bubbleIndex = 0;
            _curBubbleList.Clear();
        }

        #endregion

        /// <summary>
        /// Rebuilds a scene's visible pages from scratch (-1 means the current scene). Item states
        /// follow area and album state, refresh items without a reward get one, and hidden items
        /// appear once their Hide goods reach album state 2. Each page is then sorted and the
        /// one-time-free items are re-evaluated.
        /// </summary>
        public void CheckUnlock(int sceneId = -1)
        {
            var mainScene = sceneId == -1 ? _sceneModule.CurrentSceneId : sceneId;

            if (!MainShopItemDic.TryGetValue(mainScene, out var mainDic))
            {
                return;
            }

            RemoveAllShopDic(mainScene);

            var item = MainShopDic[mainScene];
            foreach (var shopItem in mainDic.Values)
            {
                var areaData = _areaModule.GetArea(mainScene, shopItem.LimitArea);
                // Items whose area is not Locked get their state recomputed here; an unlocked item
                // whose limit goods is in state 2 is left out of the pages entirely.
                if (areaData.State != AreaState.Locked)
                {
                    if(_photoAlbumModule.TryGetState(shopItem.LimitItemId) == 2)
                        continue;
                    shopItem.StateType = shopItem.CommodityType == ShopItemType.FreeGift ||
                        shopItem.LeftNum > 0 ? ShopItemStateType.Normal : ShopItemStateType.NumLocked;
                }

                // A refresh item whose reward could not be rolled is skipped and stays off the
                // page.
                if (shopItem.Refresh > 0)
                {
                    if (shopItem.RewardItem <= 0)
                    {
                        var itemId = RandomGoodsId(shopItem.Refresh);
                        if (itemId <= 0)
                        {
                            continue;
                        }

                        shopItem.RewardItem = itemId;
                        shopItem.ResetInfo(true);
                    }
                    
                    shopItem.Desc = GetPhotoAlbumTitle(shopItem.Refresh, shopItem.RewardItem);
                }

                // A Hide of 0 or less means the item is never hidden.
                if (shopItem.Hide <= 0 || _photoAlbumModule.TryGetState(shopItem.Hide) == 2)
                {
                    item[shopItem.ShopPageType].Add(shopItem);
                }
            }

            foreach (var sortItem in item.Values)
            {
                // Sort uses ShopItemObj's default comparison.
                sortItem.Sort();
            }
            
            // Works on the current scene, which need not be mainScene.
            OneTimeFreeShopItemResetState();

            _dispatcher.DispatchEvent((int) EventIdDef.UpdateShopPanel);
        }
        
        /// <summary>
        /// Drops the old triggers and registers one per guide group that is still incomplete;
        /// groups already complete need no trigger.
        /// </summary>
        private void AddTrigger()
        {
            if (_triggers.Count > 0)
            {
                foreach (var trigger in _triggers)
                {
                    _triggerModule.RemoveTrigger(trigger);
                }
            }
            
            _triggers.Clear();
            if (_oneTimeFreeDic.Count <= 0)
            {
                return;
            }

            foreach (var guideGroupId in _oneTimeFreeDic.Values)
            {
                if (!_guideModule.GuideGroupIsComplete(guideGroupId))
                {
                    _triggers.Add(_triggerModule.AddTrigger(
                        TriggerTypeDef.CompleteGuideGroup,
                        new UTACompleteGuideGroup(guideGroupId),
                        OnCompleteGuideGroup));
                }
            }
        }

        private void OnCompleteGuideGroup(IUniversalTrigger trigger)
        {
            // UpdateShopPanelUnlockReveal receives the shop ids that the completed guide switched.
            var itemIds = OneTimeFreeShopItemResetState();
            if (itemIds.Count >= 0)
            {
                _dispatcher.DispatchEvent((int) EventIdDef.UpdateShopPanel);
                _dispatcher.DispatchEvent((int) EventIdDef.UpdateShopPanelUnlockReveal, itemIds);
            }
            // Each trigger fires once; it is removed from both the local list and the trigger
            // module.
            _triggers.Remove(trigger);
            _triggerModule.RemoveTrigger(trigger);
        }

        /// <summary>
        /// Covers only current-scene items listed in _oneTimeFreeDic. Before the guide group
        /// completes, an item is a free gift costing 0; afterwards its cost comes back from config
        /// and its type from its reward goods type. Returns the shop ids whose state was switched.
        /// </summary>
        private List<int> OneTimeFreeShopItemResetState()
        {
            var list = new List<int>();
            if (_oneTimeFreeDic.Count <= 0)
            {
                return list;
            }
            
            if (!MainShopItemDic.TryGetValue(_sceneModule.CurrentSceneId, out var shopItemDic))
            {
                return list;
            }
            
            foreach (var pair in _oneTimeFreeDic)
            {
                var itemId = pair.Key;
                var guideGroupId = pair.Value;
                if (!shopItemDic.TryGetValue(itemId, out var item))
                {
                    continue;
                }
                
                if (_guideModule.GuideGroupIsComplete(guideGroupId))
                {
                    if (item.CommodityType != ShopItemType.FreeGift)    //不是免费
                    {
                        continue;
                    }
                    var record = _reader.GetRecord<ShopConf_Shop_Record>("Id", itemId);
                    item.CostNum = record.ConsumeNum;
                    var goodsType = GoodsUtils.GetGoodsType(record.RewardItem);
                    // Seed packages and treasure boxes keep their own type; every other goods type
                    // becomes Other.
                    item.CommodityType = goodsType == GoodsTypeDef.SeedsPackage ? ShopItemType.SeedsPackage :
                        goodsType == GoodsTypeDef.TreasureBox ? ShopItemType.TreasureBox : ShopItemType.Other;
                }
                else
                {
                    if (item.CommodityType == ShopItemType.FreeGift)   //已经免费
                    {
                        continue;
                    }
                    item.CostNum = 0;
                    item.CommodityType = ShopItemType.FreeGift;
                }
                
                list.Add(itemId);
            }
            return list;
        }

        public ResourceType GetResourceTypeByShopCostType(ShopItemCostType shopType)
        {
            // Unmapped cost types map to None, which CouldBuy rejects.
            return shopType switch
            {
                ShopItemCostType.Diamond => ResourceType.Diamond,
                ShopItemCostType.Coin => ResourceType.Gold,
                ShopItemCostType.TicketLow => ResourceType.TicketLow,
                ShopItemCostType.TicketMiddle => ResourceType.TicketMiddle,
                ShopItemCostType.TicketHigh => ResourceType.TicketHigh,
                _ => ResourceType.None
            };
        }
    }
}
