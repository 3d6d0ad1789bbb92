// Stand-in for the engine's UnityWebRequest: a real HTTP GET/POST (System.Net) run on a background
// thread; the operation from SendWebRequest() is done when the answer (or the failure) is in.
// A request with timeout 0 (the default) gives up after 60 seconds and reports "Request timeout".
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        const string kHttpVerbGET = "GET";
        const string kHttpVerbPOST = "POST";

        const int DefaultTimeoutSeconds = 60;

        readonly object m_Lock = new object();
        byte[] m_Body;
        string m_ContentType;
        HttpWebRequest m_Request;
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_Done;
        volatile bool m_Disposed;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone => m_Done;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandler() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandler() };
            request.m_Body = formData != null ? formData.data : new byte[0];
            // The content type is always form-urlencoded in this stub; Unity takes it from the
            // form, which becomes multipart/form-data when the form holds binary data.
            request.m_ContentType = "application/x-www-form-urlencoded";
            return request;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            lock (m_Lock)
            {
                if (m_Disposed)
                    throw new ObjectDisposedException(nameof(UnityWebRequest));
                if (m_Operation != null)
                    throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
                m_Operation = new UnityWebRequestAsyncOperation(this);
            }
            // With STUB_WEB_WAIT=1 (the host's --fast runs) the answer is awaited here, as if the network took no time.
            if (Environment.GetEnvironmentVariable("STUB_WEB_WAIT") == "1")
                Run();
            else
                new Thread(Run) { IsBackground = true, Name = "UnityWebRequest" }.Start();
            return m_Operation;
        }

        void Run()
        {
            try
            {
                // A timeout of 0 becomes 60 s here; in Unity, 0 means the request never times out.
                int ms = (timeout > 0 ? timeout : DefaultTimeoutSeconds) * 1000;
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Proxy = null;
                request.Timeout = ms;
                request.ReadWriteTimeout = ms;
                request.ServicePoint.Expect100Continue = false;
                lock (m_Lock)
                {
                    if (m_Disposed)
                        throw new WebException("Request aborted", WebExceptionStatus.RequestCanceled);
                    m_Request = request;
                }
                if (m_Body != null)
                {
                    request.ContentType = m_ContentType;
                    request.ContentLength = m_Body.Length;
                    using (Stream s = request.GetRequestStream())
                        s.Write(m_Body, 0, m_Body.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                    ReadResponse(response);
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                try
                {
                    ReadResponse(response);
                }
                catch (Exception inner)
                {
                    Fail(inner);
                }
                finally
                {
                    response.Close();
                }
            }
            catch (Exception e)
            {
                Fail(e);
            }
            finally
            {
                m_Done = true;
            }
        }

        void ReadResponse(HttpWebResponse response)
        {
            var buffer = new MemoryStream();
            using (Stream s = response.GetResponseStream())
                s.CopyTo(buffer);
            responseCode = (long)response.StatusCode;
            downloadHandler?.SetData(buffer.ToArray());
            if (responseCode >= 400)
            {
                isHttpError = true;
                error = "HTTP/1.1 " + responseCode + " " + response.StatusDescription;
            }
        }

        void Fail(Exception e)
        {
            isNetworkError = true;
            var we = e as WebException;
            switch (we?.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                    error = "Cannot resolve destination host";
                    break;
                case WebExceptionStatus.ConnectFailure:
                    error = "Cannot connect to destination host";
                    break;
                case WebExceptionStatus.Timeout:
                    error = "Request timeout";
                    break;
                case WebExceptionStatus.RequestCanceled:
                    error = "Request aborted";
                    break;
                default:
                    error = e is UriFormatException || e is NotSupportedException ? "Malformed URL" : "Unknown Error";
                    break;
            }
        }

        // Spaces become '+', letters, digits and "-_.~" stay, every other UTF-8 byte becomes %XX.
        public static string EscapeURL(string s)
        {
            if (s == null)
                return null;
            var sb = new StringBuilder(s.Length);
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        // Aborts a request still in flight.
        public void Dispose()
        {
            HttpWebRequest request;
            lock (m_Lock)
            {
                m_Disposed = true;
                request = m_Request;
            }
            if (!m_Done && request != null)
            {
                try
                {
                    request.Abort();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
