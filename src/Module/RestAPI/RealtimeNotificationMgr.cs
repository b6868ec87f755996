/*
 * Turns server push messages into callbacks and refresh requests. NotificationMgr is built with
 * the REST client, a callback sink, the log uploader and the database. handleRealNotificaton takes
 * a JSON batch of persistent events and dispatches each by its type string. It also keeps a
 * timestamp floor in the database and, after the batch, triggers at most one device-list and one
 * cloud-meeting-list reload. handleBusinessNotification takes a single non-persistent message and
 * branches on its numeric subType, usually parsing a nested JSON string before calling one
 * IAccessMgrCallbacks method.
 */
using System;
using System.Collections.Generic;
using VellaLix.Utils.Common;
using log4net;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.WebSocket;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// One event from a real-time batch. type selects the handler branch, timestamp feeds the
    /// notification floor, and content is a JSON string parsed differently per type.
    /// </summary>
    public class NotificationInfo
    {
        public string type;
        public long timestamp;
        public string content;
        public string additional;
    }

    /// <summary>
    /// Wire shape of a batch; the handler walks events and does not read count.
    /// </summary>
    public class NotificationList
    {
        public int count;
        public List<NotificationInfo> events;
    }



    /// <summary>
    /// requestContent is itself a JSON string, which handleBusinessNotification parses into a type
    /// chosen by subType.
    /// </summary>
    public class Content
    {
        public String requestId;
        public String requestContent;
    }

    /// <summary>
    /// The constants are subType codes. They are compared with plain equality in
    /// handleBusinessNotification, so each is a distinct code even where it looks like a bit value.
    /// </summary>
    public class NonPersistentNotification
    {
        public const int CALL_NOTIFICATION = 1;
        public const int LOG_UPLOAD = 2;
        public const int SYSTEM_REBOOT = 4;
        public const int RECOVERY_FACTORY = 8;
        public const int PEIBAN_NOTIFICATION = 10;
        public const int NET_TEST = 12;
        public const int SYSTEMTOUSER_NOTIFICATION = 15;
        public const int CHANGE_GALVELIO_CONFIG = 16;
        public const int OPERATION_ACTIVITY = 19;
        public const int BRUCE_UPGRADE = 20;
        public const int INVITE_CALL = 22;
        public const int SCHEDULE_MEETING = 26;
        public const int START_RECORD = 28;
        public const int STOP_RECORD = 30;
        public const int START_CONTENT = 32;
        public const int STOP_CONTENT = 34;
        public const int CAPTION_NOTIFICATION = 35;
        public const int HAND_DOWN = 36;

        /// <summary>
        /// Also compared as a subType code: it selects the PasswordExpiredDeltaTime branch of
        /// handleBusinessNotification.
        /// </summary>
        public const int DELTA_TIME = 150;

        public int subType;
        public Content content;
    }


    /// <summary>
    /// A second mapping of the log-upload message in which only content.requestId is kept. Its
    /// nested Content class hides the outer Content type inside this class.
    /// </summary>
    public class UploadLogNotificationContent
    {
       public int subType;
       public Content content;

       public class Content
        {
            public String requestId;
        }
    }

    /// <summary>
    /// Holds no state beyond the references injected by the constructor.
    /// </summary>
    class NotificationMgr
    {
        private RestAPI mRestAPI = null;
        private IAccessMgrCallbacks mCallbacks = null;
        private LogUploader mLogMgr;
        private IDatabaseMgr mDbMgr;

        public NotificationMgr(RestAPI restAPI, IAccessMgrCallbacks callbacks, LogUploader logMgr, IDatabaseMgr dbMgr)
        {
            mRestAPI = restAPI;
            mCallbacks = callbacks;
            mLogMgr = logMgr;
            mDbMgr = dbMgr;
        }

        /// <summary>
        /// A null message, a parse result of null, and a null or empty events list all end the call
        /// quietly. Exceptions are logged by the outer catch.
        /// </summary>
        public void handleRealNotificaton(string msg)
        {
            if (msg == null)
            {
                return;
            }

            try
            {
                NotificationList notificationList = (NotificationList)JsonUtil.toObject(msg, typeof(NotificationList));
                if (notificationList == null)
                {
                    return;
                }

                if (notificationList.events == null)
                {
                    return;
                }

                if (notificationList.events.Count == 0)
                {
                    return;
                }

                // Bit 1 requests a device-list reload and bit 2 a cloud-meeting-list reload. For
                // example, a batch with DEVICE_ADDED, YOU_ENTER_A_CIRCLE and
                // UPDATE_CLOUD_CONFERENCE ends with changedFlag 3, giving exactly one call to each
                // reload instead of three.
                int changedFlag = 0;

                // Starts from the stored floor and only raises it to the largest event timestamp
                // seen. Events older than the floor are still handled, not filtered out.
                long lastestNotifyStamp = mDbMgr.getNotificationFloor();

                for (int i = 0; i < notificationList.events.Count; i++)
                {
                    NotificationInfo ni = notificationList.events[i];
                    NotificationContent contentObject = null;
                    // UPDATE_CLOUD_CONFERENCE content is never parsed, since that branch only sets
                    // a flag.
                    if (!("UPDATE_CLOUD_CONFERENCE".Equals(ni.type)))
                    {
                        try
                        {
                            // A parse failure leaves contentObject null, and the device and friend
                            // branches below then skip the event.
                            contentObject = (NotificationContent)JsonUtil.toObject(ni.content, typeof(NotificationContent));
                        }
                        catch (Exception ex)
                        {

                            log.Error("handleRealNotificaton error: " + ex);

                        }
                    }

                    if (ni.timestamp > lastestNotifyStamp)
                    {
                        lastestNotifyStamp = ni.timestamp;
                    }
                    // The device-change and friend branches need parsed content and are passed
                    // over when it is null. DEVICE_ADDED and the circle types reach their flag
                    // branches without it.
                    if (("DEVICE_REMOVED").Equals(ni.type) && contentObject != null)
                    {
                        handleUserDeviceChanged(DeviceUpdateOp.DEVICE_REMOVED, contentObject.galvelioId, "", "");
                    }
                    else if (("DEVICE_ADDED").Equals(ni.type))
                    {
                        //go to real get user device list, becase add device contain some device info that UMC not provide
                        changedFlag |= 1;
                    }
                    else if (("GALVELIO_CHANGED").Equals(ni.type) && contentObject != null)
                    {
                        // Only the name is passed; the avatar argument is empty and unused for
                        // this operation.
                        handleUserDeviceChanged(DeviceUpdateOp.DEVICE_MODIFY_NAME, contentObject.galvelioId, "", contentObject.galvelioName);
                    }
                    else if (("GALVELIO_AVATAR_CHANGED").Equals(ni.type) && contentObject != null)
                    {
                        handleUserDeviceChanged(DeviceUpdateOp.DEVICE_MODIFY_AVTAR, contentObject.galvelioId, contentObject.avatar, "");
                    }
                    else if (("FRIEND_UPDATED").Equals(ni.type) && contentObject != null)
                    {
                        // handleFriendUpdated uses Int64.Parse, so a non-numeric friendid throws
                        // to the outer catch and the remaining events, the floor update and the
                        // reloads are skipped.
                        handleFriendUpdated(contentObject);
                    }
                    else if (("UPDATE_CLOUD_CONFERENCE").Equals(ni.type))
                    {
                        changedFlag |= 2;
                    }
                    else if (("YOU_ENTER_A_CIRCLE").Equals(ni.type))
                    {
                        changedFlag |= 1;
                    }
                    else if (("YOU_EXIT_A_CIRCLE").Equals(ni.type))
                    {
                        changedFlag |= 1;
                    }
                    else if (("GALVELIO_CIRCLE_CHANGE").Equals(ni.type))
                    {
                        changedFlag |= 1;
                    }
                    else if (("SCHEDULED_MEETING_CREATED").Equals(ni.type) || ("SCHEDULED_MEETING_UPDATED").Equals(ni.type) || ("SCHEDULED_MEETING_DELETED").Equals(ni.type))
                    {
                        // The pre-built object is replaced by the parse result. If parsing throws,
                        // the empty default instance stays non-null and is still passed to the
                        // callback with the chosen type.
                        ScheduleMeetingContent schemeMeetingNotify = new ScheduleMeetingContent();
                        try
                        {
                            schemeMeetingNotify = (ScheduleMeetingContent)JsonUtil.toObject(ni.content, typeof(ScheduleMeetingContent));
                        }
                        catch (Exception ex)
                        {

                            log.Error("handleRealNotificaton ScheduleMeetingContent JsonUtil.toObject error: " + ex);
                        }

                        // Create is the default, so SCHEDULED_MEETING_CREATED needs no test of its
                        // own.
                        ScheduledMeetingMsgType type = ScheduledMeetingMsgType.Create;
                        if (("SCHEDULED_MEETING_UPDATED").Equals(ni.type))
                        {
                            type = ScheduledMeetingMsgType.Update;
                        }
                        else if (("SCHEDULED_MEETING_DELETED").Equals(ni.type))
                        {
                            type = ScheduledMeetingMsgType.Cancel;
                        }
                        if (schemeMeetingNotify != null)
                        {
                            mCallbacks.onAccessServerScheduleMeetingNotify(schemeMeetingNotify, type);
                        }

                    }
                    //just for schedule meeting instant callback
                    else if (("SCHEDULED_EVENT_CREATED").Equals(ni.type) || ("SCHEDULED_EVENT_UPDATED").Equals(ni.type) || ("SCHEDULED_EVENT_DELETED").Equals(ni.type))
                    {
                        // Follows the same pattern as the meeting branch above, but parses a
                        // ScheduledEvent and reports through the event callback.
                        ScheduledEvent schemeMeetingNotify = new ScheduledEvent();
                        try
                        {
                            schemeMeetingNotify = (ScheduledEvent)JsonUtil.toObject(ni.content, typeof(ScheduledEvent));
                        }
                        catch (Exception ex)
                        {

                            log.Error("handleRealNotificaton ScheduleMeetingContent JsonUtil.toObject error: " + ex);
                        }

                        ScheduledEventType type = ScheduledEventType.Create;
                        if (("SCHEDULED_EVENT_UPDATED").Equals(ni.type))
                        {
                            type = ScheduledEventType.Update;
                        }
                        else if (("SCHEDULED_EVENT_DELETED").Equals(ni.type))
                        {
                            type = ScheduledEventType.Cancel;
                        }
                        if (schemeMeetingNotify != null)
                        {
                            mCallbacks.onAccessServerScheduleEventNotify(schemeMeetingNotify, type);
                        }

                    }
                    else if (("SOFT_ENDPOINT_TIME").Equals(ni.type))
                    {
                        ExpireDateNotify expireDateNotify = null;
                        try
                        {
                            expireDateNotify = (ExpireDateNotify)JsonUtil.toObject(ni.content, typeof(ExpireDateNotify));
                        }
                        catch (Exception ex)
                        {
                            log.Error("LICENSE_EXPDATE_UPDATE JsonUtil error: " + ex);
                            // This return leaves the whole method, so later events in the batch,
                            // the floor update and the deferred reloads are all skipped.
                            return;
                        }

                        if (expireDateNotify != null)
                        {
                            mCallbacks.onAccessServerExpDateInfoUpdate(expireDateNotify.expTime, expireDateNotify.effectiveDays);
                        }

                    }
                    else if (("DEVICE_CONFIG_CHANGED").Equals(ni.type))
                    {
                        // There is no local catch here: a parse exception goes to the outer catch
                        // and likewise skips the rest of the batch. Both the object and its config
                        // must be non-null for the callback to run.
                        DeviceConfigs deviceConfigNotify = (DeviceConfigs)JsonUtil.toObject(ni.content, typeof(DeviceConfigs));
                        if (deviceConfigNotify != null && deviceConfigNotify.config != null)
                        {
                            mCallbacks.onAccessServerDeviceConfigChangedNotify(deviceConfigNotify);
                        }
                    }
                    else if (("GALVELIO_CIRCLE_REFRESH").Equals(ni.type))
                    {
                        // Fetches through REST at once, unlike the circle types above, whose
                        // reload is batched through changedFlag.
                        mRestAPI.getGalvelioNumber();
                    }
                    else if (("VALIDATE_ENVNT_MAIL_SUCCESS").Equals(ni.type))
                    {
                        mCallbacks.onAccessServerValidateMailSuccessed();
                    }

                }
                // The floor is written once per batch, after every event has been handled.
                mDbMgr.updateNotificationFloor(lastestNotifyStamp);
                if ((changedFlag & 1) == 1)
                {
                    mRestAPI.getDeviceList();
                }

                if ((changedFlag & 2) == 2)
                {
                    mRestAPI.getCloudMeetingList();
                }
            }
            catch (Exception ex)
            {
                log.Error("handleRealNotificaton error: " + ex);
            }
        }

        /// <summary>
        /// Builds a partial UserDevice holding only the id and the one changed field: avatar for
        /// DEVICE_MODIFY_AVTAR, name for DEVICE_MODIFY_NAME, and nothing more for DEVICE_REMOVED.
        /// Any other operation returns without a callback.
        /// </summary>
        private void handleUserDeviceChanged(DeviceUpdateOp type, long galvelioId, string avatar, string name)
        {
            UserDevice device = new UserDevice();

            device.id = galvelioId;
            switch (type)
            {
                case DeviceUpdateOp.DEVICE_MODIFY_AVTAR:
                    device.avatar = avatar;
                    break;
                case DeviceUpdateOp.DEVICE_MODIFY_NAME:
                    device.displayName = name;
                    break;
                case DeviceUpdateOp.DEVICE_REMOVED:
                    break;

                default:
                    return;

            }
            mCallbacks.onAccessServerUserDeviceChanged(type, device);
        }

        /// <summary>
        /// Only the logged-in user's own profile changes, and only when friendid equals its id.
        /// displayName (not displayname) and profilepicture are copied, and the profile is assigned
        /// back to loginData.
        /// </summary>
        private void handleFriendUpdated(NotificationContent contentObject)
        {
            long friendId = Int64.Parse(contentObject.friendid);
            UserProfile userProfile = mRestAPI.loginData.userProfile;
            if (userProfile.id == friendId)
            {
                userProfile.displayName = contentObject.displayName;
                userProfile.profilePicture = contentObject.profilepicture;
                mRestAPI.loginData.userProfile = userProfile;
            }
        }

        /// <summary>
        /// This method has no outer catch, so an exception from the first parse, or from a branch
        /// without its own try, reaches the caller. subType values matching no branch do nothing.
        /// </summary>
        public void handleBusinessNotification(string notif)
        {
            log.Info("NoPersistentNotification::" + notif);
            NonPersistentNotification nonPersistentNotif = (NonPersistentNotification)JsonUtil.toObject(notif, typeof(NonPersistentNotification));

            if (nonPersistentNotif.subType == NonPersistentNotification.LOG_UPLOAD)
            {
                // The same message text is parsed a second time into the log-upload shape. The
                // upload itself starts with a fixed reason text and true.
                UploadLogNotificationContent content = (UploadLogNotificationContent)JsonUtil.toObject(notif, typeof(UploadLogNotificationContent));
                string requestId = content.content.requestId;

                mLogMgr.uploadLog("Triggered by administrator", true);
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.SCHEDULE_MEETING)
            {

                ScheduleMeetingContent meetingInfo = new ScheduleMeetingContent();
                try
                {
                    // requestContent is parsed twice, as ScheduleMeetingContent and as
                    // ScheduledEvent, and each non-null result is reported as a Reminder. If the
                    // first parse fails, the method returns before the second is tried.
                    meetingInfo = (ScheduleMeetingContent)JsonUtil.toObject(nonPersistentNotif.content.requestContent, typeof(ScheduleMeetingContent));
                }
                catch (Exception ex)
                {
                    log.Error("ScheduleMeetingContent JsonUtil error: " + ex);
                    return;
                }

                if (meetingInfo != null)
                {
                    mCallbacks.onAccessServerScheduleMeetingNotify(meetingInfo, ScheduledMeetingMsgType.Reminder);
                }

                //just for schedule meeting instant callback
                ScheduledEvent scheduledEvent = new ScheduledEvent();
                try
                {
                    scheduledEvent = (ScheduledEvent)JsonUtil.toObject(nonPersistentNotif.content.requestContent, typeof(ScheduledEvent));
                }
                catch (Exception ex)
                {
                    log.Error("ScheduledEvent JsonUtil error: " + ex);
                    return;
                }

                if (scheduledEvent != null)
                {
                    mCallbacks.onAccessServerScheduleEventNotify(scheduledEvent, ScheduledEventType.Reminder);
                }
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.INVITE_CALL)
            {
                CallUrlInfoResponse callUrlInfo = new CallUrlInfoResponse();
                try
                {
                    // As in the other branches, a parse exception returns early, while a parse
                    // that yields null only skips the callback.
                    callUrlInfo = (CallUrlInfoResponse)JsonUtil.toObject(nonPersistentNotif.content.requestContent, typeof(CallUrlInfoResponse));
                }
                catch (Exception ex)
                {
                    log.Error("Invite call JsonUtil error: " + ex);
                    return;
                }

                if (callUrlInfo != null)
                {
                    mCallbacks.onAccessServerInviteCallNotify(callUrlInfo);
                }
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.SYSTEM_REBOOT)
            {
                mCallbacks.onAccessServerRebootNotify();
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.BRUCE_UPGRADE)
            {
                mCallbacks.onAccessServerUpgradeNotify();
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.START_RECORD)
            {
                // Recording and content control each share one callback, with true for start and
                // false for stop.
                mCallbacks.onAccessServerRecordControlNotify(true);
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.STOP_RECORD)
            {
                mCallbacks.onAccessServerRecordControlNotify(false);
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.START_CONTENT)
            {
                mCallbacks.onAccessServerContentControlNotify(true);
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.STOP_CONTENT)
            {
                mCallbacks.onAccessServerContentControlNotify(false);
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.CAPTION_NOTIFICATION)
            {

                CaptionNotify captionNotifyContent = new CaptionNotify();
                try
                {
                    captionNotifyContent = (CaptionNotify)JsonUtil.toObject(nonPersistentNotif.content.requestContent, typeof(CaptionNotify));
                }
                catch (Exception ex)
                {
                    log.Error("Caption Notify  JsonUtil error: " + ex);
                    return;
                }
                if (captionNotifyContent != null)
                {
                    mCallbacks.onAccessServerCaptionNotify(captionNotifyContent);
                }
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.RECOVERY_FACTORY)
            {
                mCallbacks.onAccessServerRecoveryNotify();
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.HAND_DOWN)
            {
                mCallbacks.onAccessServerHandDownNotify();
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.DELTA_TIME)
            {
                PasswordExpiredDeltaTime deltaTimeContent = new PasswordExpiredDeltaTime();
                try
                {
                    deltaTimeContent = (PasswordExpiredDeltaTime)JsonUtil.toObject(nonPersistentNotif.content.requestContent, typeof(PasswordExpiredDeltaTime));
                }
                catch (Exception ex)
                {
                    log.Error("delta time Notify  JsonUtil error: " + ex.ToString());
                    return;
                }
                if (deltaTimeContent != null)
                {
                    // The parsed deltaTime value is passed on unchanged.
                    mCallbacks.onAccessServerDeltaTimeNotify(deltaTimeContent.deltaTime);
                }
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.SYSTEMTOUSER_NOTIFICATION)
            {
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.OPERATION_ACTIVITY)
            {
            }
            else if (nonPersistentNotif.subType == NonPersistentNotification.PEIBAN_NOTIFICATION)
            {
            }
        }

        /// <summary>
        /// Logs under RestAPI's type name, so these entries share the REST client's logger name.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(RestAPI).Name);
    }
}
