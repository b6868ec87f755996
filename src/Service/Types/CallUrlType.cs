/*
 * Defines string constants for the kinds of call address; as const fields, their values are
 * compiled into every caller.
 */
namespace VellaLix.Service.Types
{
    public class CallUrlType
    {
        public const string SOFT_TYPE = "SOFT";
        public const string HARD_TYPE = "HARD";
        public const string TEL_TYPE = "TEL";
        public const string NEMONO_TYPE = "NEMONO";
        public const string CONF_TYPE = "CONFNO";
        public const string H323_TYPE = "H323";
    }
}
