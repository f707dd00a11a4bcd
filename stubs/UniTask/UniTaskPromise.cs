// Replacement for UniTask: the shared completion state behind UniTask, UniTask<T> and the completion
// sources. Continuations run on the engine stand-in's main thread (inline there, else posted to it).
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal class UniTaskPromise
    {
        private const int Pending = 0, Succeeded = 1, Faulted = 2, Canceled = 3;
        private readonly object _gate = new object();
        private int _status;
        private Exception _error;
        private Action _continuation;

        public object Result { get; private set; }
        public bool IsCompleted => _status != Pending;
        public bool IsFaulted => _status == Faulted;

        public bool TrySetResult(object result = null) => TryComplete(Succeeded, null, result);
        public bool TrySetException(Exception e) => TryComplete(Faulted, e, null);
        public bool TrySetCanceled(CancellationToken token = default) => TryComplete(Canceled, new OperationCanceledException(token), null);
        public bool TrySetCanceled(OperationCanceledException e) => TryComplete(Canceled, e, null);

        private bool TryComplete(int status, Exception error, object result)
        {
            Action continuation;
            lock (_gate)
            {
                if (_status != Pending)
                {
                    return false;
                }
                Result = result;
                _error = error;
                _status = status;
                continuation = _continuation;
                _continuation = null;
            }
            if (continuation != null)
            {
                Dispatch(continuation);
            }
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            lock (_gate)
            {
                if (_status == Pending)
                {
                    _continuation += continuation;
                    return;
                }
            }
            Dispatch(continuation);
        }

        /// <summary>Throws the fault or the cancellation, as awaiting does.</summary>
        public void ThrowIfNotSucceeded()
        {
            if (_status == Faulted)
            {
                ExceptionDispatchInfo.Capture(_error).Throw();
            }
            if (_status == Canceled)
            {
                throw (OperationCanceledException)_error;
            }
            if (_status == Pending)
            {
                throw new InvalidOperationException("UniTask is not completed yet.");
            }
        }

        internal static void Dispatch(Action action)
        {
            // Off the main thread, the continuation is posted to the loop. UniTask runs it on
            // whichever thread completes the task.
            if (EngineLoop.IsMainThread)
            {
                action();
            }
            else
            {
                EngineLoop.Post(action);
            }
        }
    }
}
