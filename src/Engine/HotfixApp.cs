/*
 * Builds the game's managers, activates them in a fixed order and hands them out through the IGame
 * getters. The managers are not created when the singleton is created. Start first constructs
 * every manager and calls Create on each with this app, then awaits each manager's Activate one
 * after another. OnDestroy tears the managers down and clears the fields, so the getters return
 * null before Start and after destruction.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Ad;
using Hotfix.Engine.Audio;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Manager;
using Hotfix.Engine.Module;
using Hotfix.Engine.Resource;
using Hotfix.Engine.Sdk;
using Hotfix.Engine.UI;
using Game.Constant;
using Game.Network;

using vFrame.Core.Loggers;

namespace Hotfix.Engine
{
    public class HotfixApp : Singleton<HotfixApp>, IGame
    {
        private const bool USEMAXSDK = true; 

        /// <summary>
        /// Each field is assigned in InitManagers and cleared in OnDestroy, and the matching getter
        /// exposes it only through its interface.
        /// </summary>
        private UIManager            _uiManager;
        private EntityManager        _entityManager;
        private ModuleManager        _moduleManager;
        private NetworkManager       _networkManager;
        private ResourceManager      _resourceManager;
        private GameStateManager     _gameStateManager;
        private AudioManager         _audioManager;
        private SdkManager           _sdkManager;
        private MaxAdManager         _adManager;

        /// <summary>
        /// Left empty, so nothing exists until Start runs and every getter returns null before
        /// then.
        /// </summary>
        protected override void OnCreate()
        {

        }

        /// <summary>
        /// Creation of all managers comes before any activation, so every manager exists before the
        /// first Activate runs. An exception from any Activate propagates out of Start, which skips
        /// the remaining activations and the success log.
        /// </summary>
        public async UniTask Start()
        {
            InitManagers();
            await ActivateManagers();
            Logger.Info(LogTagDef.Game, "Init managers success, Game start");
        }

        /// <summary>
        /// Creation order is network, resource, game state, entity, module, UI, audio, SDK, then
        /// ad, and each manager receives this app instance.
        /// </summary>
        private void InitManagers()
        {
            _networkManager = new NetworkManager();
            _networkManager.Create(this);
            
            _resourceManager = new ResourceManager();
            _resourceManager.Create(this);
            
            _gameStateManager = new GameStateManager();
            _gameStateManager.Create(this);

            _entityManager = new EntityManager();
            _entityManager.Create(this);
            
            _moduleManager = new ModuleManager();
            _moduleManager.Create(this);
            
            _uiManager = new UIManager();
            _uiManager.Create(this);
            
            _audioManager = new AudioManager();
            _audioManager.Create(this);
            
            _sdkManager = new SdkManager();
            _sdkManager.Create(this);
            
            _adManager = new MaxAdManager();
            _adManager.Create(this);
        }

        /// <summary>
        /// Each Activate finishes before the next one starts. This order differs from creation
        /// order: the module manager is activated after the UI and audio managers.
        /// </summary>
        private async UniTask ActivateManagers()
        {
            await _networkManager.Activate();
            await _resourceManager.Activate();
            await _gameStateManager.Activate();
            await _entityManager.Activate();
            await _uiManager.Activate();
            await _audioManager.Activate();
            await _moduleManager.Activate();
            await _sdkManager.Activate();
            await _adManager.Activate();
        }

        /// <summary>
        /// Null-conditional calls skip managers that were never created, for example when Start
        /// never ran. Nulling each field makes the getters return null afterwards and turns a
        /// second call into a no-op.
        /// </summary>
        protected override void OnDestroy()
        {
            _gameStateManager?.Destroy();
            _gameStateManager = null;

            _uiManager?.Destroy();
            _uiManager = null;
            
            _moduleManager?.Destroy();
            _moduleManager = null;

            _entityManager?.Destroy();
            _entityManager = null;
            
            _resourceManager?.Destroy();
            _resourceManager = null;

            _networkManager?.Destroy();
            _networkManager = null;
            
            _audioManager?.Destroy();
            _audioManager = null;
            
            _sdkManager?.Destroy();
            _sdkManager = null;
            
            _adManager?.Destroy();
            _adManager = null;
        }

        /// <summary>
        /// Returns null before Start has run InitManagers and after OnDestroy.
        /// </summary>
        public INetworkManager GetNetworkManager()
        {
            return _networkManager;
        }

        public IModuleManager GetModuleManager()
        {
            return _moduleManager;
        }

        public IUIManager GetUIManager()
        {
            return _uiManager;
        }

        public IResourceManager GetResourceManager()
        {
            return _resourceManager;
        }

        public IEntityManager GetEntityManager()
        {
            return _entityManager;
        }

        public IGameStateManager GetGameStateManager()
        {
            return _gameStateManager;
        }

        public IAudioManager GetAudioManager()
        {
            return _audioManager;
        }

        public ISdkManager GetSdkManager()
        {
            return _sdkManager;
        }

        public IAdManager GetAdManager()
        {
            return _adManager;
        }
    }
}
