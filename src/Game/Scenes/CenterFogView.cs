/*
 * Handles a central fog patch that keeps no popups or per-state presentation of its own. A click
 * logs, runs the base click handling and then queues a key-tips notification through the UI
 * manager. Activating the area waits for the disappearance clip to finish, bounded by the view's
 * destroy token, and then refreshes the area's goods.
 */
namespace Hotfix.Game.Scenes
{
    using Cysharp.Threading.Tasks;
    using Hotfix.Engine.Base.Components;
    using Hotfix.Engine.Base.Extensions.UnityEngine;
    using Hotfix.Game.Scenes.Board;
    using vFrame.Core.Loggers;
    using Hotfix.Common.Constant;
    using Hotfix.Engine.Base.Singletons;
    using Hotfix.Engine;
    using Hotfix.Engine.Views.Attributes;
    using Hotfix.Game.UI.Notification;
    using global::Game.Constant;
    using Hotfix.Game.Modules.Goods;

    public class CenterFogView : BaseFogView
    {
        #region public方法

        public override async UniTask OnClick()
        {
            Logger.Info(LogTagDef.View, "FogView Clicked");
            await base.OnClick();
            await Singleton<HotfixApp>.Instance().GetUIManager().AddNotification(new KeyTipsContext());
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        public override async UniTask OnActivateArea()
        {
            // 播放消失动画
            await Animation.PlayUntilFinished("YunWuXiaoShi", GetDestroyCancellationToken());
            _goodsModule.RefreshGoodsByArea(Area);
        }

        /// <summary>
        /// Although declared last, this field is initialised at construction like any other field
        /// initializer.
        /// </summary>
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        #endregion
    }
}
