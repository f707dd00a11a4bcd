// Replacement for UniTask: the awaitable UniTask and UniTask<T> (async method return types) and their
// awaiters. A default value is a completed task.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly UniTaskPromise Promise;

        internal UniTask(UniTaskPromise promise)
        {
            Promise = promise;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(Promise);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise _promise;

            internal Awaiter(UniTaskPromise promise)
            {
                _promise = promise;
            }

            public bool IsCompleted => _promise == null || _promise.IsCompleted;

            public void GetResult()
            {
                _promise?.ThrowIfNotSucceeded();
            }

            public void OnCompleted(Action continuation)
            {
                UnsafeOnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                if (_promise == null)
                {
                    UniTaskPromise.Dispatch(continuation);
                }
                else
                {
                    _promise.OnCompleted(continuation);
                }
            }
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise Promise;
        private readonly T _result;

        public UniTask(T result)
        {
            Promise = null;
            _result = result;
        }

        internal UniTask(UniTaskPromise promise)
        {
            Promise = promise;
            _result = default;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(Promise, _result);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise _promise;
            private readonly T _result;

            internal Awaiter(UniTaskPromise promise, T result)
            {
                _promise = promise;
                _result = result;
            }

            public bool IsCompleted => _promise == null || _promise.IsCompleted;

            public T GetResult()
            {
                if (_promise == null)
                {
                    return _result;
                }
                _promise.ThrowIfNotSucceeded();
                return (T)_promise.Result;
            }

            public void OnCompleted(Action continuation)
            {
                UnsafeOnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                if (_promise == null)
                {
                    UniTaskPromise.Dispatch(continuation);
                }
                else
                {
                    _promise.OnCompleted(continuation);
                }
            }
        }
    }

    /// <summary>Return type of fire-and-forget async methods; exceptions are logged by its builder.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
