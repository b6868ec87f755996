/*
 * Declares one service contract that bundles the client's operations: call control and content
 * sharing, media file playback, REST requests, ring playback, local database reads and writes,
 * camera and audio device control, whiteboard drawing, log server connection and external media
 * input. Its signatures use WinXYSDK types (those ending in Managed), WPF types such as
 * FrameworkElement and Point, and VellaLix service types. Most members return void, so those calls
 * hand nothing back to the caller directly. The few that return data do so through their return
 * value or through ref parameters. The interface holds no state and sets no order of calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using WinXYSDK;
using VellaLix.Service.Types;
using VellaLix.Module.RestAPI;
using System.Windows.Ink;
using Newtonsoft.Json;
using VellaLix.Utils.http;

namespace VellaLix.Service
{
    public interface IGalvelioService
    {
        void startSendContent(int callIndex, int clientId, int contentType);
        void stopSendContent(int callIndex, int clientId);
        void orientationChanged(int orientation);
        /// <summary>
        /// Defaults on interface members are taken from the static type at the call site, so a call
        /// such as startCall(url, mode, append, liveId) through an IGalvelioService reference
        /// passes the empty-string defaults declared here for hideId and associatedEntity, whatever
        /// defaults an implementing class declares.
        /// </summary>
        void startCall(string url, CallModeManaged callMode, string append, string liveId, string hideId="", string associatedEntity = "");
        /// <summary>
        /// callMode is a plain int here, while startCall and changeCallMode take CallModeManaged,
        /// so an enum value must be cast, e.g. (int)mode; associatedEntity follows the same
        /// call-site default rule as startCall.
        /// </summary>
        void acceptCall(int callIndex, string uri, int rate, int peerType, int callMode, bool isReplace, string associatedEntity="");
        /// <summary>
        /// The signature does not tie uriNumber to calleeUri.Count; the two are passed separately,
        /// and cancelAddCallee below has the same shape.
        /// </summary>
        void addOtherCallee(int callIndex, List<string> calleeUri, int uriNumber);
        void cancelAddCallee(int callIndex, List<string> calleeUri, int uriNumber);
        void hangup(int callIndex, string reason);
        void changeCallMode(int callIndex, CallModeManaged callMode);
        void setForcedFocus(int callIndex, bool isFocus);
        void requestStartRecording(int callIndex, string remoteUri, bool isLocal);
        void requestStopRecording(int callIndex, string remoteUri);
        void setDeviceConfig(DeviceConfigs deviceConfigs);
        void setDisplayName(string name);
        void enableFecc(bool enabled);
        void farEndHardwareControl(int participantId, FECCCommandMananged command, int angle);
        void mediaFilePrepare(string fileName, float volume);
        void mediaFileStart();
        void mediaFilePause();
        void mediaFileStop();
        void mediaFileSeek(long postion);
        void mediaFileAdjustVolume(float volume);
        void mediaFileRelease();
        void setMediaFileShareOnlyMode();
        MediaFileInfoManaged getMediaFileType(string fileName);
        void dualStreamStart(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type);
        void dualStreamStop(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type);
        void setDualStreamSupport(bool dualStreamSupport);
        void dialDtmf(int callIndex, string peerUri, string content);
        void setMicArrayProcess(MicArrayProcessManaged processingMode, int param);
        void notifyCallMsgReceived(string sigMsg);
        void notifyNetworkChanged(string ipAddr, NetworkTypeManaged networkType, string netKey);
        void startWhiteboard(int callIndex, string data);
        void stopWhiteboard(int callIndex);
        void reportVersionInfo(RegisterVersionInfo info);
        void saveDump();
        /// <summary>
        /// getStatistics takes an XYSDKStatisticsManaged object and returns nothing, while
        /// getStatisticsInfo returns a StatisticsInfo value directly.
        /// </summary>
        void getStatistics(XYSDKStatisticsManaged sta);
        StatisticsInfo getStatisticsInfo();
        void startScreenCapture();
        void stopScreenCapture();
        /// <summary>
        /// selectMonitorToShare identifies a monitor by a name string, not by an index into the
        /// array returned here.
        /// </summary>
        MonitorInfoManaged[] getMonitorList();
        void selectMonitorToShare(string monitorName);

        //REST API
        void restAnonymousLogin(string displayName);
        /// <summary>
        /// Apart from restGetProvision and restGetGalvelioRoomLiveUrl, every REST member returns
        /// void, including those named Get or Check, so none of them yields a result to its caller
        /// through the call itself.
        /// </summary>
        void restAnonymousCallInfo(string shareCode);
        void restAnonymousLogout();
        void restLogin(string user, string password);
        void restGalvelioRoomlogin(string sn, string model);
        void restGalvelioRoomTouchlogin(string machineCode);
        void restGalvelioRoomTouchLicenseActive(string machineCode, string activationCode);
        void restGalvelioRoomlogout(string sn);
        void restLogout(string user);
        void restGetIncomingCallUrlInfo(string callUrl, bool isConfReplace);
        void restGetCallUrlInfo(string number);
        void restGetUserIdCallUrlInfo(string userId);
        void restValidateCalleePassword(string number, string password);
        void restUploadLog(string comments);
        void restUploadAudioEnhancement(string path, string comment);
        void restGetEnterpriseContacts();
        void restCheckRecordAuth(string conferenceNo);
        void restCheckChargeStorage(string recordingUrl);
        void restSetDisplayName(string name);
        void restHandsup(string conferenceNo);
        void restHandsdown(string conferenceNo);
        void restEndSpeaking(string conferenceNo);
        void restModifyPassword(string password, string newPassword, string phone, string verficationCode);
        void restVerifyVerficationCode(string cellPhone, string vertificationCode);
        void restVerficationCode(string cellphone, bool isRegister);
        void restRegisterAccountCode(string cellphone, string displayName, string password, string email, string vertificationCode);
        void restBindEmail(string email);
        void restCheckRegisterFormat(int type, string validateStr);
        void restModifyCloudMeeting(CloudMeetingRoom meeting);
        void restCheckWssTime();
        void restGetLatestVersion(string platform);
        void restGetCustomConfig();
        void RestSetCallHistory2Server(CallHistory callHistory);
        void restSDKLogin(string extId, string username, string password);
        void restSDKGetCallUrlInfo(string number);
        void restSDKLogout();
        void restSDKGetUser(string extId, string displayName, string extUserId);
        void restSDKGetConference(string extId, SDKConferenceRequest request);
        Provision restGetProvision();
        void restSetDeviceConfig(string configJson);
        string restGetGalvelioRoomLiveUrl();

        //PlayRing
        void StartPlayRing(string wavfile, int loopTimes);
        void StopPlayRing();

        //dbDataManager
        void setServerAddress(string address);
        void setCustomerKey(string customerKey);
        string dbGetServerAddress();
        void dbUpdateServerAddress(string address);
        DBGalvelioRoomConfig dbGetGalvelioRoomConfig();
        void dbUpdateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false);
        void dbClearCameraPreset();
        /// <summary>
        /// index defaults to -1 when a caller omits it, and that value comes from this declaration
        /// at the call site.
        /// </summary>
        void dbDelCameraPreSet(string location, int index = -1);
        void dbUpdateCameraPreset(string location, int index, DBCameraPresetInfo config);
        /// <summary>
        /// The outer string key and inner int key have the same types as the location and index
        /// parameters of dbUpdateCameraPreset and dbDelCameraPreSet; dbGetCameraAutoSwitchDict
        /// below pairs location and micChannel the same way.
        /// </summary>
        Dictionary<string, Dictionary<int, DBCameraPresetInfo>> dbGetCameraPresetDict();
        void dbClearAllCameraSetting();
        void dbDelCameraSetting(string KeyId);
        void dbUpdateCameraSetting(DBCameraParamSettingInfo config);
        List<DBCameraParamSettingInfo> dbGetAllCameraSetting();
        void dbClearCameraAutoSwitchConfig();
        void dbDelCameraAutoSwitch(string location, int micChannel);
        void dbUpdateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info);
        Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> dbGetCameraAutoSwitchDict();
        /// <summary>
        /// Like dbGetLoginUser, dbGetScheduleInfoList and dbGetCallRecordInfoList, this returns
        /// void, so the call gives no list back to its caller, whereas dbGetAllCameraSetting and
        /// dbGetEntContactInfo return their data.
        /// </summary>
        void dbGetLoginUserList();
        void dbUpdateLoginUser(DBLoginUserInfo userInfo);
        void dbDeleteLoginUser(string userID);
        void dbClearAllLoginUser();
        void dbGetLoginUser(string userID);
        /// <summary>
        /// Returns a bool for one schedule id, unlike dbGetScheduleInfoList, which returns nothing.
        /// </summary>
        bool dbHasScheduleById(string id);
        void dbGetScheduleInfoList(string yearWeek);
        void dbUpdateScheduleInfo(DBScheduleInfo info);
        void dbDeleteScheduleInfo(string id);
        void dbGetCallRecordInfoList(string userID);
        void dbUpdateCallRecordInfo(DBCallRecordInfo callInfo);
        void dbDeleteCallRecordInfo(string recordID);
        void dbClearCallRecordInfoByUser(string userID);
        /// <summary>
        /// waitDone defaults to false, matching dbUpdateGalvelioRoomConfig.
        /// </summary>
        void dbClearAllCallRecordInfo(bool waitDone = false);
        void dbUpdateAppSettings(DBAppSettingsInfo appSettingsInfo);
        void dbUpdateContactsVersion(EnterpriseContactVersion info);
        DBAppSettingsInfo dbGetAppSettings(string userID);
        void dbUpdateEntContactInfo(DBEnterpriseContactInfo info);
        /// <summary>
        /// List form of dbUpdateEntContactInfo; dbDeleteEntContactInfoWithIds below is the matching
        /// list form of the single-id delete.
        /// </summary>
        void dbUpdateEntContactInfoWitchList(List<DBEnterpriseContactInfo> contactList);
        List<DBEnterpriseContactInfo> dbGetEntContactInfo(string deviceType);
        /// <summary>
        /// Takes several device types at once and returns a dictionary of lists keyed by string,
        /// where dbGetEntContactInfo takes one type and returns a single list.
        /// </summary>
        Dictionary<string, List<DBEnterpriseContactInfo>> dbGetEntContactInfoWithTypes(string[] deviceTypes);
        void dbDeleteEntContactInfo(string Id);
        void dbDeleteEntContactInfoWithIds(List<string> Ids);
        void dbClearEntContactInfo();
        /// <summary>
        /// Reads back a string although dbUpdateCustomerConfig writes a DBCustomerInfo object, so
        /// the read and write sides use different types.
        /// </summary>
        string dbGetCustomerConfig();
        void dbUpdateCustomerConfig(DBCustomerInfo info);
        string dbGetProxyInfo();
        void dbUpdateProxyInfo(string proxyInfo);
        List<string> dbGetEntGroupConInfo(string groupId);
        void dbUpdateEntGroupConInfo(string groupId, List<string> userIds);
        void dbDeleteEntGroupConInfo(string groupId, List<string> userIds);
        void dbClearAllEntGroupConInfo();

        //Video
        FrameworkElement getVideoElement(string videoSourceId);
        FrameworkElement getVideoElement4Camera(VideoCaptureOrdinalManaged ordinal);
        FrameworkElement getVideoElement4MediaFile();
        /// <summary>
        /// The ref parameters let the implementation write the range back into the caller's
        /// variables, and C# requires each to be assigned before the call, e.g. int min = 0, max =
        /// 0, step = 0, def = 0; bool auto = false; the GetValue and VideoProcAmp variants follow
        /// the same pattern.
        /// </summary>
        bool cameraControl_GetRange(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, ref int minVal, ref int maxVal, ref int step, ref int defaultVal, ref bool supportAuto);
        bool cameraControl_GetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, ref int val, ref bool isAuto);
        /// <summary>
        /// val and isAuto are passed by value, so nothing flows back to the caller except the bool
        /// result.
        /// </summary>
        bool cameraControl_SetValue(VideoCaptureOrdinalManaged ordinal, CameraControlProperty camCtrlProperty, int val, bool isAuto);
        bool cameraVideoProcAmp_GetRange(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, ref int minVal, ref int maxVal, ref int step, ref int defaultVal, ref bool supportAuto);
        bool cameraVideoProcAmp_GetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, ref int val, ref bool isAuto);
        bool cameraVideoProcAmp_SetValue(VideoCaptureOrdinalManaged ordinal, VideoProcAmpProperty procAmpProperty, int val, bool isAuto);
        void EnableMicStatusEstimate(bool enable);
        /// <summary>
        /// partId is UInt32, unlike the int ids used elsewhere, so an int needs an explicit cast,
        /// and a negative int wraps under an unchecked cast, e.g. (uint)(-1) is 4294967295.
        /// </summary>
        void setLayoutForceTarget(UInt32 partId);
        void requestRoster(int startIndex, int length);
        void subscribeRoster(List<string> devices);
        void toggleCustomLayout(bool enabled, bool needRoster);
        void customLayout(CustomLayoutInfoManaged layoutInfo);     
        void shutdown();
        void SetVideoMute(int callIndex, bool bMute);
        void StartCamera(VideoCaptureOrdinalManaged ordinal);
        void StopCamera(VideoCaptureOrdinalManaged ordinal);
        void SetLocalPreviewFlipping(VideoCaptureOrdinalManaged ordinal, bool flipping);
        void SelectVideoInput(VideoStreamTypeManaged streamType, VideoCaptureOrdinalManaged videoInput);
        void SetXYLinkVGA_DVIFormat(VideoCaptureOrdinalManaged videoInput, XYLinkVGAFormatManaged fmt);
        void ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged ordinal, bool bShowMuteIcon);
        /// <summary>
        /// The endpoint scaler is a float, while SetSpeakerVolume and GetSpeakerVolume use an int,
        /// so the two volume controls take values in different forms.
        /// </summary>
        float GetSpeakerEndpointVolumeScaler();
        void SetSpeakerEndpointVolumeScaler(float level);
        void SetSpeakerVolume(int volume);
        void SetSpeakerMute(bool bMute);
        /// <summary>
        /// Mic mute is set per callIndex, while SetSpeakerMute takes no call index.
        /// </summary>
        void SetMicMute(int callIndex, bool bMute);
        int GetSpeakerVolume();

        //AEDumper
        void enableAEDumper(string path, uint capacityInMB);
        void disableAEDumper();
        void markAEDumper();

        /// <summary>
        /// System.Drawing.Rectangle is written out in full because the System.Windows.Shapes using
        /// brings a WPF Rectangle class into scope, and a bare Rectangle would bind to that shape
        /// type instead.
        /// </summary>
        void setSeleteScreenRect(System.Drawing.Rectangle rect);

        MediaDevInfoManaged[] GetMediaDevList(MediaDevTypeManaged t);
        void ChooseMediaDev(ChooseDevParamManaged chooseDevParams);
        DisplayDevInfoManaged[] GetDisplayDevList();
        /// <summary>
        /// recvBuffSize defaults to 1024 when omitted, and that value comes from this declaration
        /// at the call site.
        /// </summary>
        void setWebProxy(string host, int port, int recvBuffSize = 1024);
        void setMediaProxy(string host, int port);
        void setAppVideoParam(AppVideoParam param);
        
        //whiteboard
        void startDrawing(string color, int width, List<System.Windows.Point> pointList);
        void continueDrawing(List<System.Windows.Point> pointList, bool isComplete);
        void clearWhiteboard();

        //logMgr
        void accessServerConnect();
        void accessServerDisconnect();
        void logMgrUpdateLogServer();

        /// <summary>
        /// 用于App上层输入 音频视频 数据
        /// </summary>
        void EnabelExternalMediaInput(bool externalPeopleVideo, bool externalPeopleAudio, bool externalContentVideo, bool externalContentAudio);

        /// <summary>
        /// Each input method returns a bool to its caller; the four flags of
        /// EnabelExternalMediaInput are separate parameters, so any mix of people or content video
        /// and audio can be requested.
        /// </summary>
        bool InputExternalVideoData(ExternalVideoData videoData);
        bool InputExternalAudioData(ExternalAudioData audioData);
    }
}
