using System.Collections.Generic;
using Hotfix.Engine.Resource;
using Object = UnityEngine.Object;

namespace Hotfix.Game.Resource.Calculators
{
    public class SceneAssetsCalculator : PreloadAssetsCalculator
    {
        /// <summary>
        /// The scene id is stored, but the list built here is the same for every scene.
        /// </summary>
        private int _sceneId;
        
        public SceneAssetsCalculator(int sceneId)
        {
            _sceneId = sceneId;
        }

        public override IEnumerable<PreloadInfo> CalculatePreloadAssets(object context = null)
        {
            Assets.Clear();
            Assets.Add(new PreloadInfo("Assets/Bundles/Objects/Goods/Prefabs/Goods.prefab", typeof(Object)));
            return Assets;
        }
    }
}
