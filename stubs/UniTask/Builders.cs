// Replacement for UniTask: the async method builders behind `async UniTask`, `async UniTask<T>` and
// `async UniTaskVoid`. The state machine is boxed at its first pending await.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;

        public void Run()
        {
            StateMachine.MoveNext();
        }
    }

    internal static class BuilderHelper
    {
        public static Action Box<TStateMachine>(ref TStateMachine stateMachine, ref Action runner)
            where TStateMachine : IAsyncStateMachine
        {
            if (runner == null)
            {
                var box = new StateMachineBox<TStateMachine>();
                runner = box.Run;
                // Copied after the runner is set, so the boxed copy's builder already holds it.
                box.StateMachine = stateMachine;
            }
            return runner;
        }

        public static void Fail(UniTaskPromise promise, Exception exception)
        {
            if (exception is OperationCanceledException canceled)
            {
                promise.TrySetCanceled(canceled);
            }
            else
            {
                promise.TrySetException(exception);
            }
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskPromise _promise;
        private Action _runner;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            _promise?.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            _promise ??= new UniTaskPromise();
            BuilderHelper.Fail(_promise, exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.OnCompleted(BuilderHelper.Box(ref stateMachine, ref _runner));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.UnsafeOnCompleted(BuilderHelper.Box(ref stateMachine, ref _runner));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private UniTaskPromise _promise;
        private Action _runner;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => _promise != null ? new UniTask<T>(_promise) : new UniTask<T>(_result);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise != null)
            {
                _promise.TrySetResult(result);
            }
            else
            {
                _result = result;
            }
        }

        public void SetException(Exception exception)
        {
            _promise ??= new UniTaskPromise();
            BuilderHelper.Fail(_promise, exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.OnCompleted(BuilderHelper.Box(ref stateMachine, ref _runner));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.UnsafeOnCompleted(BuilderHelper.Box(ref stateMachine, ref _runner));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action _runner;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        /// <summary>Nobody awaits a UniTaskVoid, so a failure is logged here; a cancellation is not.</summary>
        public void SetException(Exception exception)
        {
            UniTaskExtensions.Report(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(BuilderHelper.Box(ref stateMachine, ref _runner));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(BuilderHelper.Box(ref stateMachine, ref _runner));
        }
    }
}
