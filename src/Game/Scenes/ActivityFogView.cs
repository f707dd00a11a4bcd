/*
 * Drives one fog patch in an activity scene, switching between a locked and an unlocked
 * presentation each time the view is refreshed. OnRefresh runs the base refresh and then
 * UpdateView, which sends Locked areas to UpdateLocked and every other state to UpdateUnlocked.
 * Both popups are created lazily as sub views and are shown or hidden according to the state.
 * OnClose recycles both popups, and OnActivateArea recycles the locked popup. Two flags make the
 * locked popup's creation and the unlocked reveal sequence run at most once per view instance;
 * later refreshes only toggle visibility, reposition the popups and start the glow loop.
 */
namespace Hotfix.Game.Scenes
{
    using Cysharp.Threading.Tasks;
    using Hotfix.Engine.Base.Components;
    using Hotfix.Engine.Base.Extensions.UnityEngine;
    using Hotfix.Game.Scenes.Board;
    using UnityEngine;
    using Logger = vFrame.Core.Loggers.Logger;
    using global::Game.Constant;
    using Hotfix.Common.Constant;
    using Hotfix.Engine.Views.Attributes;
    using Hotfix.Common.Utils;
    using Hotfix.Engine.Base.Singletons;
    using Hotfix.Engine;
    using Hotfix.Engine.UI;
    using Hotfix.Game.Modules.Goods;
    using Hotfix.Game.Modules.Scene;
    using Hotfix.Game.UI.Popup;

    public class ActivityFogView : BaseFogView
    {
        /// <summary>
        /// Animation clip that plays as a loop once the reveal clip is no longer playing.
        /// </summary>
        private const string LoopGlow = "Click_LoopGlow";

        /// <summary>
        /// Cleared on the first attempt to create the locked popup, before the await. Once false it
        /// is never set back, so after OnActivateArea recycles the popup, no new one is created.
        /// </summary>
        private bool _canCreateLocked = true;

        /// <summary>
        /// Guards the one-time unlock sequence (reveal clip, goods, sprite load, key popup). It is
        /// cleared before the first await and never restored.
        /// </summary>
        private bool _canUpdateUnlocked = true;

        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        /// <summary>
        /// 文本气泡，是动态显示
        /// </summary>
        private ActivityFogPopup _keyPopup;

        /// <summary>
        /// 需要解锁时动态显示
        /// </summary>
        private ActivityFogLockedPopup _fogLockedPopup;

        #region prefab

        /// <summary>
        /// 渲染器
        /// </summary>
        [Component("Fog")]
        public SpriteRenderer Fog;

        /// <summary>
        /// 浅绿色发亮
        /// </summary>
        [Component("Fog/Fog_Glow")]
        public SpriteRenderer FogGlow;
        #endregion


        /// <summary>
        /// Recycles whichever popups exist and clears the fields before handing over to the base
        /// close.
        /// </summary>
        protected override bool OnClose()
        {
            if (_keyPopup != null)
            {
                _keyPopup.Recycle();
                _keyPopup = null;
            }

            if (_fogLockedPopup != null)
            {
                _fogLockedPopup.Recycle();
                _fogLockedPopup = null;
            }

            return base.OnClose();
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            // The base refresh completes before UpdateView reads Area.State.
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        /// <summary>
        /// 更新未解锁
        /// </summary>
        private async UniTask UpdateLocked()
        {
            // The key popup belongs to the unlocked state, so it is hidden here whether or not it
            // exists.
            _keyPopup?.SetVisible(false);
            // Creation needs both the one-shot flag and an empty field. Because the flag is
            // cleared before the await, a second refresh arriving mid-creation skips this block
            // and finds the field still null.
            if (_canCreateLocked && _fogLockedPopup == null)
            {
                _canCreateLocked = false;
                _fogLockedPopup = await CreateSubView<ActivityFogLockedPopup>(UIObject, Area);
            }

            // The null-conditional calls cover refreshes where creation was skipped or has not
            // returned yet.
            _fogLockedPopup?.SetVisible(true);
            _fogLockedPopup?.SetPanelPosition(Transform.position, CenterOffset);
        }

        /// <summary>
        /// 更新已解锁
        /// </summary>
        private async UniTask UpdateUnlocked()
        {
            _fogLockedPopup?.SetVisible(false);

            if (_canUpdateUnlocked)
            {
                _canUpdateUnlocked = false;
                // The reveal clip must finish before the goods are shown and the sprite is
                // swapped. The destroy token ends the wait if the view is destroyed first.
                await Animation.PlayUntilFinished("YunCengDongHua1", GetDestroyCancellationToken());
                // 生成视图
                _goodsModule.ShowGoodsByArea(Area);
                int sceneId = _sceneModule.CurrentSceneId;
                // The path joins the fog folder for the current scene id with the area's fog
                // resource name, so FogDirs must have an entry for that id.
                string path = global::Game.Utils.PathUtils.Combine(PathDef.FogDirs[sceneId], Area.FogResourceName);
                Sprite sprite = await LoadAssetAsync<Sprite>(path);
                // Both renderers get the same loaded sprite, so the glow layer uses the same image
                // as the fog.
                Fog.sprite = sprite;
                FogGlow.sprite = sprite;
                if (_keyPopup == null)
                {
                    _keyPopup = await CreateSubView<ActivityFogPopup>(UIObject, Area);
                }
                _keyPopup.SetVisible(true);
                _keyPopup.SetPanelPosition(Transform.position, CenterOffset);
            }

            // The glow loop starts only when the reveal clip is not playing. On refreshes after
            // the first sequence, this check is reached directly.
            if (Animation.IsPlaying("YunCengDongHua1"))
            {
                return;
            }

            Animation.Play(LoopGlow);
        }

        /// <summary>
        /// Any state other than Locked, including Unactivated, takes the unlocked path.
        /// </summary>
        private async UniTask UpdateView()
        {
            if (Area.State == AreaState.Locked)
            {
                await UpdateLocked();
                return;
            }

            await UpdateUnlocked();
        }

        /// <summary>
        /// After the base click handling, names the unlocking goods when UnlockNpc is set. An id of
        /// zero or less adds no notification.
        /// </summary>
        public override async UniTask OnClick()
        {
            Logger.Info(LogTagDef.View, "FogView Clicked");
            await base.OnClick();

            IUIManager uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            if (Area.UnlockNpc > 0)
            {
                uiManager.AddTextNotificationId("ID_SCENE_TIPS", GoodsUtils.GetGoodsName(Area.UnlockNpc));
            }
        }

        /// <summary>
        /// Recycles the locked popup before the clip plays, then waits for the second cloud clip
        /// before asking the goods module to refresh the area's goods.
        /// </summary>
        public override async UniTask OnActivateArea()
        {
            if (_fogLockedPopup != null)
            {
                _fogLockedPopup.Recycle();
                _fogLockedPopup = null;
            }
            await Animation.PlayUntilFinished("YunCengDongHua2", GetDestroyCancellationToken());
            _goodsModule.RefreshGoodsByArea(Area);
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
