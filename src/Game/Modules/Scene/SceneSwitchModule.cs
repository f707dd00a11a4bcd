/*
 * Switches the game to another scene in a fixed sequence. It first forces a player-data sync and
 * aborts if the sync fails. A cached scene whose stored activity id differs from the requested one
 * is discarded, and every related module drops its data for that scene. The scene info is then
 * fetched from the server only when no cached entity remains. Finally the game state machine
 * enters the scene state, which happens only after all the earlier steps succeed.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.GameStates;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Player;

namespace Hotfix.Game.Modules.Scene
{
    public class SceneSwitchModule:ModuleBase
    {
        private AreaModule _areaModule;
        private BlockModule _blockModule;
        private GoodsModule _goodsModule;
        private SceneModule _sceneModule;
        private BubbleModule _bubbleModule;
        private ManualShopModule _manualShopModule;
        private PlayerSyncModule _playerSyncModule;
        private SceneFinallyModule _sceneFinallyModule;
        
        protected override void OnActivate()
        {
            base.OnActivate();
            _areaModule = GetModule<AreaModule>();
            _blockModule = GetModule<BlockModule>();
            _goodsModule = GetModule<GoodsModule>();
            _sceneModule = GetModule<SceneModule>();
            _bubbleModule = GetModule<BubbleModule>();
            _manualShopModule = GetModule<ManualShopModule>();
            _playerSyncModule = GetModule<PlayerSyncModule>();
            _sceneFinallyModule = GetModule<SceneFinallyModule>();
        }

        /// <summary>
        /// Returns quietly on any failure, leaving the current state unchanged; callers get no
        /// result to check.
        /// </summary>
        public async UniTask ChangeScene(int sceneId,int activityId = 0)
        {
            // 先同步数据
            if (!await _playerSyncModule.SyncImmediately())
            {
                return;
            }
            
            var oldScene = _sceneModule.GetScene(sceneId);
            // 如果换活动了,清理当前区域的数据,重新从服务器获取
            if (oldScene!=null && sceneId >= 4 && oldScene.GetIntProperty(EntityProperty.SceneDef.ActId) != activityId)
            {
                _goodsModule.RemoveSceneGoods(sceneId);
                _areaModule.RemoveSceneArea(sceneId);
                _blockModule.RemoveSceneBlock(sceneId);
                _manualShopModule.RemoveSceneManual(sceneId);
                _sceneFinallyModule.RemoveSceneFinally(sceneId);
                // The entity is destroyed last, after the goods, area, block, manual shop and
                // finale modules have removed their per-scene data.
                _sceneModule.DestroyScene(sceneId);
                oldScene = null;
            }

            // A cached scene with a matching activity skips the server request and is reused as
            // is.
            if (oldScene == null)
            {
                var resp = await _sceneModule.GetSceneInfo(sceneId);
                if (!resp.Ok)
                {
                    return;
                }
            }
            var stateCtx = new SceneStateContext(sceneId);
            HotfixApp.Instance().GetGameStateManager().ChangeState(GameStateName.SceneState, stateCtx);
        }
    }
}
