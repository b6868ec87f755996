/*
 * Carries account, deviceSn, verification code, password and newPassword strings for a password
 * request.
 */
namespace VellaLix.Module.RestAPI
{
    public class PasswordProfile
    {
        public string account;
        public string deviceSn;
        public string verificationCode;
        public string password;
        public string newPassword;
    }
}
