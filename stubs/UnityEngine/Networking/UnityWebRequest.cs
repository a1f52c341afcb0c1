// Stand-in for the Unity engine (UnityEngine.Networking): plain, runs the app's code; not the real engine.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A web request. http(s) goes through one shared HttpClient in the background; a GET of a file://
    /// URL is read from disk; any other address reaches nothing. It is done (and its result, error and
    /// downloaded data are set) once the engine sees the work finished.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string m_Url;
        private readonly string m_Method;
        private readonly byte[] m_UploadData;
        private readonly string m_ContentType;
        private readonly DownloadHandler m_DownloadHandler;
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private Task<Outcome> m_Task;
        private bool m_Done;
        private Result m_Result = Result.InProgress;
        private string m_Error;

        // What the background work hands back.
        private sealed class Outcome
        {
            public byte[] body;
            public Result result;
            public string error;
        }

        internal UnityWebRequest(string _url, string _method, DownloadHandler _downloadHandler, byte[] _uploadData = null, string _contentType = null)
        {
            m_Url = _url;
            m_Method = _method;
            m_DownloadHandler = _downloadHandler;
            m_UploadData = _uploadData;
            m_ContentType = _contentType;
        }

        public static UnityWebRequest Get(string _uri)
        {
            return new UnityWebRequest(_uri, "GET", new DownloadHandler());
        }

        public static UnityWebRequest Post(string _uri, WWWForm _formData)
        {
            return new UnityWebRequest(_uri, "POST", new DownloadHandler(), _formData.data, WWWForm.ContentType);
        }

        public Result result
        {
            get
            {
                Poll();
                return m_Result;
            }
        }

        // Null unless the request failed.
        public string error
        {
            get
            {
                Poll();
                return m_Error;
            }
        }

        public DownloadHandler downloadHandler
        {
            get
            {
                Poll();
                return m_DownloadHandler;
            }
        }

        /// <summary>
        /// This is internal here, while Unity's isDone is public, so the app can only learn that
        /// the request is done through the operation that SendWebRequest returns.
        /// </summary>
        internal bool isDone
        {
            get
            {
                Poll();
                return m_Done;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Task != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its response cannot be changed");
            }
            if (m_Method == "GET" && m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                m_Task = Task.FromResult(ReadFile(LocalPath(m_Url)));
            }
            else if (m_Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || m_Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                m_Task = SendHttpAsync(m_Cancel.Token);
            }
            else
            {
                m_Task = Task.FromResult(new Outcome { result = Result.ConnectionError, error = "Cannot resolve destination host" });
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        // Aborts a request still in flight.
        public void Dispose()
        {
            // Only cancels the background work. Unity's Dispose also disposes the download handler
            // by default, but here the handler and its downloaded data stay readable afterwards.
            m_Cancel.Cancel();
        }

        // Takes the finished work's outcome, on the engine's thread.
        private void Poll()
        {
            // The outcome is only taken in when a getter is read, not on every frame. Until then,
            // result reads InProgress, as it does in Unity before the request finishes.
            if (m_Done || m_Task == null || !m_Task.IsCompleted)
            {
                return;
            }
            Outcome outcome = m_Task.IsCompletedSuccessfully ? m_Task.Result : new Outcome { result = Result.ConnectionError, error = "Request aborted" };
            m_Result = outcome.result;
            m_Error = outcome.error;
            if (outcome.body != null)
            {
                string processError = m_DownloadHandler.Receive(outcome.body, outcome.result == Result.Success);
                if (processError != null)
                {
                    m_Result = Result.DataProcessingError;
                    m_Error = processError;
                }
            }
            m_Done = true;
        }

        // The file path of a file:// URL.
        private static string LocalPath(string _url)
        {
            string path = Uri.UnescapeDataString(_url.Substring("file://".Length));
            // "file:///C:/x" on Windows; "file:////x" (an absolute path after "file:///") is "/x".
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
            {
                return path.Substring(1);
            }
            return path.StartsWith("/") ? "/" + path.TrimStart('/') : path;
        }

        private static Outcome ReadFile(string _path)
        {
            try
            {
                return new Outcome { body = File.ReadAllBytes(_path), result = Result.Success };
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return new Outcome { result = Result.ConnectionError, error = "Cannot connect to destination host" };
            }
        }

        private async Task<Outcome> SendHttpAsync(CancellationToken _cancel)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(m_Method), m_Url))
                {
                    if (m_UploadData != null)
                    {
                        request.Content = new ByteArrayContent(m_UploadData);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(m_ContentType);
                    }
                    using (HttpResponseMessage response = await s_Client.SendAsync(request, _cancel).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync(_cancel).ConfigureAwait(false);
                        int code = (int)response.StatusCode;
                        if (code >= 400)
                        {
                            string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
                            return new Outcome { body = body, result = Result.ProtocolError, error = "HTTP/1.1 " + code + " " + reason };
                        }
                        return new Outcome { body = body, result = Result.Success };
                    }
                }
            }
            catch (HttpRequestException e)
            {
                bool unresolved = e.InnerException is SocketException socket && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData);
                return new Outcome { result = Result.ConnectionError, error = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host" };
            }
            catch (Exception e) when (e is InvalidOperationException || e is UriFormatException)
            {
                return new Outcome { result = Result.ConnectionError, error = "Cannot resolve destination host" };
            }
            catch (OperationCanceledException)
            {
                return new Outcome { result = Result.ConnectionError, error = "Request aborted" };
            }
        }
    }

    /// <summary>
    /// What SendWebRequest returns; a coroutine that yields it resumes when the request is done.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest _request)
        {
            m_Request = _request;
        }

        protected override bool IsDone
        {
            get { return m_Request.isDone; }
        }
    }
}
