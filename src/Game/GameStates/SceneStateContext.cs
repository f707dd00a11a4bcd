/*
 * Resolves a scene id to its scene config record at construction. It derives the scene id, a
 * bundle path under Assets/Bundles/Scenes and the view type from that record. If the lookup yields
 * null, each getter throws NullReferenceException.
 */
using System;
using Game.Core.Configs;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.SceneConf;

namespace Hotfix.Game.GameStates
{
    public class SceneStateContext
    {
        private readonly SceneConf_Scene_Record _record;

        public SceneStateContext(int sceneId)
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

        public Type GetSceneType()
        {
            // The class name is resolved in the Hotfix.Game.Scenes namespace. Without an
            // assembly-qualified name, Type.GetType searches only the calling assembly and the
            // core library, and returns null when nothing matches.
            return Type.GetType($"Hotfix.Game.Scenes.{_record.Class}");
        }
    }
}
