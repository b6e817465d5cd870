// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: HTTP(S) through .NET's HttpClient on a background thread, file:// from disk, ARKEN_WEB_BASE redirecting every web address to the local server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        volatile bool done;
        volatile bool sent;
        volatile bool aborted;
        string requestError;
        Result requestResult = Result.InProgress;
        long received;
        long expected = -1;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, "HEAD"); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] body = formData.data;
                request.uploadHandler = new UploadHandlerRaw(body.Length > 0 ? body : null);
                foreach (KeyValuePair<string, string> header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
                request.uploadHandler.contentType = formData.headers["Content-Type"];
            }
            return request;
        }

        public bool isDone { get { return done; } }
        public Result result { get { return done ? requestResult : Result.InProgress; } }
        public bool isNetworkError { get { return done && (requestResult == Result.ConnectionError || requestResult == Result.DataProcessingError); } }
        public bool isHttpError { get { return done && requestResult == Result.ProtocolError; } }
        public string error { get { return done ? requestError : null; } }

        internal long downloaded { get { return Interlocked.Read(ref received); } }

        public float downloadProgress
        {
            get
            {
                if (done) return 1f;
                if (!sent) return -1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            Dictionary<string, string> headers = responseHeaders;
            string value;
            return headers != null && headers.TryGetValue(name, out value) ? value : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            operation = new UnityWebRequestAsyncOperation(this);
            sent = true;
            cancel = new CancellationTokenSource();
            string target = ResolveUrl(url);
            Task.Factory.StartNew(() => Run(target), TaskCreationOptions.LongRunning);
            return operation;
        }

        /// <summary>The old name of SendWebRequest.</summary>
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            if (done || aborted) return;
            aborted = true;
            if (cancel != null) cancel.Cancel();
            else Finish(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
            if (disposeCertificateHandlerOnDispose && certificateHandler != null) certificateHandler.Dispose();
        }

        /// <summary>
        /// Where the request really goes. A URL without a scheme is taken as http, as Unity does. When
        /// ARKEN_WEB_BASE is set, http(s)://HOST/PATH?Q becomes ARKEN_WEB_BASE/HOST/PATH?Q, so nothing is
        /// sent to an address the code names; a URL already under that base is left alone.
        /// </summary>
        internal static string ResolveUrl(string address)
        {
            if (string.IsNullOrEmpty(address)) return address;
            if (address.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return address;
            if (address.IndexOf("://", StringComparison.Ordinal) < 0) address = "http://" + address;
            string webBase = Environment.GetEnvironmentVariable("ARKEN_WEB_BASE");
            if (string.IsNullOrEmpty(webBase)) return address;
            webBase = webBase.TrimEnd('/');
            if (address.StartsWith(webBase + "/", StringComparison.OrdinalIgnoreCase) || address == webBase) return address;
            int schemeEnd = address.IndexOf("://", StringComparison.Ordinal);
            return webBase + "/" + address.Substring(schemeEnd + 3);
        }

        void Run(string target)
        {
            try
            {
                if (target == null) throw new ArgumentNullException("url");
                if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) RunFile(target);
                else RunHttp(target);
            }
            catch (Exception e)
            {
                if (!done) Finish(Result.ConnectionError, aborted ? "Request aborted" : Describe(e));
            }
        }

        void RunFile(string target)
        {
            string path = target.Substring(5);
            while (path.StartsWith("//", StringComparison.Ordinal)) path = path.Substring(1);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
            if (!File.Exists(path) && File.Exists(Uri.UnescapeDataString(path))) path = Uri.UnescapeDataString(path);
            if (!File.Exists(path))
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host");
                return;
            }
            byte[] body = File.ReadAllBytes(path);
            Interlocked.Exchange(ref expected, body.Length);
            if (downloadHandler != null) downloadHandler.Begin(body.Length);
            if (method != "HEAD" && downloadHandler != null) downloadHandler.Receive(body, body.Length);
            Interlocked.Exchange(ref received, body.Length);
            Complete(Result.Success, null);
        }

        void RunHttp(string target)
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.AllowAutoRedirect = true;
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            CertificateHandler certificates = certificateHandler;
            if (certificates != null)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificates.Validate(certificate.GetRawCertData());
            }
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = Timeout.InfiniteTimeSpan;
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method ?? "GET"), target);
                message.Headers.ExpectContinue = useHttpContinue && uploadHandler != null;
                message.Headers.TransferEncodingChunked = chunkedTransfer && uploadHandler != null;
                byte[] upload = uploadHandler != null ? uploadHandler.data : null;
                if (upload != null)
                {
                    message.Content = new ByteArrayContent(upload);
                    string contentType = uploadHandler.contentType ?? "application/octet-stream";
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (KeyValuePair<string, string> header in requestHeaders)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (message.Content != null)
                        {
                            message.Content.Headers.Remove("Content-Type");
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
                        }
                    }
                    else if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                HttpResponseMessage response;
                try
                {
                    response = client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Finish(Result.ConnectionError, aborted ? "Request aborted" : Describe(e));
                    return;
                }
                using (response)
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers) headers[header.Key] = string.Join(", ", header.Value);
                    if (response.Content != null)
                    {
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers) headers[header.Key] = string.Join(", ", header.Value);
                    }
                    responseHeaders = headers;
                    long? length = response.Content != null ? response.Content.Headers.ContentLength : null;
                    Interlocked.Exchange(ref expected, length ?? -1);

                    if (downloadHandler != null && method != "HEAD" && response.Content != null)
                    {
                        downloadHandler.Begin(length ?? -1);
                        using (Stream body = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                        {
                            byte[] buffer = new byte[64 * 1024];
                            int read;
                            while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                if (cancel.IsCancellationRequested)
                                {
                                    Finish(Result.ConnectionError, "Request aborted");
                                    return;
                                }
                                downloadHandler.Receive(buffer, read);
                                Interlocked.Add(ref received, read);
                            }
                        }
                    }

                    int status = (int)response.StatusCode;
                    if (status >= 400)
                    {
                        Complete(Result.ProtocolError, "HTTP/" + response.Version.ToString(2) + " " + status + " " + response.ReasonPhrase);
                    }
                    else
                    {
                        Complete(Result.Success, null);
                    }
                }
            }
        }

        /// <summary>Hands the body to the download handler to finish (decoding), then marks the request done.</summary>
        void Complete(Result outcome, string message)
        {
            if (downloadHandler != null)
            {
                string failure = downloadHandler.End(requestResult == Result.ProtocolError || outcome == Result.ProtocolError);
                if (failure != null && outcome == Result.Success)
                {
                    outcome = Result.DataProcessingError;
                    message = failure;
                }
            }
            Finish(outcome, message);
        }

        void Finish(Result outcome, string message)
        {
            if (done) return;
            requestResult = outcome;
            requestError = message;
            if (outcome != Result.Success && downloadHandler != null) downloadHandler.Fail(aborted);
            done = true;
        }

        static string Describe(Exception e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                WebException web = inner as WebException;
                if (web != null)
                {
                    switch (web.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                        case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                        case WebExceptionStatus.Timeout: return "Request timeout";
                        case WebExceptionStatus.TrustFailure:
                        case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                    }
                }
                if (inner is System.Net.Sockets.SocketException) return "Cannot connect to destination host";
                if (inner is System.Security.Authentication.AuthenticationException) return "Unable to complete SSL connection";
            }
            return "Cannot connect to destination host";
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        bool raised;
        Action<AsyncOperation> completedHandlers;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }

        /// <summary>Polled by the frame loop; the completed event is raised on the thread that first sees the request done.</summary>
        public override bool isDone
        {
            get
            {
                if (!webRequest.isDone) return false;
                if (!raised)
                {
                    raised = true;
                    completedHandlers?.Invoke(this);
                }
                return true;
            }
        }

        public override float progress { get { return webRequest.isDone ? 1f : Math.Max(0f, webRequest.downloadProgress); } }
    }
}
