/*
 * Game state names in hex, 0 to 3, and a manager contract that adds, removes, reads and switches
 * states.
 */
using Cysharp.Threading.Tasks;

namespace Hotfix.Engine.GameState
{
    public enum GameStateName
    {
        Undefined = 0x0,
        LoginState = 0x1,
        HomeState = 0x2,
        SceneState = 0x3,
    }

    public interface IGameStateManager
    {
        void AddState(SimpleState state);
        void AddState<T>() where T : SimpleState;
        UniTask RemoveState(SimpleState state);

        SimpleState GetCurrentState();

        /// <summary>
        /// Returns UniTaskVoid, so callers cannot await the switch.
        /// </summary>
        UniTaskVoid ChangeState(GameStateName stateName, object context = null);
    }
}
