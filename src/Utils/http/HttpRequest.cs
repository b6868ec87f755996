/*
 * Holds an HTTP request and its response as plain data: URI, method, headers and body bytes for
 * the request, and status code, headers and body for the response. A static constructor builds the
 * default header set once. That set includes an n-ua header assembled from the app version,
 * manufacturer, model and OS name. Every new request copies the defaults into its own dictionary,
 * and the method subclasses only pick the method string.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;

namespace VellaLix.Utils.http
{
    public class HttpRequest : Request
    {
        static ILog log = LogManager.GetLogger(typeof(HttpRequest).Name);
        public static readonly string ENCODING_GZIP = "gzip";
        public static readonly string CONTENT_TYPE_JSON = "application/json;charset=UTF-8";
        public static readonly string HEADER_CONTENT_TYPE = "Content-Type";
        public static readonly string HEADER_CONTENT_ENCODING = "Content-Encoding";

        public static readonly string METHOD_GET = "GET";
        public static readonly string METHOD_PUT = "PUT";
        public static readonly string METHOD_POST = "POST";
        public static readonly string METHOD_DELETE = "DELETE";
        public static readonly string CHARSET = "UTF-8";
        private static Dictionary<string, string> DEFAULT_HEADERS = new Dictionary<string, string>();
        /// <summary>
        /// Runs once, on first use of the type, so the culture and OS name are read at that moment.
        /// A non-numeric second or third version part makes Convert.ToInt32 throw, and then the
        /// type fails to initialize.
        /// </summary>
        static HttpRequest()
        {
            DEFAULT_HEADERS.Add("Accept-Charset", CHARSET);
            DEFAULT_HEADERS.Add("Accept-Language", Thread.CurrentThread.CurrentCulture.ToString());
            string plVal = "PL=Windows";
            string appVersion = Common.VersionUtil.getSoftwareVersion();
            if (appVersion.Contains(".")) {
                string[] versionParts = appVersion.Split(new Char[] { '.' });
                if (versionParts.Length >= 4) {
                    // Example: version 3.5.7.1024 gives AV=30507 and DR=1024, since the second and
                    // third parts are zero-padded to two digits. With fewer than four parts, both
                    // keys are left out.
                    plVal += "&AV=" + versionParts[0] + string.Format("{0:D2}", Convert.ToInt32(versionParts[1])) + string.Format("{0:D2}", Convert.ToInt32(versionParts[2]));
                    plVal += "&DR=" + versionParts[3];
                }
            }
            plVal += "&MF=" + Common.SysInfoUtil.getManufacturer();
            plVal += "&MO=" + Common.SysInfoUtil.getModel();
            // getOSVersion launches cmd.exe, so building the defaults starts a process.
            plVal += "&OS=" + Common.OperationSystem.getOSVersion();
            DEFAULT_HEADERS.Add("n-ua", plVal);
        }
        /// <summary>
        /// Only requests built after this call get the new header, because each instance copies the
        /// defaults when it is constructed. Dictionary.Add throws if the name is already present,
        /// including the built-in names.
        /// </summary>
        public static void setHeader(string name, string value)
        {
            DEFAULT_HEADERS.Add(name, value);
        }
        /// <summary>
        /// Caller-supplied object carried with the request; this class never reads it.
        /// </summary>
        public object RespCallbackData { get; set; } = null;
        public HttpRequest(Uri uri)
        {
            Uri = uri;
            RespCallbackData = null;
        }

        private Uri uri;

        public Uri Uri
        {
            get { return uri; }
            set { uri = value; }
        }

        /// <summary>
        /// The defaults are copied for each instance, so editing one request's headers leaves the
        /// defaults and other requests untouched. The Headers setter can replace the whole
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>(DEFAULT_HEADERS);

        public Dictionary<string, string> Headers
        {
            get { return headers; }
            set { headers = value; }
        }

        private byte[] data;
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public byte[] getData()
        {
            return Data;
        }

        public void setData(string text)
        {
            try {
                // On an encoding exception the warning is logged and the previous body stays in
                // place.
                data = System.Text.Encoding.UTF8.GetBytes(text);
            } catch (System.Text.EncoderFallbackException e) {
                log.Warn("http request setData error", e);
            }
        }

        public void setData(byte[] data)
        {
            try {
                // Stores the caller's array reference, so later changes to that array also change
                // the body.
                this.data = data;
            } catch (System.Text.EncoderFallbackException e) {
                log.Warn("http request setData error", e);
            }
        }

        private string method;

        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// Returns true even for an empty array; only a null body counts as no data, unlike
        /// HttpResponse.hasData.
        /// </summary>
        public bool hasData()
        {
            return data != null;
        }
    }

    public class HttpResponse
    {
        public object RespCallbackData { get; set; } = null;
        public Dictionary<string, string> headers = new Dictionary<string, string>();

        private byte[] data;

        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        private int code;

        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        public bool isSuccess()
        {
            // Only 2xx codes pass: 204 is a success, while 304 and an unset 0 are not.
            return code >= 200 && code < 300;
        }

        public bool hasData()
        {
            // Requires at least one byte, so an empty body reports no data.
            return data != null && data.Length > 0;
        }

        /// <summary>
        /// Returns null when the key is absent. The lookup uses the dictionary's default
        /// case-sensitive string comparison.
        /// </summary>
        public string getHeader(string key)
        {
            if (headers.ContainsKey(key)) {
                return headers[key];
            }
            return null;
        }

        public void putHeader(string key, string value)
        {
            // Dictionary.Add throws on a repeated key, so each header name can be put only once.
            headers.Add(key, value);
        }
    }
}
