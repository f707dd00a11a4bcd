/*
 * Owns a SimpleStateMachine and runs state changes one at a time through a queue. ChangeState
 * enqueues the target state and its data, and if no change is in progress it drains the queue,
 * awaiting each transition in turn. Requests that arrive meanwhile are only enqueued and are
 * picked up by the loop already running. Deactivate leaves the current state. States are added
 * either as instances or created by type, with the machine passed to their constructor.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Manager;
using vFrame.Core.Loggers;

namespace Hotfix.Engine.GameState
{
    public class GameStateManager : ClientManager, IGameStateManager
    {
        public override UniTask Activate()
        {
            return UniTask.CompletedTask;
        }

        public override async UniTask Deactivate()
        {
            await _fsm.LeaveCurrentState();
        }

        public void AddState(SimpleState state)
        {
            _fsm.AddState(state);
        }

        public void AddState<T>() where T : SimpleState
        {
            // T needs a constructor that takes the SimpleStateMachine, as GameStateBase subclasses
            // have.
            T state = System.Activator.CreateInstance(typeof(T), _fsm) as T;
            AddState(state);
        }

        public async UniTask RemoveState(SimpleState state)
        {
            await _fsm.RemoveState(state);
        }

        public SimpleState GetCurrentState()
        {
            return _fsm.GetCurrentState();
        }

        private readonly Queue<StateContext> _contextQueue = new Queue<StateContext>();
        private readonly SimpleStateMachine _fsm = new SimpleStateMachine();
        private bool _changing;

        private async UniTask ChangeStateInternal(GameStateName stateName, object data)
        {
            // Drops the request with a warning rather than running two transitions at once.
            if (_changing)
            {
                Logger.Warning(LogTagDef.Game, "Previous change state progress has not finished");
                return;
            }

            _changing = true;
            try
            {
                await _fsm.ChangeState(stateName, data);
            }
            finally
            {
                // Cleared even if the transition throws, so later requests are not blocked
                // forever.
                _changing = false;
            }
        }

        private async UniTask LoopDequeueAndChangeState()
        {
            // Count is re-checked after each await, so requests enqueued during a transition run
            // in arrival order in this same loop.
            while (_contextQueue.Count > 0)
            {
                var ctx = _contextQueue.Dequeue();
                await ChangeStateInternal(ctx.StateName, ctx.Data);
            }
        }

        /// <summary>
        /// Fire-and-forget: callers cannot await completion. Calling ChangeState(A) and then
        /// ChangeState(B) while A is still changing runs A, then B.
        /// </summary>
        public async UniTaskVoid ChangeState(GameStateName stateName, object data = null)
        {
            _contextQueue.Enqueue(new StateContext(stateName, data));
            if (!_changing)
            {
                await LoopDequeueAndChangeState();
            }
        }
    }
}
