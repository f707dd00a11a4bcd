/*
 * Holds the manual shop state for one scene: the gift, second gift, free gift, ad and scratcher
 * items, the paid gift count and the last refresh time. OnLoadScene builds the items from this
 * scene's config rows, overlays the saved ActionShop data, deals a first scratcher if none has
 * started and builds the visible list. ManualShopModule then calls ShopTimerAction,
 * ScratcherTimerAction and CheckAdPowerCountdown once a second and forwards purchases and
 * scratcher picks. Each change is applied locally to player or scene resources and is logged
 * through PlayerActionReportModule. ExportActionShopData writes the state back into an ActionShop.
 */
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.SpiritConf;
using Game.Constant;

namespace Hotfix.Game.Modules.ManualShop
{
    public class SceneManual
    {
        #region 参数

        /// <summary>
        /// Set from the loaded scene before any config is read, because InitNormal filters rows by
        /// it.
        /// </summary>
        private int _sceneId;

        /// <summary>
        /// Holds one object per item kind, built by InitNormal. The Gift entry must exist, because
        /// several methods index it directly and would throw KeyNotFoundException without it.
        /// </summary>
        private readonly Dictionary<ManualShopItemType, ManualShopItemObj> _manualItemDic =
            new Dictionary<ManualShopItemType, ManualShopItemObj>();

        /// <summary>
        /// The items currently shown. RefreshItemListInfo rebuilds it from scratch, and
        /// GetManualShopList hands out this same list.
        /// </summary>
        private readonly List<ManualShopItemObj> _manualShopList = new List<ManualShopItemObj>();

        /// <summary>
        /// True while the one-time free gift is pending. It can only be set for scene 1.
        /// </summary>
        private bool _freeFlg;
        /// <summary>
        /// Count of paid Gift purchases since the last shop refresh. It selects the Spirit config
        /// row that prices the next gift.
        /// </summary>
        private int _giftBuyTimes;

        /// <summary>
        /// _boxes and _scratcherChanceList run in parallel: entry i of the chance list belongs to
        /// _boxes[i], and CreatScratcher relies on this.
        /// </summary>
        private readonly List<SpiritConf_Lottery_Record> _boxes = new List<SpiritConf_Lottery_Record>();
        private readonly List<int> _scratcherChanceList = new List<int>();

        /// <summary>
        /// PlayerPrefs keys, stored per player UID.
        /// </summary>
        private const string PrefsKeyName = "FirstScratcherPower";
        private const string PrefsKeyNameAdFlag = "ScratcherItemAdFlag";

        /// <summary>
        /// Server update stamp of the last shop refresh. ShopTimerAction refreshes once the current
        /// stamp moves past it.
        /// </summary>
        private long _saveLastRefreshTime;

        private readonly ShopModule _shopModule;
        private readonly SceneModule _sceneModule;
        private readonly PlayerModule _playerModule;
        private readonly GuideTipsArrowModule _guideTipsArrowModule;
        private readonly PlayerActionReportModule _playerActionReportModule;

        /// <summary>
        /// Server time at which the ad item becomes available again. A value of 0 means no time has
        /// been fetched yet, and long.MaxValue means the finish event was already sent.
        /// </summary>
        private long _adPowerCountdownTime;

        #endregion

        #region 生命周期

        /// <summary>
        /// Module references are fetched once, at construction, so the module manager must already
        /// hold these modules when a SceneManual is created.
        /// </summary>
        public SceneManual()
        {
            var moduleManager = HotfixApp.Instance().GetModuleManager();
            _shopModule = moduleManager.GetModule<ShopModule>();
            _sceneModule = moduleManager.GetModule<SceneModule>();
            _playerModule = moduleManager.GetModule<PlayerModule>();
            _guideTipsArrowModule = moduleManager.GetModule<GuideTipsArrowModule>();
            _playerActionReportModule = moduleManager.GetModule<PlayerActionReportModule>();
        }

