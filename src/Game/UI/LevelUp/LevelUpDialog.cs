/*
 * Shows the level-up dialog for a scene upgrade trigger. On open it reads the new and old level
 * from the trigger, refuses to open unless the level rose, then fills in the level text and the
 * reward rows and decides whether the ad button is shown. Closing or a successful rewarded ad
 * plays fly effects for each reward, then broadcasts the stored resource contexts 800 ms later,
 * and recycles the panel after a 1000 ms exit animation. The ad path also credits the upgrade
 * reward to the player and scene modules. A shared click lock stops double presses and blocks
 * input for the first two seconds.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using vFrame.Core.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers.Results;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using Game;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using Game.Constant;

namespace Hotfix.Game.UI.LevelUp
{
    [Asset("Assets/Bundles/UI/UIView/LevelUp/Prefabs/LevelUpDialog.prefab")]
    [UIView("Dialog")]
    [Sound(SoundIdDef.LevelUp, SoundIdDef.None)]
    public class LevelUpDialog : UIPanel
    {
        #region 常量

        /// <summary>
        /// Upper limit on how many effect icons one resource may spawn, whatever the reward amount.
        /// </summary>
        private const int MaxEffectCount = 6;

        #endregion

        /// <summary>
        /// The trigger passed as the open context; only its result is read.
        /// </summary>
        private IUniversalTrigger _data;

        private int _curLevel = 0;
        private int _oldLevel = 0;

        /// <summary>
        /// Both modules are looked up once, when the panel object is built, and reused on every
        /// open.
        /// </summary>
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();
        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        /// <summary>
        /// Filled by UpdateView with one context per reward type found, and broadcast in order by
        /// ReceiveReward after the effect delay.
        /// </summary>
        private readonly List<ResourceAddedEventContext> _rewards = new List<ResourceAddedEventContext>();
        private const int MainSceneId = 1;
        
        #region 组件/物体/事件
        [Component("SafeArea/ImageBG/TextLevel")]
        public UIText TextLevel;

        [GameObject("SafeArea/Rewards/RewardsArea/RewardEnergy")]
        public GameObject RewardEnergy;

        [GameObject("SafeArea/Rewards/RewardsArea/RewardCoin")]
        public GameObject RewardCoin;

        [GameObject("SafeArea/Rewards/RewardsArea/RewardDiamond")]
        public GameObject RewardDiamond;

        [Component("SafeArea/Rewards/RewardsArea/RewardEnergy/TextNum")]
        public UIText EnergyNum;

        [Component("SafeArea/Rewards/RewardsArea/RewardCoin/TextNum")]
        public UIText CoinNum;

        [Component("SafeArea/Rewards/RewardsArea/RewardDiamond/TextNum")]
        public UIText DiamondNum;

        [GameObject("ButtonAd")]
        public GameObject ButtonAd;
        #endregion

        /// <summary>
        /// Set by the TryGetValue calls in UpdateView; a missing reward type leaves the field at 0,
        /// which hides its row and skips its effect.
        /// </summary>
        private int _addGold;
        private int _addDiamond;
        private int _addPower;

        #region 构造/析构/Override

        /// <summary>
        /// Blocks the close and ad buttons for the first 2 seconds and after either has been
        /// pressed.
        /// </summary>
        private bool _isClickLocked = false;
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _data = context as IUniversalTrigger;
            // If the context is not a trigger with a scene level-up result, both levels keep their
            // earlier values, which are 0 on the first open.
            if (_data?.GetResult() is UTRSceneLevelUp result)
            {
                _curLevel = result.Level;
                _oldLevel = result.OldLevel;
            }
            
            // Equal or falling levels, including the 0 and 0 case, make OnOpen return false so the
            // dialog does not open.
            if (_curLevel <= _oldLevel)
            {
                return false;
            }
            // Started without awaiting, so the lock runs in the background while the view is
            // filled in at once.
            DelayOpenCloseButton().Forget();
            UpdateView();
            
            // Both log calls fire only in scene 1; reaching level 2 also logs the guide as
            // finished, and levels 2 to 9 log the level-up.
            if (View.GetModule<SceneModule>().CurrentSceneId == MainSceneId && _curLevel == 2)
            {
                View.GetModule<EventLogModule>().LogGuideFinish();
            }

            if (View.GetModule<SceneModule>().CurrentSceneId == MainSceneId && _curLevel <= 9)
            {

                View.GetModule<EventLogModule>().LogLevelUp(_curLevel);
            }
            return true;
        }
        private void UpdateView()
        {
            TextLevel.text = _curLevel.ToString();
            // Gets the reward for going from the old level to the new one as a resource-to-amount
            // map, which is read once per resource type below.
            var reward = LevelUtils.GetUpgradeReward(1, _curLevel, _oldLevel);
            if (reward.TryGetValue(ResourceType.Gold, out _addGold))
            {
                _rewards.Add(new ResourceAddedEventContext()
                    { ResourceType = ResourceType.Gold, NewValue = _playerModule.Gold, DeltaValue = _addGold });
            }

            if (reward.TryGetValue(ResourceType.Diamond, out _addDiamond))
            {
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Diamond, NewValue = _playerModule.Diamond, DeltaValue = _addDiamond
                });
            }

            if (reward.TryGetValue(ResourceType.Power, out _addPower))
            {
                _rewards.Add(new ResourceAddedEventContext()
                    { ResourceType = ResourceType.Power, NewValue = _sceneModule.CurrentPower, DeltaValue = _addPower });
            }
            // A row is shown only for a positive amount, so a zero or negative entry in the map
            // still hides it.
            RewardEnergy.SetActive(_addPower > 0);
            RewardCoin.SetActive(_addGold > 0);
            RewardDiamond.SetActive(_addDiamond > 0);

            EnergyNum.text = _addPower.ToString();
            CoinNum.text = _addGold.ToString();
            DiamondNum.text = _addDiamond.ToString();
            
            // The ad button starts hidden and is shown only when setting 2005 equals 1 and the
            // current scene level does not go past setting 2028.
            ButtonAd.SetActive(false);

            if (FunctionUtils.GetIntValue(2005) == 1)
            {
                var level = FunctionUtils.GetIntValue(2028);
                if (_sceneModule.CurrentLevel <= level)
                {
                    ButtonAd.SetActive(true);
                }
            }
        }

        /// <summary>
        /// 领取奖励
        /// </summary>
        private async UniTaskVoid ReceiveReward()
        {
            // Each resource with a positive amount gets its own effect, anchored at that
            // resource's row so the icons start from it.
            if (_addPower > 0)
            {
                PlayAnim(ResourceType.Power, RewardEnergy.transform, _addPower);
            }

            if (_addGold > 0)
            {
                PlayAnim(ResourceType.Gold, RewardCoin.transform, _addGold);
            }

            if (_addDiamond > 0)
            {
                PlayAnim(ResourceType.Diamond, RewardDiamond.transform, _addDiamond);
            }

            // The 800 ms wait lets the effects play before the refresh events go out. It uses the
            // destroy token, so the events are not sent if the panel is destroyed first.
            await UniTask.Delay(800, cancellationToken: GetDestroyCancellationToken());
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            foreach (var context in _rewards)
            {
                eventDispatcher.DispatchEvent(EventIdDef.ResourcesAddRefresh, context);
            }
        }

        private void PlayAnim(ResourceType type, Transform item, int count)
        {
            // Clamps the effect count. For example, 10 gold spawns 6 icons and 3 gold spawns 3.
            count = count >= MaxEffectCount ? MaxEffectCount : count;
            var eventContext = new UIPlayEffectEventContext(item);
            eventContext.ResourcesContexts.Add(new ResourcesContext(type, count));
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect,
                eventContext);
        }

        /// <summary>
        /// 延迟打开关闭按钮
        /// </summary>
        private async UniTaskVoid DelayOpenCloseButton()
        {
            _isClickLocked = true;
            await UniTask.Delay(2000, cancellationToken: GetDestroyCancellationToken());
            _isClickLocked = false;
        }
        #endregion
        #region 事件响应/处理函数

        /// <summary>
        /// 关闭
        /// </summary>
        [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("ButtonClose", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            // Ignores presses while the opening lock or an earlier press holds the lock; otherwise
            // it takes the lock so later presses do nothing.
            if (_isClickLocked)
            {
                return;
            }
            _isClickLocked = true;
            ReceiveReward().Forget();
            // The exit animation and the 1000 ms wait run while ReceiveReward's 800 ms delay
            // passes, so the refresh events go out before Recycle.
            Transform.ResetThenPlayByName("ShengjiXiaoShi", true);
            await UniTask.Delay(1000, cancellationToken: GetDestroyCancellationToken());
            Recycle();
        }

        /// <summary>
        /// 奖励
        /// </summary>
        [ComponentEvent("ButtonAd", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnButtonAdClick()
        {
            // Repeats the same two setting checks that decide whether the button is visible, so a
            // press is ignored if they no longer pass.
            if (FunctionUtils.GetIntValue(2005) == 0)
            {
                return;
            }
            
            var level = FunctionUtils.GetIntValue(2028);
            if (_sceneModule.CurrentLevel > level)
            {
                return;
            }

            if (_isClickLocked)
            {
                return;
            }
            
            _isClickLocked = true;
            _playerModule.AdType = AdvertisingType.LevelUpAd;
            int res = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // A result of 0 means the ad finished. Any other result releases the lock so the
            // player can try again: 2 shows the no-ad message and every other code shows the
            // failure message.
            if (res!=0)
            {
                _isClickLocked = false;
                if (res == 2)
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }
                
                return;
            }
            
            _playerModule.AddPlayAdCount();
            // The reward map is worked out again from the same levels. Gold and diamond go to the
            // player module and power to the scene module, and any other resource type is skipped.
            var unlockRewards = LevelUtils.GetUpgradeReward(1, _curLevel, _oldLevel);
            if (unlockRewards.Count > 0)
            {
                foreach (var reward in unlockRewards)
                {
                    switch (reward.Key)
                    {
                        case ResourceType.Gold:
                        case ResourceType.Diamond:
                            _playerModule.AddPlayerResources(reward.Key, reward.Value);
                            break;
                        case ResourceType.Power:
                            _sceneModule.AddSceneResources(reward.Key, reward.Value);
                            break;
                    }

                }
            }
            // After crediting, this follows the same effect, exit and recycle steps as the close
            // button.
            ReceiveReward().Forget();
            
            Transform.ResetThenPlayByName("ShengjiXiaoShi", true);
            await UniTask.Delay(1000, cancellationToken: GetDestroyCancellationToken());
            Recycle();
        }

        #endregion
    }
}
