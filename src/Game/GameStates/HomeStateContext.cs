/*
 * Resolves a scene id into its scene config record once, at construction, then serves the record's
 * scene id and a bundle path under Assets/Bundles/Scenes. If the lookup yields null, both getters
 * throw NullReferenceException.
 */
using Game.Core.Configs;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.SceneConf;

namespace Hotfix.Game.GameStates
{
    public class HomeStateContext
    {
        private readonly SceneConf_Scene_Record _record;

        public HomeStateContext(int sceneId)
        {
            var configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            _record = configReader.GetRecord<SceneConf_Scene_Record>(SceneConf_Scene_Record.IndexDef.Scene, sceneId);
        }

        public int GetSceneId()
        {
            return _record.Scene;
        }

        public string GetScenePath()
        {
            return $"Assets/Bundles/Scenes/{_record.ScenePath}";
        }
    }
}
