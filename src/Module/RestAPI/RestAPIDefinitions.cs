/*
 * Declares the string constants and plain data classes that describe server notifications and
 * scheduled meetings. NotificationDefs groups request-id prefixes, record field names and the type
 * strings that name events. NotificationContent is one flat shape for every event's content JSON,
 * with fields for many unrelated events side by side. ScheduleMeetingContent and its Participant
 * list carry meeting details to the meeting callbacks. The classes hold no logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VellaLix.Utils.Common;
using System.Collections;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// A constant-only holder. The real-time handler compares against string literals with these
    /// same values rather than referencing Type.
    /// </summary>
    public class NotificationDefs
    {
        public const string PREFIX_FRIEND_REQ = "f_";
        public const string PREFIX_GALVELIO_REQ = "n_";
        public const string PREFIX_FRIEND_INVITE = "i_";
        public const string PREFIX_MEMBER_REQ = "m_";

        public const string ID_FIELD = "id";
        public const string READ_STATUS_FIELD = "readStatus";
        public const string TYPE_FIELD = "type"; //more detail type
        // times is milliseconds from 1970-01-01
        public const string TIMESTAMP_FIELD = "timestamp";
        public const string ACTION_TEXT_FIELD = "actionText";
        public const string DISPLAY_ACTION_BUTTON_FIELD = "displayActionButton";
        public const string NEED_SYS_NOTIFY_FIELD = "needSysNotify";
        public const string CONTENT_FIELD = "content";
        public const string PICTURE_FIELD = "picture";

        //friend req
        public const string REQUESTERUSERID_FIELD = "requesterUserId";
        public const string REQUESTEE_GALVELIO_DEVICE_ID_FIELD = "requesteeGalvelioDeviceId";

        /// <summary>
        /// Event type strings as they arrive in NotificationInfo.type. The class is sealed and
        /// holds only constants, so it acts purely as a grouping for them.
        /// </summary>
        public sealed class Type
        {
            public const string FRIEND_REQ = "FRIEND_REQ";
            public const string FRIEND_NEW = "FRIEND_NEW";
            public const string FRIEND_REQ_FINISHED = "FRIEND_REQ_FINISHED";
            //COMMUNITY MEMBER_REQ_FINISHED
            public const string MEMBER_REQ_FINISHED = "MEMBER_REQ_FINISHED";
            public const string FRIEND_REMOVED = "FRIEND_REMOVED";
            public const string FRIEND_UPDATED = "FRIEND_UPDATED";

            public const string DEVICE_ADDED = "DEVICE_ADDED";
            public const string DEVICE_REMOVED = "DEVICE_REMOVED";
            public const string DEVICE_PRESENCE = "DEVICE_PRESENCE";
            public const string VOD_NEW = "VOD_NEW";
            public const string VOD_STORAGE_SPACE = "VOD_STORAGE_SPACE";
            public const string METADATA_READY = "METADATA_READY";
            public const string MP4_FILE_READY = "MP4_FILE_READY";
            public const string GALVELIO_CIRCLE_CHANGE = "GALVELIO_CIRCLE_CHANGE";

            public const string YOU_EXIT_A_CIRCLE = "YOU_EXIT_A_CIRCLE";
            public const string YOU_ENTER_A_CIRCLE = "YOU_ENTER_A_CIRCLE";

            public const string GALVELIO_CHANGED = "GALVELIO_CHANGED";
            public const string VOD_METADATA_REMOVED = "VOD_METADATA_REMOVED";

            public const string GALVELIO_REQ = "GALVELIO_REQ";

            public const string AUTHORITY_RULES_CHANGE = "AUTHORITY_RULES_CHANGE";

            public const string GALVELIO_REQ_FINISHED = "GALVELIO_REQ_FINISHED";
            public const string ADD_RECORD_TO_ALBUM = "ADD_RECORD_TO_ALBUM";

            public const string ADD_FAVORITE_VOD = "ADD_FAVORITE_VOD";
            public const string REMOVE_FAVORITE_VOD = "REMOVE_FAVORITE_VOD";
            public const string DELETE_RECORD_FROM_ALBUM = "DELETE_RECORD_FROM_ALBUM";
            public const string CHANGE_GALVELIO_CONFIG = "CHANGE_GALVELIO_CONFIG";
            public const string USER_CONFIG_CHANGE = "USER_CONFIG_CHANGE";
            public const string GALVELIO_NETTOOL_ADVICE = "GALVELIO_NETTOOL_ADVICE";
            public const string GALVELIO_AVATAR_CHANGED = "GALVELIO_AVATAR_CHANGED";
            public const string UPDATE_CLOUD_CONFERENCE = "UPDATE_CLOUD_CONFERENCE";


            public const string SCHEDULED_MEETING_CREATED = "SCHEDULED_MEETING_CREATED";
            public const string SCHEDULED_MEETING_UPDATED = "SCHEDULED_MEETING_UPDATED";
            public const string SCHEDULED_MEETING_DELETED = "SCHEDULED_MEETING_DELETED";

            public const string SCHEDULED_EVENT_CREATED = "SCHEDULED_EVENT_CREATED";
            public const string SCHEDULED_EVENT_UPDATED = "SCHEDULED_EVENT_UPDATED";
            public const string SCHEDULED_EVENT_DELETED = "SCHEDULED_EVENT_DELETED";

            public const string DEVICE_CONFIG_CHANGED = "DEVICE_CONFIG_CHANGED";
            public const string GALVELIO_CIRCLE_REFRESH = "GALVELIO_CIRCLE_REFRESH";
            public const string VALIDATE_ENVNT_MAIL_SUCCESS = "VALIDATE_ENVNT_MAIL_SUCCESS";
            /// <summary>
            /// The constant's name differs from its value. The wire string is SOFT_ENDPOINT_TIME,
            /// which is the literal the real-time handler tests before parsing an ExpireDateNotify.
            /// </summary>
            public const string LICENSE_EXPDATE_UPDATE = "SOFT_ENDPOINT_TIME";
        }
    }

    /// <summary>
    /// Element type of NotificationContent.addedNemos and removedNemos.
    /// </summary>
    public class GalvelioCircleAuthDevice
    {
        public long id;
        public string displayName;
        public IList<CommunityRules> authorityRules;
        public string adminDisplayName;
        public string galvelioNumber;
        public string avatar;
    }

    /// <summary>
    /// One class covers every event's content. The real-time handler reads galvelioId, galvelioName
    /// and avatar for device events, and friendid, displayName and profilepicture for
    /// FRIEND_UPDATED.
    /// </summary>
    public class NotificationContent
    {
        public string msgId;
        public string type;

        public long id;

        //GalvelioFriendRequest
        public string friend;
        public string friendname;
        public string friendphone;
        public string friendpicture;

        public string requester;
        public string requestername;
        public string requesterpicture;
        public string requesterphone;
        public string message;

        //friend update
        public string owner;
        /// <summary>
        /// friendid is a string that the friend-update handler converts with Int64.Parse, so it
        /// must hold a decimal integer.
        /// </summary>
        public string friendid;
        /// <summary>
        /// displayname here and displayName below are distinct members because C# names are
        /// case-sensitive; the friend-update handler reads displayName.
        /// </summary>
        public string displayname;
        public string profilepicture;

        //device presence

        //galvelio_id; duplicate with compatible for old sdk
        public long deviceId;
        public string presence;
        public long time;

        //Galvelio Requeset
        public string galvelioName;
        /// <summary>
        /// Read by the device-removed, rename and avatar branches as the id passed to
        /// handleUserDeviceChanged.
        /// </summary>
        public long galvelioId;
        public long circleid;
        //vod_event
        public long fileId;

        public List<GalvelioCircleAuthDevice> addedNemos;
        public List<GalvelioCircleAuthDevice> removedNemos;

        public string requesttype;
        public long requesterid;
        public long targetnemo;

        public string sourceCircleName;
        public string sourceGalvelioNumber;

        public string targetCircleName;

        //galvelio circle change notification part
        public long circleofnemo;
        public string memberType;
        public long memberId;
        public List<CommunityRules> authorityRules;
        public long timestamp;

        public string channel;
        /// <summary>
        /// The @ prefix lets the C# keyword operator serve as a field name.
        /// </summary>
        public long @operator;
        public string recordid;

        public long count;
        public string url;
        public string thumbnail;

        public string displayName;
        public string decryptAlgorithm;
        public string decryptKey;

        public long requestTimestamp;

        public string flowControl;

        public int adviceType;
        public string adviceId;

        public long createTime;

        public string avatar;
    }


    public class Participant
    {
        public string id;
        public string name;
        public string email;
        public int type;
    }


    /// <summary>
    /// Deserialized from both the real-time SCHEDULED_MEETING_* events and the non-persistent
    /// reminder, then passed to onAccessServerScheduleMeetingNotify.
    /// </summary>
    public class ScheduleMeetingContent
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

        public int autoInvite;

        public string conferenceNumber;

        public long createTime;

        public int week;

        public string password;

        public List<Participant> participants;
    }

    /// <summary>
    /// Has the same fields as Participant, plus deviceType.
    /// </summary>
    public class EventParticipant
    {
        public string id;
        public string name;
        public string email;
        public int type;
        public int deviceType;
    }
}
