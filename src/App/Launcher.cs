using Game.Common;
using Game.Constant;
using UnityEngine;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game
{
    /// <summary>
    /// The behaviour the engine starts the game with. Awake sets up the app side (game settings,
    /// config tables, texts, event dispatcher, scene camera); Start hands over to the hot-update
    /// code (Hotfix.Program.Start). The application's focus, pause and quit are passed on as the
    /// events the game's modules listen for, and a quit is first put to the quit voters (the
    /// player sync holds it back until its last upload is done).
    /// </summary>
    public class Launcher : MonoBehaviour
    {
        private const string SceneCameraName = "Main Camera";

        private void Awake()
        {
            // A fresh start: no quit has been decided yet (the engine stand-in may start the game
            // again in the same process).
            ApplicationUtils.IsQuitting = false;
            var app = GameApp.Instance();
            var config = app.GetGameConfig();
            Logger.Info(LogTagDef.Game, "Launch: channel {0}, platform {1}, release {2}, server {3}", config.channel,
                config.platformId, config.release, config.platformUrl);
            app.GetConfigReader();
            app.ConnectStore();
            var localization = app.GetLocalization();
            vFrame.UI.UIText.LocalizeHandler = localization.GetText;
            CreateCameras(app);
            Application.wantsToQuit += OnWantsToQuit;
        }

        private void Start()
        {
            Hotfix.Program.Start();
        }

        private static void CreateCameras(GameApp app)
        {
            var cameraObject = new GameObject(SceneCameraName);
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            app.SceneCamera = camera;
            // The UI manager puts the UI root's own camera here once the UI is built.
            app.UICamera = camera;
        }

        private void OnApplicationFocus(bool focus)
        {
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            dispatcher.DispatchEvent((int)SysEventIdDef.GameFocusChange, focus);
            dispatcher.DispatchEvent((int)EventIdDef.OnApplicationFocus, focus);
        }

        private void OnApplicationPause(bool pause)
        {
            var eventId = pause ? SysEventIdDef.OnAppPause : SysEventIdDef.OnAppResume;
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)eventId, pause);
        }

        /// <summary>
        /// A quit the game asked for itself (ApplicationUtils.Quit) has already been voted on.
        /// </summary>
        private static bool OnWantsToQuit()
        {
            if (ApplicationUtils.IsQuitting)
            {
                return true;
            }

            return GameApp.Instance().GetEventDispatcher().DispatchVote((int)EventIdDef.OnApplicationWantsToQuit);
        }

        private void OnApplicationQuit()
        {
            Application.wantsToQuit -= OnWantsToQuit;
            Hotfix.Program.OnApplicationQuit();
        }
    }
}
