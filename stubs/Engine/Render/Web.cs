// Stand-in for Unity's WWW, WWWForm (UnityEngine) and UnityWebRequest, DownloadHandler, UnityWebRequestAsyncOperation (UnityEngine.Networking): real HTTP through System.Net.Http, finished asynchronously.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public WWWForm() { }

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        internal byte[] encode()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var f in fields)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(escape(f.Key)).Append('=').Append(escape(f.Value));
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        static string escape(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
    }

    internal sealed class HttpResult
    {
        public long code;
        public byte[] data = new byte[0];
        public string error;
        public bool networkError;
        public string status;
    }

    internal static class HttpSender
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        // requests run on pool threads: with as few as the cores (2 here) a busy caller left them waiting for the pool to grow
        static HttpSender() { int w, io; ThreadPool.GetMinThreads(out w, out io); ThreadPool.SetMinThreads(Math.Max(w, 8), Math.Max(io, 8)); }

        internal static int inFlight;   // requests sent and not yet answered (EngineHost.step paces frames meanwhile)

        internal static void send(string url, byte[] body, Action<HttpResult> done)
        {
            Interlocked.Increment(ref inFlight);
            Task.Run(async () =>
            {
                HttpResult r = new HttpResult();
                try
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url))
                    {
                        req.Headers.ExpectContinue = false;
                        if (body != null)
                        {
                            req.Content = new ByteArrayContent(body);
                            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        }
                        using (HttpResponseMessage resp = await client.SendAsync(req).ConfigureAwait(false))
                        {
                            r.code = (long)resp.StatusCode;
                            r.status = r.code + " " + resp.ReasonPhrase;
                            r.data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception e)
                {
                    r.networkError = true;
                    SocketException se = e.InnerException as SocketException;
                    if (se != null && se.SocketErrorCode == SocketError.HostNotFound) r.error = "Cannot resolve destination host";
                    else if (e is UriFormatException || e is InvalidOperationException || e is NotSupportedException) r.error = "Malformed URL";
                    else r.error = "Cannot connect to destination host";
                }
                Interlocked.MemoryBarrier();
                done(r);
                Interlocked.Decrement(ref inFlight);
            });
        }

        internal static string text(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool finished;
        HttpResult result;

        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            HttpSender.send(url, null, r => { result = r; finished = true; });
        }

        public override bool keepWaiting { get { return !finished; } }
        public bool isDone { get { return finished; } }

        public string error
        {
            get
            {
                if (!finished) return null;
                if (result.networkError) return result.error;
                return result.code >= 400 ? result.status : null;
            }
        }

        public byte[] bytes { get { return finished ? (byte[])result.data.Clone() : new byte[0]; } }
        public string text { get { return finished ? HttpSender.text(result.data) : ""; } }

        /// <summary>
        /// Empty here, so a request still running goes on and fills the result, unlike Unity, which
        /// aborts the download and frees it.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data { get { return bytes; } }
        public string text { get { return HttpSender.text(bytes); } }
        public void Dispose() { }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        byte[] body;
        UnityWebRequestAsyncOperation op;
        volatile bool finished;

        public string url { get; set; }
        public string method { get; set; }
        public bool chunkedTransfer { get; set; }
        /// <summary>
        /// Held only: HttpSender always sends without Expect: 100-continue and never chunks,
        /// whatever this and chunkedTransfer say, unlike Unity, which honours both.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get { return finished; } }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest { url = uri, method = "POST", body = formData == null ? new byte[0] : formData.encode() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            // Any method other than GET goes out as a POST carrying the body, empty if none was
            // set, so PUT, DELETE or HEAD are not sent as such, unlike Unity.
            HttpSender.send(url, method == "GET" ? null : (body ?? new byte[0]), r =>
            {
                responseCode = r.code;
                isNetworkError = r.networkError;
                if (downloadHandler != null) downloadHandler.bytes = r.data;
                error = r.networkError ? r.error : (r.code >= 400 ? "HTTP/1.1 " + r.status : null);
                finished = true;
                Interlocked.MemoryBarrier();
                op.prog = 1f;
                op.done = true;
            });
            return op;
        }

        /// <summary>
        /// Empty here, so an unfinished request still completes and fills the handler, unlike
        /// Unity, which aborts it and releases its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
