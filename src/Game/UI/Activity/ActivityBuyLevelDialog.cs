/*
 * Offers the player a diamond purchase of an activity's next level. OnOpen reads the ActivityObj
 * context, asks ActivityModule for the 1-based next index and shows that award's Level on the buy
 * button. The opener supplies a close action and a recharge function through SetCallback. A buy
 * click either buys the level and closes with the panel close animation, or, when the shop refuses
 * the cost, plays the hide clip and awaits the recharge function. The _isClick flag keeps buy and
 * cancel from overlapping.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Shop;
using Hotfix.Generate;
using System;
using UnityEngine;
using vFrame.UI;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityBuyLevelDialog.prefab")]
    [UIView(UIDepth.Dialog)]
    public class ActivityBuyLevelDialog : UIPanel
    {
        [Component("SafeArea/ImageBG/ButtonGroup/ButtonBuy/TextNum")]
        public UIText TextNum;

        [Component("/")]
        public Animation Ani;

        /// <summary>
        /// Shared by both button handlers. The buy handler clears it when it finishes, while cancel
        /// leaves it set because the panel is recycled.
        /// </summary>
        private bool _isClick;
        /// <summary>
        /// 1-based: the award shown and priced is AwardList[_nextIndex - 1], while BuyLevel
        /// receives _nextIndex itself.
        /// </summary>
        private int _nextIndex;

        private Action _closeAction;
        private Func<UniTask> _rechargeFuc;
        private ActivityObj _actObj;

        private static readonly ShopModule ShopModule = GetModule<ShopModule>();
        private static readonly ActivityModule ActModule = GetModule<ActivityModule>();
        protected override UniTask<bool> OnOpen(object context)
        {
            _actObj = context as ActivityObj;
            _nextIndex = ActModule.GetNextIndex(_actObj.ActivityId);
            // Opening fails when _nextIndex is below 1 or _nextIndex + 1 exceeds the award count;
            // e.g. with 5 awards, an index from 1 to 4 opens.
            if (_nextIndex < 1 || _nextIndex + 1 > _actObj.AwardList.Count) 
                return UniTask.FromResult(false);

            // For example, a _nextIndex of 2 shows the Level of AwardList[1].
            TextNum.text = _actObj.AwardList[_nextIndex - 1].Level.ToString();
            return base.OnOpen(context);
        }
        
        public void SetCallback(Action closeAction, Func<UniTask> rechargeFunc)
        {
            _closeAction = closeAction;
            _rechargeFuc = rechargeFunc;
        }

        public void PlayAnimation(bool isShow = true)
        {
            Ani.Play(isShow ? "TongYongTanChu" : "TongYongXiaoShi");
        }
        
        [ComponentEvent("SafeArea/ImageBG/ButtonGroup/ButtonBuy", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonBuyClick()
        {
            if (_isClick)
                return;

            _isClick = true;

            // The cost checked is the award's Level value, counted in diamonds.
            if (ShopModule.CouldBuy(ResourceType.Diamond, _actObj.AwardList[_nextIndex - 1].Level))
            {
                ActModule.BuyLevel(_actObj.ActivityId, _nextIndex);
                await CloseSelf();
            }
            else
            {
                if (_rechargeFuc != null)
                {
                    // The dialog is not recycled on this path. It stays alive while the recharge
                    // task runs, and the button unlocks again afterwards.
                    PlayAnimation(false);
                    await _rechargeFuc();             
                }
            }
            _isClick = false;
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonGroup/ButtonCancel", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCancelClick()
        {
            if (_isClick) 
                return;

            _isClick = true;

            await CloseSelf();
        }

        private async UniTask CloseSelf()
        {
            // The close animation finishes first, then the close action runs, then the panel is
            // recycled. A null close action is skipped.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            
            _closeAction?.Invoke();

            Recycle();
        }
    }
}
