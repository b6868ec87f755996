namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Plain data holder for the login reply; field names must match the JSON keys the service
    /// returns.
    /// </summary>
    public class LoginResponse
    {
        /// <summary>
        /// Constant shared by all instances; it is not serialized as a per-reply value.
        /// </summary>
        public const long STATIC_ID = 1L;
       
        public long id;
        public UserProfile userProfile;
        public UserDevice userDevice;
        
        /*
         * hashID for media app： hashID = sha256crypto(galvelioNumber + "_" + deviceSN)
        */
        public string securityKey;
        public string resolution;
        public int frameRate;
        public string rxResolution;
        public int rxFrameRate;
        public string serverUrl;
        /// <summary>
        /// The spelling "indentity" is part of the field name that gets matched, so renaming it
        /// stops it from being filled.
        /// </summary>
        public string indentity;
        public string kickedOutPrompt;
        public string galvelioNumber;

        //query can not get the enterprise device when there are userDevices and userDeviceList
        //add this flag, let the app chanage to enterprise mode when there are no userDevices and userDeviceList
        //so if the userInEnterprise is true, we must login again.
        public bool userInEnterprise;
    }

    /// <summary>
    /// Reply data for the enterprise login variant, with licence expiry and trial details.
    /// </summary>
    public class LoginEPResponse
    {
        public string securityKey;
        public string sn;
        public string number;
        public long id;
        public string name;
        public string expTime;
        public int effectiveDays;
        public bool probation;
    }

    /// <summary>
    /// Reply to a licence activation, giving the outcome, the expiry and the days left.
    /// </summary>
    public class TouchLicenseActiveResp
    {
        public bool success;
        public string expTime;
        public int effectiveDays;
    }
}
