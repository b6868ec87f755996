using VellaLix.Utils.Common;

namespace VellaLix.Service.Types
{
    /// <summary>
    /// Web proxy settings as stored in the proxy table; an empty host or a port of -1 means no
    /// proxy, as in setWebProxy.
    /// </summary>
    public class DBProxyInfo
    {
        public string host = "";
        public int port = -1;
        public int recvBuffSize = 1024;

        public override string ToString()
        {
            return JsonUtil.toJson(this);
        }
    }
}
