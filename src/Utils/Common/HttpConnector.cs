using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VellaLix.Utils.http;

namespace VellaLix.Utils.Common
{
    /// <summary>
    /// Sends HttpRequests with HttpWebRequest. The async calls run on the thread pool and call back
    /// exactly once: with null when no HTTP reply came, otherwise with status, body and headers (also
    /// for non-2xx). Timeouts are in seconds unless named otherwise.
    /// </summary>
    public static class HttpConnector
    {
        private static ILog mLogger = LogManager.GetLogger(typeof(HttpConnector).Name);
        private const int DEFAULT_TIMEOUT = 30;
        private const int CHUNK_SIZE = 64 * 1024;
        private static readonly object mLock = new object();
        private static HashSet<HttpWebRequest> mRunning = new HashSet<HttpWebRequest>();
        private static volatile int mGeneration = 0;
        private static IWebProxy mProxy = null;

        public static void postExecute(HttpRequest req, Action<HttpResponse> cb)
        {
            postExecute(req, cb, DEFAULT_TIMEOUT);
        }

        public static void postExecute(HttpRequest req, Action<HttpResponse> cb, int timeout)
        {
            queue(req, cb, timeout, false);
        }

        /// <summary>
        /// Like postExecute, but when no reply comes the callback still gets a response with Code 0
        /// that carries the request's RespCallbackData.
        /// </summary>
        public static void postExecuteConnectTest(HttpRequest req, Action<HttpResponse> cb, int timeout)
        {
            queue(req, cb, timeout, true);
        }

        /// <summary>
        /// Blocks until the reply; onBytesSent gets the size of each block of the body as it is
        /// written. Null when no reply came.
        /// </summary>
        public static HttpResponse sendExecute(HttpRequest req, int timeout, Action<long> onBytesSent)
        {
            return send(req, timeout * 1000, onBytesSent, mGeneration);
        }

        // Posts each stream (whole, whatever its position) as a multipart/form-data part named by its key to url; header "Signature" = hex HMAC-SHA256 of pathAndQuery under key.
        public static bool HttpPostData(string url, string pathAndQuery, int timeoutMs, Dictionary<string, MemoryStream> parts, string key)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            foreach (KeyValuePair<string, MemoryStream> part in parts)
            {
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part.Key
                    + "\"; filename=\"" + part.Key + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(head, 0, head.Length);
                part.Value.WriteTo(body);
                body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
            }
            byte[] tail = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);

            HttpRequest req = new HttpPost(ResourceHelper.CreateUri(url));
            req.Headers[HttpRequest.HEADER_CONTENT_TYPE] = "multipart/form-data; boundary=" + boundary;
            if (!string.IsNullOrEmpty(key))
            {
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                {
                    byte[] sign = hmac.ComputeHash(Encoding.UTF8.GetBytes(pathAndQuery ?? ""));
                    req.Headers["Signature"] = BitConverter.ToString(sign).Replace("-", "").ToLowerInvariant();
                }
            }
            req.setData(body.ToArray());
            HttpResponse resp = send(req, timeoutMs, null, mGeneration);
            return resp != null && resp.isSuccess();
        }

        /// <summary>
        /// One proxy for http and https; an empty host or port -1 means a direct connection.
        /// </summary>
        public static void SetProxy(string host, int port)
        {
            mProxy = string.IsNullOrEmpty(host) || port == -1 ? null : new WebProxy(host, port);
        }

        /// <summary>
        /// Aborts the requests in flight and drops those still queued; each of their callbacks gets
        /// null. Later requests are sent as usual.
        /// </summary>
        public static void shutdown()
        {
            lock (mLock)
            {
                mGeneration++;
                foreach (HttpWebRequest web in mRunning)
                {
                    web.Abort();
                }
                mRunning.Clear();
            }
        }

        private static void queue(HttpRequest req, Action<HttpResponse> cb, int timeout, bool alwaysRespond)
        {
            int generation = mGeneration;
            ThreadPool.QueueUserWorkItem(state =>
            {
                HttpResponse resp = send(req, timeout * 1000, null, generation);
                if (resp == null && alwaysRespond)
                {
                    resp = new HttpResponse { Code = 0, RespCallbackData = req.RespCallbackData };
                }
                try
                {
                    cb(resp);
                }
                catch (Exception e)
                {
                    mLogger.Error("http callback failed for " + req.Uri, e);
                }
            });
        }

        private static HttpResponse send(HttpRequest req, int timeoutMs, Action<long> onBytesSent, int generation)
        {
            HttpWebRequest web = null;
            try
            {
                web = (HttpWebRequest)WebRequest.Create(req.Uri);
                web.Method = req.Method;
                web.Timeout = timeoutMs;
                web.ReadWriteTimeout = timeoutMs;
                web.Proxy = mProxy;
                web.ServicePoint.Expect100Continue = false;
                foreach (KeyValuePair<string, string> header in req.Headers)
                {
                    // Content-Type is a restricted header on HttpWebRequest.
                    if (string.Equals(header.Key, HttpRequest.HEADER_CONTENT_TYPE, StringComparison.OrdinalIgnoreCase))
                    {
                        web.ContentType = header.Value;
                    }
                    else
                    {
                        web.Headers[header.Key] = header.Value;
                    }
                }
                lock (mLock)
                {
                    if (generation != mGeneration)
                    {
                        return null;
                    }
                    mRunning.Add(web);
                }
                // Bodiless PUT/POST still send Content-Length: 0, which some servers require.
                if (req.Data != null || web.Method != HttpRequest.METHOD_GET)
                {
                    byte[] data = req.Data ?? new byte[0];
                    if (req.Data != null && web.ContentType == null)
                    {
                        web.ContentType = HttpRequest.CONTENT_TYPE_JSON;
                    }
                    web.ContentLength = data.Length;
                    web.AllowWriteStreamBuffering = false;
                    using (Stream stream = web.GetRequestStream())
                    {
                        for (int offset = 0; offset < data.Length; offset += CHUNK_SIZE)
                        {
                            int count = Math.Min(CHUNK_SIZE, data.Length - offset);
                            stream.Write(data, offset, count);
                            onBytesSent?.Invoke(count);
                        }
                    }
                }
                HttpWebResponse webResp;
                try
                {
                    webResp = (HttpWebResponse)web.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    webResp = (HttpWebResponse)e.Response;
                }
                using (webResp)
                using (Stream stream = webResp.GetResponseStream())
                using (MemoryStream body = new MemoryStream())
                {
                    stream.CopyTo(body);
                    HttpResponse resp = new HttpResponse { Code = (int)webResp.StatusCode, Data = body.ToArray(), RespCallbackData = req.RespCallbackData };
                    foreach (string name in webResp.Headers.AllKeys)
                    {
                        resp.headers[name] = webResp.Headers[name];
                    }
                    return resp;
                }
            }
            catch (Exception e)
            {
                mLogger.Warn("http " + req.Method + " " + req.Uri + " got no reply: " + e.Message);
                return null;
            }
            finally
            {
                if (web != null)
                {
                    lock (mLock)
                    {
                        mRunning.Remove(web);
                    }
                }
            }
        }
    }
}
