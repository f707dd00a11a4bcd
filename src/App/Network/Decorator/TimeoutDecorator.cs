using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Network.Http;

namespace Game.Network.Decorator
{
    /// <summary>
    /// Cancels the rest of the call once the service's timeout has passed and reports that as a
    /// TimeoutException; a cancellation by the caller stays a cancellation.
    /// </summary>
    public class TimeoutDecorator : IRPCDecorator
    {
        public async UniTask<RPCResponse> Invoke(RPCContext context, byte[] data, CancellationToken cancellationToken,
            RPCInvoker next)
        {
            using (var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeoutCts.CancelAfter(context.Timeout);
                try
                {
                    return await next(data, timeoutCts.Token);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException(string.Format("No answer from {0} within {1} s.", context.Url,
                        context.Timeout.TotalSeconds));
                }
            }
        }
    }
}
