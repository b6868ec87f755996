/*
 * Holds page URL strings for meeting control, sharing, live, scheduling, joining, inviting,
 * hosting, calendar, contacts, meeting detail and the web server. Every field starts as
 * String.Empty, so a URL that is never assigned reads as an empty string rather than null. The
 * type has no logic of its own.
 */
using System;
using VellaLix.Service.Types;

namespace VellaLix.Module.RestAPI
{
    public class Html5Urls
    {
        public string meetingControlUrl = String.Empty;

        public string shareCenterUrl = String.Empty;

        public string liveListUrl = String.Empty;

        public string liveInfoUrl = String.Empty;

        public string liveHostUrl = String.Empty;

        public string pcScheduledMeetingUrl = String.Empty;

        public string pcEditScheduledMeetingUrl = String.Empty;

        public string pcJoinMeetingUrl = String.Empty;

        //邀请Nemo/Proxy帐户参会（支持邮件回退的外域闪连）
        public string pcInviteMeetingUrl = String.Empty;

        public string pcHostMeetingUrl = String.Empty;

        public string pcEditLiveUrl = String.Empty;

        public string pcCalendarUrl = String.Empty;

        public string pcContactUrl = String.Empty;

        public string webServerUrl = String.Empty;

        public string pcMeetingDetailUrl = String.Empty;
    }
}
