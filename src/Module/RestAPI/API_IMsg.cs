/*
 * Plain message payloads with no behaviour: a scheduled event with its participants, a caption
 * notification, an expiry notice, and a password-expiry time difference.
 */
using System;
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    public class ScheduledEvent
    {
        public string id;
        public long startTime;
        public long endTime;
        public string title;
        public string address;
        public string details;
        public long owner;
        public string ownerName;
        public string ownerAvatar;
        public string conferenceNumber;
        public int week;
        public string password;
        public int type;
        public string extra;
        public List<EventParticipant> participants;
    }

    public class CaptionNotify
    {
        public String action;
        public String content;
        public string location;
        public Int32 scroll;
    }

    public class ExpireDateNotify
    {
        public String expTime;
        public Int32 effectiveDays;
    }

    public class PasswordExpiredDeltaTime
    {
        public long deltaTime;
    }
}
