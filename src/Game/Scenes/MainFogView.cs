/*
 * Drives a fog patch on the main board. Its look and click handling depend on the area's state and
 * on whether the area module reports the area as about to unlock. OnRefresh runs the base refresh
 * and then UpdateView, which sends Locked areas to UpdateLocked and every other state to
 * UpdateUnlocked. The locked path sets the collider from the about-to-unlock check, may create a
 * lock popup and stops animation. The unlocked path runs a one-time reveal that shows goods,
 * retints the fog, loads its sprite and shows a key popup, and then starts the glow loop.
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
    using Hotfix.Game.Modules.Npc;
    using Hotfix.Game.Modules.Scene;
    using Hotfix.Game.UI.Popup;
    using Hotfix.Game.Modules.Task;

    public class MainFogView : BaseFogView
    {
        private const string LoopGlow = "Click_LoopGlow";

        /// <summary>
        /// Plain white tint used while the area is locked.
        /// </summary>
        private readonly Color _fogLockedColor = Color.white;

        /// <summary>
        /// Tint used once the area is unlocked. Its alpha of 0.7843 leaves the fog partly
        /// transparent.
        /// </summary>
        private readonly Color _fogUnlockedColor = new Color(0.9215f, 1f, 0.9647f, 0.7843f);

        /// <summary>
        /// One-shot guard for creating the lock popup. It is cleared only when the area is about to
        /// unlock, so a refresh while the area is not yet close creates no popup, but a later
        /// refresh can.
        /// </summary>
        private bool _canCreateLocked = true;

        /// <summary>
        /// One-shot guard for the unlock reveal. It is cleared before the first await and never
        /// restored.
        /// </summary>
        private bool _canUpdateUnlocked = true;

        private readonly AreaModule _areaModule = GetModule<AreaModule>();

        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private readonly NpcModule _npcModule = GetModule<NpcModule>();

        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        /// <summary>
        /// 文本气泡，是动态显示
        /// </summary>
        private KeyPopup _keyPopup;

        /// <summary>
        /// 需要解锁时动态显示
        /// </summary>
        private FogLockedPopup _fogLockedPopup;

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

        [Component("Fog")]
        public PolygonCollider2D FogCollider;
        #endregion

        protected override int GetBindingDepth()
        {
            return 2;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        protected override bool OnClose()
        {
            // The base close runs before the popups are recycled. Its result is not used, and this
            // method returns true in every case.
            base.OnClose();
            if (_keyPopup != null) 
            {
                _keyPopup.Recycle();
                _keyPopup = null;
            }

            if(_fogLockedPopup != null) 
            {
                _fogLockedPopup.Recycle();
                _fogLockedPopup = null;
            }

            return true;
        }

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
        /// 更新未解锁
        /// </summary>
        private async UniTask UpdateLocked()
        {
            // The about-to-unlock check decides both whether the fog can be clicked and whether
            // the lock popup may be created.
            bool isAboutToUnlock = _areaModule.IsAboutToUnlockArea(Area.Id);
            FogCollider.enabled = isAboutToUnlock;
            Fog.color = _fogLockedColor;

            if (_canCreateLocked && isAboutToUnlock)
            {
                _canCreateLocked = false;
                _fogLockedPopup = await CreateSubView<FogLockedPopup>(UIObject, Area);
            }

            _keyPopup?.SetVisible(false);
            _fogLockedPopup?.SetVisible(true);
            _fogLockedPopup?.SetPanelPosition(Transform.position, CenterOffset);

            // Any clip still playing is stopped while the area is locked.
            Animation.Stop();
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
                // The reveal clip must finish before goods appear and the sprite changes. The
                // destroy token ends the wait if the view is destroyed first.
                await Animation.PlayUntilFinished("YunCengDongHua1", GetDestroyCancellationToken());
                // 生成视图
                _goodsModule.ShowGoodsByArea(Area);
                // The collider is turned on for every non-locked area, replacing the value the
                // locked path derived from the about-to-unlock check.
                FogCollider.enabled = true;
                Fog.color = _fogUnlockedColor;
                int sceneId = _sceneModule.CurrentSceneId;
                // The path joins the fog folder for the current scene id with the area's fog
                // resource name.
                string path = vFrame.Core.Utils.PathUtils.Combine(PathDef.FogDirs[sceneId], Area.FogResourceName);
                Sprite sprite = await LoadAssetAsync<Sprite>(path);
                Fog.sprite = sprite;
                FogGlow.sprite = sprite;
                if (_keyPopup == null)
                {
                    _keyPopup = await CreateSubView<KeyPopup>(UIObject, Area);
                }
                _keyPopup.SetVisible(true);
                _keyPopup.SetPanelPosition(Transform.position, CenterOffset);
            }

            // The glow loop starts only when the reveal clip is not playing; on later refreshes
            // this check is reached directly.
            if (Animation.IsPlaying("YunCengDongHua1"))
            {
                return;
            }

            Animation.Play(LoopGlow);
        }

        /// <summary>
        /// Ignores clicks on locked areas that are not about to unlock. Otherwise it posts at most
        /// one hint and plays the click clip unless that clip is already playing.
        /// </summary>
        public override async UniTask OnClick()
        {
            Logger.Info(LogTagDef.View, "FogView Clicked");
            bool isAboutToUnlock = _areaModule.IsAboutToUnlockArea(Area.Id);
            if (Area.State == AreaState.Locked && !isAboutToUnlock)
            {
                return;
            }

            IUIManager uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            // At most one hint is shown. For example, with CurrentLevel 4 and LevelLimit 6 only
            // the level hint appears. With level 6 and a locked UnlockNpc, the NPC name hint
            // appears instead.
            if (_sceneModule.CurrentLevel < Area.LevelLimit)
            {
                uiManager.AddTextNotificationId("ID_FOG_LEVEL", Area.LevelLimit);
            }
            else if(!_npcModule.IsNpcUnlock(Area.UnlockNpc))
            {
                uiManager.AddTextNotificationId("ID_FOG_UNLOCK", GoodsUtils.GetGoodsName(Area.UnlockNpc));
            }

            // A click during the click clip still posts the hint above but does not restart the
            // clip.
            if (Animation.IsPlaying(Click))
            {
                return;
            }

            // A locked area that is about to unlock just plays the click clip, with no glow loop
            // afterwards.
            if (Area.State == AreaState.Locked)
            {
                Animation.Play(Click);
            }
            else if (AnimationToken != null)
            {
                // For other states, the click waits on AnimationToken. An Unactivated area also
                // dispatches ClickUnactivatedArea, with the area as payload, before the clip
                // plays.
                if(Area.State == AreaState.Unactivated)
                {
                    vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ClickUnactivatedArea, Area);
                }
                await Animation.PlayUntilFinished(Click, AnimationToken.Token);
                // The view may have been destroyed while the click clip was awaited; in that case
                // it returns without playing anything further.
                if (GameObject == null)
                {
                    return;
                }
                // After the click clip finishes, the glow loop resumes.
                Animation.Play(LoopGlow);
            }
        }

        /// <summary>
        /// Recycles the key popup, then waits for the second cloud clip before refreshing the
        /// area's goods. The lock popup is left for OnClose.
        /// </summary>
        public override async UniTask OnActivateArea()
        {
            if (_keyPopup != null) 
            {
                _keyPopup.Recycle();
                _keyPopup = null;
            }
            await Animation.PlayUntilFinished("YunCengDongHua2", GetDestroyCancellationToken());
            _goodsModule.RefreshGoodsByArea(Area);
        }
    }
}