        /// <summary>
        /// The order of the calls below matters. Items must exist before saved data is applied, the
        /// scratcher check reads the loaded ContinueTime, and the visible list is built last from
        /// the final state.
        /// </summary>
        public void OnLoadScene(global::Clientproto.Scene data)
        {
            _sceneId = data.SceneId;
            LoadManualShopInfo(data.ActionShop);
            ManualShopScratcherNovice();
            RefreshItemListInfo();
        }

        public List<ManualShopItemObj> GetManualShopList()
        {
            return _manualShopList;
        }

        #endregion

        #region 物品数据

        private void LoadManualShopInfo(ActionShop shopData)
        {
            InitShopInfo();
            SetInfo(shopData);
            SetTimeInfo(shopData.RefreshTime);
        }

        /// <summary>
        /// 获取商店类型
        /// </summary>
        public ManualShopStateType GetShopState()
        {
            if (_freeFlg)
            {
                return ManualShopStateType.Novice;
            }

            return ManualShopStateType.Normal;
        }

        private int GetGiftBuyTimes()
        {
            return _giftBuyTimes;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void SetInfo(ActionShop shopData)
        {
            // A scratcher card is created only when this scene's config includes a scratcher row.
            // Other scenes have no Card at all.
            if (_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var item))
            {
                item.Card = new ScratcherCard()
                {
                    Status = shopData.Status,
                    ContinueTime = shopData.StatusTime
                };

                // Restores the dealt cards and the opened picks (card index to power) from the
                // save.
                item.Card.CardList.AddRange(shopData.CardList);
                foreach (var card in shopData.OpenCardList)
                {
                    item.Card.OpenCard.Add(card.Key, card.Value);
                }
            }

            // The saved free flag counts only in scene 1.
            _freeFlg = _sceneId == 1 && shopData.HighActionFreeFlag;

            _giftBuyTimes = shopData.HighActionBuyTimes;
            SetGiftPurchaseTimesInfo(_giftBuyTimes);
        }

        private void SetGiftPurchaseTimesInfo(int buyTimes)
        {
            // A count of 0 reads row 1, so before the first purchase and after it the gift uses
            // row 1. From a count of 2 on, the row number equals the count. The Gift indexer below
            // throws if this scene has no Gift row.
            var row = Singleton<GameApp>.Instance().GetConfigReader().GetRecord<SpiritConf_Spirit_Record>("Number",
                buyTimes == 0 ? 1 : buyTimes);
            var gift = _manualItemDic[ManualShopItemType.Gift];
            gift.Action = row.Spirit;
            gift.ExAction = row.Additional;
            gift.Price = row.Price;
        }

        private void AddPurchaseTimes()
        {
            _giftBuyTimes += 1;
            SetGiftPurchaseTimesInfo(_giftBuyTimes);
        }

        private void ResetPurchaseTimes()
        {
            _giftBuyTimes = 0;
            SetGiftPurchaseTimesInfo(_giftBuyTimes);
        }

        /// <summary>
        /// 获取数据配置信息
        /// </summary>
        private void InitShopInfo()
        {
            InitNormal();
            InitScratcher();
        }

        private void InitScratcher()
        {
            // Every lottery record is appended, with no filter by scene.
            Singleton<GameApp>.Instance().GetConfigReader().TraverseAllRecord<SpiritConf_Lottery_Record>(s =>
            {
                _boxes.Add(s);
                _scratcherChanceList.Add(s.Chance);
            });
        }

