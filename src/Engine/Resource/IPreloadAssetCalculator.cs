/*
 * Computes PreloadInfo entries, with an optional context that defaults to null.
 */
using System.Collections.Generic;

namespace Hotfix.Engine.Resource
{
    public interface IPreloadAssetCalculator
    {
        IEnumerable<PreloadInfo> CalculatePreloadAssets(object context = null);
    }
}
