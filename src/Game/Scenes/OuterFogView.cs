/*
 * Fog view for an outer area. Each refresh shows a locked popup above the fog. For any state other
 * than Locked, the refresh first loads a fog sprite from the current scene's fog directory into
 * both the fog and glow renderers. A click plays the base click animation and then shows a
 * notification: the level requirement takes precedence, otherwise the unlock NPC. Activation drops
 * the popup, waits for a named animation to finish, then refreshes the area's goods.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Game.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Extensions;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.Scenes.Board;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Common.Utils;
using UnityEngine;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Scenes
{
    public class OuterFogView : BaseFogView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        [Component("Fog")] public SpriteRenderer Fog;

        [Component("Fog/Fog_Glow")] public SpriteRenderer FogGlow;

        private OuterFogLockedPopup _fogLockedPopup;

        protected override bool OnClose()
        {
            if (_fogLockedPopup != null)
            {
                _fogLockedPopup.Recycle();
                _fogLockedPopup = null;
            }

            return base.OnClose();
        }

        /// <summary>
        /// The base refresh runs before this view updates its sprite and popup.
        /// </summary>
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask CreateLockedPopup()
        {
            // Created once per open; later refreshes reuse the popup and reposition it.
            if (_fogLockedPopup == null)
            {
                var lockedPopup = await CreateSubView<OuterFogLockedPopup>(UIObject, Area);
                _fogLockedPopup = lockedPopup;
            }

            _fogLockedPopup?.SetVisible(true);
            // Placed at the fog's world position with CenterOffset (0, 0).
            _fogLockedPopup?.SetPanelPosition(Transform.position, CenterOffset);
        }

        private async UniTask UpdateLocked()
        {
            await CreateLockedPopup();
        }

        private async UniTask UpdateUnlocked()
        {
            var sid = _sceneModule.CurrentSceneId;
            // FogDirs is indexed by the current scene id, and the file name comes from
            // Area.FogResourceName.
            var path = PathUtils.Combine(PathDef.FogDirs[sid], Area.FogResourceName);
            var sprite = await LoadAssetAsync<Sprite>(path);
            Fog.sprite = sprite;
            FogGlow.sprite = sprite;
            await CreateLockedPopup();
        }

        private async UniTask UpdateView()
        {
            // Locked areas keep their existing sprite, and both paths end by showing the popup.
            if (Area.State == AreaState.Locked)
            {
                await UpdateLocked();
                return;
            }

            await UpdateUnlocked();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        public override async UniTask OnClick()
        {
            Logger.Info(LogTagDef.View, "FogView Clicked");
            await base.OnClick();
            var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            // The level check wins. For example, level 5 against a LevelLimit of 8 shows
            // ID_FOG_LEVEL with 8 even if UnlockNpc is set, and when neither applies no
            // notification appears.
            if (_sceneModule.CurrentLevel < Area.LevelLimit)
            {
                uiManager.AddTextNotificationId("ID_FOG_LEVEL", Area.LevelLimit);
            }
            else if (Area.UnlockNpc > 0)
            {
                uiManager.AddTextNotificationId("ID_SCENE_TIPS", GoodsUtils.GetGoodsName(Area.UnlockNpc));
            }
        }

        public override async UniTask OnActivateArea()
        {
            // The popup is released before the animation starts and is not recreated here.
            if (_fogLockedPopup != null)
            {
                _fogLockedPopup.Recycle();
                _fogLockedPopup = null;
            }

            // Goods are refreshed only after the clip finishes; if the view is destroyed first,
            // the wait is cancelled.
            await Animation.PlayUntilFinished("YunWuXiaoShi", GetDestroyCancellationToken());
            _goodsModule.RefreshGoodsByArea(Area);
        }
    }
}
