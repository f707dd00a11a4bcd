/*
 * Keeps one SceneManual per scene that has a manual shop and forwards shop requests to the one for
 * the current scene. A SceneManual is built on the first load of scene 1 or of any scene id 4 or
 * above, driven by the LoadScenePriority40 event, and is dropped through RemoveSceneManual. While
 * the module is active, a one-second loop ticks every stored SceneManual. ManualShopUpdated is
 * dispatched only when a scratcher or shop refresh happened in that tick. Most public queries read
 * the current scene from SceneModule, which OnActivate caches, so OnActivate must run before they
 * are used.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.UI.ManualShop.ItemClass;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using EventIdDef = Game.Constant.EventIdDef;

namespace Hotfix.Game.Modules.ManualShop
{
    public class ManualShopModule : ModuleBase
    {
        /// <summary>
        /// Keyed by scene id and filled only by OnLoadScene, so only id 1 and ids 4 and above ever
        /// appear here.
        /// </summary>
        private readonly Dictionary<int, SceneManual> _sceneManuals = new Dictionary<int, SceneManual>();

        /// <summary>
        /// Maps each item kind to the class that presents it. FreeGift reuses GiftItem, so two
        /// kinds share one class.
        /// </summary>
        public readonly Dictionary<ManualShopItemType, Type> ManualItemTypeDic = new Dictionary<ManualShopItemType, Type>
        {
            {ManualShopItemType.Advertise, typeof(AdvertiseItem)},
            {ManualShopItemType.Gift, typeof(GiftItem)},
            {ManualShopItemType.Scratcher, typeof(ScratcherItem)},
            {ManualShopItemType.SecondGift, typeof(SecondGiftItem)},
            {ManualShopItemType.FreeGift, typeof(GiftItem)},
        };

        private const float TimerInterval = 1;
        /// <summary>
        /// Zero means no loop is running. StartTimer and StopTimer treat any positive value as a
        /// live loop handle.
        /// </summary>
        private int _timerHandle;

        private SceneModule _sceneModule;

        #region Base

        protected override void OnActivate()
        {
            base.OnActivate();

            // Cached here because every current-scene lookup below dereferences it.
            _sceneModule = GetModule<SceneModule>();

            StartTimer();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            StopTimer();
        }

        #endregion

        #region ExportData

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var loadSceneContext = e.GetContext() as LoadSceneContext;
            // Only the first load of a scene builds a SceneManual, and later loads keep the
            // existing state. Dictionary.Add below throws if the id is already stored.
            if (!loadSceneContext.FirstLoad)
            {
                return;
            }

            var scene = loadSceneContext.Data;
            const int skinSceneId = 1;
            // Lets scene 1 and ids 4 and above through, and skips 2 and 3 and anything below 1.
            // For example, 1 is built, 3 is skipped and 5 is built.
            if (scene.SceneId != skinSceneId && scene.SceneId < 4)
            {
                return;
            }

            var sceneManual = new SceneManual();
            sceneManual.OnLoadScene(scene);
            _sceneManuals.Add(scene.SceneId, sceneManual);
        }

        public void RemoveSceneManual(int sceneId)
        {
            // Ids below 4, scene 1 included, are never removed, so their shop state stays for as
            // long as this module holds it.
            if (sceneId < 4)
            {
                return;
            }
            
            _sceneManuals.Remove(sceneId);
        }

        #endregion

        #region 计时器

        private void StartTimer()
        {
            // Clears any earlier loop first, so a second activation does not leave two loops
            // ticking.
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }

            _timerHandle = LoopCall(TimerInterval, TimerAction);
        }

        private void StopTimer()
        {
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }

            _timerHandle = 0;
        }

        private void TimerAction()
        {
            // Compound |= on bool always evaluates its right side, so the scratcher pass and the
            // shop pass both run every tick even after the first reports a change. The ad
            // countdown also runs every tick but never counts as a change.
            var isChange = false;
            isChange |= ScratcherTimerAction();
            isChange |= ShopTimerAction();
            CheckAdPowerCountdown();

            if (!isChange)
            {
                return;
            }

            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ManualShopUpdated);
        }

        private bool ShopTimerAction()
        {
            var isChange = false;
            foreach (var manualObj in _sceneManuals.Values)
            {
                isChange |= manualObj.ShopTimerAction();
            }

            return isChange;
        }

        private bool ScratcherTimerAction()
        {
            var isChange = false;
            foreach (var manualObj in _sceneManuals.Values)
            {
                isChange |= manualObj.ScratcherTimerAction();
            }

            return isChange;
        }

        private void CheckAdPowerCountdown()
        {
            foreach (var manualObj in _sceneManuals.Values)
            {
                manualObj.CheckAdPowerCountdown();
            }
        }

        #endregion

        #region publicInterface

        public bool TryGetScratcherDisappearTime(int offset, out long disappearTime)
        {
            disappearTime = 0;

            // The scratcher disappear time is read from scene 1 only, whatever the current scene
            // is.
            if (!_sceneManuals.TryGetValue(1, out var sceneManual))
            {
                return false;
            }

            return sceneManual.TryGetScratcherDisappearTime(offset, out disappearTime);
        }

        public ActionShop ExportActionShopData(int sceneId)
        {
            if (_sceneManuals.TryGetValue(sceneId, out var sceneManual))
            {
                return sceneManual.ExportActionShopData();
            }

            return null;
        }

        public int GetFreeGiftNum()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (_sceneManuals.TryGetValue(sceneId, out var sceneManual))
            {
                return sceneManual.GetFreeGiftNum();
            }

            return 0;
        }
        

        public ManualShopStateType GetShopState()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (_sceneManuals.TryGetValue(sceneId, out var sceneManual))
            {
                return sceneManual.GetShopState();
            }

            // With no SceneManual for the current scene, the shop reports Novice.
            return ManualShopStateType.Novice;
        }
        
        public bool FirstScratcherIsReceive()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            // Only scene 1 has scratcher handling here; every other scene returns early.
            if(sceneId != 1) return false;
            
            return _sceneManuals.TryGetValue(sceneId, out var sceneObj) &&
                   sceneObj.FirstScratcherIsReceive();
        }

        public void ScratcherReceive(int index)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if(sceneId != 1) return;

            if (!_sceneManuals.TryGetValue(sceneId, out var manualObj))
            {
                return;
            }

            manualObj.ScratcherReceive(index);
        }

        public void Purchase(ManualShopItemObj item, bool isExchange = false)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_sceneManuals.TryGetValue(sceneId, out var sceneManual))
            {
                return;
            }

            sceneManual.Purchase(item, isExchange);
        }

        public void RefreshItemListInfo()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_sceneManuals.TryGetValue(sceneId, out var sceneManual))
            {
                return;
            }

            sceneManual.RefreshItemListInfo();
        }

        public List<ManualShopItemObj> GetManualShopList()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_sceneManuals.TryGetValue(sceneId, out var sceneManual))
            {
                // Returns null rather than an empty list when the current scene has no
                // SceneManual, so callers must check.
                return null;
            }

            return sceneManual.GetManualShopList();
        }

        #endregion

        public AdvertisingType GetAdvertisingType()
        {
            // Scenes below 4 use the power ad and all others the activity power ad. SceneManual
            // applies the same split to its own scene id.
            if (_sceneModule.CurrentSceneId < 4)
            {
                return AdvertisingType.PowerAd;
            }

            return AdvertisingType.ActivityPowerAd;
        }
    }
}
