// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest over one shared HttpClient, upload/download handlers).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
    }

    /// <summary>
    /// An HTTP request. SendWebRequest runs it on the thread pool; when it finishes, result, responseCode, error and
    /// the download handler are filled and the operation turns done on the main thread at the engine's next pump.
    /// A reply of 400 or more is a ProtocolError ("HTTP/1.1 404 Not Found"); no reply is a ConnectionError (the
    /// exception's message, or "Request timeout" after timeout seconds; 0 means no limit).
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource m_Abort = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation m_Operation;
        private volatile bool m_IsDone;
        private bool m_Aborted;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string method { get; set; } = kHttpVerbGET;
        public string url { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool isModifiable => m_Operation == null;
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        /// <summary>Like Unity: percent-encoded UTF-8, a space becomes '+'.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            return s.Length == 0 ? string.Empty : Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a request header with a null");
            if (!isModifiable) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out string value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            UnityWebRequestAsyncOperation operation = m_Operation;
            // Thread-pool task. The whole exchange runs on a thread-pool task, so result,
            // responseCode, error and the byte counts are written from that thread rather than by
            // the engine.
            Task.Run(() => RunAsync(operation));
            return operation;
        }

        public void Abort()
        {
            if (m_IsDone || m_Operation == null) return;
            m_Aborted = true;
            try { m_Abort.Cancel(); } catch (ObjectDisposedException) { }
        }

        private async Task RunAsync(UnityWebRequestAsyncOperation operation)
        {
            CancellationTokenSource timeoutSource = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, m_Abort.Token))
                using (HttpRequestMessage message = BuildMessage())
                using (HttpResponseMessage response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false))
                {
                    responseCode = (long)response.StatusCode;
                    byte[] body = await response.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                    downloadedBytes = (ulong)body.Length;
                    // Byte counts. Both counts are set once, after the whole reply has been read,
                    // so they read 0 while the request runs and stay 0 on a ConnectionError; Unity
                    // updates downloadedBytes and uploadedBytes as data moves.
                    uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
                    // Download handler. The handler gets the whole body in a single call after all
                    // of it has arrived, whereas Unity feeds a download handler as data comes in.
                    downloadHandler?.Receive(body);
                    if (responseCode >= 400)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    else result = Result.Success;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = Message(e);
            }
            finally
            {
                timeoutSource.Dispose();
                m_IsDone = true;
                operation.SetDone();
            }
        }

        private static string Message(Exception e)
        {
            while (e is HttpRequestException && e.InnerException != null && string.IsNullOrEmpty(e.Message)) e = e.InnerException;
            return e.Message;
        }

        private HttpRequestMessage BuildMessage()
        {
            if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("URL is empty");
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            byte[] data = uploadHandler?.data;
            if (data != null && data.Length > 0)
            {
                message.Content = new ByteArrayContent(data);
                string contentType = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            foreach (KeyValuePair<string, string> header in m_RequestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (m_IsDone || m_Operation == null) m_Abort.Dispose();
            else Abort();
        }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] m_Data;

        public string text => GetText();

        protected virtual byte[] GetData() => m_Data;

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            // Text decoding. The body is always decoded as UTF-8; Unity's DownloadHandler.text
            // takes the charset from the reply's Content-Type header and falls back to UTF-8 only
            // when none is given.
            return bytes != null && bytes.Length > 0 ? Encoding.UTF8.GetString(bytes) : string.Empty;
        }

        /// <summary>The whole reply body, once it has arrived.</summary>
        internal virtual void Receive(byte[] body)
        {
            m_Data = body;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