        private void InitNormal()
        {
            var configReader = Singleton<GameApp>.Instance().GetConfigReader();
            configReader.TraverseAllRecord<SpiritConf_Name_Record>(s =>
            {
                // Only rows for this scene are used. The row's Number is cast directly to the item
                // type, and the first row seen for a type wins.
                if (_sceneId != s.Scene) return;
                var item = new ManualShopItemObj((ManualShopItemType) s.Number, s.Name, s.Resource);
                if (!_manualItemDic.ContainsKey(item.Type))
                {
                    _manualItemDic.Add(item.Type, item);
                }
            });

            // Needs a Gift row for this scene, or the indexer throws. The free gift borrows the
            // gift's name and icon but takes its amounts from Spirit row 0 and is given no price.
            var cloneGift = _manualItemDic[ManualShopItemType.Gift];
            var freeGift = new ManualShopItemObj(ManualShopItemType.FreeGift, cloneGift.NameLocalizeId,
                cloneGift.IconPath);

            var spiritConf = configReader.GetRecord<SpiritConf_Spirit_Record>("Number", 0);
            freeGift.Action = spiritConf.Spirit;
            freeGift.ExAction = spiritConf.Additional;

            if (!_manualItemDic.ContainsKey(freeGift.Type))
            {
                _manualItemDic.Add(freeGift.Type, freeGift);
            }
        }

        /// <summary>
        /// 设置上一次刷新时间
        /// </summary>
        private void SetTimeInfo(long lastRefreshTime)
        {
            _saveLastRefreshTime = lastRefreshTime;
        }

        /// <summary>
        /// 刷新商品列表信息
        /// </summary>
        public void RefreshItemListInfo()
        {
            _manualShopList.Clear();

            // In Novice state the list holds only the free gift, and no ManualShopInfoChange event
            // is sent.
            if (GetShopState() == ManualShopStateType.Novice)
            {
                _manualShopList.Add(_manualItemDic[ManualShopItemType.FreeGift]);
                return;
            }

            // The list is built in this order: the scratcher (scene 1, once the guide step is
            // active), then the ad, then the second gift, then the gift.
            if (_sceneId == 1 && _guideTipsArrowModule.SecondPhysicalIsActive())
            {
                _manualShopList.Add(_manualItemDic[ManualShopItemType.Scratcher]);
            }

            CheckAdGift();
            SetSecondGift();

            _manualShopList.Add(_manualItemDic[ManualShopItemType.Gift]);

            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ManualShopInfoChange, null);
        }

        private void CheckAdGift()
        {
            // In scene 1 the ad stays hidden until the current level reaches the value configured
            // under function key 58. Other scenes skip this check.
            if (_sceneId == 1 && _sceneModule.CurrentLevel < FunctionUtils.GetIntValue(58))
            {
                return;
            }

            if (!AdvertisingUtils.CanShowAdvertising(GetAdvertisingType(), _playerModule.UID))
            {
                return;
            }

            if (!_manualItemDic.TryGetValue(ManualShopItemType.Advertise, out var adItem))
            {
                return;
            }
            // The ad reward is reread from config each time the list is rebuilt.
            adItem.Action = FunctionUtils.GetIntValue(7);
            _manualShopList.Add(adItem);
        }

        private void SetSecondGift()
        {
            var secondGiftPrice = FunctionUtils.GetIntValue(32); //第二挡单价
            // The second gift shows only when gold covers at least one unit but falls short of the
            // full Gift price. For example, with a unit price of 100, a Gift price of 300 and 250
            // gold, num is 2, so Action is 2 and Price is 200. With 350 gold the Gift is
            // affordable and this item is left out.
            if (_playerModule.Gold < secondGiftPrice)
            {
                return;
            }

            if (!CouldBuy(ResourceType.Gold, _manualItemDic[ManualShopItemType.Gift].Price))
            {
                _manualShopList.Add(_manualItemDic[ManualShopItemType.SecondGift]);

                var num = _playerModule.Gold / secondGiftPrice;
                _manualItemDic[ManualShopItemType.SecondGift].Action = num;
                _manualItemDic[ManualShopItemType.SecondGift].Price = num * secondGiftPrice;
            }
        }

        private bool CouldBuy(ResourceType costType, int num)
        {
            if (costType == ResourceType.Gold)
            {
                return _playerModule.Gold >= num;
            }

            if (costType == ResourceType.Diamond)
            {
                return _playerModule.Diamond >= num;
            }

            // Any other resource type counts as unaffordable.
            return false;
        }

