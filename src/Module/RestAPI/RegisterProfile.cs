/*
 * Registration payload: a nested RegisterUserProfile, which stays null until set, plus strings
 * that start empty.
 */
namespace VellaLix.Module.RestAPI
{
    public class RegisterProfile
    {
        public RegisterUserProfile user;
        public string password = string.Empty;
        public string loginIdentifier = string.Empty;
        public string verificationCode = string.Empty;
        public string email = string.Empty;
    }
}
