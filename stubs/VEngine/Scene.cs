// Replacement for VEngine (scene loading): loads a blank placeholder scene through the engine stand-in's
// SceneManager (done on the next frame), single or additive.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VEngine
{
    public class Scene : Operation
    {
        private Action<Scene> _completed;
        private bool _additive;
        private AsyncOperation _loading;
        private string _path;

        public static Scene LoadAsync(string path, Action<Scene> completed = null, bool additive = false)
        {
            var loading = new Scene { _path = path, _completed = completed, _additive = additive };
            loading.Start();
            return loading;
        }

        public override void Start()
        {
            _loading = SceneManager.LoadSceneAsync(_path, _additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            base.Start();
        }

        protected override void Update()
        {
            if (_loading.isDone)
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