        /// <summary>
        /// 购买操作
        /// </summary>
        public void Purchase(ManualShopItemObj item, bool isExchange = false)
        {
            // Each branch applies its change locally right away and also records that change in a
            // ResourceChangeInAction for the action report.
            if (item.Type == ManualShopItemType.Gift)
            {
                var resourceChange = new ResourceChangeInAction();
                resourceChange.AddResources.Add((uint) ResourceType.Power, item.Action + item.ExAction);
                _sceneModule.AddSceneResources(ResourceType.Power, item.Action + item.ExAction);

                if (isExchange)
                {
                    resourceChange.SubResources.Add((uint) ResourceType.Diamond, item.DiamondPrice);
                    _playerModule.SubtractionPlayerResources(ResourceType.Diamond, item.DiamondPrice);

                    // An exchange pays in diamonds. The diamonds are valued in gold at DtoCNum
                    // each, the gold price is taken from that, and only the net gold difference is
                    // applied. For example, with 100 gold, DiamondPrice 5, DtoCNum 10 and Price
                    // 80, the value is 100+50-80=70, so 30 gold is subtracted. With Price 30 the
                    // value is 120, so 20 gold is added. Equal values change no gold.
                    var increaseGoldNum = _playerModule.Gold;
                    var valueOfDiamond = _playerModule.Gold + item.DiamondPrice * _shopModule.DtoCNum;
                    valueOfDiamond -= item.Price;
                    if (valueOfDiamond < increaseGoldNum)
                    {
                        resourceChange.SubResources.Add((uint) ResourceType.Gold, increaseGoldNum - valueOfDiamond);
                        _playerModule.SubtractionPlayerResources(ResourceType.Gold, increaseGoldNum - valueOfDiamond);
                    }
                    else if (valueOfDiamond > increaseGoldNum)
                    {
                        resourceChange.AddResources.Add((uint) ResourceType.Gold, valueOfDiamond - increaseGoldNum);
                        _playerModule.AddPlayerResources(ResourceType.Gold, valueOfDiamond - increaseGoldNum);
                    }
                }
                else
                {
                    resourceChange.SubResources.Add((uint) ResourceType.Gold, item.Price);
                    _playerModule.SubtractionPlayerResources(ResourceType.Gold, item.Price);
                }

                // The count is raised before reporting, so the record carries the new count, and
                // the gift is repriced from its new row.
                AddPurchaseTimes();
                SendPurchaseDataToSever(_giftBuyTimes, resourceChange);

                // Reaching the configured cap locks the gift until ManualShopRefresh sets it back
                // to Normal.
                if (_giftBuyTimes >= FunctionUtils.GetIntValue(45))
                {
                    _manualItemDic[ManualShopItemType.Gift].StateType = ManualShopItemStateType.OverLocked;
                }
            }
            else if (item.Type == ManualShopItemType.SecondGift)
            {
                var resourceChange = new ResourceChangeInAction();
                resourceChange.AddResources.Add((uint) ResourceType.Power, item.Action);
                _sceneModule.AddSceneResources(ResourceType.Power, item.Action);

                resourceChange.SubResources.Add((uint) ResourceType.Gold, item.Price);
                _playerModule.SubtractionPlayerResources(ResourceType.Gold, item.Price);

                // The second gift leaves the purchase count unchanged. It is reported as Custom,
                // with the current count.
                SendPurchaseDataToSever(_giftBuyTimes, resourceChange, ManualShopItemSeverPurchaseType.Custom);
            }
            else if (item.Type == ManualShopItemType.FreeGift)
            {
                // Clearing the flag takes the shop out of Novice. ManualShopRefresh then resets
                // the refresh time, the started scratcher and the purchase count.
                _freeFlg = false;

                var resourceChange = new ResourceChangeInAction();
                resourceChange.AddResources.Add((uint) ResourceType.Power, item.Action + item.ExAction);
                _sceneModule.AddSceneResources(ResourceType.Power, item.Action + item.ExAction);

                SendPurchaseDataToSever(_giftBuyTimes, resourceChange, ManualShopItemSeverPurchaseType.Free);
                ManualShopRefresh();
            }
            else if (item.Type == ManualShopItemType.Advertise)
            {
                // An ad reward adds power only and sends no purchase record here. The ad item is
                // locked, and its next available time is stored for CheckAdPowerCountdown.
                _sceneModule.AddSceneResources(ResourceType.Power, item.Action);

                _manualItemDic[ManualShopItemType.Advertise].StateType = ManualShopItemStateType.OverLocked;
                if (AdvertisingUtils.TryGetShowAdvertisingNextTime(GetAdvertisingType(), _playerModule.UID,
                    out var nextTime))
                {
                    _adPowerCountdownTime = nextTime;
                }
            }

            // Runs for every item type, so any item passed in needs a BtnTransform.
            PlayEffect(item.BtnTransform.position, item.Action + item.ExAction);
        }

