/*
 * Sub view that lists the reward goods of a land and is opened from the castle button on
 * BuyLandPanel with the same LandContext. OnOpen requires a LandContext, sets the title and the
 * reward rows, and then returns the base open result. Each row is an ItemIcon built from one
 * reward pair. The root or the close button plays the close animation once and then recycles the
 * view.
 */
using Cysharp.Threading.Tasks;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using System;
using System.Collections.Generic;
using UnityEngine;
using UIText = vFrame.UI.UIText;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Land
{
    [Asset("Assets/Bundles/UI/UIView/BuyLandGift/Prefabs/LandRewardPanel.prefab")]
    
    public class LandRewardPanel : UIItem
    {
        [Component("SafeArea/Panel/Title/TextTitle")]
        public UIText TextTitle;
        [SubView("SafeArea/Panel/ScrollReward/Viewport/Content")]
        public UILayoutGroup<ItemIcon> RewardGroup;
        
        private LandContext _landContext;
        private List<Tuple<int, int>> _rewards;
        private bool _isClickClose;
        /// <summary>
        /// This method is not async, so an invalid context returns an already completed false
        /// without calling the base OnOpen.
        /// </summary>
        protected override UniTask<bool> OnOpen(object context)
        {
            if (context is LandContext landContext)
            {
                _landContext = landContext;
                InitUI();
                return base.OnOpen(context);
            }
            Debug.LogError("LandRewardPanel invalid context!");
            return UniTask.FromResult(false);
        }

        private void InitUI()
        {
            TextTitle.text = _landContext.Name.GetLocalizedText();
            _rewards = _landContext.GetRewards();

            // With no rewards, only the title is set. No row action is registered and the list is
            // not rebuilt.
            if (_rewards == null || _rewards.Count <= 0)
                return;
            // The action is registered before the count and the rebuild so that every built row
            // gets opened.
            RewardGroup.SetItemEnabledAction(OnItemIconEnabled);
            RewardGroup.ItemCount = _rewards.Count;
            RewardGroup.ForceRebuildItems(false);
        }

        private async UniTaskVoid OnItemIconEnabled(ItemIcon item, int index)
        {
            // The pair's first and second values are passed in that order to FromConfig as a Goods
            // icon. Clicking is then enabled on the opened icon.
            var goods = _rewards[index];
            await item.Open(ItemIconContext.FromConfig(ItemIconType.Goods, goods.Item1, goods.Item2));
            item.SetClickEnabled(true);
        }

        [ComponentEvent("/", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/Panel/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            // This guard prevents a second click, or a click on a destroyed object, from replaying
            // the animation or recycling again.
            if(_isClickClose || GameObject==null) return;
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
