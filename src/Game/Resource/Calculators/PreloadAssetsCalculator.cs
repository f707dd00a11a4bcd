using System.Collections.Generic;
using Hotfix.Engine.Resource;

namespace Hotfix.Game.Resource.Calculators
{
    public class PreloadAssetsCalculator : IPreloadAssetCalculator
    {
        /// <summary>
        /// Shared by all calls on this instance; the list returned is this field, not a copy.
        /// </summary>
        protected readonly List<PreloadInfo> Assets = new();

        /// <summary>
        /// The base calculator preloads nothing.
        /// </summary>
        public virtual IEnumerable<PreloadInfo> CalculatePreloadAssets(object context = null)
        {
            Assets.Clear();
            return Assets;
        }
    }
}
