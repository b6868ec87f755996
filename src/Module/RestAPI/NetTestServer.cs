/*
 * Names one network test server by name, IP and port, which default to empty strings and 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VellaLix.Module.RestAPI
{
    public class NetTestServer
    {
        public string name = string.Empty;
        public string ip = string.Empty;
        public ushort port = 0;

    }
}
