/*
 * Request for a URI whose HTTP method is set to POST at construction.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpPost : HttpRequest
    {
        public HttpPost(Uri uri) : base(uri)
        {
            Method = HttpRequest.METHOD_POST;
        }
    }
}
