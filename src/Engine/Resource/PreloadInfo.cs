/*
 * Immutable pair of an asset path and its type, which PreloadAssets uses to start one load.
 */
using System;

namespace Hotfix.Engine.Resource
{
    public struct PreloadInfo
    {
        public readonly string AssetPath;
        public readonly Type AssetType;
        
        public PreloadInfo(string assetPath, Type assetType)
        {
            AssetPath = assetPath;
            AssetType = assetType;
        }
    }
}
