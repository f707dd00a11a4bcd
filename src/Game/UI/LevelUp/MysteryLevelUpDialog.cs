/*
 * Shows the level-up reward dialog that a scene level-up trigger opens, and then hands out the
 * rewards when the player closes it. OnOpen reads the new and old level from the trigger result
 * and refuses to open unless the level went up. InitUi asks LevelUtils for the gold, diamond and
 * power reward of that level span, records a ResourceAddedEventContext for each one found, and
 * fills the three reward rows. A click on the close button starts ReceiveReward and the close
 * animation together. ReceiveReward fires fly-out effects from each row and, 800 ms later,
 * dispatches the recorded resource refresh events.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using System.Collections.Generic;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using vFrame.UI;
using Game.Constant;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.LevelUp
{
    [Asset("Assets/Bundles/UI/UIView/LevelUp/Prefabs/MysteryLevelUpDialog.prefab")]
    [UIView("Dialog")]
    [Sound(SoundIdDef.LevelUp)]
    public class MysteryLevelUpDialog : UIPanel
    {
        [Component("SafeArea/TextLevel")]
        public UIText TextLevel;

        [Component("SafeArea/RewardsContent/RewardEnergy/TextNum")]
        public UIText TextEnergy;

        [Component("SafeArea/RewardsContent/RewardDiamond/TextNum")]
        public UIText TextDiamond;

        [Component("SafeArea/RewardsContent/RewardCoin/TextNum")]
        public UIText TextCoin;

        [GameObject("SafeArea/RewardsContent/RewardEnergy")]
        public GameObject EnergyObj;

        [GameObject("SafeArea/RewardsContent/RewardDiamond")]
        public GameObject DiamondObj;

        [GameObject("SafeArea/RewardsContent/RewardCoin")]
        public GameObject CoinObj;

        /// <summary>
        /// Set on the first close click so that later clicks neither dispatch the rewards again nor
        /// restart the close animation.
        /// </summary>
        private bool _isClose;
        private int _level;
        private int _oldLevel;
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        /// <summary>
        /// One entry per reward type that LevelUtils returned, filled in InitUi and sent out in
        /// order by ReceiveReward.
        /// </summary>
        private readonly List<ResourceAddedEventContext> _rewards = new List<ResourceAddedEventContext>();
        private int _addGold;
        private int _addDiamond;
        private int _addPower;

        protected override UniTask<bool> OnOpen(object context)
        {
            // When the result is not a UTRSceneLevelUp, both levels keep their current values; on
            // a fresh instance they are both 0, so the check below rejects the open.
            var eventContext = (context as IUniversalTrigger).GetResult() as UTRSceneLevelUp;
            if (eventContext != null)
            {
                _level = eventContext.Level;
                _oldLevel = eventContext.OldLevel;
            }

            // Returning false without calling base.OnOpen keeps the dialog from showing when
            // nothing went up, for example with level 5 and old level 5.
            if (_level <= _oldLevel)
            {
                return UniTask.FromResult(false);
            }

            InitUi();
            return base.OnOpen(context);
        }

        private void InitUi()
        {
            TextLevel.text = $"{_level}";

            // The reward covers the whole span from the old level to the new level, and each
            // amount lands in its field through the out argument so that ResetUi and ReceiveReward
            // can read it later.
            var dic = LevelUtils.GetUpgradeReward(2, _level, _oldLevel);
            if (dic.TryGetValue(ResourceType.Gold, out _addGold))
            {
                // NewValue captures the player's gold as it stands when the dialog opens, and
                // DeltaValue is the amount granted.
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Gold,
                    NewValue = _playerModule.Gold,
                    DeltaValue = _addGold
                });
            }

            if (dic.TryGetValue(ResourceType.Diamond, out _addDiamond))
            {
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Diamond,
                    NewValue = _playerModule.Diamond,
                    DeltaValue = _addDiamond
                });
            }
            
            if (dic.TryGetValue(ResourceType.Power, out _addPower))
            {
                // Power is read from the scene module rather than the player module, unlike gold
                // and diamonds.
                _rewards.Add(new ResourceAddedEventContext()
                {
                    ResourceType = ResourceType.Power,
                    NewValue = _sceneModule.CurrentPower,
                    DeltaValue = _addPower
                });
            }

            // Each row is shown or hidden from its own amount, so a span with no diamond reward
            // hides the diamond row.
            ResetUi(EnergyObj, TextEnergy, _addPower);
            ResetUi(DiamondObj, TextDiamond, _addDiamond);
            ResetUi(CoinObj, TextCoin, _addGold);
        }

        private void ResetUi(GameObject obj, UIText uiText, int value)
        {
            // A value of zero or less hides the row, and the method returns before writing any
            // text, so a hidden row keeps whatever text it had before.
            obj.SetActive(value > 0);
            if (value <= 0)
            {
                return;
            }

            uiText.text = $"{value}";
        }

        private void PlayEffect(ResourceType type, int count, Vector3 startPosition)
        {
            var context = new UIPlayEffectEventContext(startPosition);
            context.ResourcesContexts.Add(new ResourcesContext(type, count));
            Singleton<GameApp>.Instance().GetEventDispatcher()
                .DispatchEvent(EventIdDef.UIPlayEffect, context);
        }

        /// <summary>
        /// Effects start only for positive amounts, and each one starts from the world position of
        /// the row that shows that resource.
        /// </summary>
        private async UniTaskVoid ReceiveReward()
        {
            if (_addPower > 0)
            {
                PlayEffect(ResourceType.Power, _addPower, EnergyObj.transform.position);
            }

            if (_addGold > 0)
            {
                PlayEffect(ResourceType.Gold, _addGold, CoinObj.transform.position);
            }

            if (_addDiamond > 0)
            {
                PlayEffect(ResourceType.Diamond, _addDiamond, DiamondObj.transform.position);
            }

            // The delay is cancelled if the panel is destroyed, and in that case none of the
            // refresh events are dispatched.
            await UniTask.Delay(800, cancellationToken: GetDestroyCancellationToken());
            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // One ResourcesAddRefresh event goes out per recorded reward, in the order gold,
            // diamond, power as InitUi added them.
            foreach (var eventContext in _rewards)
            {
                dispatcher.DispatchEvent(EventIdDef.ResourcesAddRefresh, eventContext);
            }
        }

        [ComponentEvent("/", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if (_isClose)
            {
                return;
            }

            _isClose = true;
            // Fire-and-forget, so the effects and the delayed refresh run while the close
            // animation plays, and the rewards go out even though Recycle follows right after.
            ReceiveReward().Forget();
            // The panel is recycled only after the 0.8 second close animation has finished.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(), 0.8f);
            Recycle();
        }
    }
}
