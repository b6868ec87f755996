/*
 * Pairs a callUrl string with an integer callType as auto-properties, with no defaults or checks.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.RestAPI
{
    public class CallHistory
    {
        public string callUrl
        {
            set;
            get;
        }

        public int callType
        {
            set;
            get;
        }
    }
}
