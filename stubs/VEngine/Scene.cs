// Replacement for VEngine (scene loading): a scene "loads" on the next frame; nothing is read.
using System;
using UnityEngine;

namespace VEngine
{
    public class Scene : Operation
    {
        private Action<Scene> _completed;
        private int _startFrame;

        public string pathOrURL { get; private set; }

        public static Scene LoadAsync(string path, Action<Scene> completed = null, bool additive = false)
        {
            var loading = new Scene { pathOrURL = path, _completed = completed };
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
            if (Time.frameCount > _startFrame)
            {
                Finish();
            }
        }

        protected override void OnComplete()
        {
            _completed?.Invoke(this);
        }

        public void Release()
        {
        }
    }
}
