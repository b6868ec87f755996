// Stand-in for the managed surface of the native call engine WinXYSDK (a device-and-renderer host
// this machine lacks). Plain: it holds only the members the library calls; calls are accepted and do
// nothing, getters return empty values. Names are kept as the library spells them.
using System;

namespace WinXYSDK
{
    /// <summary>
    /// Keeps no state but mCallIndex, which generateCallIndex raises before returning it, so one
    /// WinXYSDK object hands out 1, 2, 3 and so on. The constructor arguments and the callbacks
    /// given to NativeMedia.Startup are dropped, so no callback method is ever invoked from here.
    /// NativeMedia hands out one shared instance whose getters return false, 0, null or an empty
    /// array.
    /// </summary>
    public delegate void LoggerDelegate(string message);

    public class WinXYSDK
    {
        private int mCallIndex;

        public WinXYSDK(WinXYSDKParamManaged param, IWinXYSDKCallbacks callbacks, LoggerDelegate logger) { }

        public void setContentSupport(bool supported) { }
        public void setAudioLpbSupported(bool supported) { }
        public void setDualStreamSupport(bool supported) { }
        public void setAELoggingFolder(string folder) { }
        public void setLayoutConfig(LayoutModeManaged mode, UILayoutResourceManaged[] layoutResources) { }
        public void setVAProcessor4Encoder(IntPtr[] vaProcessorPool) { }
        public void setHWCodecFramework(HWCodecFrameworkManaged framework) { }
        public void setAudioFeatures(uint enable, uint features, uint reserved) { }
        public void setMicArrayProcess(MicArrayProcessManaged processingMode, int param) { }
        public void setConfig(string configJson) { }
        public void setAudioDeviceParam(AudioDeviceTypeManaged type, AudioDeviceParamManaged param) { }
        public void notifyAudioDeviceEvent(AudioDeviceTypeManaged type, AudioDeviceEventManaged evt) { }
        public void orientationChanged(int orientation) { }
        public void saveDump() { }
        public void shutdown() { }

        public void enableAEDumper(string path, uint capacityInMB) { }
        public void disableAEDumper() { }
        public void markAEDumper() { }

        // A new index on each call.
        public int generateCallIndex()
        {
            return ++mCallIndex;
        }

        public void startCall(int callIndex, string url, int callMode, string append, string localType, string liveId, string hideId, string associatedEntity) { }
        public void acceptCall(int callIndex, string uri, int rate, int peerType, int callMode, bool isReplace, string arg7, string associatedEntity) { }
        public void addOtherCallee(int callIndex, string[] calleeUris, int uriNumber) { }
        public void cancelAddCallee(int callIndex, string[] calleeUris, int uriNumber) { }
        public void endCall(int callIndex, string reason) { }
        public void changeCallMode(int callIndex, int callMode) { }
        public void mute(int callIndex, MediaMuteTypeManaged type, bool mute) { }
        public void setForcedFocus(int callIndex, bool isFocus) { }
        public void requestStartRecording(int callIndex, string remoteUri, bool isLocal) { }
        public void requestStopRecording(int callIndex, string remoteUri) { }
        public void dualStreamStart(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type) { }
        public void dualStreamStop(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type) { }
        public void dialDtmf(int callIndex, string peerUri, string content) { }
        public void startPictureSharing(int callIndex, int clientId, int contentType) { }
        public void stopPictureSharing(int callIndex, int clientId) { }
        public void whiteboardStart(int callIndex, string data) { }
        public void whiteboardStop(int callIndex) { }
        public void farEndHardwareControl(int participantId, FECCCommandMananged command, int angle) { }
        public void notifyCallMsgReceived(string sigMsg) { }
        public void notifyNetworkChanged(string ipAddr, int networkType, string netKey) { }

        public void setLayoutForceTarget(uint partId) { }
        public void toggleCustomLayout(bool enabled, bool needRoster) { }
        public void customLayout(CustomLayoutInfoManaged layoutInfo) { }
        public void requestRoster(int startIndex, int length) { }
        public void subscribeRoster(string[] devices) { }
        public void getStatistics(XYSDKStatisticsManaged sta) { }
        public string getStatisticsInfo() { return null; }

        public void mediaFilePrepare(string fileName, float volume) { }
        public void mediaFileStart() { }
        public void mediaFilePause() { }
        public void mediaFileStop() { }
        public void mediaFileSeek(long position) { }
        public void mediaFileAdjustVolume(float volume) { }
        public void mediaFileRelease() { }
        public void setMediaFileShareOnlyMode() { }
        public void getMediaFileType(string fileName, MediaFileInfoManaged info) { }
    }

