/*
 * Dialog that lists the goods in a SpiritContext, which the player can earn by watching a rewarded
 * ad. Each row is an AdvertisingItem that is opened with one GoodsItems entry and wired to
 * ViewCallBack. Picking a row plays an ad. On success the ad counters are updated, PlayAdFinish is
 * dispatched, the panel closes, the chosen goods go to the callback from SetSelectCallBack, and
 * the ad spirit gift opens. Both ways of closing share ClosePanel, where _isClickClose makes the
 * animation and Recycle happen at most once.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Spirit;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.UI.Common.UILayoutGroup;
using System;
using UnityEngine;
using Game.Constant;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Advertising
{
    [Asset("Assets/Bundles/UI/UIView/Advertising/Prefabs/SpiritAdvertising.prefab")]
    [UIView("Dialog")]
    public class SpiritAdvertising : UIPanel
    {
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly TimeLimitGiftModule _giftModule = GetModule<TimeLimitGiftModule>();
        

        private SpiritContext _spiritContext;
        private Func<SpiritGoodsContext, UniTask> _action;
        private Action _closeAction;
        private bool _isClickClose;

        [SubView("SafeArea/ImageBG/HorizontalScrollView/Viewport/Content")] public UILayoutGroup<AdvertisingItem> AdvertisingContent;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _spiritContext = context as SpiritContext;
            // The row action is registered before Refresh so that the rows built by UpdateView get
            // opened through OnItemEnabled.
            AdvertisingContent.SetItemEnabledAction(OnItemEnabled);
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        public void UpdateView()
        {
            // The row count comes from GoodsItems before the rebuild. For example, three goods
            // give rows with indices 0 to 2.
            AdvertisingContent.ItemCount = _spiritContext.GoodsItems.Count;
            AdvertisingContent.ClearItems();
            AdvertisingContent.ForceRebuildItems(false);
        }

        private async UniTaskVoid OnItemEnabled(AdvertisingItem item, int index)
        {
            // The row index maps directly into GoodsItems. The callback is attached only after
            // Open has completed, so a click before that point does nothing.
            await item.Open(_spiritContext.GoodsItems[index]);
            item.SetCallBack(ViewCallBack);
        }

        /// <summary>
        /// Either argument may be null, because both are null-checked before use.
        /// </summary>
        public void SetSelectCallBack(Func<SpiritGoodsContext,UniTask> action,Action closeAction)
        {
            _action = action;
            _closeAction = closeAction;
        }

        private async UniTask ViewCallBack(SpiritGoodsContext context)
        {
            _playerModule.AdType = AdvertisingType.SpriteAd;
            var isPlayAd   = await Singleton<HotfixApp>.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // A result of 0 counts as success. A result of 2 shows the no-ad notice, and any other
            // nonzero value shows the failure notice. Both failure paths return without counting
            // the ad or granting anything.
            if (isPlayAd != 0)
            {
                if (isPlayAd == 2)
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");   
                }
                return;
            }

            // 广告成功
            _playerModule.AddPlayAdCount(1);
            // The spirit ad count is tracked per scene, keyed by the current scene id.
            _playerModule.AddPlayAdSpiritCount(_sceneModule.CurrentSceneId, 1);
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.PlayAdFinish);
            // The panel finishes its close animation and is recycled before the selection callback
            // runs. The gift is opened after that callback completes.
            await ClosePanel();
            if (_action != null)
            {
                await _action(context);
            }
            // 拉起限时礼包 - 短
            await _giftModule.OpenAdSpiritGift();
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnViewClick()
        {
            // The close callback runs on every click, before the guarded close.
            _closeAction?.Invoke();
            await ClosePanel();
        }

        private async UniTask ClosePanel()
        {
            // This guard stops a second click, or a click on a destroyed object, from repeating
            // the animation and the Recycle.
            if (_isClickClose || GameObject == null)
                return;

            _isClickClose = true;
                
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());

            Recycle();
        }
    }
}
