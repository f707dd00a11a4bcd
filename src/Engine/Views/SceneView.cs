/*
 * A view backed by a Unity scene rather than a GameObject. Load takes the scene path from its
 * first argument, or else from the class's SceneAttribute along with its additive and active
 * flags. It then loads the scene through VEngine's Scene, optionally makes it the active scene,
 * and only after that creates the cancellation source handed out as the destroy token. Unload
 * cancels that source, unloads the scene by name and releases the scene asset. A load cancelled
 * midway is undone through the asynchronous unload path.
 */
using System;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.Views.Attributes;
using JetBrains.Annotations;
using vFrame.Core.Loggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using VEngine;
using Logger = vFrame.Core.Loggers.Logger;
using Scene = VEngine.Scene;

namespace Hotfix.Engine.Views
{
    [ViewLevel(ViewDef.ViewLevel.TopView)]
    public class SceneView : View, ISceneView
    {
        private string _sceneName;
        private string _scenePath;
        private Scene _sceneAsset;
        
        /// <summary>
        /// Loading from an argument forces both flags to true, while loading from the attribute
        /// copies them from SceneAttribute.
        /// </summary>
        private bool _additive = true;
        private bool _active = true;
        
        private SceneAttribute _sceneAttribute;
        /// <summary>
        /// Created only after a successful load; GetDestroyCancellationToken reads from it.
        /// </summary>
        private CancellationTokenSource _cts;
        
        /// <summary>
        /// Returns null, so this top-level view gets no parent transform.
        /// </summary>
        protected override Transform GetTopViewInitialParent()
        {
            return null;
        }

        [CanBeNull]
        public SceneAttribute GetSceneAttribute()
        {
            // A null result is not cached, so the attribute lookup repeats until one is found.
            if (_sceneAttribute != null)
            {
                return _sceneAttribute;
            }

            _sceneAttribute = GetType().GetCustomAttributeEx<SceneAttribute>(false);
            return _sceneAttribute;
        }

        protected override global::System.Threading.CancellationToken GetDestroyCancellationToken()
        {
            return _cts.Token;
        }

        protected override async UniTask<bool> Load(Transform parent, global::System.Threading.CancellationToken token, params object[] args)
        {
            // Arguments take priority over the attribute. The attribute is read only when the
            // first argument is not a non-empty string, so Load(parent, token,
            // "Scenes/Battle.unity") ignores SceneAttribute.
            if (!ParseArgs(args) && !ParseSceneAttribute())
            {
                return false;
            }
            
            var result = await Load(token);
            if (result)
            {
                // Any source left from an earlier load is disposed before it is replaced, so only
                // one source stays live.
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
            }
            return result;
        }
        
        private bool ParseArgs(params object[] args)
        {
            if (args.Length < 1 || !(args[0] is string path))
            {
                return false;
            }

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // For example, "Scenes/Battle.unity" gives the name "Battle", which is later used to
            // activate and unload the scene.
            _sceneName = Path.GetFileNameWithoutExtension(path);
            _scenePath = path;
            _additive = true;
            _active = true;
            return true;
        }

        private bool ParseSceneAttribute()
        {
            var sceneAttribute = GetSceneAttribute();
            if (sceneAttribute == null)
            {
                Logger.Error(LogTagDef.View, "View {0} find SceneAttribute failed", GetType().FullName);
                return false;
            }

            var path = sceneAttribute.GetPrefab();
            if (string.IsNullOrEmpty(path))
            {
                Logger.Error(LogTagDef.View, "SceneAttribute prefab is empty", GetType().FullName);
                return false;
            }

            _sceneName = Path.GetFileNameWithoutExtension(path);
            _scenePath = path;
            _additive = sceneAttribute.GetAdditive();
            _active = sceneAttribute.GetActive();
            return true;
        }

        private async UniTask<bool> Load(CancellationToken token)
        {
            // The additive flag decides whether the scene is added to those already loaded; it is
            // passed straight to the loader.
            _sceneAsset = Scene.LoadAsync(_scenePath, null, _additive);

            await _sceneAsset;
            // A non-empty error string from the loader marks failure, and the name and path fields
            // stay set in that case.
            if (!string.IsNullOrEmpty(_sceneAsset.error))
            {
                Logger.Error(LogTagDef.View, "Scene {0} load error {1}", _scenePath, _sceneAsset.error);
                return false;
            }

            // Cancellation is checked only after loading finishes. The scene is unloaded again
            // first, and then the cancellation is raised as an OperationCanceledException.
            if (token.IsCancellationRequested)
            {
                await UnloadAsync();
                token.ThrowIfCancellationRequested();
                return false;
            }

            if (_active)
            {
                // The scene is found by the file name derived from its path.
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(_sceneName));   
            }
            
            return true;
        }

        private async UniTask UnloadAsync()
        {
            // An empty name means nothing is loaded or it was already unloaded, since both unload
            // paths clear it.
            if (string.IsNullOrEmpty(_sceneName))
            {
                return;
            }

            await SceneManager.UnloadSceneAsync(_sceneName);
            
            _sceneName = null;
            _scenePath = null;

            _sceneAsset?.Release();
            _sceneAsset = null;
        }

        protected override void Unload()
        {
            if (string.IsNullOrEmpty(_scenePath))
            {
                Logger.Warning(LogTagDef.View, "SceneView unload empty scene");
                return;
            }

            // Cancelling first signals everything awaiting the destroy token before the scene goes
            // away.
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }

            // Unload is a synchronous override, so it uses the synchronous SceneManager call
            // rather than the awaited one used on cancellation.
            SceneManager.UnloadScene(_sceneName);
            
            _sceneName = null;
            _scenePath = null;

            _sceneAsset?.Release();
            _sceneAsset = null;
        }
    }
}
