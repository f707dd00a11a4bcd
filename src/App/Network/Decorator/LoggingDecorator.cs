using System;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Game.Network.Http;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game.Network.Decorator
{
    /// <summary>
    /// Logs each call: the request size, then the status, response size and time taken, or the
    /// exception that ended it.
    /// </summary>
    public class LoggingDecorator : IRPCDecorator
    {
        public async UniTask<RPCResponse> Invoke(RPCContext context, byte[] data, CancellationToken cancellationToken,
            RPCInvoker next)
        {
            // A null body is logged as 0 bytes.
            var requestSize = data?.Length ?? 0;
            Logger.Debug(LogTagDef.Network, "[HTTP POST] {0}, {1} bytes", context.Url, requestSize);
            // The time covers everything after this decorator in the chain: the decorators that
            // follow and the transfer itself.
            var watch = Stopwatch.StartNew();
            try
            {
                var response = await next(data, cancellationToken);
                Logger.Info(LogTagDef.Network, "[HTTP POST] {0}, {1} bytes -> {2} (http {3}), {4} bytes, {5} ms",
                    context.Url, requestSize, response.StatusCode, response.HttpStatusCode, response.RawData.Length,
                    watch.ElapsedMilliseconds);
                return response;
            }
            catch (Exception e)
            {
                // Only the exception type is logged. Cancellations end up here as well. The bare
                // throw keeps the original stack trace.
                Logger.Warning(LogTagDef.Network, "[HTTP POST] {0}, {1} bytes -> {2} after {3} ms", context.Url,
                    requestSize, e.GetType().Name, watch.ElapsedMilliseconds);
                throw;
            }
        }
    }
}
