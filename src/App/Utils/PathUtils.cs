using System;
using System.Text;
using UnityEngine;

namespace Game.Utils
{
    /// <summary>
    /// Path helpers for asset paths and files: parts are joined with '/', the separator Unity uses
    /// for asset paths on every platform.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Joins the parts with exactly one '/' between them ("a/", "/b" → "a/b"); empty parts are
        /// skipped and a leading '/' of the first part is kept.
        /// </summary>
        public static string Combine(params string[] parts)
        {
            var builder = new StringBuilder();
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }

                var piece = part.Replace('\\', '/');
                if (builder.Length > 0)
                {
                    piece = piece.TrimStart('/');
                    if (builder[builder.Length - 1] != '/')
                    {
                        builder.Append('/');
                    }
                }

                builder.Append(piece);
            }

            return builder.ToString();
        }

        /// <summary>
        /// "sdk_config.json" → "{streamingAssetsPath}/sdk_config.json".
        /// </summary>
        public static string RelativeStreamingAssetsPathToAbsolutePath(string relativePath)
        {
            return Combine(Application.streamingAssetsPath, relativePath);
        }
    }
}
