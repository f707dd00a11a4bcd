/*
 * Base class for states of SimpleStateMachine. Its six lifecycle hooks do nothing by default. The
 * machine awaits them in order, passing the caller's context to the three enter hooks and null to
 * the three leave hooks.
 */
using Cysharp.Threading.Tasks;

namespace Hotfix.Engine.GameState
{
    public class SimpleState
    {
        private SimpleStateMachine _fsm;

        protected SimpleState(SimpleStateMachine fsm)
        {
            _fsm = fsm;
        }
        
        public virtual UniTask BeforeEnter(object context)
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask Enter(object context)
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask AfterEnter(object context)
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask BeforeLeave(object context)
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask Leave(object context)
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask AfterLeave(object context)
        {
            return UniTask.CompletedTask;
        }

        public virtual GameStateName GetName()
        {
            // The machine keys states by this name, so subclasses must return distinct names or
            // AddState replaces one state with another.
            return GameStateName.Undefined;
        }
    }
}
