using VellaLix.Service.Types;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// A connection test target paired with its sequence id.
    /// </summary>
    public class ConnectTestCallBackData
    {
        public connectionTestInfo testTarget;
        //if connecting flash server, sequence is body.content.test.id returned when call api /sdk/test/connection; 
        //if connect sip\h323 server, sequence is id of testTarget;
        public int sequence;//outer
    }
}
