/*
 * Keeps loaded assets by path in two caches: VEngine handles started by LoadAssetAsync, and
 * objects that LoadAsset gets from Resources.Load. A synchronous load first reuses a finished
 * VEngine asset of the right type. It then tries its own cache, and only then goes to Resources.
 * RemoveAllAssets releases the VEngine handles and empties both caches, so the pool can be used
 * again afterwards.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using VEngine;
using Object = UnityEngine.Object;

namespace Hotfix.Engine.Base.Components
{
    public class AssetsPool : IAssetsPool
    {
        private readonly Dictionary<string, Asset> _assets;
        private readonly Dictionary<string, Object> _syncAssets = new Dictionary<string, Object>();

        public AssetsPool()
        {
            _assets = new Dictionary<string, Asset>();
        }

        /// <summary>
        /// The given dictionary is kept as is, not copied, so entries the caller adds later show up
        /// here and RemoveAllAssets clears the caller's dictionary too.
        /// </summary>
        public AssetsPool(Dictionary<string, Asset> preloads = null)
        {
            _assets = preloads ?? new Dictionary<string, Asset>();
        }

        public AssetsPool(IEnumerable<Asset> preloads = null)
        {
            _assets = new Dictionary<string, Asset>();
            if (preloads == null)
            {
                return;
            }

            foreach (var asset in preloads)
            {
                // A later asset with the same pathOrURL replaces an earlier one.
                _assets[asset.pathOrURL] = asset;
            }
        }

        /// <summary>
        /// Loads at once. VEngine here loads only asynchronously, so a synchronous load goes to
        /// Resources, as VEngine itself does, and is kept apart from the VEngine assets.
        /// </summary>
        public T LoadAsset<T>(string path) where T : Object
        {
            // An asset still loading has no usable asset yet, so the call falls through to
            // Resources.
            if (_assets.TryGetValue(path, out var loaded) && loaded?.asset is T asset)
            {
                return asset;
            }

            // A cached null from a failed earlier load, or an object of another type, is not a T,
            // so Resources is tried again. Loading "ui/icon" as a Sprite after it failed once
            // calls Resources.Load a second time.
            if (!_syncAssets.TryGetValue(path, out var syncLoaded) || !(syncLoaded is T))
            {
                syncLoaded = Resources.Load(path, typeof(T));
                _syncAssets[path] = syncLoaded;
            }

            return syncLoaded as T;
        }

        /// <summary>
        /// A path already loading or loaded is not loaded again; a failed load gives null.
        /// </summary>
        public async UniTask<T> LoadAssetAsync<T>(string path, CancellationToken token) where T : Object
        {
            if (!_assets.TryGetValue(path, out var loading) || loading == null)
            {
                loading = Asset.LoadAsync(path, typeof(T));
                _assets[path] = loading;
            }

            await loading;
            // Cancellation is checked only after the load ends, and the handle stays in the pool
            // either way.
            token.ThrowIfCancellationRequested();
            // Gives null when the loaded object is not a T.
            return loading.asset as T;
        }

        public void RemoveAllAssets()
        {
            foreach (var asset in _assets.Values)
            {
                asset?.Release();
            }

            _assets.Clear();
            // Resources objects are only dropped from the cache here, and nothing is released for
            // them.
            _syncAssets.Clear();
        }
    }
}
