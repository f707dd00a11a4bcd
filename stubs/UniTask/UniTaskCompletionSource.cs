// Replacement for UniTask: completion sources whose Task completes when a result or a cancellation is set;
// only the first one counts. Any number of awaiters may wait on the Task.
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly UniTaskPromise _promise = new UniTaskPromise();

        public UniTask Task => new UniTask(_promise);

        public bool TrySetResult()
        {
            return _promise.TrySetResult();
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return _promise.TrySetCanceled(cancellationToken);
        }
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly UniTaskPromise _promise = new UniTaskPromise();

        public UniTask<T> Task => new UniTask<T>(_promise);

        public bool TrySetResult(T result)
        {
            return _promise.TrySetResult(result);
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return _promise.TrySetCanceled(cancellationToken);
        }
    }
}
