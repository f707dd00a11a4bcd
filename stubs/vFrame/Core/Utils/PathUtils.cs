// Replacement for vFrame's vFrame.Core.Utils.PathUtils: joins path parts with '/' (asset paths and
// file paths alike) and turns a path relative to StreamingAssets into a full one.
using System.IO;
using UnityEngine;

namespace vFrame.Core.Utils
{
    public static class PathUtils
    {
        public static string Combine(params string[] parts)
        {
            return Path.Combine(parts).Replace('\\', '/');
        }

        public static string RelativeStreamingAssetsPathToAbsolutePath(string relativePath)
        {
            return Combine(Application.streamingAssetsPath, relativePath);
        }
    }
}
