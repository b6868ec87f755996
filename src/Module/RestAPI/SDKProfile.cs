/*
 * Four plain data shapes: SDK user credentials; a conference request with start time, duration,
 * participant cap and password flag; the resulting meeting number, password and share URL; and a
 * single time value. None of them has defaults or checks.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class SDKUserResponse
    {
        public long userIdentifierId;
        public long userProfileId;
        public String userName;
        public String password;
    }

    public class SDKConferenceRequest
    {
        public long startTime;
        public long duration;
        public String meetingName;
        public long maxParticipantCount;
        public bool requirePassword;
    }

    public class SDKConferenceResponse
    {
        public String meetingNumber;
        public String password;
        public String shareUrl;
    }

    public class WssTimeResponse
    {
        public long time;
    }
}
