/*
 * Request for a URI whose HTTP method is set to GET at construction.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpGet : HttpRequest
    {
        public HttpGet(Uri uri) : base(uri)
        {
            Method = METHOD_GET;
        }
    }
}
