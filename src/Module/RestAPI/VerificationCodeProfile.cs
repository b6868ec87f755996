/*
 * Phone and deviceSn strings for a verification-code request.
 */
namespace VellaLix.Module.RestAPI
{
    public class VerificationCodeProfile
    {
        public string phone;
        public string deviceSn;
    }
}
