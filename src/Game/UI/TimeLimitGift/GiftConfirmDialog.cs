/*
 * Shows a confirmation for the TimeLimitGiftObj passed as its open context. On open it shows the
 * gift's ItemIcon2 and one text listing each reward as "name*count", then the localized extra gift
 * name, all joined with "、". The dialog leaves buying and the close result to callbacks supplied
 * through SetHandler. Buy calls the handle, while close or cancel starts the close animation and
 * calls the close callback once.
 */
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.TimeLimitGift;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/GiftConfirmDialog.prefab", false)]
    [UIView("Dialog", false, false)]
    public class GiftConfirmDialog : UIPanel
    {
        [Component("SafeArea/ImageBG/Content/Reward")]
        public UIText TextReward;
        
        [Component("SafeArea/ImageBG/Content/Image")]
        public UIImage Image;

        private Func<UniTask> _handle;
        private Action _close;
        private bool _isClickClose;
        private TimeLimitGiftObj _data;

        /// <summary>
        /// OnOpen fills the view from the context before the base open and always reports true.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            _data = (TimeLimitGiftObj) context;
            UpdateView();
            await base.OnOpen(context);
            return true;
        }

        private void UpdateView()
        {
            Image.sprite =
                LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/TimeLimitGift/Textures/", _data.ItemIcon2));
            // For example, rewards of Gold ×100 and a goods item named Sword ×2 give "<localized
            // gold>*100、Sword*2、<extra name>".
            var nameList = new List<string>();
            for (var i = 0; i < _data.RewardList.Count; i++)
            {
                var item = _data.RewardList[i];
                var name = "";
                if (item.RewardType == RewardTypeDef.Goods)
                {
                    name = GoodsUtils.GetGoodsName(item.GoodsId);
                }
                else
                {
                    // A reward type outside these four leaves name empty, so its entry reads
                    // "*count".
                    switch (item.RewardType)
                    {
                        case RewardTypeDef.Diamond:
                            name = LocalizationUtils.GetLocalizedText("ID_DIAMOND");
                            break;
                        case RewardTypeDef.Gold:
                            name = LocalizationUtils.GetLocalizedText("ID_GOLD");
                            break;
                        case RewardTypeDef.Power:
                            name = LocalizationUtils.GetLocalizedText("ID_POWER");
                            break;
                        case RewardTypeDef.ActivityPower:
                            name = LocalizationUtils.GetLocalizedText("ID_ACTIVITY_POWER");
                            break;
                    }
                }

                nameList.Add(string.Format("{0}*{1}", name, item.Count));
            }
            // The extra gift name is added even when RewardList is empty, so the text then holds
            // only that name.
            nameList.Add(LocalizationUtils.GetLocalizedText(_data.ExtraGiftName));
            TextReward.text = String.Join("、", nameList);
        }
        
        /// <summary>
        /// Both the close button and the cancel button lead here, so cancelling and closing behave
        /// the same.
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonContent/ButtonCancel", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            if (_isClickClose)
            {
                return;
            }

            // The guard stays set, so a second click during the animation neither closes again nor
            // calls _close again.
            _isClickClose = true;
            CloseSelf().Forget();
            // _close runs as soon as the animation starts, about a second before Recycle, not
            // after it.
            _close();
        }

        /// <summary>
        /// CloseSelf is public and does not touch _isClickClose, so a caller can start the same
        /// close animation and recycle without going through the click guard.
        /// </summary>
        public async UniTaskVoid CloseSelf()
        {
            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi",true);
            await UniTask.Delay(1000);
            Recycle();
        }

        /// <summary>
        /// The click handlers call _handle and _close with no null check, so SetHandler must be
        /// called before the user can press Buy, Close or Cancel.
        /// </summary>
        public void SetHandler(Func<UniTask> handle, Action close)
        {
            _handle = handle;
            _close = close;
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonContent/ButtonBuy", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void OnBuyClick()
        {
            // No guard like _isClickClose applies here, so each Buy click calls _handle again.
            _handle();
        }
    }
}
