/*
 * Tracks guide arrow tips by tip id, with each value being a GuideTipsState cast to int, and
 * decides when each arrow should appear. Game code reports trigger moments through OnResponseTime.
 * The check methods read the scene, shop and travel modules and mark matching tips Doing.
 * ShowGuideArrowTips dispatches the show event only once the UI element named in the tip's config
 * record has been registered. When an element is registered for the first time, the module
 * re-scans Doing tips, so a tip marked before its element existed still shows. On EnterGameAfter
 * the whole state is replaced from server data, and completion methods move tips from Doing to
 * Done with an event.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using UnityEngine;
using Hotfix.Common.Utils;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Game.Modules.ManualShop;
using XlsxConvert.Auto.GuideConf;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using vFrame.Core.Singletons;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Travel;
using Hotfix.Game.Modules.Player;
using Newtonsoft.Json;
using vFrame.Core.Events;
using Game;

namespace Hotfix.Game.Modules.Guide
{
    public class GuideTipsArrowModule : ModuleBase
    {
        /// <summary>
        /// A missing key means the tip has never started, which callers treat differently from
        /// Done.
        /// </summary>
        private readonly Dictionary<int, int> _arrowTipsState = new Dictionary<int, int>();
        /// <summary>
        /// Maps a UI element id (GuideTipsArrowUIElement cast to int) to its Transform; a tip is
        /// only shown while its config ElementId is present here.
        /// </summary>
        private readonly Dictionary<int, Transform> _elements = new Dictionary<int, Transform>();
        private SceneModule _sceneModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            // Cached for the scene checks below, which dereference it directly, so they must not
            // run before activation.
            _sceneModule = GetModule<SceneModule>();
        }

        /// <summary>
        /// Any existing entry, including Done, makes this a no-op, so later triggers never restart
        /// a finished tip. Otherwise the tip is recorded as Doing and a show is tried at once.
        /// </summary>
        public void MarkingGuideArrowDoing(int id)
        {
            if(_arrowTipsState.TryGetValue(id, out _))
                return;
            _arrowTipsState.Add(id, (int)GuideTipsState.Doing);
            ShowGuideArrowTips(id);
        }

        /// <summary>
        /// Unknown ids are ignored, so this never creates a Done entry for a tip that was never
        /// started; no event is dispatched.
        /// </summary>
        public void MarkGuideArrowComplete(int id)
        {
            if(!_arrowTipsState.TryGetValue(id, out var state))
                return;
            if(state == (int)GuideTipsState.Done)
                return;
            _arrowTipsState[id] = (int)GuideTipsState.Done;
        }

        /// <summary>
        /// Three gates must pass: a config record exists, its element is registered, and the tip is
        /// still Doing. If only the element is missing, RegisterElement retries later through
        /// OnInvokeShowGuide.
        /// </summary>
        private void ShowGuideArrowTips(int id)
        {
            if(!Singleton<global::Game.GameApp>.Instance().GetConfigReader().TryGetRecord("Id", id, out GuideConf_GuideArrowTips_Record record))
                return;
            if(!_elements.TryGetValue(record.ElementId, out _))
                return;
            if(!_arrowTipsState.TryGetValue(id, out var state) ||state == (int)GuideTipsState.Done)
                return;
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideTipsArrowShow, id);
        }

        /// <summary>
        /// Only applies in the explore scene. With no saved entry it fires while the manual shop is
        /// still Novice; with an entry it holds only while that entry is Doing.
        /// </summary>
        private bool CheckFirstPhysicalNoEnough()
        {
            if (_sceneModule.CurrentSceneId != PublicConst.ExploreSceneId)
                return false;
            if (!_arrowTipsState.TryGetValue((int)GuideTipsId.FirstPhysicalNoEnough, out var state))
                return GetModule<ManualShopModule>().GetShopState() == ManualShopStateType.Novice;
            return state == (int)GuideTipsState.Doing;
        }

        /// <summary>
        /// Only eligible after the shop leaves Novice, and a saved entry wins when present.
        /// Example: explore scene, shop not Novice, no entry, first scratcher not received → true.
        /// </summary>
        private bool CheckSecondPhysicalNoEnough()
        {
            if (_sceneModule.CurrentSceneId != PublicConst.ExploreSceneId)
                return false;
            
            var shopModule = GetModule<ManualShopModule>();

            if (shopModule.GetShopState() == ManualShopStateType.Novice)
                return false;
            
            if (_arrowTipsState.TryGetValue((int)GuideTipsId.SecondPhysicalNoEnough, out var state))
                return state == (int)GuideTipsState.Doing;
            return !shopModule.FirstScratcherIsReceive();
        }

        /// <summary>
        /// Returns false when a tip took over the moment and true when none applies. The first tip
        /// is checked before the second, so one call starts at most one pair: the tip plus its
        /// add-button tip.
        /// </summary>
        private bool MarkOnRespondNoPhysicalGuideId()
        {
            if (CheckFirstPhysicalNoEnough())
            {
                MarkingGuideArrowDoing((int)GuideTipsId.FirstPhysicalNoEnough);
                MarkingGuideArrowDoing((int)GuideTipsId.FirstPhysicalNoEnoughAddButton);
                return false;
            }

            if (CheckSecondPhysicalNoEnough())
            {
                //第二次
                MarkingGuideArrowDoing((int)GuideTipsId.SecondPhysicalNoEnough);
                MarkingGuideArrowDoing((int)GuideTipsId.SecondPhysicalNoEnoughAddButton);
                return false;
            }
            return true;
        }

        public void OnFirstOpenPhysicalPanel()
        {
            // Each call only has an effect if that tip is currently Doing.
            OnPhysicalNoEnoughNoEnough(GuideTipsId.FirstPhysicalNoEnough);
            OnPhysicalNoEnoughNoEnough(GuideTipsId.SecondPhysicalNoEnoughAddButton);
        }
        
        /// <summary>
        /// Only Doing moves to Done and dispatches GuideTipsArrowComplete with the enum as payload,
        /// so repeated calls fire the event at most once.
        /// </summary>
        public void OnPhysicalNoEnoughNoEnough(GuideTipsId id)
        {
            var intId = (int)id;
            if (!_arrowTipsState.TryGetValue(intId, out var state))
                return;
            if (state != (int)GuideTipsState.Doing)
                return;
            _arrowTipsState[intId] = (int)GuideTipsState.Done;
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideTipsArrowComplete, id);
        }

        /// <summary>
        /// Outside the explore scene the button is always active. Inside it, the button is inactive
        /// only while the first tip has no entry and the shop is still Novice.
        /// </summary>
        public bool PhysicalAddButtonActive()
        {
            if (_sceneModule.CurrentSceneId != PublicConst.ExploreSceneId)
                return true;
            
            if (_arrowTipsState.TryGetValue((int)GuideTipsId.FirstPhysicalNoEnough, out _))
                return true;
            
            return GetModule<ManualShopModule>().GetShopState() != ManualShopStateType.Novice;
        }

        /// <summary>
        /// With no entry for the second tip, the answer follows whether the first scratcher was
        /// received. Once an entry exists, it follows whether the shop has left Novice.
        /// </summary>
        public bool SecondPhysicalIsActive()
        {
            var shopModule = GetModule<ManualShopModule>();
            if (!_arrowTipsState.TryGetValue((int)GuideTipsId.SecondPhysicalNoEnough, out _))
                return shopModule.FirstScratcherIsReceive();
            
            //当第一次购买之后 才准许触发第二次双倍
            return shopModule.GetShopState() != ManualShopStateType.Novice;
        }

        /// <summary>
        /// Any existing entry stops this, so the worker tip is considered once per loaded state. It
        /// needs the explore scene, zero free workers, and the unlock level reached.
        /// </summary>
        private void MarkOnRespondNoWorkerGuideId()
        {
            if(_arrowTipsState.ContainsKey((int)GuideTipsId.WorkerNoEnough))return;
            var sceneModule = GetModule<SceneModule>();
            var needOpenLevel = FunctionUtils.GetIntValue(FuncId.UnlockWorkerTableButton);
            if (sceneModule.CurrentSceneId != PublicConst.ExploreSceneId || sceneModule.GetCurrentSceneFreeWorkerCount() > 0 ||
                sceneModule.CurrentLevel < needOpenLevel)
                return;
            var travelModule = GetModule<TravelModule>();
            var config = travelModule.GetSceneConfig(PublicConst.BonusSceneId);
            
            // Once travel to the bonus scene is unlocked, the worker tip is not started.
            if (travelModule.IsTravelUnlock(config.Type, config.Condition))
                return;
            MarkingGuideArrowDoing((int)GuideTipsId.WorkerNoEnough);
        }

        /// <summary>
        /// Same Doing-to-Done rule as OnPhysicalNoEnoughNoEnough, but the event payload here is the
        /// int id.
        /// </summary>
        public void MarkBuyWorkerComplete()
        {
            var intId = (int)GuideTipsId.WorkerNoEnough;
            if (!_arrowTipsState.TryGetValue(intId, out var state))
                return;
            if (state != (int)GuideTipsState.Doing)
                return;
            _arrowTipsState[intId] = (int)GuideTipsState.Done;
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideTipsArrowComplete, intId);
        }
        
        /// <summary>
        /// Re-registering only swaps the Transform. Only a first registration tries to show a
        /// waiting tip.
        /// </summary>
        public void RegisterElement(GuideTipsArrowUIElement elementId, Transform transform)
        {
            var id = (int)elementId;
            if (_elements.ContainsKey(id))
                _elements[id] = transform;
            else
            {
                _elements.Add(id, transform);
                //当前没有对应的引导id，则监视是否需要触发引导
                OnInvokeShowGuide(id);
            } 
        }

        /// <summary>
        /// Shows the first Doing tip whose record targets this element, in dictionary enumeration
        /// order; the break limits it to one tip per registration.
        /// </summary>
        private void OnInvokeShowGuide(int elementId)
        {
            var configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            foreach (var pair in _arrowTipsState)
            {
                if(pair.Value != (int)GuideTipsState.Doing)continue;
                if(!configReader.TryGetRecord("Id", pair.Key, out GuideConf_GuideArrowTips_Record record))
                    continue;
                if (record.ElementId != elementId)
                    continue;
                ShowGuideArrowTips(pair.Key);
                break;
            }
        }

        /// <summary>
        /// Tips bound to a removed element stay Doing but cannot show until it registers again.
        /// </summary>
        public void UnRegisterElement(int id)
        {
            if(_elements.ContainsKey(id))
                _elements.Remove(id);
        }

        public Transform GetElement(int id)
        {
            // Unregistered ids give null.
            if (!_elements.TryGetValue(id, out var uiElement))
                return null;
            return uiElement;
        }

        /// <summary>
        /// PhysicalNoEnough returns the check's answer, WorkerNoEnough always returns true, and any
        /// other value throws.
        /// </summary>
        public bool OnResponseTime(GuideTipsResponseTime time)
        {
            switch (time)
            {
                case GuideTipsResponseTime.PhysicalNoEnough:
                    return MarkOnRespondNoPhysicalGuideId();
                case GuideTipsResponseTime.WorkerNoEnough:
                    MarkOnRespondNoWorkerGuideId();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(time), time, null);
            }

            return true;
        }

        [Event(EventIdDef.EnterGameAfter)]
        public void OnLoadScene(IEvent e)
        {
            // If the context is not an EnterGameContext, the as-cast yields null and reading Data
            // throws.
            var data = (e.GetContext() as EnterGameContext).Data;
            LoadScene(data);
        }

        private void LoadScene(S2C_EnterScene data)

        {
            // Clearing first makes the server's ArrowIds the complete state, so locally marked
            // tips are dropped; registered elements are kept.
            _arrowTipsState.Clear();

            foreach (var arrowId in data.ArrowIds)
            {
                // If a key repeats, the first value is kept instead of Add throwing.
                if (!_arrowTipsState.TryGetValue(arrowId.Key, out var _))
                    _arrowTipsState.Add(arrowId.Key, arrowId.Value); 
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so any change by the caller alters this
        /// module's state.
        /// </summary>
        public Dictionary<int, int> ExportArrowIds()
        {
            return _arrowTipsState;
        }

        /// <summary>
        /// Returns false both for unknown tips and for tips still Doing.
        /// </summary>
        public bool IsArrowTipsDone(GuideTipsId tipsId)
        {
            if (!_arrowTipsState.TryGetValue((int)tipsId, out var state))
                return false;
            return state == (int)GuideTipsState.Done;
        }
    }
}
