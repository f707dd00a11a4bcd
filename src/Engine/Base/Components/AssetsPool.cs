using System.Collections.Generic;
using VEngine;

namespace Hotfix.Engine.Base.Components
{
    /// <summary>
    /// Holds loaded assets keyed by their path or URL, and releases every one of them together.
    /// </summary>
    public class AssetsPool : IAssetsPool
    {
        private readonly Dictionary<string, Asset> _assets;

        public AssetsPool()
        {
            _assets = new Dictionary<string, Asset>();
        }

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
                // A repeated path keeps the later asset; the earlier one is dropped without being
                // released.
                _assets[asset.pathOrURL] = asset;
            }
        }

        public void RemoveAllAssets()
        {
            foreach (var asset in _assets.Values)
            {
                // Null entries are skipped; the map is emptied only after every release has been
                // called.
                asset?.Release();
            }

            _assets.Clear();
        }
    }
}
