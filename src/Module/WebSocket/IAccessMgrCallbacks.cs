/*
 * Callbacks for events pushed by the access server: signaling messages, connection state, device,
 * schedule and config updates, and notifications such as reboot, upgrade, recording, content and
 * captions. The schedule callbacks take the RestAPI enums ScheduledMeetingMsgType and
 * ScheduledEventType as the event kind.
 */
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
    public interface IAccessMgrCallbacks
    {
        void onAccessServerCallMsgReceived(string signalingMsg);
        /// <summary>
        /// DeviceUpdateOp gives the change: DEVICE_REMOVED, DEVICE_MODIFY_AVTAR or
        /// DEVICE_MODIFY_NAME.
        /// </summary>
        void onAccessServerUserDeviceChanged(DeviceUpdateOp type, UserDevice device);
        void onAccessServerConnChanged(WSConnectionStatus status);
        void onAccessServerScheduleMeetingNotify(ScheduleMeetingContent smContent, ScheduledMeetingMsgType type);
        void onAccessServerScheduleEventNotify(ScheduledEvent smContent, ScheduledEventType type);
        void onAccessServerDeviceConfigChangedNotify(DeviceConfigs configs);
        void onAccessServerInviteCallNotify(CallUrlInfoResponse callInfo);
        void onAccessServerRebootNotify();
        void onAccessServerRecoveryNotify();
        void onAccessServerUpgradeNotify();
        void onAccessServerRecordControlNotify(bool isStart);
        void onAccessServerContentControlNotify(bool isStart);
        void onAccessServerCaptionNotify(CaptionNotify caption);
        void onAccessServerDeltaTimeNotify(long deltaTime);
        void onAccessServerHandDownNotify();
        void onAccessServerValidateMailSuccessed();
        void onAccessServerExpDateInfoUpdate(string expDate, int effectiveDays);
    }
}
