/*
 * Shows a finished main task with its picture and reward list, and sends the reward sequence when
 * the dialog closes, with an optional rewarded ad path. OnOpen reads the task id, builds the view,
 * swaps the ad button image when the player owns no-ads, and waits one second before accepting
 * input. UpdateReward creates one TaskCompletedItem and one ResourceAddedEventContext for each
 * positive gold, diamond and exp amount. ReceiveReward plays the items' effects and dispatches the
 * queued ResourceAdd events 800 ms later. Both buttons share _isClose as a one-shot gate, and the
 * ad path also adds the task's amounts through the player and scene modules before the same
 * sequence.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using Game;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Task.MainTask;
using XlsxConvert.Auto;
using TaskConf = XlsxConvert.Auto.TaskConf;

namespace Hotfix.Game.UI.Task
{
    [Asset("Assets/Bundles/UI/UIView/Task/Prefabs/TaskCompletedDialog.prefab")]
    [UIView("Dialog", animation: false, fullScreen: false)]
    [Sound(SoundIdDef.FinishMainTask)]
    public class TaskCompletedDialog : UIPanel
    {
        [Component("SafeArea/TaskItem/ImageGoods")] public UIImage ImageGoods;
        [GameObject("SafeArea/Rewards/RewardsArea")] public GameObject Rewards;
        [GameObject("ButtonAd")] public GameObject ButtonAd;
        [Component("ButtonAd/Image")] public UIImage ButtonAdImage;

        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();
        /// <summary>
        /// Reward items waiting for their effect; ReceiveReward clears this list after playing
        /// them.
        /// </summary>
        private readonly List<TaskCompletedItem> _completedItems = new List<TaskCompletedItem>();
        /// <summary>
        /// One event per positive reward, built while the reward list is created, so NewValue is
        /// the balance read at open time.
        /// </summary>
        private readonly List<ResourceAddedEventContext> _rewards = new List<ResourceAddedEventContext>();
        private int _taskId;

        private IUniversalTrigger _data;
        /// <summary>
        /// Opened after the delay in OnOpen and closed by the first accepted click on either
        /// button; only a failed ad reopens it.
        /// </summary>
        private bool _isClose;
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _isClose = false;

            // A missing or wrongly typed context makes the open report failure.
            _data = context as IUniversalTrigger;

            if (_data == null)
            {
                return false;
            }
            if (_data.GetResult() is UTRFinishMainTask mainTask)
            {
                _taskId = mainTask.TaskId;
            }

            UpdateView();
            // The sprite is swapped only after the view is built and before the input delay
            // starts.
            if (_playerModule.HasBuyNoAds(out _))
            {
                ButtonAdImage.sprite =
                    await this.LoadAssetAsync<Sprite>(
                        CostItemImageNoAds);
            }
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());

            _isClose = true;
            return true;
        }

        private void UpdateView()
        {
            var mainTaskModule = View.GetModule<MainTaskModule>();
            var dailyTaskModule = View.GetModule<DailyTaskModule>();
            var str = string.Empty;
            // The task is looked up by the id read from the trigger result, and its icon path is
            // resolved through DailyTaskModule.
            var taskInfo = mainTaskModule.GetCurTaskById(_taskId);
            mainTaskModule.SetMainTaskPhotoOffsetAndScale(ImageGoods.rectTransform,taskInfo.Info.Id);
            str = dailyTaskModule.GetPath(taskInfo.Info.Icon);
            var skin = this.LoadAsset<Sprite>(str);
            ImageGoods.sprite = skin;
            // The ad button starts hidden each time the view is built and is shown only when both
            // checks below pass.
            ButtonAd.SetActive(false);
            if (FunctionUtils.GetIntValue((int)ConstantDef.Key_OpenAdvert) == 1)
            {
                var level = FunctionUtils.GetIntValue((int)ConstantDef.Key_TaskRewardDouble);
                // The level must be above the guide level and no higher than the configured limit;
                // for example, with a limit of 20 and a guide level of 3, levels 4 through 20 show
                // the button.
                if (_sceneModule.CurrentLevel <= level
                    && _sceneModule.CurrentLevel > (int)ConstantDef.GuideLevel)
                {
                    ButtonAd.SetActive(true);
                }
            }
            // Runs without being awaited, so reward items may still be loading during the
            // one-second delay in OnOpen.
            UpdateReward(taskInfo.Info).Forget(); 
        }

        /// <summary>
        /// Amounts are handled in a fixed order of gold, diamond, then exp, each awaited in turn,
        /// so the items appear in that order; zero or negative amounts produce neither an item nor
        /// an event.
        /// </summary>
        private async UniTaskVoid UpdateReward(TaskConf.TaskConf_task_Record record)
        {
            var gold = record.Gold;
            var diamond = record.Diamond;
            var exp = record.Exp;
            if (gold > 0)
            {
                var completedItem = await CreateSubView<TaskCompletedItem>(Rewards.transform);
                completedItem.SetData(ResourceType.Gold,gold);
                _completedItems.Add(completedItem);
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Gold,
                    NewValue = _playerModule.Gold,
                    DeltaValue = gold,
                });
            }
            if (diamond > 0)
            {
                var completedItem = await CreateSubView<TaskCompletedItem>(Rewards.transform);
                completedItem.SetData(ResourceType.Diamond,diamond);
                _completedItems.Add(completedItem);
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Diamond,
                    NewValue = _playerModule.Diamond,
                    DeltaValue = diamond,
                });
            }
            if (exp > 0)
            {
                var completedItem = await CreateSubView<TaskCompletedItem>(Rewards.transform);
                completedItem.SetData(ResourceType.Exp,exp);
                _completedItems.Add(completedItem);
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Exp,
                    NewValue = _sceneModule.CurrentExp,
                    DeltaValue = exp,
                });
            }
        }

        private async UniTaskVoid ReceiveReward()
        {
            // Each item raises its own effect event; clearing the list afterwards keeps a later
            // call from replaying the effects.
            foreach (var taskCompletedItem in _completedItems)
            {
                taskCompletedItem.PlayAnim();
            }
            _completedItems.Clear();
            // The 800 ms wait matches the 0.8 close-animation duration, so the resource events
            // fire once the effects have been started and the panel has animated out.
            await UniTask.Delay(800, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            var e = Singleton<GameApp>.Instance().GetEventDispatcher();
            foreach (var resourceAddedEventContext in _rewards)
            {
                e.DispatchEvent((int) CustomEventTypeDef.ResourceAdd, resourceAddedEventContext);    
            }
        }

        [ComponentEvent("ButtonClose")]
        public async UniTaskVoid OnCloseClick()
        {
            if (!_isClose)
            {
                return;
            }
            // Closing the gate first means repeated close clicks and the ad button are ignored
            // from here on.
            _isClose = false;
            
            // Runs alongside the close animation; Recycle waits only for the animation, not for
            // the reward events.
            ReceiveReward().Forget();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(),0.8f);
            Recycle(); 
        }

        [ComponentEvent("ButtonAd")]
        public async UniTaskVoid OnButtonAdClick()
        {
            // Repeats the checks UpdateView used to show the button, so a click outside those
            // conditions does nothing.
            if (FunctionUtils.GetIntValue((int)ConstantDef.Key_OpenAdvert) == 0)
            {
                return;
            }

            var level = FunctionUtils.GetIntValue((int) ConstantDef.Key_TaskRewardDouble);
            if (_sceneModule.CurrentLevel > level || 
                _sceneModule.CurrentLevel <= (int) ConstantDef.GuideLevel)
            {
                return;
            }
            // The shared gate is checked after the configuration checks and closed before the ad
            // is shown, so only one ad request can be in flight.
            if (!_isClose)
            {
                return;
            }
            _isClose = false;
            // The ad type is set before the request.
            _playerModule.AdType = AdvertisingType.TaskCompleteAd;
            var r = await Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // On any result other than success the gate is reopened so the player can retry or
            // close, and a notice is shown that depends on whether no ad was available or the ad
            // failed.
            if (r != (int)ConstantDef.ShowRewardedAdSuccess)
            {
                _isClose = true;
                if (r == (int)ConstantDef.ShowRewardedAdNoAd)
                {
                    Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");    
                }
                return;
            }
            // The ad counter is updated only after a successful ad, before the rewards are added.
            _playerModule.AddPlayAdCount(1);
            var taskInfo = View.GetModule<MainTaskModule>().GetCurTaskById(_taskId);
            var gold = taskInfo.Info.Gold;
            var diamond = taskInfo.Info.Diamond;
            var exp = taskInfo.Info.Exp;
            if (gold > 0)
            {
                // Gold and diamond go through the player module and exp through the scene module,
                // each only when positive, mirroring the checks in UpdateReward.
                _playerModule.AddPlayerResources(ResourceType.Gold,gold);
            }
            if (diamond > 0)
            {
                _playerModule.AddPlayerResources(ResourceType.Diamond,diamond);
            }
            if (exp > 0)
            {
                _sceneModule.AddSceneResources(ResourceType.Exp,exp);
            }
            // After the extra amounts are added, the same effect-and-event sequence and close
            // animation as the close button run.
            ReceiveReward().Forget();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(),0.8f);
            Recycle();
        }
    }
}