        #endregion

        #region 刮刮卡数据

        /// <summary>
        /// 初始化刮刮卡数据
        /// </summary>
        private void SetScratcherFirst()
        {
            // A ContinueTime of 0 marks a scratcher that has not started. The timer, the refresh
            // and the disappear-time code all skip it until ScratcherReceive stores a real time.
            var scratcher = _manualItemDic[ManualShopItemType.Scratcher];
            scratcher.Card.Status = EmActionShopCardStatus.Free;
            scratcher.Card.ContinueTime = 0;
            var arr = CreatScratcher();
            scratcher.Card.CardList.Clear();
            scratcher.Card.OpenCard.Clear();
            scratcher.Card.CardList.AddRange(arr);
        }

        /// <summary>
        /// 刷新刮刮卡数据
        /// </summary>
        private void UpdateScratcher()
        {
            var scratcher = _manualItemDic[ManualShopItemType.Scratcher];
            scratcher.Card.Status = EmActionShopCardStatus.Free;
            // Unlike SetScratcherFirst, the new cards get a running start time, so the timer cycle
            // carries on.
            scratcher.Card.ContinueTime = HotfixApp.Instance().GetNetworkManager().GetGameServerUpdateStamp();
            var arr = CreatScratcher();
            scratcher.Card.CardList.Clear();
            scratcher.Card.OpenCard.Clear();
            scratcher.Card.CardList.AddRange(arr);
        }

        private IEnumerable<int> CreatScratcher()
        {
            var arr = new List<int>();
            // Deals as many cards as there are lottery records. Each draw picks an index from the
            // chance list through RandomUtils and stores that box's id.
            for (var i = 0; i < _scratcherChanceList.Count; i++)
            {
                var index = RandomUtils.RandomIndexInChanceList(_scratcherChanceList);
                arr.Add(_boxes[index].BoxId);
            }

            return arr;
        }

        #endregion

        #region 刷新商店

        private void SetTimeFirst()
        {
            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            SetTimeInfo(gameTime);
        }

        #endregion

        #region 数据上报

        private void SendPurchaseDataToSever(int buyTimes,
            ResourceChangeInAction resourceChange,
            ManualShopItemSeverPurchaseType type = ManualShopItemSeverPurchaseType.Conf)
        {
            // The purchase type enum is cast straight to the protocol gift type, so the numeric
            // values of the two enums must line up.
            var action = new PARManualShopPurchase()
            {
                ItemType = (EmActionGiftType)type,
                BuyTimes = buyTimes,
                ResourceChange = resourceChange
            };

            _playerActionReportModule.AddActionRecord(action);
        }

