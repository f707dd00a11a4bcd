using Cysharp.Threading.Tasks;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Travel;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.ManualShop;
using Hotfix.Game.UI.Shop;
using Hotfix.Game.UI.Worker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Common
{
    /// <summary>
    /// A currency bar with a plus button. The button opens the shop for this resource, or shows a
    /// "locked" notice while the feature is unavailable.
    /// </summary>
    [Asset("Assets/Bundles/UI/UICommon/Coins/Prefabs/CoinAddCommon.prefab")]
    public class CoinAddCommon : CoinCommon
    {
        [Component("Progress/Add")]
        public UIButton ButtonAdd;
        private readonly TravelModule _travelModule = Views.View.GetModule<TravelModule>();
        private readonly UiBlockingModule _blockingModule = Views.View.GetModule<UiBlockingModule>();
        private readonly GuideTipsArrowModule _guideTipsArrowModule = Views.View.GetModule<GuideTipsArrowModule>();
        private readonly UniversalTriggerModule _triggerModule = Views.View.GetModule<UniversalTriggerModule>();
        private readonly global::Game.Core.Configs.IConfigReader _reader = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader();

        /// <summary>
        /// Holds triggers that are still registered, so OnClose can remove any that never fired.
        /// </summary>
        private readonly List<IUniversalTrigger> _triggers = new List<IUniversalTrigger>();
        private Modules.Scene.UiLockState? _lockState;
        private int _functionCondition;
        int BuyWorkerEnable;
        int BuyDiamondEnable;
        /// <summary>
        /// Runs before base.OnOpen. CoinCommon.Open sets _resourceType only after that, so this
        /// method reads the type from context instead.
        /// </summary>
        protected override UniTask<bool> OnOpen(object context)
        {
            // Switches 2002 and 2003 turn buying on; only the value 1 enables them. Both are read
            // again on every open.
            BuyWorkerEnable = FunctionUtils.GetIntValue(2002);
            BuyDiamondEnable = FunctionUtils.GetIntValue(2003);
            if (context is ResourceType value)
            {
                switch (value)
                {
                    case ResourceType.Diamond:
                    case ResourceType.Gold:
                        if (BuyDiamondEnable == 1)
                        {
                            _lockState = _blockingModule.GetLockState(Hotfix.Common.Constant.UIDef.UiBlockType.ShopUi);
                            // With no lock state for the shop, this returns early and leaves the
                            // button untouched. OnBtnAddClick then does nothing for Gold or
                            // Diamond.
                            if (_lockState == null) return base.OnOpen(context);
                            // Selected here means the button is shown in its locked style.
                            ButtonAdd.Selected = !_lockState.IsUnLocked();
                        }
                        else
                        {
                            ButtonAdd.gameObject.SetActive(false);
                        }
                        break;
                    case ResourceType.Worker:
                        if (BuyWorkerEnable == 1)
                        {
                            // The required player level is kept for the click check below.
                            _functionCondition = FunctionUtils.GetIntValue(52);
                            _guideTipsArrowModule.RegisterElement(GuideTipsArrowUIElement.MainWorkerAdd, ButtonAdd.transform);
                            // Below the required level the button starts locked. A one-shot
                            // trigger unlocks it on level-up and then removes itself from both the
                            // module and the local list.
                            if (SceneModule.CurrentLevel < _functionCondition)//需求修改为玩家等级
                            {
                                //玩家等级达到设定的等级后才解锁加号
                                ButtonAdd.Selected = true;
                                _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp,
                                    new UTASceneLevelUp(SceneModule.CurrentSceneId, _functionCondition),
                                    trigger =>
                                    {
                                        ButtonAdd.Selected = false;
                                        _triggerModule.RemoveTrigger(trigger);
                                        _triggers.Remove(trigger);
                                    }));
                            }

                            // Scene config 2 holds the unlock rule for the area that decides
                            // whether the buy-worker guide counts as done.
                            var specifiedAreaConditions = _travelModule.GetSceneConfig(2); // 指定区域的配置
                            if (_travelModule.IsTravelUnlock(specifiedAreaConditions.Type, specifiedAreaConditions.Condition))
                            {
                                // 指定区域解锁状态下，判定引导为已完成
                                _guideTipsArrowModule.MarkBuyWorkerComplete();
                            }
                            else if (specifiedAreaConditions.Type == 2)
                            {
                                _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.ActiveSpecifiedArea,
                                           new UTAActiveSpecifiedArea(specifiedAreaConditions.Condition),
                                           trigger =>
                                           {
                                               _guideTipsArrowModule.MarkBuyWorkerComplete();
                                               _triggerModule.RemoveTrigger(trigger);
                                               _triggers.Remove(trigger);
                                           }));
                            }
                        }
                        else
                        {
                            ButtonAdd.gameObject.SetActive(false);
                        }
                        break;
                    // The energy plus button shows as locked until the guide module says it may be
                    // used. The guide event refreshes this state.
                    case ResourceType.Power:
                        _guideTipsArrowModule.RegisterElement(GuideTipsArrowUIElement.MainPhysicalAdd, ButtonAdd.transform);
                        bool isMetCondition = _guideTipsArrowModule.PhysicalAddButtonActive();
                        ButtonAdd.Selected = !isMetCondition;
                        break;
                    // Ticket bars never offer a way to buy more.
                    case ResourceType.TicketLow:
                    case ResourceType.TicketMiddle:
                    case ResourceType.TicketHigh:
                        ButtonAdd.gameObject.SetActive(false);
                        break;
                    default:
                        break;
                }
            }
            return base.OnOpen(context);
        }

        [Event(global::Game.Constant.EventIdDef.UiBlockUnlocked)]
        public void OnUiUnlocked(IEvent e)
        {
            // Reacts only when the shop lock is released, and only on Gold or Diamond bars.
            if ((Hotfix.Common.Constant.UIDef.UiBlockType)e.GetContext() != Hotfix.Common.Constant.UIDef.UiBlockType.ShopUi) return;
            if (_resourceType != ResourceType.Gold && _resourceType != ResourceType.Diamond) return;
            ButtonAdd.Selected = false;
        }

        [Event(global::Game.Constant.EventIdDef.ShowGuideArrowTips)]
        public void OnShowGuideArrowTips(IEvent e)
        {
            if (_resourceType != ResourceType.Power) return;
            // Only context value 1 refreshes the energy button; other values are ignored.
            if ((int)e.GetContext() != 1) return;
            bool isMetCondition = _guideTipsArrowModule.PhysicalAddButtonActive();
            ButtonAdd.Selected = !isMetCondition;
        }

        /// <summary>
        /// Both the button and its inner panel start the same handler, so either area can be
        /// tapped.
        /// </summary>
        [ComponentEvent("Progress/Add", ViewEventType.ButtonClick, 0, 0, SoundId: SoundIdDef.UIClick)]
        [ComponentEvent("Progress/Add/PanelAdd", ViewEventType.ButtonClick, 0, 0, SoundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnAddClick()
        {
            switch (_resourceType)
            {
                case ResourceType.Gold:
                case ResourceType.Diamond:
                    // Without a lock state from OnOpen, the click is ignored.
                    if (_lockState == null) return;
                    if (!_lockState.IsUnLocked())
                    {
                        Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADD_LOCKED");
                    }
                    else
                    {
                        if (_resourceType == ResourceType.Gold)
                        {
                            var shopPanel = await Views.View.CreateTopView<ShopPanel>(CancellationToken: GetDestroyCancellationToken());
                            shopPanel.ChangePage(0);
                            var eventLogModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>();
                            eventLogModule.LogClickCoinShop();
                        }
                        else if (BuyDiamondEnable == 1)
                        {
                            await Views.View.CreateTopView<Game.UI.RechargeShop.RechargeShopPanel>(CancellationToken: GetDestroyCancellationToken());
                            var eventLogModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>();
                            eventLogModule.LogClickDiamondShop();
                        }
                    }
                    break;
                case ResourceType.Power:
                    if (!_guideTipsArrowModule.PhysicalAddButtonActive())
                    {
                        Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_TIPS_ENERGY");
                        break;
                    }
                    await Views.View.CreateTopView<ManualShopPanel>(CancellationToken: GetDestroyCancellationToken());
                    break;
                // Checks the switch again because the button can still receive clicks even when
                // hidden.
                case ResourceType.Worker:
                    if (BuyWorkerEnable != 1) break;
                    if (SceneModule.CurrentLevel < _functionCondition)
                    {
                        // 解锁条件检测
                        Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADD_LOCKED");
                        break;
                    }

                    // Marks the guide as done before the panel opens, so it is marked even if the
                    // panel fails to load.
                    _guideTipsArrowModule.MarkBuyWorkerComplete();
                    await Views.View.CreateTopView<WorkerPanel>(CancellationToken: GetDestroyCancellationToken());
                    break;
                default:
                    // Resource types without a handled case, such as tickets, Key or Exp, throw
                    // here if the button is clicked.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Removes every trigger that has not fired, so callbacks never run against a closed bar.
        /// </summary>
        protected override bool OnClose()
        {
            if (_triggers.Count > 0)
            {
                foreach (var trigger in _triggers)
                {
                    _triggerModule.RemoveTrigger(trigger);
                }
                _triggers.Clear();
            }

            if (_resourceType == ResourceType.Power)
            {
                // Ids 1 and 4 must match the elements registered in OnOpen for energy and workers.
                _guideTipsArrowModule.UnRegisterElement(1);
            }
            if (_resourceType == ResourceType.Worker)
            {
                _guideTipsArrowModule.UnRegisterElement(4);
            }
            return base.OnClose();
        }
        /// <summary>
        /// Two levels of inheritance are bound, so the attributes on CoinCommon are also applied.
        /// </summary>
        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
