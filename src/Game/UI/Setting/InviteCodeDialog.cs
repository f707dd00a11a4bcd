/*
 * Redeems an invite code. The caller passes a SettingDataContext holding the bubble and effect
 * anchors, and registers a bubble-id handler through SetHandler. On exchange, the code goes to
 * PlayerModule, and the returned drop is applied locally. A bubble is flown to the UI and its id
 * is given to the handler. Gold and diamonds are added to the player, ad-free days extend the
 * no-ads time, and member days extend or create the bought worker. Effect events then go through
 * the GameApp dispatcher, and the dialog closes with the panel animation.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using GameApp = Game.GameApp;

namespace Hotfix.Game.UI.Setting
{
    [Asset(@"Assets/Bundles/UI/UIView/Setting/Prefabs/InviteCodeDialog.prefab")]
    public class InviteCodeDialog : UIItem
    {
        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        #region Path

        [Component("SafeArea/PanelBG/InputField")]
        public UIInputField InputField;

        #endregion

        /// <summary>
        /// Set once closing starts and never cleared in this class, so later close requests,
        /// including the one ending an exchange, do nothing.
        /// </summary>
        private bool _isClickClose;
        /// <summary>
        /// True while an exchange request is in flight; it is cleared on an empty result or after
        /// the rewards are applied.
        /// </summary>
        private bool _isClickExchange;

        public Transform BubblePos;
        public Transform EffectPos;

        /// <summary>
        /// Receives the id of the bubble flown to the UI; it is invoked without a null check, so
        /// SetHandler must run before an exchange can return a bubble.
        /// </summary>
        private System.Action<ulong> _handler;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a SettingDataContext; its anchors are only read after a
            // successful exchange.
            var loadingContext = context as SettingDataContext;
            BubblePos = loadingContext.BubblePos;
            EffectPos = loadingContext.EffectPos;

            return base.OnOpen(context);
        }

        private async UniTask CloseSelf()
        {
            // A null GameObject means the view is already gone, so there is nothing left to
            // animate or recycle.
            if (_isClickClose || GameObject == null)
                return;

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        /// <summary>
        /// Bound both to the root and to the close button, so tapping the background also closes
        /// the dialog.
        /// </summary>
        [ComponentEvent("/")]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose")]
        public async UniTaskVoid OnButtonCloseClick()
        {
            await CloseSelf();
        }

        

        /// <summary>
        /// 点击领取礼包
        /// </summary>
        [ComponentEvent("SafeArea/PanelBG/ExchangeButton")]
        public async UniTaskVoid OnBtnExchangeClick()
        {
            if (_isClickExchange)
                return;

            var inputStr = InputField.text;
            // An empty input sends no request; any other text, whitespace included, is sent as
            // typed.
            if (inputStr == "")
                return;

            _isClickExchange = true;


            var drop = await _playerModule.ExchangeInviteCode(inputStr);
            // A null drop means the exchange gave nothing, and a null GameObject means the dialog
            // was destroyed during the await; in both cases nothing is applied and the guard is
            // reset for another try.
            if (drop == null || GameObject == null)
            {
                _isClickExchange = false;
                return;
            }

            var bubble = drop.Bubble;
            var isHaveBubble = false;

            var pos = BubblePos.position;
            if (bubble != null)
            {
                // Ids?.Count > 0 is false when Ids is null, so a bubble without ids is neither
                // flown nor reported.
                if (bubble.Ids?.Count > 0)
                {
                    var flyBubbleId = _bubbleModule.CreateBubbleToUI(bubble, pos, (int)BubbleFlyType.INVITE);
                    _handler(flyBubbleId);

                    isHaveBubble = true;
                }
            }

            // TryGetValue leaves a missing resource at zero, so the > 0 checks below skip it.
            drop.Resources.TryGetValue((int)GoodsType.GOLD, out var goldCount);
            drop.Resources.TryGetValue((int)GoodsType.DIAMOND, out var diamondCount);
            drop.Resources.TryGetValue((int)GoodsType.VIPDAYS, out var noAdsDayCount);
            drop.Resources.TryGetValue((int)GoodsType.MEMBERDAYS, out var vipDayCount);

            var playResourcesEffectHandler = new UIPlayEffectEventContext(EffectPos.position);
            if (goldCount > 0)
            {
                playResourcesEffectHandler.ResourcesContexts.Add(new ResourcesContext(
                    ResourceType.Gold,
                    goldCount
                ));

                _playerModule.AddPlayerResources(ResourceType.Gold, goldCount, (int)DropSourceType.Bag);
            }

            if (diamondCount > 0)
            {
                playResourcesEffectHandler.ResourcesContexts.Add(new ResourcesContext(
                    ResourceType.Diamond,
                    diamondCount
                ));

                _playerModule.AddPlayerResources(ResourceType.Diamond, diamondCount, (int)DropSourceType.Bag);
            }

            if (noAdsDayCount > 0)
            {
                // Days become seconds: 2 days gives 2 * 24 * 3600 = 172800.
                _playerModule.AddNoAdsTime(noAdsDayCount * 24 * 3600);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventDefine.SetNoAd);
            }

            if (vipDayCount > 0)
            {
                var sceneModule = GetModule<SceneModule>();
                // An existing bought worker has its expiry pushed out by the member days;
                // otherwise a new worker is added that expires that many days after the game
                // server time, for example server time + 86400 for 1 day.
                if (sceneModule.CurrentScene.ContainsBuyWorker(out var workerExpireTime))
                {
                    sceneModule.SetWorkerExpireTime(workerExpireTime + vipDayCount * 24 * 3600);
                }
                else
                {
                    var serverTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
                    sceneModule.AddWorker(serverTime + vipDayCount * 24 * 3600);
                }
            }

            if (isHaveBubble)
            {
                if (bubble?.Ids != null)
                {
                    // Only the first bubble id chooses the icon for the material-add animation,
                    // which runs from the effect anchor and the bubble anchor.
                    var materialAddEvent = new UIMaterialAddEventContext(EffectPos.position, pos, GoodsUtils.GetGoodsResourcesPath(bubble.Ids[0]), BubbleFromPart.Common);
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventDefine.UIMaterialAdd, materialAddEvent);

                }
            }

            // The resource effect event is dispatched whether or not any gold or diamond context
            // was added.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventDefine.UIPlayEffect, playResourcesEffectHandler);

            _isClickExchange = false;
            await CloseSelf();
        }

        public void SetHandler(System.Action<ulong> handler)
        {
            _handler = handler;
        }
    }
}
