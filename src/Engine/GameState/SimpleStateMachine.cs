/*
 * Holds states by name and tracks at most one current state. Entering runs a state's three enter
 * hooks and only then marks it current; leaving runs the three leave hooks and clears it.
 * ChangeState combines the two, so no state is current while the new one is entering.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

namespace Hotfix.Engine.GameState
{
    public class SimpleStateMachine
    {
        private readonly Dictionary<GameStateName, SimpleState> _states = new Dictionary<GameStateName, SimpleState>();
        private SimpleState _current;
        
        public void AddState(SimpleState state)
        {
            var stateName = state.GetName();
            _states[stateName] = state;
        }

        public async UniTask RemoveState(SimpleState state)
        {
            var stateName = state.GetName();
            if (!_states.ContainsKey(stateName))
            {
                return;
            }
            if (_current == state)
            {
                await LeaveCurrentState();
            }
            // Removes whatever state is registered under this name, which can be a different
            // instance from the one passed in.
            _states.Remove(stateName);
        }

        public async UniTask RemoveStateByName(GameStateName stateName)
        {
            if (!_states.ContainsKey(stateName))
            {
                return;
            }
            var state = _states[stateName];
            if (_current == state)
            {
                await LeaveCurrentState();
            }
            _states.Remove(stateName);
        }

        public async UniTask ChangeState(GameStateName stateName, object context)
        {
            await LeaveCurrentState();
            await EnterState(stateName, context);
        }

        public async UniTask EnterState(GameStateName stateName, object context)
        {
            // An unregistered name throws KeyNotFoundException. This method does not leave the
            // current state, so calling it directly replaces the current state without running its
            // leave hooks.
            var state = _states[stateName];
            await state.BeforeEnter(context);
            await state.Enter(context);
            await state.AfterEnter(context);
            // Set only after all hooks succeed, so a hook that throws leaves the state not
            // current.
            _current = state;
        }

        public async UniTask LeaveCurrentState()
        {
            if (_current == null)
            {
                return;
            }
            await _current.BeforeLeave(null);
            await _current.Leave(null);
            await _current.AfterLeave(null);
            _current = null;
        }

        public async UniTask LeaveState(GameStateName stateName)
        {
            var state = _states[stateName];
            if (_current == state)
            {
                await LeaveCurrentState();
                return;
            }
            // A state that is not current still gets its leave hooks run, and the current state is
            // left untouched.
            await state.BeforeLeave(null);
            await state.Leave(null);
            await state.AfterLeave(null);
        }

        public SimpleState GetState(GameStateName stateName)
        {
            return _states[stateName];
        }

        public SimpleState GetCurrentState()
        {
            return _current;
        }

        public ICollection<SimpleState> GetAllStates()
        {
            // Returns the live values collection, which changes as states are added or removed.
            return _states.Values;
        }
    }
}
