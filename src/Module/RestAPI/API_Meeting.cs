/*
 * Response and room models for meetings. CallUrlInfoResponse describes a dialled number, and its
 * numberType is meant to match one of the NUMBER_TYPE constants. CloudMeetingRoom carries room
 * settings and always starts with a non-null Config.
 */
namespace VellaLix.Module.RestAPI
{
    public class CallUrlInfoResponse
    {
        /// <summary>
        /// Candidate values for numberType. Nothing in this class checks numberType against them,
        /// so any string can still be stored.
        /// </summary>
        public const string NUMBER_TYPE_CONFERENCE = "CONFERENCE";
        public const string NUMBER_TYPE_VIRTUALNEMO = "VIRTUALNEMO";
        public const string NUMBER_TYPE_GALVELIO = "GALVELIO";
        public const string NUMBER_TYPE_APP = "APP";
        public const string NUMBER_TYPE_BRUCE = "BRUCE";
        public const string NUMBER_TYPE_PSTN = "PSTN";
        public const string NUMBER_TYPE_TVBOX = "TVBOX";
        public const string NUMBER_TYPE_H323 = "H323";
        public const string NUMBER_TYPE_UNKNOWN = "UNKNOWN";
        public string callUrl { get; set; }
        public string avatar { get; set; }
        public string displayName { get; set; }
        public string numberType { get; set; }
        public bool enablePwd { get; set; }
        public long deviceId { get; set; }
        public string dialNumber { get; set; }
        public string callNumber { get; set; }
        public string number { get; set; }

        /// <summary>
        /// Builds a debug string. Null strings are concatenated as empty, so a null avatar prints
        /// as avatar=''. The bool prints as 'True' or 'False'. The number property is not included
        /// in the output.
        /// </summary>
        public override string ToString()
        {
            return "CallUrlInfo{" +
                    "avatar='" + avatar + '\'' +
                    ", callUrl='" + callUrl + '\'' +
                    ", displayName='" + displayName + '\'' +
                    ", numberType='" + numberType + '\'' +
                    ", enablePwd='" + enablePwd + '\'' +
                    ", deviceId=" + deviceId +
                    ", dialNumber='" + dialNumber + '\'' +
                    ", callNumber='" + callNumber + '\'' +
                    '}';
        }
    }
    public class Config
    {
        public int supportHold { get; set; }
        public string smartMutePerson;
    }
    public class CloudMeetingRoom
    {
        /// <summary>
        /// Matches the name of the id property, for code that refers to that field by name.
        /// </summary>
        public const string FIELD_ID = "id";

        public string id { get; set; }
        public string meetingNumber { get; set; }
        public string displayName { get; set; }
        public string password { get; set; }
        public string meetingControlPassword { get; set; }
        public string adminDisplayName { get; set; }
        public int autoMute { get; set; }
        public int smartMutePerson { get; set; }
        public int expireTime { get; set; }
        public bool chiefModel { get; set; }
        public Config configs { get; set; }

        /// <summary>
        /// Creating configs here means a freshly constructed room can have its configs read without
        /// a null check. A later assignment can still set it to null.
        /// </summary>
        public CloudMeetingRoom()
        {
            this.configs = new Config();
        }
    }

}
