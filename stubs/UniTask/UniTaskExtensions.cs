// Replacement for UniTask: Forget (failures are logged, cancellations ignored), the destroy token of a
// GameObject, and awaiting Unity's AsyncOperation.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        private static readonly ConditionalWeakTable<GameObject, CancellationTokenSource> DestroySources =
            new ConditionalWeakTable<GameObject, CancellationTokenSource>();

        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                Observe(awaiter.GetResult);
            }
            else
            {
                awaiter.UnsafeOnCompleted(() => Observe(awaiter.GetResult));
            }
        }

        public static void Forget<T>(this UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                Observe(() => awaiter.GetResult());
            }
            else
            {
                awaiter.UnsafeOnCompleted(() => Observe(() => awaiter.GetResult()));
            }
        }

        /// <summary>Awaits the task; true when it was cancelled, instead of throwing.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        /// <summary>A token cancelled when the object is destroyed (at the latest by the next frame).</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            lock (DestroySources)
            {
                if (DestroySources.TryGetValue(gameObject, out var existing))
                {
                    return existing.Token;
                }
                var source = new CancellationTokenSource();
                DestroySources.Add(gameObject, source);
                if (gameObject == null)
                {
                    source.Cancel();
                    return source.Token;
                }
                // The object is polled once a frame, so the token is cancelled on the first loop
                // pass after destruction. UniTask cancels it from the object's OnDestroy.
                UniTaskLoop.Add(() =>
                {
                    if (gameObject != null)
                    {
                        return false;
                    }
                    source.Cancel();
                    return true;
                });
                return source.Token;
            }
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation operation)
        {
            if (operation.isDone)
            {
                return UniTask.CompletedTask.GetAwaiter();
            }
            var promise = new UniTaskPromise();
            operation.completed += _ => promise.TrySetResult();
            return new UniTask(promise).GetAwaiter();
        }

        internal static void Report(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }
            Debug.LogException(exception);
        }

        private static void Observe(Action getResult)
        {
            try
            {
                getResult();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }
    }
}
