// Replacement for VEngine (asset loading): an asset loads on the next frame through the engine
// stand-in's Resources.Load, which gives a blank placeholder of the asked type.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VEngine
{
    public class Asset : Operation
    {
        private Action<Asset> _completed;
        private int _startFrame;

        public string pathOrURL { get; private set; }
        public Type type { get; private set; }
        public Object asset { get; private set; }

        public static Asset LoadAsync(string path, Type type, Action<Asset> completed = null)
        {
            var loading = new Asset { pathOrURL = path, type = type, _completed = completed };
            loading.Start();
            return loading;
        }

        public override void Start()
        {
            _startFrame = Time.frameCount;
            base.Start();
        }

        protected override void Update()
        {
            if (Time.frameCount <= _startFrame)
            {
                return;
            }
            asset = Resources.Load(pathOrURL, type);
            Finish(asset == null ? "Asset not found: " + pathOrURL : null);
        }

        protected override void OnComplete()
        {
            _completed?.Invoke(this);
        }

        public void Release()
        {
            asset = null;
        }
    }
}
