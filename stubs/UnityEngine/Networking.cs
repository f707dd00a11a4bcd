// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (GET only): reads a local file (file:// URL or a
// plain path) or an http(s) URL on the loopback host (System.Net.Http); other hosts are refused. The result is set
// on the main thread (EngineLoop.Post) and the returned operation completes then.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public string error { get; internal set; }
        public bool isDone { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient s_Client = new HttpClient();
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandlerBuffer();
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;
        /// <summary>
        /// Only ever 0 or 1 in this stub, unlike Unity, which reports progress as data arrives.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                return m_Operation;
            }
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Fetch).ContinueWith(t => EngineLoop.Post(() => Finish(t)));
            return m_Operation;
        }

        private async Task<(Result, long, byte[], string)> Fetch()
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.IsFile)
            {
                var path = uri != null && uri.IsFile ? uri.LocalPath : url;
                if (!File.Exists(path))
                {
                    return (Result.ConnectionError, 0, null, "Cannot connect to destination host");
                }
                return (Result.Success, 200, await File.ReadAllBytesAsync(path), null);
            }
            if ((uri.Scheme != "http" && uri.Scheme != "https") || !IsLoopback(uri))
            {
                return (Result.ConnectionError, 0, null, "Cannot connect to destination host (only loopback is reachable)");
            }
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                if (timeout > 0)
                {
                    cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                try
                {
                    using (var response = await s_Client.GetAsync(uri, cts.Token))
                    {
                        var body = await response.Content.ReadAsByteArrayAsync();
                        var code = (long)response.StatusCode;
                        return response.IsSuccessStatusCode
                            ? (Result.Success, code, body, null)
                            : (Result.ProtocolError, code, body, "HTTP/1.1 " + code + " " + response.ReasonPhrase);
                    }
                }
                catch (Exception e)
                {
                    return (Result.ConnectionError, 0, null, e.Message);
                }
            }
        }

        private static bool IsLoopback(Uri uri)
        {
            return uri.IsLoopback || (IPAddress.TryParse(uri.Host, out var ip) && IPAddress.IsLoopback(ip));
        }

        private void Finish(Task<(Result, long, byte[], string)> task)
        {
            var (res, code, data, err) = task.IsFaulted ? (Result.ConnectionError, 0L, (byte[])null, task.Exception?.GetBaseException().Message) : task.Result;
            responseCode = code;
            error = err;
            if (downloadHandler != null)
            {
                downloadHandler.m_Data = data;
                downloadHandler.error = res == Result.Success ? null : err;
                downloadHandler.isDone = true;
            }
            result = res;
            m_Operation.Complete();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Abort stops a request in progress and it
        /// ends with an error.
        /// </summary>
        public void Abort()
        {
        }

        public void Dispose()
        {
        }
    }
}
