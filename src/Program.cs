using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.GameStates;

namespace Hotfix
{
    public class Program
    {
        /// <summary>
        /// async void: an exception thrown while starting is not returned to the caller.
        /// </summary>
        public static async void Start()
        {
            await Singleton<Engine.HotfixApp>.Instance().Start();
            // States are registered after the app has started and before the switch to LoginState.
            InitGameStates();
            Singleton<Engine.HotfixApp>.Instance().GetGameStateManager().ChangeState(Engine.GameState.GameStateName.LoginState).Forget();
        }
        
        private static void InitGameStates()
        {
            var gameStateManager = Singleton<Engine.HotfixApp>.Instance().GetGameStateManager();
            gameStateManager.AddState<LoginState>();
            gameStateManager.AddState<HomeState>();
            gameStateManager.AddState<SceneState>();
        }

        public static void OnApplicationQuit()
        {
            Singleton<Engine.HotfixApp>.Instance().Destroy();
        }
    }
}
