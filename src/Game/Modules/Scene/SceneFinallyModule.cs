/*
 * Keeps one SceneFinally per scene row in the scene config, all created incomplete on activation
 * and held only in memory. Goods are reported for a given scene or for the SceneModule's current
 * scene. The flag can be read for the current scene and reset for any scene.
 */
using System.Collections.Generic;
using Game.Core.Configs;
using Hotfix.Engine.Module;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.SceneConf;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 不同场景的收尾物品管理；
    /// 收尾状态不存档；
    /// </summary>
    public class SceneFinallyModule : ModuleBase
    {
        private readonly Dictionary<int, SceneFinally> _data = new Dictionary<int, SceneFinally>();
        private readonly IConfigReader _configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();
        private SceneModule _sceneModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            // SceneModule must be fetched here before the current-scene overloads of
            // CheckSceneFinally and GetSceneFinally are used.
            _sceneModule = GetModule<SceneModule>();
            LoadData();
        }

        private void LoadData()
        {
            _configReader.TraverseAllRecord<SceneConf_Scene_Record>(record =>
            {
                var info = new SceneFinally(record.Scene, record.Finally, false);
                // Dictionary.Add throws if two config rows share a scene id.
                _data.Add(info.SceneId, info);
            });
        }

        public void CheckSceneFinally(int sceneId, int goodsId)
        {
            // Goods reported for a scene that has no config row are ignored.
            if (!_data.TryGetValue(sceneId, out var info))
            {
                return;
            }

            info.CheckComplete(goodsId);
        }

        public void CheckSceneFinally(int goodsId)
        {
            CheckSceneFinally(_sceneModule.CurrentSceneId, goodsId);
        }

        private bool GetSceneFinally(int sceneId)
        {
            // Returns false both for an unknown scene and for a scene whose closing goods has not
            // been reported.
            return _data.TryGetValue(sceneId, out var info) && info.Complete;
        }

        public bool GetSceneFinally()
        {
            return GetSceneFinally(_sceneModule.CurrentSceneId);
        }

        public void RemoveSceneFinally(int sceneId)
        {
            // The entry is kept and only its flag is cleared. An unknown scene id does nothing.
            if (!_data.TryGetValue(sceneId, out var info))
            {
                return;
            }

            info.ResetComplete();
        }
    }
}