        private void ManualShopRefresh()
        {
            var networkManager = HotfixApp.Instance().GetNetworkManager();
            networkManager.GetGameServerUpdateStamp();
            // The refresh time becomes the current update stamp, so ShopTimerAction stays quiet
            // until that stamp moves on.
            var gameTime = networkManager.GetGameServerUpdateStamp();
            SetTimeInfo(gameTime);

            if (_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var scratcher))
            {
                // A scratcher still at ContinueTime 0 is left alone. Only a started scratcher is
                // dealt new cards.
                if (scratcher.Card.ContinueTime != 0)
                {
                    UpdateScratcher();
                }
            }

            ResetPurchaseTimes();
            _manualItemDic[ManualShopItemType.Gift].StateType = ManualShopItemStateType.Normal;
        }

        private void ManualShopScratcherNovice()
        {
            if (!_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var scratcher))
            {
                return;
            }

            // A saved scratcher that has already started keeps its loaded cards. Only an unstarted
            // one is dealt fresh cards.
            if (scratcher.Card.ContinueTime != 0)
            {
                return;
            }

            SetScratcherFirst();
        }

        private void ManualShopScratcherRefresh()
        {
            var scratcher = _manualItemDic[ManualShopItemType.Scratcher];
            if (scratcher.Card.ContinueTime == 0)
            {
                return;
            }

            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            var flippedCardDisappearTime = FunctionUtils.GetIntValue(30);
            var notFlippedCardDisappearTime = FunctionUtils.GetIntValue(29);
            // The scratcher alternates between Free for the key-30 span and Received for the
            // key-29 span. The remainder modulo their sum places now inside the current cycle,
            // which needs the sum to be nonzero. For example, take spans of 60 and 40, a
            // ContinueTime of 1000 and a current time of 1170. Then 170 % 100 = 70, and since the
            // status is Free and 70 ≥ 60, ContinueTime becomes 1170-70+60 = 1160 and the status
            // becomes Received. At 1130 the remainder is 30 < 60, so ContinueTime becomes 1100 and
            // the status stays Free.
            var differentTime = gameTime - scratcher.Card.ContinueTime;
            differentTime %= flippedCardDisappearTime + notFlippedCardDisappearTime;
            if (scratcher.Card.Status == EmActionShopCardStatus.Free)
            {
                if (differentTime >= flippedCardDisappearTime)
                {
                    scratcher.Card.ContinueTime = gameTime - differentTime + flippedCardDisappearTime;
                    scratcher.Card.Status = EmActionShopCardStatus.Received;
                }
                else
                {
                    scratcher.Card.ContinueTime = gameTime - differentTime;
                }
            }
            else if (scratcher.Card.Status == EmActionShopCardStatus.Received)
            {
                // Received works the same way with the key-29 span and switches back to Free. The
                // cards are not dealt again here.
                if (differentTime >= notFlippedCardDisappearTime)
                {
                    scratcher.Card.ContinueTime = gameTime - differentTime + notFlippedCardDisappearTime;
                    scratcher.Card.Status = EmActionShopCardStatus.Free;
                }
                else
                {
                    scratcher.Card.ContinueTime = gameTime - differentTime;
                }
            }

            // Each refresh is reported with the new status and start time.
            var action = new PARManualShopScratcherRefresh()
            {
                CurTime = gameTime,
                State = scratcher.Card.Status,
                CardTime = scratcher.Card.ContinueTime,
            };

            _playerActionReportModule.AddActionRecord(action);
        }

        public bool FirstScratcherIsReceive()
        {
            if (!_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var manualItemObj))
            {
                return false;
            }

            // True once the scratcher has a start time, which it gets from a pick or from a loaded
            // started card.
            if (manualItemObj.Card.ContinueTime > 0)
            {
                return true;
            }

            return false;
        }

        public void ScratcherReceive(int index)
        {
            var scratcher = _manualItemDic[ManualShopItemType.Scratcher];

            // Total power from the cards already opened in this deal, before the new one is added.
            var sum = 0;
            foreach (var value in scratcher.Card.OpenCard.Values)
            {
                sum += value;
            }

            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            scratcher.Card.Status = EmActionShopCardStatus.Received;
            scratcher.Card.ContinueTime = gameTime;

            // The card value comes from the lottery record whose BoxId matches the chosen card.
            // The index must fall within CardList.
            var openNum = Singleton<GameApp>.Instance().GetConfigReader()
                .GetRecord<SpiritConf_Lottery_Record>("BoxId", scratcher.Card.CardList[index]).Number;

            // On the player's first pick ever (the pref is still 0), a positive key-84 value
            // replaces the card value.
            var firstNum = FunctionUtils.GetIntValue(84);
            if (firstNum > 0)
            {
                if (PlayerPrefsUtils.GetInt(PrefsKeyName, _playerModule.UID) == 0)
                {
                    openNum = firstNum;
                }
            }

            sum += openNum;

            // For example, with opened values of 5 and 10, a new card worth 8 and a cap of 20, the
            // sum is 23, so the status becomes TotalReceived. The scratcher timer skips that
            // status, and only ManualShopRefresh deals again.
            if (sum >= FunctionUtils.GetIntValue(28))
            {
                scratcher.Card.Status = EmActionShopCardStatus.TotalReceived;
            }

            var action = new PARManualShopScratcher()
            {
                ChooseIndex = index,
                TotalPower = sum,
                State = scratcher.Card.Status,
                CardTime = scratcher.Card.ContinueTime,
                CurTime = gameTime,
            };

            // Dictionary.Add throws if this index was already opened, so each card can be picked
            // only once per deal. The report built above already holds a sum that includes this
            // card.
            scratcher.Card.OpenCard.Add(index, openNum);

            action.ResourceChange = new ResourceChangeInAction();
            action.ResourceChange.AddResources.Add((int) ResourceType.Power, openNum);
            _sceneModule.AddSceneResources(ResourceType.Power, openNum);

            // Marks the first pick as done, so later picks use the card values.
            PlayerPrefsUtils.SetInt(PrefsKeyName, _playerModule.UID, 1);
            PlayerPrefsUtils.Save();

            _playerActionReportModule.AddActionRecord(action);

            // When the key-2005 flag is 1, the scratcher ad flag pref is cleared for this player.
            var flag = FunctionUtils.GetIntValue(2005);
            if (flag == 1)
            {
                PlayerPrefsUtils.SetInt(PrefsKeyNameAdFlag, _playerModule.UID, 0);
                PlayerPrefsUtils.Save();
            }

            // The effect is passed a delay of 500 through UIPlayEffectEventContext.
            PlayEffect(scratcher.BtnTransform.position, openNum, 500);
        }

        private void PlayEffect(Vector3 pos, int num, int delay = 0)
        {
            var eventContext = new UIPlayEffectEventContext(pos, delay);
            eventContext.ResourcesContexts.Add(new ResourcesContext(ResourceType.Power, num));
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, eventContext);
        }

        #endregion

        public int GetFreeGiftNum()
        {
            // Returns 0 while the guide's power button is hidden. Otherwise it counts a listed
            // free gift and a listed scratcher that is in Free state.
            if (!_guideTipsArrowModule.PhysicalAddButtonActive())
            {
                return 0;
            }

            var freeGiftNum = 0;
            foreach (var item in _manualShopList)
            {
                if (item.Type == ManualShopItemType.FreeGift)
                {
                    freeGiftNum++;
                    continue;
                }

                if (item.Type == ManualShopItemType.Scratcher)
                {
                    if (item.Card.Status == EmActionShopCardStatus.Free)
                    {
                        freeGiftNum++;
                        continue;
                    }
                }
            }

            return freeGiftNum;
        }

        public bool TryGetScratcherDisappearTime(int offset, out long disappearTime)
        {
            disappearTime = 0;

            if (!_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var scratcher))
            {
                return false;
            }

            if (scratcher.Card.Status != EmActionShopCardStatus.Free)
            {
                return false;
            }

            // Only a started scratcher in Free state has a disappear time.
            disappearTime = scratcher.Card.ContinueTime;

            if (disappearTime == 0)
            {
                return false;
            }

            // For example, a ContinueTime of 1000, a key-30 span of 60 and an offset of 10 give
            // 1050. The method returns false if 1050 is not after the current server time.
            disappearTime = disappearTime + (FunctionUtils.GetIntValue(30) - offset);

            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            if (disappearTime <= gameTime)
            {
                return false;
            }

            return true;
        }

        #region 定时计算

        public bool ShopTimerAction()
        {
            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerUpdateStamp();
            // A refresh happens once the update stamp passes the saved refresh time.
            // ManualShopRefresh then stores the new stamp.
            if (_saveLastRefreshTime >= gameTime)
            {
                return false;
            }

            ManualShopRefresh();
            return true;
        }

        public bool ScratcherTimerAction()
        {
            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();

            if (!_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var scratcher))
            {
                return false;
            }

            var refreshTime = scratcher.Card.ContinueTime;

            if (refreshTime == 0)
            {
                return false;
            }

            // The deadline is the start time plus the span for the current status. TotalReceived
            // never expires here, and any other status compares the bare start time.
            if (scratcher.Card.Status == EmActionShopCardStatus.Free)
            {
                refreshTime += FunctionUtils.GetIntValue(30);
            }
            else if (scratcher.Card.Status == EmActionShopCardStatus.Received)
            {
                refreshTime += FunctionUtils.GetIntValue(29);
            }
            else if (scratcher.Card.Status == EmActionShopCardStatus.TotalReceived)
            {
                return false;
            }

            if (refreshTime > gameTime)
            {
                return false;
            }

            ManualShopScratcherRefresh();
            return true;
        }

        #endregion

        #region adCountdown

        public void CheckAdPowerCountdown()
        {
            var gameTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Nothing happens until the stored ad time arrives.
            if (gameTime < _adPowerCountdownTime)
            {
                return;
            }

            // A stored 0 means no time is known yet. The next ad time is fetched, and the finish
            // event waits if that time lies ahead. While no time is returned, the event is sent on
            // each tick and the fetch is retried.
            if (_adPowerCountdownTime <= 0)
            {
                if (AdvertisingUtils.TryGetShowAdvertisingNextTime(GetAdvertisingType(), _playerModule.UID,
                    out var nextTime))
                {
                    _adPowerCountdownTime = nextTime;
                }

                if (gameTime < _adPowerCountdownTime)
                {
                    return;
                }
            }
            else
            {
                // A positive time that has been reached is parked at long.MaxValue, so the event
                // fires once, until an ad purchase stores a new time.
                _adPowerCountdownTime = long.MaxValue;
            }

            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AdCountdownFinish);
        }

        #endregion

        #region 存储

        public ActionShop ExportActionShopData()
        {
            // HighActionFreeFlag mirrors _freeFlg through the shop state. The scratcher fields are
            // filled only if this scene has a card.
            var data = new ActionShop()
            {
                HighActionFreeFlag = GetShopState() == ManualShopStateType.Novice,
                HighActionBuyTimes = GetGiftBuyTimes(),
                RefreshTime = _saveLastRefreshTime
            };

            if (!_manualItemDic.TryGetValue(ManualShopItemType.Scratcher, out var item))
            {
                return data;
            }

            if (item.Card == null)
            {
                return data;
            }

            data.StatusTime = item.Card.ContinueTime;
            data.Status = item.Card.Status;
            foreach (var card in item.Card.CardList)
            {
                data.CardList.Add(card);
            }

            foreach (var card in item.Card.OpenCard)
            {
                data.OpenCardList.Add(card.Key, card.Value);
            }

            return data;
        }

        #endregion
        
        private AdvertisingType GetAdvertisingType()
        {
            // Uses the same split as ManualShopModule.GetAdvertisingType, but keyed on this
            // manual's own scene rather than the current one.
            if (_sceneId < 4)
            {
                return AdvertisingType.PowerAd;
            }
            
            return AdvertisingType.ActivityPowerAd;
        }
    }
}
