/*
 * Shows a rating prompt opened by a universal trigger whose result names a praise id. The praise
 * module supplies the title and description for that id. One button opens the complaint address
 * from config record 10002, and another asks the review controller for a store review using record
 * 10001 or a fixed iOS link. Both record a PraiseReward in the module, starting at the button's
 * position, and then close the panel. The shared _isClose flag lets only the first button press
 * take effect.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Praise;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Common.Utils;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using XlsxConvert.Auto.CommentConf;

namespace Hotfix.Game.UI.Praise
{
    [Asset("Assets/Bundles/UI/UIView/Praise/Prefabs/PraiseDialog.prefab")]
    [UIView("Dialog")]
    public class PraiseDialog : UIPanel
    {
        private readonly PraiseModule _praiseModule = View.GetModule<PraiseModule>();
        /// <summary>
        /// Praise id from the trigger result. It keeps its earlier value (0 on a new instance) when
        /// the result is not a UTRPopUpPraise.
        /// </summary>
        private int _id;
        /// <summary>
        /// True once any button has started closing the panel. All three buttons check it before
        /// acting.
        /// </summary>
        private bool _isClose;

        [Component("SafeArea/ImageTitle/TextTitle")] 
        public UIText TextTitle;

        [Component("SafeArea/ImageStarBG/Text")] 
        public UIText TextInfo;

        [Component("SafeArea/ButtonMakeComplaints")]
        public Transform ButtonMakeComplaints;

        [Component("SafeArea/ButtonScore")] public Transform ButtonScore;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Returning false tells the UI system the open failed when the context is not a
            // trigger. The view is then never filled.
            if (!(context is IUniversalTrigger trigger))
            {
                return false;
            }

            if (trigger.GetResult() is UTRPopUpPraise result)
            {
                _id = result.PraiseId;
            }
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            // Looks up the praise entry by _id. The title and description text come from the
            // localization ids in its config.
            PraiseInfo info = _praiseModule.GetPraiseInfo(_id);
            TextTitle.text = LocalizationUtils.GetLocalizedText(info.Config.Name);
            TextInfo.text = LocalizationUtils.GetLocalizedText(info.Config.Describe);
        }

        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void OnButtonCloseClick()
        {
            if (_isClose)
            {
                return;
            }
            // CloseDialog checks and sets the flag itself, so this early return only skips
            // starting a task that would do nothing.
            CloseDialog().Forget();
        }

        /// <summary>
        /// Used by the two action buttons, which have already set _isClose. For that reason this
        /// method plays the close animation without checking the flag.
        /// </summary>
        private async UniTaskVoid CloseSelf()
        {
            // The destroy token ends the animation wait if the panel is destroyed first.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        private async UniTaskVoid CloseDialog()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        [ComponentEvent("SafeArea/ButtonMakeComplaints", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void OnButtonMakeComplaintsClick()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            // Config record 10002 supplies both the address to open and the reward type and
            // quantity.
            CommentConf_Address_Record addressInfo = _praiseModule.GetAddressAndRewardInfo(10002);
            // An empty address skips opening the browser, but the reward is still recorded.
            if (!string.IsNullOrEmpty(addressInfo.Address))
            {
                Application.OpenURL(addressInfo.Address);
            }
            var reward = new PraiseReward
            {
                Type = addressInfo.Type,
                Count = addressInfo.Quntity,
                RewardTransform = ButtonMakeComplaints.position
            };
            _praiseModule.SetReward(reward);
            CloseSelf().Forget();
        }

        [ComponentEvent("SafeArea/ButtonScore", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonScore()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            IReviewController controller = GameApp.Instance().GetReviewController();
            // Record 10001 gives the reward. On iOS its address is replaced by a fixed App Store
            // review link.
            CommentConf_Address_Record config = _praiseModule.GetAddressAndRewardInfo(10001);
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                await controller.Review("itms-apps://itunes.apple.com/cn/app/id<APP_STORE_ID>?mt=8&action=write-review");
            }
            else
            {
                // The review call is awaited, so the reward is set and the panel closes only after
                // the review request returns.
                await controller.Review(config.Address);
            }
            var reward = new PraiseReward
            {
                Type = config.Type,
                Count = config.Quntity,
                RewardTransform = ButtonScore.position
            };
            _praiseModule.SetReward(reward);
            CloseSelf().Forget();
        }
    }
}
