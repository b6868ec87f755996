/*
 * Request for a URI whose HTTP method is set to DELETE at construction.
 */
using System;

namespace VellaLix.Utils.http
{
    public class HttpDelete : HttpRequest
    {
        public HttpDelete(Uri uri) : base(uri)
        {
            Method = METHOD_DELETE;
        }
    }
}
