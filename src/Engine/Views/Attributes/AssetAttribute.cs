/*
 * Marks a view class with the prefab path it is created from and whether that prefab loads
 * synchronously.
 */
using System;

namespace Hotfix.Engine.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class AssetAttribute : Attribute
    {
        private string _prefab;
        private readonly bool _loadSync;

        /// <summary>
        /// Both arguments are optional: the prefab defaults to an empty string and loadSync to
        /// false; Path and GetPrefab read the same field.
        /// </summary>
        public AssetAttribute(string prefab = "", bool loadSync = false)
        {
            _prefab = prefab;
            _loadSync = loadSync;
        }

        /// <summary>
        /// The prefab path, settable for the named form [Asset(Path = "...")].
        /// </summary>
        public string Path
        {
            get => _prefab;
            set => _prefab = value;
        }

        public string GetPrefab()
        {
            return _prefab;
        }

        public bool GetLoadSync()
        {
            return _loadSync;
        }
    }
}
