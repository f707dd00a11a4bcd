/*
 * Immutable pair of a target state name and its optional data, queued by GameStateManager until
 * the change runs.
 */
namespace Hotfix.Engine.GameState
{
    public struct StateContext
    {
        public readonly GameStateName StateName;
        public readonly object Data;

        public StateContext(GameStateName stateName, object data)
        {
            StateName = stateName;
            Data = data;
        }
    }
}
