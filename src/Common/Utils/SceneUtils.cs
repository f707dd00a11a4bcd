/*
 * Scene config helpers that read a scene's worker limit and test whether a scene id appears in an
 * underscore-separated list.
 */
using System.Globalization;
using Game;
using Game.Core.Configs;
using XlsxConvert.Auto.SceneConf;
using vFrame.Core.Singletons;
using XlsxConvert.Auto;

namespace Hotfix.Common.Utils
{
    public static class SceneUtils
    {
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();
        
        //获取某关卡【工人】数量
        public static int GetWorkerMax(int sceneId)
        {
            return Reader.GetRecord<SceneConf_Scene_Record>(nameof(SceneConf_Scene_Record.Scene), sceneId).Worker;
        }

        public static bool CheckSceneIdIn(string sceneRange, int curScene)
        {
            var arr = sceneRange.Split('_');
            for (var i = 0; i < arr.Length; i++)
            {
                // Each part is parsed as an invariant-culture float and truncated, so "101_102.0"
                // matches scene 102; an empty or non-numeric part makes float.Parse throw.
                var elementValue = (int)float.Parse(arr[i], CultureInfo.InvariantCulture);
                if (elementValue == curScene)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