    public class NativeMedia
    {
        private static readonly NativeMedia mInstance = new NativeMedia();

        public static NativeMedia GetInstance()
        {
            return mInstance;
        }

        public bool IsIntelMediaSDKAvailable() { return false; }
        public void Startup(INativeMediaCallbacks callbacks, bool arg2, int windowHeight, bool supportIMSDK, IconDataManaged muteIcon) { }
        public void Shutdown() { }
        // No render views here: an empty pool.
        public IntPtr[] GetRenderPool() { return new IntPtr[0]; }
        public IntPtr[] GetVAProcessorPool() { return null; }

        public void SetLocalPreviewLabel(VideoCaptureOrdinalManaged ordinal, string label) { }
        public void StartCamera(VideoCaptureOrdinalManaged ordinal) { }
        public void StopCamera(VideoCaptureOrdinalManaged ordinal) { }
        public void SetLocalPreviewFlipping(VideoCaptureOrdinalManaged ordinal, bool flipping) { }
        public void SelectVideoInput(VideoStreamTypeManaged streamType, VideoCaptureOrdinalManaged videoInput) { }
        public void SetXYLinkVGA_DVIFormat(VideoCaptureOrdinalManaged videoInput, XYLinkVGAFormatManaged fmt) { }
        public void ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged ordinal, bool show) { }
        public bool CameraControl_GetRange(VideoCaptureOrdinalManaged ordinal, CameraControlProperty prop, ref int minVal, ref int maxVal, ref int step, ref int defaultVal, ref bool supportAuto) { return false; }
        public bool CameraControl_GetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty prop, ref int val, ref bool isAuto) { return false; }
        public bool CameraControl_SetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty prop, int val, bool isAuto) { return false; }
        public bool CameraVideoProcAmp_GetRange(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty prop, ref int minVal, ref int maxVal, ref int step, ref int defaultVal, ref bool supportAuto) { return false; }
        public bool CameraVideoProcAmp_GetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty prop, ref int val, ref bool isAuto) { return false; }
        public bool CameraVideoProcAmp_SetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty prop, int val, bool isAuto) { return false; }

        public void SetSpeakerVolume(int volume) { }
        public int GetSpeakerVolume() { return 0; }
        public void SetSpeakerMute(bool mute) { }
        public void SetAudioSpeakerPosition(string position) { }
        public float GetSpeakerEndpointVolumeScaler() { return 0f; }
        public void SetSpeakerEndpointVolumeScaler(float level) { }
        public void SetMicEndpointVolume(float volumeDB) { }
        public void EnableMicStatusEstimate(bool enable) { }
        public AudioDeviceEventManaged GetAudioDeviceVolume(AudioDeviceTypeManaged type) { return null; }
        public void StartPlayRing(string wavFile, int loopTimes) { }
        public void StopPlayRing() { }

        public MediaDevInfoManaged[] GetDevList(MediaDevTypeManaged type) { return null; }
        public DisplayDevInfoManaged[] GetDisplayDevList() { return null; }
        public void ChooseDev(ChooseDevParamManaged param) { }

        public System.Windows.FrameworkElement GetVideoElement(string videoSourceId) { return null; }
        public System.Windows.FrameworkElement GetVideoElement4Camera(VideoCaptureOrdinalManaged ordinal) { return null; }
        public System.Windows.FrameworkElement GetVideoElement4MediaFile() { return null; }
        public void UpdateVideoStreams(VideoStreamInfoManaged[] streams) { }
        public void StartMediafileRendering() { }
        public void StopMediafileRendering() { }

        public void AddVideoCapRequest(string sourceId, bool isContent, int width, int height, int framerate) { }
        public void RemoveVideoCapRequest(string sourceId, bool isContent) { }
        public void StartAudioCapture(string sourceId, bool isContent) { }
        public void StopAudioCapture(string sourceId, bool isContent) { }
        public void StartAudioRender(string sourceId, bool isContent) { }
        public void StopAduioRender(string sourceId, bool isContent) { }

        public void StartContent(DualStreamTypeManaged type) { }
        public void StopContent(DualStreamTypeManaged type) { }
        public void StartScreenCapture() { }
        public void StopScreenCapture() { }
        public MonitorInfoManaged[] GetMonitorList() { return null; }
        public void SelectMonitorToShare(string monitorName) { }
        public void SelectMonitorByRect(System.Drawing.Rectangle rect) { }

        public void EnabelExternalMediaInput(bool externalPeopleVideo, bool externalPeopleAudio, bool externalContentVideo, bool externalContentAudio) { }
        public bool InputExternalVideoData(ExternalVideoData videoData) { return false; }
        public bool InputExternalAudioData(ExternalAudioData audioData) { return false; }
    }

    public interface IWinXYSDKCallbacks
    {
        void onCallMsgSendRequest(SigMsgInfoManaged info);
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
        void onPictureSharingStateChanged(ContentStateInfoManaged info);
        void onWhiteboardStateChanged(WhiteboardStateInfoManaged info);
        void onConfMgmtStateChanged(ConfMgmtInfoManaged info);
        void onVideoSourceRequested(VideoStreamRequestInfoManaged info);
        void onVideoSourceReleased(SourceIDInfoManaged info);
        void onAudioSourceRequested(SourceIDInfoManaged info);
        void onAudioSourceReleased(SourceIDInfoManaged info);
        void onAudioSinkRequested(SourceIDInfoManaged info);
        void onAudioSinkReleased(SourceIDInfoManaged info);
        void onCDRReport(CDREventInfoManaged info);
        void onEventReport(EventReportInfoManaged info);
        void onVideoStreamChanged(LayoutChangedInfoManaged info);
        void onHoldMedia(int callIndex, bool onHold);
        void onNetworkIndicatorLevel(int level);
        void onRosterChanged(RosterInfoManaged rosterInfo);
        void onFileReady();
        void onRecordExpired();
        void onFaceDetected();
        void onMotionDetected();
        void onHowlingDetected();
        void onMicClippingDetected();
        void onSetMicVolumeRequest(MicVolumeInfoManaged info);
        void onMicArrayBestMicChanged(MicArrayBestMicInfoManaged info);
        void onUdpBlockReport();
        void onStartMotor(CameraOperateManaged info);
        void onStopMotor();
        void onStopTiltCamera();
        void onStopZoom();
        void onUploadFile();
        void onEVBiasChange();
        void onEVBiasReset();
        void onVideoStatusChange();
        void onRelayInfoChanged();
        void onMediaException();
        void onDummyKeyFrameRequest();
        void onMediaFileEvent(MediaFileEventArgMananged arg);
        void onDualStreamStateChanged(int callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason);
    }

    public interface INativeMediaCallbacks
    {
        void onAudioVolumeChanged(MediaDevTypeManaged type, bool changedBySelf);
        void onMediaDeviceChanged(MediaDevEventParamManaged evtParam);
        void onCameraCardHasContent(bool hasContent);
        void onMediaDeviceError(MediaDevErrorParamManaged errParam);
        void onAudioDeviceReset(AudioDeviceTypeManaged type, AudioDeviceParamManaged param);
        void onMicConnectionStatusChanged(MicConnectionStatusManaged statusParam);
        void onVideoCaptureEvent(VideoCaptureDevEventManaged evt, VideoCaptureDevEventParamManaged param);
    }

    public class WinXYSDKParamManaged
    {
        public string logpath, galvelioMachineType, deviceModel, osVersion, swVersion, hwVersion;
        public string mpDebugFodler, recordingStorageFolder, sdkFolder;
        public int logLevel, sysType, mpDebugMask;
    }

    public class IconDataManaged
    {
        public IntPtr data;
        public int width, height;
    }

    public class UILayoutResourceManaged
    {
        public IntPtr viewId;
    }

    public class LayoutChangedInfoManaged
    {
        public LayoutInfoManaged[] layoutInfos;
    }

    // Element of LayoutChangedInfoManaged.layoutInfos (the library never names this type).
    public class LayoutInfoManaged
    {
        public LayoutVideoStateManaged layoutVideoState;
        public string dataSourceID, remoteName;
        public bool isAudioMute;
        public UILayoutResourceManaged layoutUIResources;
    }

    public class VideoStreamInfoManaged
    {
        public string sourceID, displayName;
        public bool bAudioMuted;
        public IntPtr viewHandle;
    }

    public class SigMsgInfoManaged
    {
        public string message;
    }

    public class CallStateChangedInfoManaged
    {
        public CallStateManaged state;
        public int callIndex;
        public string reason;
    }

    public class ContentStateInfoManaged
    {
        public ContentStateManaged contentState;
        public string restUrl, contentResourceId, contentKey;
    }

    public class WhiteboardStateInfoManaged
    {
        public string data;
    }

    public class VideoStreamRequestInfoManaged
    {
        public string sourceId;
        public bool isContent;
        public int width, height;
        public float framerate;
    }

    public class SourceIDInfoManaged
    {
        public string sourceId;
        public bool isContent;
    }

    public class CDREventInfoManaged
    {
        public CDRContentManaged content;
    }

    // Type of CDREventInfoManaged.content (the library never names this type).
    public class CDRContentManaged
    {
        public long timestamp;
        public string device;
    }

    public class EventReportInfoManaged
    {
        public string reportInfo;
    }

    public class MicVolumeInfoManaged
    {
        public float volumeDB;
    }

    public class MediaFileEventArgMananged
    {
        public MediaFileEventTypeMananged eventType;
        public int errorCode, videoWidth, videoHeight, aspectRatioW, aspectRatioH;
        public long position, duration;
        public bool hasAudio, hasVideo;
    }

    public class ChooseDevParamManaged
    {
        public MediaDevTypeManaged devType;
        public string symbolicLink;
    }

    // Passed through only.
    public class XYSDKStatisticsManaged { }
    public class CustomLayoutInfoManaged { }
    public class MediaFileInfoManaged { }
    public class MonitorInfoManaged { }
    public class MediaDevInfoManaged { }
    public class DisplayDevInfoManaged { }
    public class AudioDeviceEventManaged { }
    public class AudioDeviceParamManaged { }
    public class MediaDevEventParamManaged { }
    public class MediaDevErrorParamManaged { }
    public class MicConnectionStatusManaged { }
    public class VideoCaptureDevEventParamManaged { }
    public class CallExceptionInfoManaged { }
    public class RecordStateChangedManaged { }
    public class RecordStateNotifyManaged { }
    public class IMNotificationManaged { }
    public class IncomingCallInfoManaged { }
    public class VideoExceptionInfoManaged { }
    public class ConfereeStateInfoManaged { }
    public class CallEventReportInfoManaged { }
    public class CallReplaceInfoManaged { }
    public class ConfMgmtInfoManaged { }
    public class RosterInfoManaged { }
    public class MicArrayBestMicInfoManaged { }
    public class CameraOperateManaged { }
    public class ExternalVideoData { }
    public class ExternalAudioData { }

    public enum LogLevelManaged { LOGLEVEL_INFO }

    // OR-ed together by the library: distinct bits.
    [Flags]
    public enum SystemTypeManaged { SYSTEM_TYPE_MAC = 1, SYSTEM_TYPE_PC = 2, SYSTEM_TYPE_NEMOROOM = 4, SYSTEM_TYPE_BRUCE = 8 }

    // OR-ed into the audio-feature mask.
    public enum AudioFeatureTypeManaged : uint { AUDIO_NEW_AEC_TRITECH = 256, AUDIO_NEW_AEC_ALI = 1024 }

    public enum LayoutModeManaged { LayoutMode_5e4v }
    public enum VideoCaptureOrdinalManaged { VIDEO_CAPTURE_ORDINAL_PEOPLE }
    public enum HWCodecFrameworkManaged { HW_CODEC_FRAMEWORK_INTEL }
    public enum MicArrayProcessManaged { NONE, BEST_MIC }
    public enum MediaMuteTypeManaged { TYPE_MUTE_AUDIO, TYPE_MUTE_VIDEO }
    public enum CallStateManaged { CALLSTATE_IDLE, CALLSTATE_CALLED }
    public enum LayoutVideoStateManaged { LayoutVideoState_Normal }
    public enum MediaFileEventTypeMananged { MEDIA_FILE_LOADED, MEDIA_FILE_STARTED, MEDIA_FILE_ERROR }
    public enum MediaDevTypeManaged { MEDIA_DEV_MIC, MEDIA_DEV_SPEAKER }
    public enum AudioDeviceTypeManaged { AUDIO_DEVICE_MICROPHONE, AUDIO_DEVICE_SPEAKER }
    public enum ContentStateManaged { NO_SHARED, CONTENT_SHARED }
    public enum CallModeManaged { }
    public enum NetworkTypeManaged { }
    public enum DualStreamModeManaged { }
    public enum DualStreamTypeManaged { }
    public enum DualStreamStateManaged { }
    public enum DualStreamReasonManaged { }
    public enum FECCCommandMananged { }
    public enum VideoStreamTypeManaged { }
    public enum XYLinkVGAFormatManaged { }
    public enum VideoCaptureDevEventManaged { }
    public enum CameraControlProperty { }
    public enum VideoProcAmpProperty { }
}
