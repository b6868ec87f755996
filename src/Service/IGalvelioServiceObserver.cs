/*
 * Joins the module callback interfaces (database, REST, log upload, content send and receive,
 * access and whiteboard) with one method per engine event, so a single object receives everything
 * the service reports. The engine events take the WinXYSDK managed types unchanged. An
 * implementation used as a ContentReceiver's callbacks gets onContentFrameReady on that receiver's
 * polling thread, with a frozen bitmap. UI work done there has to be moved to the WPF dispatcher.
 */
using VellaLix.Module.ContentMgr;
using VellaLix.Module.ContentRecv;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using WinXYSDK;

namespace VellaLix.Service
{
    /// <summary>
    /// Implemented by the library's caller: the modules' callbacks plus the engine events the
    /// service forwards as they come.
    /// </summary>
    public interface IGalvelioServiceObserver : IDatabaseMgrCallbacks, IRestAPICallBacks, ILogUploaderCallbacks, IContentSenderCabllbacks,
        IContentReceiverCallbacks, IAccessMgrCallbacks, IWhiteboardMgrCallbacks
    {
        void onCallException(CallExceptionInfoManaged info);
        void onCallStateUpdated(CallStateChangedInfoManaged info);
        void onRecordingStateChanged(RecordStateChangedManaged info);
        void onRecordingStateNotification(RecordStateNotifyManaged info);
        void onIMNotification(IMNotificationManaged info);
        void onCallInvitation(IncomingCallInfoManaged info);
        void onVideoInputException(VideoExceptionInfoManaged info);
        void onConfCall(IncomingCallInfoManaged info);
        void onLiveStatusNotification(int callIndex, bool isStart, string uri);
        void onConfereeStateChanged(ConfereeStateInfoManaged info);
        void onCallEventReport(CallEventReportInfoManaged info);
        void onCallReplace(CallReplaceInfoManaged info);
        /// <summary>
        /// Takes the same argument as ContentReceiver.onPictureSharingStateChanged, which starts
        /// polling on CONTENT_SHARED, ignores null and otherwise stops by joining its worker
        /// thread, so the caller blocks until that thread ends.
        /// </summary>
        void onPictureSharingStateChanged(ContentStateInfoManaged info);
        void onWhiteboardStateChanged(WhiteboardStateInfoManaged info);
        void onConfMgmtStateChanged(ConfMgmtInfoManaged info);
        void onVideoSourceRequested(VideoStreamRequestInfoManaged info);
        void onVideoSourceReleased(SourceIDInfoManaged info);
        void onAudioSourceRequested(SourceIDInfoManaged info);
        void onAudioSourceReleased(SourceIDInfoManaged info);
        void onVideoStreamChanged(LayoutChangedInfoManaged info);
        void onHoldMedia(int callIndex, bool onHold);
        void onNetworkIndicatorLevel(int level);
        void onRosterChanged(RosterInfoManaged rosterInfo);
        void onMicArrayBestMicChanged(MicArrayBestMicInfoManaged info);
        void onUdpBlockReport();
        void onStartMotor(CameraOperateManaged info);
        void onStopMotor();
        void onStopTiltCamera();
        void onStopZoom();
        void onMediaFileEvent(MediaFileEventArgMananged arg);
        void onDualStreamStateChanged(int callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason);
        void onAudioVolumeChanged(MediaDevTypeManaged type, bool changedBySelf);
        void onMediaDeviceChanged(MediaDevEventParamManaged evtParam);
        void onCameraCardHasContent(bool hasContent);
        void onMicConnectionStatusChanged(MicConnectionStatusManaged statusParam);
        void onVideoCaptureEvent(VideoCaptureDevEventManaged evt, VideoCaptureDevEventParamManaged param);
    }
}
