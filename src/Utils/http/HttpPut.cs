/*
 * Request for a URI whose HTTP method is set to PUT at construction.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpPut : HttpRequest
    {
        public HttpPut(Uri uri) : base(uri)
        {
            Method = HttpRequest.METHOD_PUT;
        }
    }
}
