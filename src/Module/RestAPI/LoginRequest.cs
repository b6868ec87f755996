namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Plain data holder for a login call; all fields are public so a JSON serializer can fill them
    /// by name.
    /// </summary>
    public class LoginRequest
    {
        public string account;
        public string password;
        public string deviceSn;
        public string deviceDisplayName;
        public int deviceType;
        public string model;
        
        public override string ToString()
        {
            // The password is masked, so a log line built from this text does not carry it.
            return "LoginRequest [account=" + account + ", password=******"
                    + ", deviceSn=" + deviceSn + ", deviceDisplayName=" + deviceDisplayName + ", type=" + deviceType
                    + ", model=" + model + "]";
        }
    }
}
