using System.IO;
using Game.Common;
using Game.Constant;
using Game.Core.EventLog;
using Game.Core.IAP;
using Game.Core.Notification;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game
{
    /// <summary>
    /// The app side of the game, one per process: it hands the hot-update code the services of the
    /// app (event dispatcher, config tables, game settings, texts, cameras, store, review,
    /// notifications, analytics). The launcher sets it up when the game starts; each service is
    /// also made on first use, from the files in StreamingAssets.
    /// </summary>
    public class GameApp : Singleton<GameApp>
    {
        private const string ConfigFolder = "Config";

        private readonly IEventDispatcher _eventDispatcher = new EventDispatcher();
        private GameConfig _gameConfig;
        private GameConfigReader _configReader;
        private Localization _localization;
        private IAPController _iapController;
        private IReviewController _reviewController;
        private INotificationController _notificationController;
        private IEventLogController _eventLogController;

        /// <summary>
        /// The camera that shows the board; a scene puts its own camera here when it opens.
        /// </summary>
        public Camera SceneCamera { get; set; }

        /// <summary>
        /// The camera of the UI canvases.
        /// </summary>
        public Camera UICamera { get; set; }

        /// <summary>
        /// Version of the game's assets, sent with every login.
        /// </summary>
        public string AssetsVersion { get; set; } = Application.version;

        public IEventDispatcher GetEventDispatcher()
        {
            return _eventDispatcher;
        }

        public GameConfig GetGameConfig()
        {
            return _gameConfig ??= GameConfig.Load();
        }

        public GameConfigReader GetConfigReader()
        {
            return _configReader ??=
                new GameConfigReader(Path.Combine(Application.streamingAssetsPath, ConfigFolder));
        }

        public Localization GetLocalization()
        {
            return _localization ??= new Localization(_eventDispatcher, LanguageDef.GetLanguage());
        }

        /// <summary>
        /// Shows the game in another language: the texts switch, the OnLocalize listeners are told,
        /// then GameLanguageChange is raised.
        /// </summary>
        public void ChangeLanguage(LanguageType language)
        {
            GetLocalization().ChangeLanguage(language);
            Logger.Info(LogTagDef.Game, "Language changed to {0}", language);
            _eventDispatcher.DispatchEvent((int)EventIdDef.GameLanguageChange, language);
        }

        public IAPController GetIAPController()
        {
            if (_iapController == null)
            {
                ConnectStore();
            }

            return _iapController;
        }

        /// <summary>
        /// A new connection to the store with the products of the pay table; each launch makes
        /// one, since the store's state belongs to that launch.
        /// </summary>
        public void ConnectStore()
        {
            _iapController = new IAPController();
            _iapController.Initialize(GetConfigReader());
        }

        public IReviewController GetReviewController()
        {
            return _reviewController ??= new ReviewController();
        }

        public INotificationController GetNotificationController()
        {
            return _notificationController ??= new NotificationController();
        }

        public IEventLogController GetEventLogController()
        {
            return _eventLogController ??= new EventLogController();
        }
    }
}
