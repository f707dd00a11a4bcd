using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Game.Network.Decorator;

namespace Game.Network.Http
{
    /// <summary>
    /// Sends each call as one HTTP POST of the raw request bytes to a fixed URL and returns the
    /// response body. The decorators wrap every call (error handling, logging, timeout); the
    /// service itself only reports an HTTP status other than 2xx as RPCStatusCode.HttpError and
    /// lets transport failures surface as exceptions for the decorators to handle.
    /// </summary>
    public class HttpPostService : INetworkService
    {
        private const string ContentType = "application/octet-stream";

        private readonly string _url;
        private readonly RPCContext _context;
        private readonly IRPCDecorator[] _decorators;
        private readonly HttpClient _client;
        private readonly CancellationTokenSource _closeCts = new CancellationTokenSource();
        private readonly object _lock = new object();
        private int _callsInFlight;
        private TaskCompletionSource<bool> _idle;
        private bool _closed;

        public HttpPostService(string url, TimeSpan timeout, IRPCDecorator[] decorators)
        {
            _url = url;
            _context = new RPCContext(url, timeout);
            // With null decorators, every call runs the transfer bare.
            _decorators = decorators ?? Array.Empty<IRPCDecorator>();
            // The timeout is applied per call by the TimeoutDecorator, with the service's value.
            _client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        public bool Connected()
        {
            return !_closed;
        }

        public void Close()
        {
            // A second Close does nothing.
            if (_closed)
            {
                return;
            }

            _closed = true;
            // Cancel before Dispose, so calls in flight end through their linked token.
            _closeCts.Cancel();
            _client.Dispose();
        }

        public async UniTask<RPCResponse> RemoteCall(byte[] data, CancellationToken cancellationToken)
        {
            // Checked before BeginCall, so a refused call is never counted as in flight.
            if (_closed)
            {
                return RPCResponse.Failed(RPCStatusCode.Closed);
            }

            BeginCall();
            try
            {
                // The call ends when either the caller's token or Close cancels it.
                using (var callCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _closeCts.Token))
                {
                    return await Invoke(0, data, callCts.Token);
                }
            }
            finally
            {
                // In finally so the count drops even when the chain throws; otherwise
                // WaitForCommunicationComplete would never return.
                EndCall();
            }
        }

        public async UniTask WaitForCommunicationComplete(CancellationToken cancellationToken)
        {
            // Loops because a new call may begin after the idle task completes, which needs a
            // fresh check.
            while (true)
            {
                Task idle;
                lock (_lock)
                {
                    if (_callsInFlight == 0)
                    {
                        return;
                    }

                    // The task is taken under the lock but awaited outside it, so EndCall can take
                    // the lock meanwhile.
                    idle = _idle.Task;
                }

                // Throws OperationCanceledException when the token is cancelled first.
                await idle.WaitAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Runs decorator number index around the rest of the chain; past the last decorator, the
        /// transfer itself.
        /// </summary>
        private UniTask<RPCResponse> Invoke(int index, byte[] data, CancellationToken cancellationToken)
        {
            // With three decorators, indexes 0 to 2 run the decorators and index 3 runs the
            // transfer.
            if (index >= _decorators.Length)
            {
                return Post(data, cancellationToken);
            }

            // A decorator may pass on changed data or another token. Each call to next runs the
            // rest of the chain again, and a decorator that never calls it skips the transfer.
            return _decorators[index].Invoke(_context, data, cancellationToken,
                (nextData, nextToken) => Invoke(index + 1, nextData, nextToken));
        }

        private async UniTask<RPCResponse> Post(byte[] data, CancellationToken cancellationToken)
        {
            var content = new ByteArrayContent(data ?? Array.Empty<byte>());
            content.Headers.ContentType = new MediaTypeHeaderValue(ContentType);
            using (var response = await _client.PostAsync(_url, content, cancellationToken))
            {
                var httpStatus = (int)response.StatusCode;
                // For a status other than 2xx the body is not read.
                if (!response.IsSuccessStatusCode)
                {
                    return RPCResponse.Failed(RPCStatusCode.HttpError, httpStatus);
                }

                var body = await response.Content.ReadAsByteArrayAsync(cancellationToken);
                return new RPCResponse(RPCStatusCode.Ok, httpStatus, body);
            }
        }

        private void BeginCall()
        {
            lock (_lock)
            {
                if (_callsInFlight == 0)
                {
                    // A new task only on the 0 to 1 step. RunContinuationsAsynchronously keeps
                    // waiters from running inside TrySetResult in EndCall.
                    _idle = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }

                _callsInFlight++;
            }
        }

        private void EndCall()
        {
            TaskCompletionSource<bool> idle = null;
            lock (_lock)
            {
                _callsInFlight--;
                if (_callsInFlight == 0)
                {
                    idle = _idle;
                    // Cleared so that the next BeginCall makes a fresh task rather than reusing a
                    // completed one.
                    _idle = null;
                }
            }

            // Completed outside the lock.
            idle?.TrySetResult(true);
        }
    }
}
