// Replacement for VEngine (asset loading): an operation that runs once a frame from the engine
// stand-in's loop until it finishes; it can be awaited.
using Cysharp.Threading.Tasks;

namespace VEngine
{
    public enum OperationStatus
    {
        Idle,
        Processing,
        Success,
        Failed
    }

    public class Operation
    {
        private readonly UniTaskCompletionSource _done = new UniTaskCompletionSource();

        public OperationStatus status { get; protected set; } = OperationStatus.Idle;
        public string error { get; protected set; }

        /// <summary>Starts processing: Update then runs every frame until Finish.</summary>
        public virtual void Start()
        {
            status = OperationStatus.Processing;
            UniTaskLoop.Add(() =>
            {
                if (status == OperationStatus.Processing)
                {
                    Update();
                }
                return status != OperationStatus.Processing;
            });
        }

        protected virtual void Update()
        {
        }

        /// <summary>Ends the operation: failed when an error is given, else succeeded.</summary>
        protected void Finish(string errorCode = null)
        {
            if (status != OperationStatus.Processing)
            {
                return;
            }
            error = errorCode;
            status = string.IsNullOrEmpty(errorCode) ? OperationStatus.Success : OperationStatus.Failed;
            OnComplete();
            _done.TrySetResult();
        }

        protected virtual void OnComplete()
        {
        }

        public UniTask.Awaiter GetAwaiter()
        {
            return _done.Task.GetAwaiter();
        }
    }
}
