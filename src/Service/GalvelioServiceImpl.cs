/*
 * Acts as the single service object behind the UI. It ties a local database, a REST client,
 * several server-side managers, the WinXYSDK call engine and the NativeMedia capture and render
 * layer into one interface. The constructor builds the managers, which all share one RestAPI and
 * one observer, then configures the SDK and starts NativeMedia with the render pool wired into the
 * SDK layout. Public methods mostly forward to one of these components. SDK and NativeMedia
 * callbacks come back through this same object and are mostly relayed to the UI observer, though
 * some also start or stop native capture, send signalling through AccessMgr or report to REST.
 * Call index, whiteboard ownership and device type are the shared state, and the constructor must
 * finish before any call, while shutdown tears everything down in a fixed order.
 */
using VellaLix.Module.RestAPI;
using VellaLix.Module.ContentMgr;
using VellaLix.Module.WebSocket;
using VellaLix.Module.Log;
using VellaLix.Module.DataCenter;
using VellaLix.Module.ContentRecv;
using VellaLix.Utils.Common;
using System;
using System.Drawing;
using WinXYSDK;
using System.Collections.Generic; 
using VellaLix.Service.Types;
using VellaLix.Utils;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace VellaLix.Service
{
    /// <summary>
    /// Passes itself to the WinXYSDK constructor and to NativeMedia.Startup as their callback sink,
    /// so one instance serves as both the command surface for the UI and the receiver of every
    /// engine and device event.
    /// </summary>
    internal class GalvelioServiceImpl : IGalvelioService, IWinXYSDKCallbacks, INativeMediaCallbacks
    {
        /// <summary>
        /// The logger is keyed by the short class name, not the namespace-qualified one.
        /// </summary>
        private static log4net.ILog mLogger = log4net.LogManager.GetLogger(typeof(GalvelioServiceImpl).Name);
        private RestAPI mRestAPI = null;
        private ContentMgr mContentMgr = null;
        private AccessMgr mAccessMgr = null;
        /// <summary>
        /// Every call, layout, audio-feature, recording and provisioning operation goes to this
        /// engine. It is built once in the constructor with this object as its callback target.
        /// </summary>
        private WinXYSDK.WinXYSDK mXYSDK = null;
        private LogUploader mLogMgr = null;
        private ContentReceiver mContentReceiver = null;
        /// <summary>
        /// Taken from NativeMedia.GetInstance rather than constructed, so this field refers to the
        /// shared media layer that the SDK callbacks below drive.
        /// </summary>
        private NativeMedia mNativeMedia = null;
        /// <summary>
        /// Holds a FakeDatabase for APPSDK devices and a DatabaseMgr otherwise. All db* methods
        /// call it the same way regardless of which one it is.
        /// </summary>
        private IDatabaseMgr mDbMgr = null;
        private IGalvelioServiceObserver mUIObserver = null;
        private WhiteboardMgr mWhiteboardMgr = null;
        /// <summary>
        /// Set true only by startWhiteboard and reset by stopWhiteboard. It is handed to
        /// WhiteboardMgr on every whiteboard state change so the manager can tell a locally started
        /// session from a remote one.
        /// </summary>
        private bool mWhiteboardOpenBySelf = false;
        private WinDeviceType mWinDeviceType = WinDeviceType.PC_CLIENT;
        /// <summary>
        /// Holds "BRUCE" for BRUCE devices and "DESK" for every other type. It is sent with each
        /// outgoing call and compared by string in GetDisplayDevList and setDeviceConfig to pick
        /// BRUCE-only behaviour.
        /// </summary>
        private String mLocalCallUrlType = "";
        /// <summary>
        /// Stays at -1 until the first outgoing call is generated or an incoming call reaches the
        /// CALLED state. Each later call overwrites it, so it tracks only the most recent call.
        /// </summary>
        private int mCallIndex = -1;
        /// <summary>
        /// Order matters here: the production flag is set first, the database is built before
        /// RestAPI, RestAPI is built before every manager that takes it, and LogUploader is built
        /// before AccessMgr, which receives it. The SDK and NativeMedia are configured only after
        /// all of these exist.
        /// </summary>
        public GalvelioServiceImpl(IGalvelioServiceObserver galvelioObServer, String appDataPath, bool bDevEnv, WinDeviceType winClientType)
        {
            GlobalDefs.IsProductionEnv = !bDevEnv;
            mWinDeviceType = winClientType;
            mLocalCallUrlType = (winClientType == WinDeviceType.BRUCE) ? "BRUCE" : "DESK";
            mUIObserver = galvelioObServer;
            if (WinDeviceType.APPSDK == winClientType)
            {
                mDbMgr = new FakeDatabase();
            }
            else
            {
                mDbMgr = new DatabaseMgr(mUIObserver, appDataPath);
            }
            mRestAPI = new RestAPI(mUIObserver, mDbMgr, winClientType);
            mLogMgr = new LogUploader(mRestAPI, mUIObserver, appDataPath, winClientType);
            mContentMgr = new ContentMgr(mRestAPI, mUIObserver);
            mContentReceiver = new ContentReceiver(mRestAPI, mUIObserver);
            mWhiteboardMgr = new WhiteboardMgr(mRestAPI, mUIObserver, winClientType);
            mAccessMgr = new AccessMgr(mRestAPI, mLogMgr, mDbMgr, mUIObserver, winClientType);

            // Collects the identity and folder settings the engine reads at creation. Logs,
            // recordings and the SDK folder all point at the working directory.
            WinXYSDK.WinXYSDKParamManaged wxParam = new WinXYSDK.WinXYSDKParamManaged();
            wxParam.logpath = ".";
            wxParam.logLevel = (int)WinXYSDK.LogLevelManaged.LOGLEVEL_INFO;
            // sysType is a bit-OR of platform flags. BRUCE gets MAC|NEMOROOM|BRUCE, APPSDK gets
            // NEMOROOM|PC, and PC_CLIENT and any other type fall to MAC|PC.
            switch (winClientType)
            {
                case WinDeviceType.BRUCE:
                    wxParam.sysType = (int)(SystemTypeManaged.SYSTEM_TYPE_MAC | SystemTypeManaged.SYSTEM_TYPE_NEMOROOM | SystemTypeManaged.SYSTEM_TYPE_BRUCE);
                    break;
                case WinDeviceType.APPSDK:
                    wxParam.sysType = (int)(SystemTypeManaged.SYSTEM_TYPE_NEMOROOM | SystemTypeManaged.SYSTEM_TYPE_PC);
                    break;
                default:
                    wxParam.sysType = (int)(SystemTypeManaged.SYSTEM_TYPE_MAC | SystemTypeManaged.SYSTEM_TYPE_PC);
                    break;
            }
            wxParam.galvelioMachineType = "PC";
            wxParam.deviceModel = "PC";
            wxParam.osVersion = Environment.OSVersion.VersionString;
            wxParam.swVersion = "1";
            wxParam.hwVersion = "PC";
            wxParam.mpDebugFodler = "";

            if (!GlobalDefs.IsProductionEnv)
            {
                // 把UDP包数据重新保存到本地，方便调试
                wxParam.mpDebugFodler = appDataPath;
            }
            // With the mask at zero, nothing is selected for debug capture, even when a debug
            // folder is set just above.
            wxParam.mpDebugMask = 0;
            wxParam.recordingStorageFolder = ".";
            wxParam.sdkFolder = ".";

            // SDK log output is routed through SdkLog.log. Content support is then switched off,
            // audio loopback is allowed and dual stream is enabled before any call can start.
            mXYSDK = new WinXYSDK.WinXYSDK(wxParam, this, new WinXYSDK.LoggerDelegate(SdkLog.log));
            mXYSDK.setContentSupport(false);
            mXYSDK.setAudioLpbSupported(true);
            mXYSDK.setDualStreamSupport(true);
            if (winClientType == WinDeviceType.BRUCE)
            {
                // Only BRUCE devices get an audio-engine logging folder, and it is a fixed drive
                // path.
                mXYSDK.setAELoggingFolder("d:\\");
            }
            // This must come after mWinDeviceType and mXYSDK are assigned, because
            // setAudioFeatures reads both. It starts with the new ALI AEC disabled, and
            // setDeviceConfig later reapplies it from server config.
            setAudioFeatures(false);

            mNativeMedia = WinXYSDK.NativeMedia.GetInstance();
            // The result is used twice: it is passed to Startup, and further down it decides
            // whether the SDK is switched to the Intel hardware codec.
            bool supportIMSDK = mNativeMedia.IsIntelMediaSDKAvailable();
            // This height goes to Startup as its third argument. It is 13 by default and 18 on
            // BRUCE.
            int windowHeight = 13;
            if (winClientType == WinDeviceType.BRUCE)
            {
                windowHeight = 18;
            }

            IconDataManaged muteIcon = null;
            // Only the PC client draws a mute icon on the video. GetBitmapDataById fills width and
            // height through the refs and returns an unmanaged buffer in data.
            if (winClientType == WinDeviceType.PC_CLIENT)
            {
                muteIcon = new IconDataManaged();
                muteIcon.data = ResourceHelper.GetBitmapDataById(ref muteIcon.width, ref muteIcon.height, "imgMicMuteOnVideo");
            }
            mNativeMedia.Startup(this, true, windowHeight, supportIMSDK, muteIcon);
            // muteIcon is set only for PC_CLIENT, and GetBitmapDataById may leave data as
            // IntPtr.Zero, so both are checked before freeing.
            if (muteIcon != null && muteIcon.data != IntPtr.Zero)
            {
                // The icon buffer is released as soon as Startup returns, so NativeMedia must not
                // read muteIcon.data after this point.
                Marshal.FreeHGlobal(muteIcon.data);
            }
            if (winClientType == WinDeviceType.PC_CLIENT)
            {
                try
                {
                    // FindResource throws when the key is missing or no WPF Application is
                    // running. Both cases fall into the catch, which only logs, so construction
                    // goes on without a preview label. A non-string resource gives null through
                    // the as cast.
                    string localPreview = System.Windows.Application.Current.FindResource("localPreviewLable") as string;
                    mNativeMedia.SetLocalPreviewLabel(WinXYSDK.VideoCaptureOrdinalManaged.VIDEO_CAPTURE_ORDINAL_PEOPLE, localPreview);
                }
                catch (Exception ex)
                {
                    mLogger.Error(ex.StackTrace);
                }
            }

            // set renderer
            WinXYSDK.LayoutModeManaged mode = WinXYSDK.LayoutModeManaged.LayoutMode_5e4v;
            // Each native render surface handle becomes one layout slot, so the SDK layout has
            // exactly as many views as the pool. An empty pool gives an empty layout array.
            IntPtr[] renderPool = mNativeMedia.GetRenderPool();
            UILayoutResourceManaged[] layoutInfos = new WinXYSDK.UILayoutResourceManaged[renderPool.Length];
            for (int i = 0; i < renderPool.Length; i++)
            {
                WinXYSDK.UILayoutResourceManaged view = new WinXYSDK.UILayoutResourceManaged();
                view.viewId = renderPool[i];
                layoutInfos[i] = view;
            }
            // Uses the 5e4v layout mode together with every view collected from the render pool.
            mXYSDK.setLayoutConfig(mode, layoutInfos);

            // set vaProcessor pool
            IntPtr[] vaProcessorPool = mNativeMedia.GetVAProcessorPool();
            // A null pool leaves the SDK's encoder processor setting untouched.
            if (vaProcessorPool != null)
            {
                mXYSDK.setVAProcessor4Encoder(vaProcessorPool);
            }

            if (supportIMSDK)
            {
                mXYSDK.setHWCodecFramework(HWCodecFrameworkManaged.HW_CODEC_FRAMEWORK_INTEL);
            }
        }

        ~GalvelioServiceImpl()
        {
        }

        /// <summary>
        /// Builds the audio feature mask as a bitwise OR of three parts. The base is 94 on BRUCE
        /// and 222 elsewhere; 222 is 94 with bit 128 added. One AEC variant flag follows (ALI when
        /// enabled, TRITECH otherwise), and 512 is always included. For example, non-BRUCE with
        /// enable=false gives 222 | TRITECH | 512. The constructor and setDeviceConfig both call
        /// this.
        /// </summary>
        public void setAudioFeatures(bool enableAEStreamAliNew)
        {
            uint newFeatures = 0;
            if (mWinDeviceType == WinDeviceType.BRUCE)
            {
                newFeatures = 94 | (enableAEStreamAliNew ? (uint)AudioFeatureTypeManaged.AUDIO_NEW_AEC_ALI : (uint)AudioFeatureTypeManaged.AUDIO_NEW_AEC_TRITECH) | 512; //納入bitrate控制, NS, AEC, AGC, VAD, CVO    
            }
            else
            {
                newFeatures = 222 | (enableAEStreamAliNew ? (uint)AudioFeatureTypeManaged.AUDIO_NEW_AEC_ALI : (uint)AudioFeatureTypeManaged.AUDIO_NEW_AEC_TRITECH) | 512; //納入bitrate控制, NS, AEC, AGC, VAD, CVO, AEC REVERB    
            }
            // The leading 1 is the mask argument that EnabelExternalMediaInput sets to 0 when
            // external audio is used. Calling this method afterwards therefore puts it back to 1.
            mXYSDK.setAudioFeatures(1, newFeatures, 0);
        }

        /// <summary>
        /// Switches mic-array processing between NONE and BEST_MIC, always with param -1. Only
        /// setDeviceConfig calls it, and never on BRUCE.
        /// </summary>
        private void enableBestMicSelect(bool isEnable)
        {
            mLogger.Info("---UI--- isEnable: " + isEnable.ToString());
            WinXYSDK.MicArrayProcessManaged mode = WinXYSDK.MicArrayProcessManaged.NONE;
            int param = -1;
            if (isEnable)
            {
                mode = WinXYSDK.MicArrayProcessManaged.BEST_MIC;
            }
            mXYSDK.setMicArrayProcess(mode, param);
        }
        #region eMeeting I/F
        /// <summary>
        /// Unlike enableBestMicSelect, this lets the UI choose any processing mode and parameter
        /// directly.
        /// </summary>
        public void setMicArrayProcess(MicArrayProcessManaged processingMode, int param)
        {
            mXYSDK.setMicArrayProcess(processingMode, param);
        } 
        /// <summary>
        /// The range, step, default and auto-support values come back through the refs. The bool
        /// result is NativeMedia's own, so callers should read the refs only when it is true.
        /// </summary>
        public bool cameraControl_GetRange(VideoCaptureOrdinalManaged ordinal, WinXYSDK.CameraControlProperty camCtrlProperty, ref int minVal, ref int maxVal, ref int step, ref int defaultVal, ref bool supportAuto)
        {
            return mNativeMedia.CameraControl_GetRange(ordinal, camCtrlProperty, ref minVal, ref maxVal, ref step, ref defaultVal, ref supportAuto);
        }
        public bool cameraControl_GetValue(VideoCaptureOrdinalManaged ordinal, WinXYSDK.CameraControlProperty camCtrlProperty, ref int val, ref bool isAuto)
        {
            return mNativeMedia.CameraControl_GetValue(ordinal, camCtrlProperty, ref val, ref isAuto);
        }
        public bool cameraControl_SetValue(VideoCaptureOrdinalManaged ordinal, WinXYSDK.CameraControlProperty camCtrlProperty, int val, bool isAuto)
        {
            return mNativeMedia.CameraControl_SetValue(ordinal, camCtrlProperty, val, isAuto);
        }

        /// <summary>
        /// Same contract as the camera-control trio above, but for image properties of the capture
        /// device.
        /// </summary>
        public bool cameraVideoProcAmp_GetRange(VideoCaptureOrdinalManaged ordinal, WinXYSDK.VideoProcAmpProperty procAmpProperty, ref int minVal, ref int maxVal, ref int step, ref int defaultVal, ref bool supportAuto)
        {
            return mNativeMedia.CameraVideoProcAmp_GetRange(ordinal, procAmpProperty, ref minVal, ref maxVal, ref step, ref defaultVal, ref supportAuto);
        }
        public bool cameraVideoProcAmp_GetValue(VideoCaptureOrdinalManaged ordinal, WinXYSDK.VideoProcAmpProperty procAmpProperty, ref int val, ref bool isAuto)
        {
            return mNativeMedia.CameraVideoProcAmp_GetValue(ordinal, procAmpProperty, ref val, ref isAuto);
        }
        public bool cameraVideoProcAmp_SetValue(VideoCaptureOrdinalManaged ordinal, WinXYSDK.VideoProcAmpProperty procAmpProperty, int val, bool isAuto)
        {
            return mNativeMedia.CameraVideoProcAmp_SetValue(ordinal, procAmpProperty, val, isAuto);
        }

        /// <summary>
        /// Audio-engine dump control: enable starts dumping into path with a size cap in MB, mark
        /// tags the current point, and disable stops it. The uploaded result goes through
        /// restUploadAudioEnhancement.
        /// </summary>
        public void enableAEDumper(string path, uint capacityInMB)
        {
            mXYSDK.enableAEDumper(path, capacityInMB);
        }
        public void disableAEDumper()
        {
            mXYSDK.disableAEDumper();
        }
        public void markAEDumper()
        {
            mXYSDK.markAEDumper();
        }
        /// <summary>
        /// Mutes or unmutes outgoing video for the given call. Unlike SetMicMute, it leaves the
        /// preview mute icon alone.
        /// </summary>
        public void SetVideoMute(int callIndex, bool bMute)
        {
            mLogger.Info("---UI--- SetVideoMute bMute is : " + bMute.ToString());
            mXYSDK.mute(callIndex, MediaMuteTypeManaged.TYPE_MUTE_VIDEO, bMute);
        }
        public void StartCamera(WinXYSDK.VideoCaptureOrdinalManaged ordinal)
        {
            mNativeMedia.StartCamera(ordinal);
        }
        public void StopCamera(WinXYSDK.VideoCaptureOrdinalManaged ordinal)
        {
            mNativeMedia.StopCamera(ordinal);
        }
        public void SetLocalPreviewFlipping(WinXYSDK.VideoCaptureOrdinalManaged ordinal, bool flipping)
        {
            mNativeMedia.SetLocalPreviewFlipping(ordinal, flipping);
        }
        public void SelectVideoInput(WinXYSDK.VideoStreamTypeManaged streamType, WinXYSDK.VideoCaptureOrdinalManaged videoInput)
        {
            mNativeMedia.SelectVideoInput(streamType, videoInput);
        }
        public void SetXYLinkVGA_DVIFormat(WinXYSDK.VideoCaptureOrdinalManaged videoInput, WinXYSDK.XYLinkVGAFormatManaged fmt)
        {
            mNativeMedia.SetXYLinkVGA_DVIFormat(videoInput, fmt);
        }
        public void SetSpeakerVolume(int volume)
        {
            mLogger.Debug("---UI--- SetSpeakerVolume value is : " + volume);
            mNativeMedia.SetSpeakerVolume(volume);
        }
        public void SetSpeakerMute(bool bMute)
        {
            mNativeMedia.SetSpeakerMute(bMute);
        }
        /// <summary>
        /// Mutes audio for the call and then mirrors the state onto the people-camera preview. The
        /// preview icon therefore follows the microphone even for calls other than the current one.
        /// </summary>
        public void SetMicMute(int callIndex, bool bMute)
        {
            mLogger.Debug("---UI--- SetMicMute mute is : " + bMute);
            mXYSDK.mute(callIndex, MediaMuteTypeManaged.TYPE_MUTE_AUDIO, bMute);

            ShowLocalPreviewMuteIcon(VideoCaptureOrdinalManaged.VIDEO_CAPTURE_ORDINAL_PEOPLE, bMute);
        }
        public void ShowLocalPreviewMuteIcon(WinXYSDK.VideoCaptureOrdinalManaged ordinal, bool bShowMuteIcon)
        {
            mNativeMedia.ShowLocalPreviewMuteIcon(ordinal, bShowMuteIcon);
        }

        public void SetAudioSpeakerPosition(String position)
        {
            mLogger.Debug("---UI--- SetAudioSpeakerPosition position is : " + position);
            mNativeMedia.SetAudioSpeakerPosition(position);
        }

        /// <summary>
        /// The scaler is the endpoint's float level, a separate value from the integer volume that
        /// SetSpeakerVolume and GetSpeakerVolume work with.
        /// </summary>
        public float GetSpeakerEndpointVolumeScaler()
        {
            return mNativeMedia.GetSpeakerEndpointVolumeScaler();
        }

        public void SetSpeakerEndpointVolumeScaler(float level)
        {
            mNativeMedia.SetSpeakerEndpointVolumeScaler(level);
        }

        public int GetSpeakerVolume()
        {
            return mNativeMedia.GetSpeakerVolume();
        }

        public MediaDevInfoManaged[] GetMediaDevList(MediaDevTypeManaged t)
        {
            return mNativeMedia.GetDevList(t);
        }
        /// <summary>
        /// Besides returning the list, on BRUCE this also tells the SDK how many screens to use,
        /// capped at 2. Three displays send 2, one sends 1, none sends 0. A null list skips the SDK
        /// update and is returned as null.
        /// </summary>
        public DisplayDevInfoManaged[] GetDisplayDevList()
        {
            DisplayDevInfoManaged[] displayDevInfos = mNativeMedia.GetDisplayDevList();
            if (mLocalCallUrlType == "BRUCE" && displayDevInfos != null)
            {
                ScreenCountCofig screenCountCofig = new ScreenCountCofig();
                screenCountCofig.screenNum = displayDevInfos.Length > 2 ? 2 : displayDevInfos.Length;
                string configJson = JsonUtil.toJson(screenCountCofig);
                mLogger.Info("GetDisplayDevList: " + displayDevInfos.Length + ", screenCountJson: " + configJson);
                mXYSDK.setConfig(configJson);
            }
            return displayDevInfos;
        }
        public void ChooseMediaDev(WinXYSDK.ChooseDevParamManaged chooseDevParams)
        {
            mLogger.Debug("---UI--- chooseDevParams devType: " + chooseDevParams.devType + ", symbolicLink: " + chooseDevParams.symbolicLink);
            mNativeMedia.ChooseDev(chooseDevParams);
        }
        /// <summary>
        /// These return WPF elements hosted by NativeMedia for a remote source id, a local camera
        /// or media-file playback, for the UI to place in its visual tree.
        /// </summary>
        public System.Windows.FrameworkElement getVideoElement(String videoSourceId)
        {
            return mNativeMedia.GetVideoElement(videoSourceId);
        }
        public System.Windows.FrameworkElement getVideoElement4Camera(WinXYSDK.VideoCaptureOrdinalManaged ordinal)
        {
            return mNativeMedia.GetVideoElement4Camera(ordinal);
        }
        public System.Windows.FrameworkElement getVideoElement4MediaFile()
        {
            return mNativeMedia.GetVideoElement4MediaFile();
        }
        public void EnableMicStatusEstimate(bool enable)
        {
            mNativeMedia.EnableMicStatusEstimate(enable);
        }
        /// <summary>
        /// The layout calls below only reach the SDK. Video stream updates come back later through
        /// onVideoStreamChanged and onRosterChanged.
        /// </summary>
        public void setLayoutForceTarget(uint partId)
        {
            mXYSDK.setLayoutForceTarget(partId);
        }
        public void toggleCustomLayout(bool enabled, bool needRoster)
        {
            mXYSDK.toggleCustomLayout(enabled, needRoster);
        }
        public void customLayout(CustomLayoutInfoManaged layoutInfo)
        {
            mXYSDK.customLayout(layoutInfo);
        }
        public void requestRoster(int startIndex, int length)
        {
            mXYSDK.requestRoster(startIndex, length);
        }
        public void subscribeRoster(List<string> devices)
        {
            // The list is copied into an array for the SDK, so a null list throws here before the
            // SDK is reached.
            mXYSDK.subscribeRoster(devices.ToArray());
        }
        public void getStatistics(WinXYSDK.XYSDKStatisticsManaged sta)
        {
            mXYSDK.getStatistics(sta);
        }
        /// <summary>
        /// Returns null when the SDK reports a null or empty JSON string. Otherwise the result is
        /// whatever JsonUtil deserialises into StatisticsInfo.
        /// </summary>
        public StatisticsInfo getStatisticsInfo()
        {
            StatisticsInfo statisticsInfo = null;
            string sJson = mXYSDK.getStatisticsInfo();
            if(sJson != null && sJson.Length > 0)
            {
                statisticsInfo = (StatisticsInfo) JsonUtil.toObject(sJson, typeof(StatisticsInfo));
            }
            return statisticsInfo;
        }
        public void saveDump()
        {
            mXYSDK.saveDump();
        }
        /// <summary>
        /// Content sending maps onto the SDK's picture sharing, and its state comes back through
        /// onPictureSharingStateChanged.
        /// </summary>
        public void startSendContent(int callIndex, int clientId, int contentType)
        {
            mXYSDK.startPictureSharing(callIndex, clientId, contentType);
        }
        public void stopSendContent(int callIndex, int clientId)
        {
            mXYSDK.stopPictureSharing(callIndex, clientId);
        }

        public void restAnonymousLogin(string displayName)
        {
            mRestAPI.anonymousLogin(displayName);
        }

        public void restAnonymousCallInfo(string shareCode)
        {
            mRestAPI.anonymousCallInfo(shareCode);
        }

        /// <summary>
        /// The access connection is torn down before the REST logout. restLogout below does it the
        /// other way round.
        /// </summary>
        public void restAnonymousLogout()
        {
            // break websocket
            mAccessMgr.disconnect();

            // Logs the anonymous session out through REST after the access connection has been
            // dropped.
            mRestAPI.anonymousLogout();
        }        
        public void restLogin(string user, string password)
        {
            mRestAPI.Login(user, password);
        }
        
        public void restGalvelioRoomlogin(string sn, string model)
        {
            mRestAPI.GalvelioRoomlogin(sn, model);
        }

        public void restGalvelioRoomTouchlogin(String machineCode)
        {
            mRestAPI.GalvelioRoomTouchlogin(machineCode);
        }

        public void restGalvelioRoomTouchLicenseActive(string machineCode, string activationCode)
        {
            mRestAPI.GalvelioRoomTouchLicenseActive(machineCode, activationCode);
        }

        public void restGalvelioRoomlogout(string sn)
        {
        }

        /// <summary>
        /// Logs out through REST first, then drops the access connection and the whiteboard
        /// connection. restAnonymousLogout only drops the access connection.
        /// </summary>
        public void restLogout(string user)
        {
            mRestAPI.Logout(user);
            mAccessMgr.disconnect();
            mWhiteboardMgr.disconnect();
        }

        /// <summary>
        /// The media and remote-SDK sections each store their part in RestAPI's provisioning, and a
        /// single updateConfig pushes the merged JSON if either changed. For example, an empty
        /// mediaConfig with a non-empty RemoteSDKConfig still pushes once. Audio settings follow,
        /// and audio features are always reapplied.
        /// </summary>
        public void setDeviceConfig(DeviceConfigs deviceConfigs)
        {
            // set media config
            bool needUpdateConfig = false;
            if (deviceConfigs.config.mediaConfig != System.String.Empty)
            {
                MediaConfigs mediaCfg = new MediaConfigs();
                mediaCfg = (MediaConfigs)JsonUtil.toObject(deviceConfigs.config.mediaConfig, typeof(MediaConfigs));
                // Only a parsed media config marks the provisioning as changed, so JSON that fails
                // to deserialise is skipped.
                if (mediaCfg != null)
                {
                    needUpdateConfig = true;
                    mRestAPI.setProvisionMediaConfig(mediaCfg.pvrxFrameRate, mediaCfg.pvtxFrameRate,
                                                     mediaCfg.pvrxResolution, mediaCfg.pvtxResolution,
                                                     mediaCfg.pvtxEncoderGroups);
                }
            }

            if (deviceConfigs.config.RemoteSDKConfig != System.String.Empty)
            {
                needUpdateConfig = true;
                mRestAPI.setProvisionRemoteSDKConfig(deviceConfigs.config.RemoteSDKConfig);
            }
            if (needUpdateConfig)
            {
                updateConfig();
            }

            // set audio config
            if (deviceConfigs.config.audio_spkpos != System.String.Empty)
            {
                SetAudioSpeakerPosition(deviceConfigs.config.audio_spkpos);
            }

            // BRUCE devices never receive the best-mic setting from here, while every other type
            // has it set on or off each time.
            if (mLocalCallUrlType != "BRUCE")
            {
                enableBestMicSelect(deviceConfigs.config.audio_bestmicselect);
            }
            setAudioFeatures(deviceConfigs.config.enableAEStreamAliNew);
        }

        /// <summary>
        /// Stores the name in the local provisioning and pushes it to the SDK. restSetDisplayName
        /// below calls a different RestAPI method and does not refresh the SDK config.
        /// </summary>
        public void setDisplayName(string name)
        {
            mRestAPI.setDisplayName(name);
            updateConfig();
        }

        /// <summary>
        /// Writes one of two orientation values into provisioning, 22 when enabled and 0 when
        /// disabled, and pushes the config right away.
        /// </summary>
        public void enableFecc(bool enabled)
        {
            if (enabled)
            {
                mRestAPI.setFeccOri(22);
            }
            else
            {
                mRestAPI.setFeccOri(0);
            }
            updateConfig();
        }

        /// <summary>
        /// Sends the whole provisioning JSON, not a diff. setDeviceConfig, setDisplayName,
        /// enableFecc and notifyNetworkChanged all call it after changing provisioning state.
        /// </summary>
        public void updateConfig()
        {
            mXYSDK.setConfig(mRestAPI.getProvisionConfigJson());
        }

        public void orientationChanged(int orientation)
        {
            mXYSDK.orientationChanged(orientation);
        }

        /// <summary>
        /// Asks the SDK for a new call index, records it as the current call, and starts the call
        /// tagged with the local URL type ("BRUCE" or "DESK"). hideId and associatedEntity default
        /// to empty strings.
        /// </summary>
        public void startCall(string url, WinXYSDK.CallModeManaged callMode, String append, string liveId, string hideId = "", string associatedEntity = "")
        {
            mCallIndex = mXYSDK.generateCallIndex();
            mXYSDK.startCall(mCallIndex, url, ((int)callMode), append, mLocalCallUrlType, liveId, hideId, associatedEntity);
        }

        public void acceptCall(int callIndex, string uri, int rate, int peerType, int callMode, bool isReplace, string associatedEntity = "")
        {
            mXYSDK.acceptCall(callIndex, uri, rate, peerType, callMode, isReplace, "", associatedEntity);
        }
        /// <summary>
        /// The callee list is copied to an array, and uriNumber is passed on separately as given
        /// rather than taken from the list length.
        /// </summary>
        public void addOtherCallee(int callIndex, List<string> calleeUri, int uriNumber)
        {
            mXYSDK.addOtherCallee(callIndex, calleeUri.ToArray(), uriNumber);
        }
        public void cancelAddCallee(int callIndex, List<string> calleeUri, int uriNumber)
        {
            mXYSDK.cancelAddCallee(callIndex, calleeUri.ToArray(), uriNumber);
        }
        public void hangup(int callIndex, string reason)
        {
            mXYSDK.endCall(callIndex, reason);
        }

        public void changeCallMode(int callIndex, WinXYSDK.CallModeManaged callMode)
        {
            mXYSDK.changeCallMode(callIndex, (int)callMode);
        }

        public void setForcedFocus(int callIndex, bool isFocus)
        {
            mXYSDK.setForcedFocus(callIndex, isFocus);
        }

        public void requestStartRecording(int callIndex, string remoteUri, bool isLocal)
        {
            mXYSDK.requestStartRecording(callIndex, remoteUri, isLocal);
        }
        public void requestStopRecording(int callIndex, string remoteUri)
        {
            mXYSDK.requestStopRecording(callIndex, remoteUri);
        }

        /// <summary>
        /// Signals dual stream to the SDK first and then starts local content capture for the same
        /// type. Stopping keeps the same order.
        /// </summary>
        public void dualStreamStart(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            mXYSDK.dualStreamStart(callIndex, mode, type);
            mNativeMedia.StartContent(type);
        }

        public void dualStreamStop(int callIndex, DualStreamModeManaged mode, DualStreamTypeManaged type)
        {
            mXYSDK.dualStreamStop(callIndex, mode, type);
            mNativeMedia.StopContent(type);
        }

        public void setDualStreamSupport(bool dualStreamSupport)
        {
            mXYSDK.setDualStreamSupport(dualStreamSupport);
        }

        public void dialDtmf(int callIndex, string peerUri, string content)
        {
            mXYSDK.dialDtmf(callIndex, peerUri, content);
        }

        public void startScreenCapture()
        {
            mNativeMedia.StartScreenCapture();
        }
        public void stopScreenCapture()
        {
            mNativeMedia.StopScreenCapture();
        }
        public MonitorInfoManaged[] getMonitorList()
        {
            return mNativeMedia.GetMonitorList();
        }
        public void selectMonitorToShare(string monitorName)
        {
            mNativeMedia.SelectMonitorToShare(monitorName);
        }

        /// <summary>
        /// The ownership flag is raised before asking the SDK to start, so state callbacks caused
        /// by this start see it as locally opened.
        /// </summary>
        public void startWhiteboard(int callIndex, string data)
        {
            mWhiteboardOpenBySelf = true;
            mXYSDK.whiteboardStart(callIndex, data);
        }
        /// <summary>
        /// The SDK stop comes first, then the whiteboard connection is closed, and only then is
        /// ownership cleared.
        /// </summary>
        public void stopWhiteboard(int callIndex)
        {
            mXYSDK.whiteboardStop(callIndex);
            mWhiteboardMgr.disconnect();
            mWhiteboardOpenBySelf = false;
        }

        /// <summary>
        /// The REST lookups below return nothing here; each forwards its arguments unchanged to
        /// RestAPI.
        /// </summary>
        public void restGetIncomingCallUrlInfo(string callUrl,bool isConfReplace)
        {
            mRestAPI.getIncomingCallUrlInfo(callUrl,isConfReplace);
        }
        public void restGetCallUrlInfo(string number)
        {
            mRestAPI.getCallUrlInfo(number);
        }

        public void restGetUserIdCallUrlInfo(string userId)
        {
            mRestAPI.getUserIdCallUrlInfo(userId);
        }
        public void restSDKGetCallUrlInfo(string number)
        {
            mRestAPI.sdkGetCallUrlInfo(number);
        }

        public void restValidateCalleePassword(string number, string password)
        {
            mRestAPI.validateCalleePassword(number, password);
        }

        public void restGetEnterpriseContacts()
        {
            mRestAPI.getEnterpriseContacts();
        }

        public void restSetDeviceConfig(string configJson)
        {
            mRestAPI.SetDeviceConfig(configJson);
        }

        public void restCheckRecordAuth(string conferenceNo)
        {
            mRestAPI.checkRecordAuth(conferenceNo);
        }

        public void restCheckChargeStorage(string recordingUrl)
        {
            mRestAPI.checkChargeStorage(recordingUrl);
        }

        public void restSetDisplayName(String name)
        {
            // Sends the name to the server through RestAPI.SetDisplayName without touching the SDK
            // config, unlike setDisplayName above.
            mRestAPI.SetDisplayName(name);
        }

        public void restHandsup(string conferenceNo)
        {
            mRestAPI.handsUp(conferenceNo);
        }

        public void restHandsdown(string conferenceNo)
        {
            mRestAPI.handsDown(conferenceNo);
        }

        public void restEndSpeaking(string conferenceNo)
        {
            mRestAPI.endSpeaking(conferenceNo);
        }

        public void restModifyPassword(string password, string newPassword, string phone, string verficationCode)
        {
            mRestAPI.changePassword(password, newPassword, phone, verficationCode);
        }

        public void restVerficationCode(String cellphone, bool isRegister)
        {
            mRestAPI.getVerficationCode(cellphone, isRegister);
        }

        public void restVerifyVerficationCode(String cellphone, String vertificationCode)
        {
            mRestAPI.vertifyVerficationCode(cellphone, vertificationCode);
        }

        public void restRegisterAccountCode(String cellphone, String displayName, String password, String email, string vertificationCode)
        {
            mRestAPI.registerAccount(cellphone, displayName, password, email, vertificationCode);
        }

        public void restBindEmail(String email)
        {
            mRestAPI.bindEmail(email);
        }

        public void restCheckRegisterFormat(int type, String validateStr)
        {
            mRestAPI.checkRegisterFormat(type, validateStr);
        }

        public void restModifyCloudMeeting(CloudMeetingRoom meeting)
        {
            mRestAPI.modifyCloudMeeting(meeting);
        }

        public void restCheckWssTime()
        {
            mRestAPI.checkWssTime();
        }

        /// <summary>
        /// Uploads logs with the user's comment. The false flag is passed through to LogUploader as
        /// is.
        /// </summary>
        public void restUploadLog(string comments)
        {
            mLogMgr.uploadLog(comments, false);
        }

        public void restUploadAudioEnhancement(string path, string comment)
        {
            mLogMgr.uploadAudioEnhancement(path, comment);
        }

        public void setServerAddress(string address)
        {
            mRestAPI.setServerAddress(address);
        }

        /// <summary>
        /// The key is kept in two places, inside RestAPI and in the global GlobalDefs.mCustomerKey,
        /// so both must be set through this method to stay in step.
        /// </summary>
        public void setCustomerKey(string customerKey)
        {
            mRestAPI.setCustomerKey(customerKey);
            GlobalDefs.mCustomerKey = customerKey;
        }
        public void restGetLatestVersion(string platform)
        {
            mRestAPI.getLatestVersion(platform);
        }

        public void restGetCustomConfig()
        {
            mRestAPI.getCustomConfig();
        }

        public void RestSetCallHistory2Server(CallHistory callHistory)
        {
            mRestAPI.SetCallHistory2Server(callHistory);
        }

        /// <summary>
        /// Returns the live URL synchronously from RestAPI, unlike the void REST requests above.
        /// </summary>
        public string restGetGalvelioRoomLiveUrl()
        {
            return mRestAPI.getGalvelioRoomLiveUrl();
        }

        /// <summary>
        /// The db* methods below forward to mDbMgr. On APPSDK devices that is the FakeDatabase, so
        /// writes made there are not persisted.
        /// </summary>
        public string dbGetServerAddress()
        {
            return mDbMgr.getServerAddress();
        }

        public void dbUpdateServerAddress(string address)
        {
            // The address is written with the flag false. dbUpdateProxyInfo does the same for
            // proxy info.
            mDbMgr.updateServerAddress(address, false);
        }

        public DBGalvelioRoomConfig dbGetGalvelioRoomConfig()
        {
            return mDbMgr.getGalvelioRoomConfig();
        }
        public void dbUpdateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false)
        {
            mDbMgr.updateGalvelioRoomConfig(config, waitDone);
        }

        public string dbGetCustomerConfig()
        {
            return mDbMgr.getCustomerConfig();
        }

        public void dbUpdateCustomerConfig(DBCustomerInfo info)
        {
            mDbMgr.updateCustomerConfig(info);
        }
        public void dbClearCameraPreset()
        {
            mDbMgr.clearCameraPreset();
        }
        public void dbDelCameraPreSet(string location, int index = -1)
        {
            mDbMgr.delCameraPreSet(location, index);
        }
        public void dbUpdateCameraPreset(string location, int index, DBCameraPresetInfo config)
        {
            mDbMgr.updateCameraPreset(location, index, config);
        }
        /// <summary>
        /// The preset map is keyed first by location and then by preset index, matching the
        /// location and index arguments of the update and delete methods above.
        /// </summary>
        public Dictionary<string, Dictionary<int, DBCameraPresetInfo>> dbGetCameraPresetDict()
        {
            return mDbMgr.getCameraPresetDict();
        }

        public void dbClearAllCameraSetting()
        {
            mDbMgr.clearAllCameraSetting();
        }
        public void dbDelCameraSetting(string KeyId)
        {
            mDbMgr.delCameraSetting(KeyId);
        }
        public void dbUpdateCameraSetting(DBCameraParamSettingInfo config)
        {
            mDbMgr.updateCameraSetting(config);
        }
        public List<DBCameraParamSettingInfo> dbGetAllCameraSetting()
        {
            return mDbMgr.getAllCameraSetting();
        }
        public void dbClearCameraAutoSwitchConfig()
        {
            mDbMgr.clearCameraAutoSwitchConfig();
        }
        public void dbDelCameraAutoSwitch(string location, int micChannel)
        {
            mDbMgr.delCameraAutoSwitch(location, micChannel);
        }
        public void dbUpdateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info)
        {
            mDbMgr.updateCameraAutoSwitch(location, micChannel, info);
        }
        /// <summary>
        /// Keyed by location and then by microphone channel, in line with dbUpdateCameraAutoSwitch.
        /// </summary>
        public Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> dbGetCameraAutoSwitchDict()
        {
            return mDbMgr.getCameraAutoSwitchDict();
        }

        /// <summary>
        /// This method and the other void getters below return nothing to the caller; they only
        /// trigger the database manager with the given key.
        /// </summary>
        public void dbGetLoginUserList()
        {
            mDbMgr.getLoginUserList();
        }
        public void dbUpdateLoginUser(DBLoginUserInfo userInfo)
        {
            mDbMgr.updateLoginUser(userInfo);
        }
        public void dbDeleteLoginUser(string userID)
        {
            mDbMgr.deleteLoginUser(userID);
        }
        public void dbClearAllLoginUser()
        {
            mDbMgr.clearAllLoginUser();
        }
        public void dbGetLoginUser(string userID)
        {
            mDbMgr.getLoginUser(userID);
        }

        public void dbGetScheduleInfoList(string yearWeek)
        {
            mDbMgr.getScheduleInfoList(yearWeek);
        }

        public bool dbHasScheduleById(String id)
        {
            return mDbMgr.hasScheduleById(id);
        }

        public void dbUpdateScheduleInfo(DBScheduleInfo info)
        {
            mDbMgr.updateScheduleInfo(info);
        }

        public void dbDeleteScheduleInfo(string id)
        {
            mDbMgr.deleteScheduleInfo(id);
        }
        public void dbGetCallRecordInfoList(string userID)
        {
            mDbMgr.getCallRecordInfoList(userID);
        }

        public void dbUpdateCallRecordInfo(DBCallRecordInfo callInfo)
        {
            mDbMgr.updateCallRecordInfo(callInfo);
        }

        public void dbDeleteCallRecordInfo(string recordID)
        {
            mDbMgr.deleteCallRecordInfo(recordID);
        }

        public void dbClearCallRecordInfoByUser(string userID)
        {
            mDbMgr.clearCallRecordInfoByUser(userID);
        }

        public void dbClearAllCallRecordInfo(bool waitDone = false)
        {
            mDbMgr.clearAllCallRecordInfo(waitDone);
        }

        public void dbUpdateAppSettings(DBAppSettingsInfo appSettingsInfo)
        {
            mDbMgr.updateAppSettingsInfo(appSettingsInfo);
        }

        public DBAppSettingsInfo dbGetAppSettings(String userID)
        {
            return mDbMgr.getAppSettingsInfo(userID);
        }

        public void dbUpdateContactsVersion(EnterpriseContactVersion info)
        {
            mDbMgr.updateContactsVersion(info);
        }

        public void dbUpdateEntContactInfo(DBEnterpriseContactInfo info)
        {
            mDbMgr.updateEntConInfo(info);
        }

        /// <summary>
        /// Both contact update methods reach the same overloaded updateEntConInfo, one with a
        /// single record and one with a whole list.
        /// </summary>
        public void dbUpdateEntContactInfoWitchList(List<DBEnterpriseContactInfo> contactList)
        {
            mDbMgr.updateEntConInfo(contactList);
        }

        public List<DBEnterpriseContactInfo> dbGetEntContactInfo(string deviceType)
        {
            return mDbMgr.getEntConInfo(deviceType);
        }

        public Dictionary<string, List<DBEnterpriseContactInfo>> dbGetEntContactInfoWithTypes(string[] deviceTypes)
        {
            return mDbMgr.getEntConInfo(deviceTypes);
        }

        public void dbClearEntContactInfo()
        {
            mDbMgr.clearAllEntConInfo();
        }

        public void dbDeleteEntContactInfo(string Id)
        {
            mDbMgr.deleteEntConInfo(Id);
        }

        public void dbDeleteEntContactInfoWithIds(List<string> Ids)
        {
            mDbMgr.deleteEntConInfo(Ids);
        }

        public string dbGetProxyInfo()
        {
            return mDbMgr.getProxyInfo();
        }

        public void dbUpdateProxyInfo(string proxyInfo)
        {
            mDbMgr.updateProxyInfo(proxyInfo, false);
        }

        public List<string> dbGetEntGroupConInfo(string groupId)
        {
            return mDbMgr.getEntGroupConInfo(groupId);
        }

        public void dbUpdateEntGroupConInfo(string groupId, List<string> userIds)
        {
            mDbMgr.updateEntGroupConInfo(groupId, userIds);
        }

        public void dbDeleteEntGroupConInfo(string groupId, List<string> userIds)
        {
            mDbMgr.deleteEntGroupConInfo(groupId, userIds);
        }

        public void dbClearAllEntGroupConInfo()
        {
            mDbMgr.clearAllEntGroupConInfo();
        }


        /// <summary>
        /// Stops the network and storage managers first, then the shared HttpConnector, then
        /// NativeMedia and the SDK, and the whiteboard manager last.
        /// </summary>
        public void shutdown()
        {
            mAccessMgr.shutdown();
            mContentMgr.shutdown();
            mContentReceiver.shutdown();
            mLogMgr.shutdown();
            mDbMgr.shutdown();
            HttpConnector.shutdown();

            mNativeMedia.Shutdown();
            mXYSDK.shutdown();
            mWhiteboardMgr.shutdown();
        }
        public void restSDKLogin(string extId, string username,  string password)
        {
            mRestAPI.sdkLogin(extId, username, password);
        }

        public void restSDKLogout()
        {
            mRestAPI.sdkLogout();
        }
        public void restSDKGetUser(string extId, string displayName, string extUserId)
        {
            mRestAPI.sdkGetUser(extId, displayName, extUserId);
        }
        public void restSDKGetConference(string extId, SDKConferenceRequest request)
        {
            mRestAPI.sdkGetConference(extId, request);
        }

        /// <summary>
        /// The rectangle goes to ContentMgr when it exists and always to NativeMedia, which picks
        /// the monitor containing it.
        /// </summary>
        public void setSeleteScreenRect(System.Drawing.Rectangle rect)
        {
            if(mContentMgr != null)
            {
                mContentMgr.setSeleteScreenRect(rect);
            }
            mNativeMedia.SelectMonitorByRect(rect);
        }

        public Provision restGetProvision()
        {
            return mRestAPI.getProvision();
        }

        public void farEndHardwareControl(Int32 participantId, WinXYSDK.FECCCommandMananged command, Int32 angle)
        {
            mXYSDK.farEndHardwareControl(participantId, command, angle);
        }

        /// <summary>
        /// The media-file calls form a sequence: prepare a file at a volume, then start, pause,
        /// seek, stop or adjust, then release. Progress and load status come back through
        /// onMediaFileEvent.
        /// </summary>
        public void mediaFilePrepare(string fileName, float volume)
        {
            mXYSDK.mediaFilePrepare(fileName, volume);
        }

        public void mediaFileStart()
        {
            mXYSDK.mediaFileStart();
        }

        public void mediaFilePause()
        {
            mXYSDK.mediaFilePause();
        }

        public void mediaFileStop()
        {
            mXYSDK.mediaFileStop();
        }

        public void mediaFileSeek(long postion)
        {
            mXYSDK.mediaFileSeek(postion);
        }

        public void mediaFileAdjustVolume(float volume)
        {
            mXYSDK.mediaFileAdjustVolume(volume);
        }

        public void mediaFileRelease()
        {
            mXYSDK.mediaFileRelease();
        }

        public void setMediaFileShareOnlyMode()
        {
            mXYSDK.setMediaFileShareOnlyMode();
        }

        /// <summary>
        /// A fresh info object is filled in by the SDK for the given file and returned. It is never
        /// null from this method.
        /// </summary>
        public MediaFileInfoManaged getMediaFileType(string fileName)
        {
            MediaFileInfoManaged mediaFileInfo = new MediaFileInfoManaged();
            mXYSDK.getMediaFileType(fileName, mediaFileInfo);
            return mediaFileInfo;
        }

        /// <summary>
        /// One host and port is applied to the access connection, the shared HttpConnector and the
        /// whiteboard connection. recvBufferSize, 1024 by default, only goes to the access and
        /// whiteboard managers.
        /// </summary>
        public void setWebProxy(string host, int port, int recvBufferSize = 1024)
        {
            mLogger.Info("setWebProxy host " + host + " port " + port + " recvBuffSize " + recvBufferSize);
            mAccessMgr.setWebProxy(host, port, recvBufferSize);
            //今后http 和https 合二为一,指定这一个代理地址就好
            HttpConnector.SetProxy(host, port);
            mWhiteboardMgr.setWebProxy(host, port, recvBufferSize);
        }

        /// <summary>
        /// The media proxy is stored only in RestAPI, not pushed to the SDK here.
        /// </summary>
        public void setMediaProxy(string host, int port)
        {
            mRestAPI.setMediaProxy(host, port);
        }

        public void setAppVideoParam(AppVideoParam param)
        {
            mRestAPI.setAppVideoParam(param);
        }

        /// <summary>
        /// Reconfigures audio features for external input. The mask is 1 with features 990 unless
        /// either external audio flag is set; then the mask becomes 0 and bit 128 is cleared,
        /// giving 990 &amp; ~128 = 862. The video flags affect only the NativeMedia call that
        /// follows.
        /// </summary>
        public void EnabelExternalMediaInput(bool externalPeopleVideo, bool externalPeopleAudio, bool externalContentVideo, bool externalContentAudio)
        {
            uint features = 990;
            uint externalMask = 1;
            if (externalContentAudio || externalPeopleAudio)
            {
                externalMask = 0;
                features &= ~128u;
            }
            mXYSDK.setAudioFeatures(externalMask, features, 0);

            mNativeMedia.EnabelExternalMediaInput(externalPeopleVideo, externalPeopleAudio, externalContentVideo, externalContentAudio);
        }
        /// <summary>
        /// These push caller-supplied frames into NativeMedia once EnabelExternalMediaInput has
        /// switched that input to external. The bool is NativeMedia's result.
        /// </summary>
        public bool InputExternalVideoData(ExternalVideoData videoData)
        {
            return mNativeMedia.InputExternalVideoData(videoData);
        }

        public bool InputExternalAudioData(ExternalAudioData audioData)
        {
            return mNativeMedia.InputExternalAudioData(audioData);
        }

        public void accessServerConnect()
        {
            // The push server URI is read from RestAPI at call time, so it reflects whatever the
            // latest login or provisioning stored.
            mAccessMgr.connect(mRestAPI.getPushServerUri());
        }
        public void accessServerDisconnect()
        {
            mAccessMgr.disconnect();
        }

        public void logMgrUpdateLogServer()
        {
            // Refreshes LogUploader with the log server currently held by RestAPI.
            mLogMgr.updateLogServer(mRestAPI.getLogServer());
        }

        public void notifyCallMsgReceived(String sigMsg)
        {
            // Hands incoming signalling text to the SDK. The outgoing direction is
            // onCallMsgSendRequest, which sends through AccessMgr, and together they form the
            // signalling path.
            mXYSDK.notifyCallMsgReceived(sigMsg);
        }

        /// <summary>
        /// An empty or null IP reports no network to the SDK, with an empty address, 0 as type and
        /// an empty key, and skips the config push. Otherwise provisioning is pushed first so the
        /// SDK has it before the network change.
        /// </summary>
        public void notifyNetworkChanged(String ipAddr, WinXYSDK.NetworkTypeManaged networkType, String netKey)
        {
            if(ipAddr == null || ipAddr.Length == 0)
            {
                mXYSDK.notifyNetworkChanged("", 0, "");
                return;
            }
            updateConfig();
            mXYSDK.notifyNetworkChanged(ipAddr, ((int)networkType), netKey);
        }

        public void StartPlayRing(string wavfile, int loopTimes)
        {
            mNativeMedia.StartPlayRing(wavfile, loopTimes);
        }

        public void StopPlayRing()
        {
            mNativeMedia.StopPlayRing();
        }

        public void reportVersionInfo(VellaLix.Service.Types.RegisterVersionInfo info)
        {
             // Version registration goes through the access connection, not through REST.
             mAccessMgr.register(info);
        }

        /// <summary>
        /// Drawing strokes go straight to WhiteboardMgr: startDrawing opens a line with colour and
        /// width, continueDrawing appends points until isComplete, and clearWhiteboard removes all
        /// lines.
        /// </summary>
        public void startDrawing(string color, int width, List<System.Windows.Point> pointList)
        {
            mWhiteboardMgr.startDrawing(color, width, pointList);
        }
        public void continueDrawing(List<System.Windows.Point> pointList, bool isComplete)
        {
            mWhiteboardMgr.continueDrawing(pointList, isComplete);
        }
        public void clearWhiteboard()
        {
            mWhiteboardMgr.clearAllLines();
        }

        #endregion

        #region IWinXYSDKCallbacks Members
        /// <summary>
        /// The SDK asks for a signalling message to go out, and it is sent as text over the access
        /// connection.
        /// </summary>
        public void onCallMsgSendRequest(WinXYSDK.SigMsgInfoManaged info)
        {
            mAccessMgr.sendSignalMessage(info.message);
        }

        public void onCallException(WinXYSDK.CallExceptionInfoManaged info)
        {
            mUIObserver.onCallException(info);
        }

        /// <summary>
        /// A CALLED state records the SDK's call index as current. An IDLE state with reason
        /// "SIGNAL_TIMEOUT" reconnects the access connection using a freshly read push URI. Every
        /// state, including these two, is then forwarded to the UI.
        /// </summary>
        public void onCallStateUpdated(WinXYSDK.CallStateChangedInfoManaged info)
        {
            if(info.state == CallStateManaged.CALLSTATE_CALLED )
            {
                mCallIndex = info.callIndex;
            }
            else if(info.state == CallStateManaged.CALLSTATE_IDLE && info.reason == "SIGNAL_TIMEOUT")
            {
                mAccessMgr.connect(mRestAPI.getPushServerUri());
            }
            mUIObserver.onCallStateUpdated(info);
        }

        public void onRecordingStateChanged(WinXYSDK.RecordStateChangedManaged info)
        {
            mUIObserver.onRecordingStateChanged(info);
        }

        public void onRecordingStateNotification(WinXYSDK.RecordStateNotifyManaged info)
        {
            mUIObserver.onRecordingStateNotification(info);
        }

        public void onIMNotification(WinXYSDK.IMNotificationManaged info)
        {
            mUIObserver.onIMNotification(info);
        }

        public void onCallInvitation(WinXYSDK.IncomingCallInfoManaged info)
        {
            mUIObserver.onCallInvitation(info);
        }

        public void onVideoInputException(WinXYSDK.VideoExceptionInfoManaged info)
        {
            mUIObserver.onVideoInputException(info);
        }

        public void onConfCall(WinXYSDK.IncomingCallInfoManaged info)
        {
            mUIObserver.onConfCall(info);
        }

        public void onLiveStatusNotification(int callIndex, bool isStart, string uri)
        {
            mUIObserver.onLiveStatusNotification(callIndex, isStart,uri);
        }

        public void onConfereeStateChanged(WinXYSDK.ConfereeStateInfoManaged info)
        {
            mUIObserver.onConfereeStateChanged(info);
        }

        public void onCallEventReport(WinXYSDK.CallEventReportInfoManaged info)
        {
            mUIObserver.onCallEventReport(info);
        }

        public void onCallReplace(WinXYSDK.CallReplaceInfoManaged info)
        {
            mUIObserver.onCallReplace(info);
        }

        /// <summary>
        /// The same state is given to three listeners in order: the UI, the sending side in
        /// ContentMgr and the receiving side in ContentReceiver.
        /// </summary>
        public void onPictureSharingStateChanged(WinXYSDK.ContentStateInfoManaged info)
        {
            mUIObserver.onPictureSharingStateChanged(info);
            mContentMgr.onPictureSharingStateChanged(info);
            mContentReceiver.onPictureSharingStateChanged(info);
        }

        public void onWhiteboardStateChanged(WinXYSDK.WhiteboardStateInfoManaged info)
        {
            mUIObserver.onWhiteboardStateChanged(info);
            // Passes along whether the local side opened the session, as tracked by
            // startWhiteboard and stopWhiteboard.
            mWhiteboardMgr.onWhiteboardStateChanged(info, mWhiteboardOpenBySelf);
        }

        public void onConfMgmtStateChanged(WinXYSDK.ConfMgmtInfoManaged info)
        {
            mUIObserver.onConfMgmtStateChanged(info);
        }

        /// <summary>
        /// The native capture request is registered before the UI is told. The float frame rate is
        /// truncated to an int, so 29.97 becomes 29.
        /// </summary>
        public void onVideoSourceRequested(WinXYSDK.VideoStreamRequestInfoManaged info)
        {
            mNativeMedia.AddVideoCapRequest(info.sourceId, info.isContent, info.width, info.height, (int)info.framerate);
            mUIObserver.onVideoSourceRequested(info);
        }

        /// <summary>
        /// Mirrors onVideoSourceRequested: the native capture request is removed first, then the UI
        /// is informed.
        /// </summary>
        public void onVideoSourceReleased(WinXYSDK.SourceIDInfoManaged info)
        {
            mNativeMedia.RemoveVideoCapRequest(info.sourceId, info.isContent);
            mUIObserver.onVideoSourceReleased(info);
        }

        /// <summary>
        /// Audio capture is started or stopped natively before the UI is informed. Sink requests
        /// below only drive native rendering and are not forwarded.
        /// </summary>
        public void onAudioSourceRequested(WinXYSDK.SourceIDInfoManaged info)
        {
            mNativeMedia.StartAudioCapture(info.sourceId, info.isContent);
            mUIObserver.onAudioSourceRequested(info);
        }

        public void onAudioSourceReleased(WinXYSDK.SourceIDInfoManaged info)
        {
            mNativeMedia.StopAudioCapture(info.sourceId, info.isContent);
            mUIObserver.onAudioSourceReleased(info);
        }

        public void onAudioSinkRequested(WinXYSDK.SourceIDInfoManaged info)
        {
            mNativeMedia.StartAudioRender(info.sourceId, info.isContent);
        }

        public void onAudioSinkReleased(WinXYSDK.SourceIDInfoManaged info)
        {
            mNativeMedia.StopAduioRender(info.sourceId, info.isContent);
        }

        /// <summary>
        /// CDR and event reports from the SDK are sent to the server through RestAPI and never
        /// reach the UI.
        /// </summary>
        public void onCDRReport(WinXYSDK.CDREventInfoManaged info)
        {
            mRestAPI.sendCDRReport(info);
        }

        public void onEventReport(WinXYSDK.EventReportInfoManaged info)
        {
            mRestAPI.sendEventReport(info);
        }

        /// <summary>
        /// A null info returns at once, and the UI is not notified. Only layouts in the Normal
        /// state become render streams, while the UI still receives the full info. For example,
        /// three layouts with one not Normal give two streams.
        /// </summary>
        public void onVideoStreamChanged(WinXYSDK.LayoutChangedInfoManaged info)
        {
            int i = 0;
            if (info == null)
            {
                return;
            }
            List<VideoStreamInfoManaged> streamInfoArray = new List<VideoStreamInfoManaged>();
            for (i = 0; i < info.layoutInfos.Length; i++)
            {
                if (info.layoutInfos[i].layoutVideoState != WinXYSDK.LayoutVideoStateManaged.LayoutVideoState_Normal)
                {
                    continue;
                }
                else
                {
                    VideoStreamInfoManaged item = new VideoStreamInfoManaged();
                    item.sourceID = info.layoutInfos[i].dataSourceID;
                    item.bAudioMuted = info.layoutInfos[i].isAudioMute;
                    item.viewHandle = info.layoutInfos[i].layoutUIResources.viewId;
                    if (mWinDeviceType == WinDeviceType.PC_CLIENT)
                    {
                        // remoteName is Base64 of UTF-8 text, and FromBase64String throws on input
                        // that is not valid Base64. Device types other than PC_CLIENT get an empty
                        // display name without decoding.
                        byte[] outputb = Convert.FromBase64String(info.layoutInfos[i].remoteName);
                        System.Text.UTF8Encoding outUtf8 = new System.Text.UTF8Encoding(false);
                        item.displayName = outUtf8.GetString(outputb);
                    }
                    else
                    {
                        item.displayName = "";
                    }
                    streamInfoArray.Add(item);
                }
            }
            // NativeMedia gets the whole filtered set at once, so an empty array is sent when no
            // layout is in the Normal state.
            mNativeMedia.UpdateVideoStreams(streamInfoArray.ToArray());
            mUIObserver.onVideoStreamChanged(info);
        }

        public void onHoldMedia(int callIndex, bool onHold)
        {
            mUIObserver.onHoldMedia(callIndex, onHold);
        }

        public void onNetworkIndicatorLevel(int level)
        {
            mUIObserver.onNetworkIndicatorLevel(level);
        }

        public void onRosterChanged(WinXYSDK.RosterInfoManaged rosterInfo)
        {
            mUIObserver.onRosterChanged(rosterInfo);
        }

        public void onFileReady() { }
        public void onRecordExpired() { }
        public void onFaceDetected() { }
        public void onMotionDetected() { }

        public void onHowlingDetected() { }
        public void onMicClippingDetected() { }
        public void onSetMicVolumeRequest(WinXYSDK.MicVolumeInfoManaged info) 
        {
            // The SDK's requested microphone level in dB is applied to the endpoint by
            // NativeMedia, with no UI notification.
            mNativeMedia.SetMicEndpointVolume(info.volumeDB);
        }
        public void onMicArrayBestMicChanged(WinXYSDK.MicArrayBestMicInfoManaged info)
        {
            mUIObserver.onMicArrayBestMicChanged(info);
        } 
        public void onUdpBlockReport()
        {
            mUIObserver.onUdpBlockReport();
        } 
        public void onStartMotor(WinXYSDK.CameraOperateManaged info)
        {
            mUIObserver.onStartMotor(info);
        }

        public void onStopMotor()
        {
            mUIObserver.onStopMotor();
        }

        public void onStopTiltCamera()
        {
            mUIObserver.onStopTiltCamera();
        }

        public void onStopZoom()
        {
            mUIObserver.onStopZoom();
        }

        public void onUploadFile() { }
        public void onEVBiasChange() { }
        public void onEVBiasReset() { }
        public void onVideoStatusChange() { }
        public void onRelayInfoChanged() { }
        public void onMediaException() { }

        public void onDummyKeyFrameRequest() { }

        public void onMediaFileEvent(MediaFileEventArgMananged arg)
        {
            // Logs every field of the event before acting on it, including position, media
            // presence, size, aspect ratio and duration.
            mLogger.Info("onMediaFileEvent: event type " +  arg.eventType + " error code " + arg.errorCode + " progress " + arg.position + " hasAudio " + arg.hasAudio + " hasVideo " + arg.hasVideo + " width " + arg.videoWidth + " height " +  arg.videoHeight + " aw " + arg.aspectRatioW + " ah " + arg.aspectRatioH + " duration "  + arg.duration);
            // A loaded file starts native rendering, which goes on through playback. An error
            // event stops it.
            if (arg.eventType == MediaFileEventTypeMananged.MEDIA_FILE_LOADED)
            {
                mNativeMedia.StartMediafileRendering();
            } else if (arg.eventType == MediaFileEventTypeMananged.MEDIA_FILE_ERROR)
            {
                mNativeMedia.StopMediafileRendering();
            }

            // The UI hears about every media-file event after native rendering has been started or
            // stopped for it.
            mUIObserver.onMediaFileEvent(arg);
        }

        public void onDualStreamStateChanged(int callIndex, DualStreamStateManaged state, DualStreamModeManaged mode, DualStreamReasonManaged reason)
        {
            mUIObserver.onDualStreamStateChanged(callIndex, state, mode, reason);
        }
        #endregion 

        #region INativeMediaCallbacks 
        /// <summary>
        /// The UI is told only about changes made outside this app. The SDK is told about speaker
        /// and microphone changes whatever their source, using the volume NativeMedia reports now,
        /// and a null volume event skips that step. Other device types reach only the UI.
        /// </summary>
        public void onAudioVolumeChanged(MediaDevTypeManaged type, bool changedBySelf)
        {
            if(!changedBySelf)
            {
                mUIObserver.onAudioVolumeChanged(type, changedBySelf);
            }
            AudioDeviceTypeManaged audioDevType;
            AudioDeviceEventManaged audioDevEvt = null;
            if (type == MediaDevTypeManaged.MEDIA_DEV_SPEAKER)
            {
                audioDevType = AudioDeviceTypeManaged.AUDIO_DEVICE_SPEAKER;
                audioDevEvt = mNativeMedia.GetAudioDeviceVolume(audioDevType);
                if (audioDevEvt != null)
                {
                    mXYSDK.notifyAudioDeviceEvent(audioDevType, audioDevEvt);
                }
            }
            if (type == MediaDevTypeManaged.MEDIA_DEV_MIC)
            {
                audioDevType = AudioDeviceTypeManaged.AUDIO_DEVICE_MICROPHONE;
                audioDevEvt = mNativeMedia.GetAudioDeviceVolume(audioDevType);
                if (audioDevEvt != null)
                {
                    mXYSDK.notifyAudioDeviceEvent(audioDevType, audioDevEvt);
                }
            }
        }

        public void onMediaDeviceChanged(MediaDevEventParamManaged evtParam)
        {
            mUIObserver.onMediaDeviceChanged(evtParam);
        }

        public void onCameraCardHasContent(bool hasContent)
        {
            mUIObserver.onCameraCardHasContent(hasContent);
        }

        public void onMediaDeviceError(MediaDevErrorParamManaged errParam)
        {
        }

        /// <summary>
        /// When NativeMedia resets an audio device, its new parameters are handed to the SDK so the
        /// engine keeps using the right device settings.
        /// </summary>
        public void onAudioDeviceReset(AudioDeviceTypeManaged type, AudioDeviceParamManaged param)
        {
            mXYSDK.setAudioDeviceParam(type, param);
        }

        public void onMicConnectionStatusChanged(MicConnectionStatusManaged statusParam)
        {
            mUIObserver.onMicConnectionStatusChanged(statusParam);
        }

        public void onVideoCaptureEvent(VideoCaptureDevEventManaged evt, VideoCaptureDevEventParamManaged param)
        {
            mUIObserver.onVideoCaptureEvent(evt, param);
        }
        #endregion
    }
}
