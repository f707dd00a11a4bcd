using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Game.Network.Decorator;
using Game.Network.Http;
using UnityEngine;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The HTTP post service and its decorators against a loopback HTTP server. Continuations run
    /// on the engine stand-in's loop, which the tests step in real time while they wait.
    /// </summary>
    [Collection("EngineLoop")]
    public class HttpPostServiceTests : IDisposable
    {
        /// <summary>
        /// This is the upper bound for every pumped wait, so a call that needs longer fails its
        /// assert instead of hanging.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private Func<HttpListenerContext, Task> _handler;

        public HttpPostServiceTests()
        {
            EngineLoop.Init();
            // Each test instance takes its own free port, so tests never collide on a fixed one.
            var port = FreePort();
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // The accept loop starts before any test sets _handler. A request arriving with no
            // handler gets an empty answer with the default status 200.
            Serve();
        }

        public void Dispose()
        {
            // Closing the listener makes GetContextAsync throw, which ends the accept loop in
            // Serve.
            _listener.Close();
        }

        private static IRPCDecorator[] AllDecorators()
        {
            // With ErrorHandingDecorator present, failures come back as status codes; the test
            // that leaves it out sees the exception instead.
            return new IRPCDecorator[] { new ErrorHandingDecorator(), new LoggingDecorator(), new TimeoutDecorator() };
        }

        [Fact]
        public void PostsTheBytesAndReturnsTheBody()
        {
            byte[] received = null;
            string contentType = null;
            _handler = async context =>
            {
                using (var buffer = new MemoryStream())
                {
                    await context.Request.InputStream.CopyToAsync(buffer);
                    received = buffer.ToArray();
                }

                contentType = context.Request.ContentType;
                var answer = new byte[] { 9, 8, 7 };
                await context.Response.OutputStream.WriteAsync(answer, 0, answer.Length);
                context.Response.Close();
            };
            var service = new HttpPostService(_url + "account", TimeSpan.FromSeconds(5), AllDecorators());

            var response = Call(service, new byte[] { 1, 2, 3 });

            Assert.Equal(RPCStatusCode.Ok, response.StatusCode);
            Assert.Equal(new byte[] { 9, 8, 7 }, response.RawData);
            Assert.Equal(new byte[] { 1, 2, 3 }, received);
            // The body is sent as raw bytes with the octet-stream content type.
            Assert.Equal("application/octet-stream", contentType);
        }

        [Fact]
        public void AnHttpErrorIsAFailedStatus()
        {
            _handler = context =>
            {
                context.Response.StatusCode = 500;
                context.Response.Close();
                return Task.CompletedTask;
            };
            var service = new HttpPostService(_url, TimeSpan.FromSeconds(5), AllDecorators());

            var response = Call(service, new byte[] { 1 });

            Assert.Equal(RPCStatusCode.HttpError, response.StatusCode);
            Assert.Equal(500, response.HttpStatusCode);
            // An HTTP error keeps its code in HttpStatusCode and gives an empty body, not null.
            Assert.Empty(response.RawData);
        }

        [Fact]
        public void NoAnswerWithinTheTimeoutIsATimeout()
        {
            var release = new TaskCompletionSource<bool>();
            _handler = async context =>
            {
                // The handler holds the request up to 5 s, well past the 200 ms timeout, and
                // release frees it once the test is done.
                await Task.WhenAny(release.Task, Task.Delay(5000));
                context.Response.Close();
            };
            var service = new HttpPostService(_url, TimeSpan.FromMilliseconds(200), AllDecorators());

            var watch = Stopwatch.StartNew();
            var response = Call(service, new byte[] { 1 });
            release.TrySetResult(true);

            Assert.Equal(RPCStatusCode.Timeout, response.StatusCode);
            // The numeric value of Timeout is checked too, so renumbering the enum fails here.
            Assert.Equal(13, (int)response.StatusCode);
            // Finishing under 4 s shows the call ended by the timeout, not by the handler's 5 s
            // delay.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(4));
        }

        [Fact]
        public void ARefusedConnectionIsANetworkError()
        {
            // Nothing listens on a port FreePort has just released, so the connection is refused.
            var service = new HttpPostService("http://127.0.0.1:" + FreePort() + "/", TimeSpan.FromSeconds(5),
                AllDecorators());

            var response = Call(service, new byte[] { 1 });

            Assert.Equal(RPCStatusCode.NetworkError, response.StatusCode);
        }

        [Fact]
        public void WithoutTheErrorDecoratorTheFailureIsThrown()
        {
            var service = new HttpPostService("http://127.0.0.1:" + FreePort() + "/", TimeSpan.FromSeconds(5),
                new IRPCDecorator[] { new TimeoutDecorator() });

            Exception error = null;
            Run(async () =>
            {
                try
                {
                    await service.RemoteCall(new byte[] { 1 }, CancellationToken.None);
                }
                catch (Exception e)
                {
                    error = e;
                }
            }, () => error != null);

            // Without the error decorator, the HttpClient exception reaches the caller.
            Assert.IsType<System.Net.Http.HttpRequestException>(error);
        }

        [Fact]
        public void WaitsUntilNoCallIsInFlightAndClosedServiceRefuses()
        {
            var release = new TaskCompletionSource<bool>();
            _handler = async context =>
            {
                await release.Task;
                context.Response.Close();
            };
            var service = new HttpPostService(_url, TimeSpan.FromSeconds(5), AllDecorators());

            RPCResponse response = null;
            var idle = false;
            // The done check is true at once because Run only starts the call; the Pump calls
            // below keep the loop going.
            Run(async () => response = await service.RemoteCall(new byte[] { 1 }, CancellationToken.None),
                () => true);
            Run(async () =>
            {
                await service.WaitForCommunicationComplete(CancellationToken.None);
                idle = true;
            }, () => true);
            // For these 200 ms the request is held, so the wait for completion must not finish.
            Pump(() => false, TimeSpan.FromMilliseconds(200));
            Assert.False(idle);

            // Releasing the handler ends the call, and only then does the wait for no call in
            // flight complete.
            release.SetResult(true);
            Pump(() => idle, Wait);
            Assert.True(idle);
            Assert.Equal(RPCStatusCode.Ok, response.StatusCode);

            service.Close();
            Assert.False(service.Connected());
            // After Close the service answers new calls with Closed instead of sending them.
            Assert.Equal(RPCStatusCode.Closed, Call(service, new byte[] { 1 }).StatusCode);
        }

        private static RPCResponse Call(INetworkService service, byte[] data)
        {
            RPCResponse response = null;
            // The call is done when response is set; it stays null if the loop is not stepped long
            // enough.
            Run(async () => response = await service.RemoteCall(data, CancellationToken.None), () => response != null);
            Assert.NotNull(response);
            return response;
        }

        /// <summary>
        /// Starts the call on the loop's thread and steps the loop until done() or the wait is over.
        /// </summary>
        private static void Run(Func<UniTask> call, Func<bool> done)
        {
            // Forget lets the call run on, and its continuations advance only while Pump steps the
            // engine loop.
            Start(call).Forget();
            Pump(done, Wait);
        }

        private static async UniTaskVoid Start(Func<UniTask> call)
        {
            await call();
        }

        private static void Pump(Func<bool> done, TimeSpan limit)
        {
            var watch = Stopwatch.StartNew();
            // Sleep(1) keeps the pump from spinning a core while the server works on other
            // threads.
            while (!done() && watch.Elapsed < limit)
            {
                EngineLoop.Step();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The accept loop runs on a pool thread and stops when the listener closes.
        /// </summary>
        private void Serve()
        {
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    // The handler is read per request, so one set after the listener started still
                    // applies.
                    var handler = _handler;
                    // Each request is served on its own task, so a held handler does not block the
                    // next accept.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            if (handler != null)
                            {
                                await handler(context);
                            }
                            else
                            {
                                context.Response.Close();
                            }
                        }
                        catch (Exception)
                        {
                            // The client may have gone away (timeout test).
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is released at once for the listener or a
        /// refused-connection target.
        /// </summary>
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
