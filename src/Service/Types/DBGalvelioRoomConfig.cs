/*
 * Holds one device's configuration as public fields, with defaults from the constructor, a
 * field-by-field comparison, a copy, a two-entry log dump and a reset of the four screen offsets.
 * Equal, Clone and PrintLog each cover all 45 instance fields, so a clone always compares equal to
 * its source. A field added to the class has to be added to all three. Otherwise Equal misses
 * changes to it, Clone drops its value and the log omits it.
 */
namespace VellaLix.Service.Types
{
    public class DBGalvelioRoomConfig
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(DBGalvelioRoomConfig).Name);

        /// <summary>
        /// Both defaults are empty strings that the constructor copies into mSerialNumber and
        /// mDeviceName; being const, callers compile in the value.
        /// </summary>
        public const string DefaultSerialNumber = "";
        public const string DefaultDevName = "";

        public string mSerialNumber;
        public string mDeviceName;
        public string mDeviceNumber;
        public string mSwVersion;
        public string mHwVersion;
        public string mServerAddress;
        public string mVideoInputDev;
        public string mAudioInputDev;
        public string mAudioOutputDev;
        public string mLanguage;
        public bool mIsDhcp;
        public int mAutoAnswer;
        public string mIpAddress;
        public string mGateway;
        /// <summary>
        /// Held as an int rather than text like the other address fields; the constructor sets it
        /// to 32.
        /// </summary>
        public int mSubMask;
        public string mDns1;
        public string mDns2;
        public int mVolmueValue;
        public bool mOOBFlag;
        public int mCameraAutoSwitchFlag; //自动切换摄像头的实例标志，0为自动切换，1为不自动
        public bool mDotDisturbIncall; //选点操作时是否打扰通话中人员
        public bool mFeccControlOpened; //本端隐藏呼叫控制条时对端是否能进行遥控
        public int mScreenoffset_left;//降噪左边界偏移值
        public int mScreenoffset_top;//降噪上边界偏移值
        public int mScreenoffset_width;//降噪宽度偏移值
        public int mScreenoffset_height;//降噪高度偏移值
        public string mLayoutmodeCount;//多画面模式行列数
        public int mLayoutBaseMode;//主流的布局模式
        public bool mIsProxySet;//是否设置了代理服务器
        public string mProxyDomain;//代理服务器的地址
        public int mProxyPort;//代理服务器的端口号
        public string mProxyAuthMode;//代理服务器选项中的选择，手动设置IP还是通过后台升级获取（None|Manual|AutoDetect）
        public bool mIsUdpForwardSet;//是否设置了Udp转发
        public string mForwardDomain;//udp转发服务器的地址
        public int mForwarPort;//代理服务器的端口号
        public string mDVIorVGA;//辅流输入源 DVI或VGA
        public int mMainWindowScreenIndex;//主屏索引
        public bool mMEHardSupportTouch;// ME硬件设备是否支持触屏
        public bool mSoftKeyboradOpen;//是否打开软键盘
        public bool mStartupOnReboot;//开机启动
        public bool mLocalViewMirror; //本地预览镜像
        public bool mEnabledAEDumper;//是否开启natalie中的Dumper功能
        public int mSysSleepTime;//待机时间
        public int mScreenSaversTime;//屏保时间

        /// <summary>
        /// The constructor assigns the same "ME80" again, so both paths give that model.
        /// </summary>
        public string mHwModel = "ME80";

        /// <summary>
        /// Fields not assigned here keep the C# defaults of 0 or false. These are the
        /// camera-switch, disturb, touch, soft-keyboard, startup and mirror settings, the four
        /// screen offsets, and both mIsProxySet and mIsUdpForwardSet.
        /// </summary>
        public DBGalvelioRoomConfig()
        {
            mSerialNumber = DefaultSerialNumber;

            mDeviceName = DefaultDevName;

            mDeviceNumber = string.Empty;

            mSwVersion = "1.0";
            mHwVersion = "1.0";

            mServerAddress = string.Empty;

            mVideoInputDev = string.Empty;

            mAudioInputDev = string.Empty;

            mAudioOutputDev = string.Empty;

            mLanguage = string.Empty;
            // mIsDhcp starts true while the static IP, gateway and DNS strings start empty and the
            // mask at 32.
            mIsDhcp = true;
            mAutoAnswer = 0;

            mIpAddress = string.Empty;
            mGateway = string.Empty;
            mSubMask = 32;
            mDns1 = string.Empty;
            mDns2 = string.Empty;

            mVolmueValue = 50;

            mOOBFlag = true;

            mHwModel = "ME80";
            mFeccControlOpened = true;
            mLayoutmodeCount = "4X4";
            mLayoutBaseMode = 1;

            mProxyDomain = string.Empty;
            // The proxy port 3128 and, below, the forward port 5000 get values although
            // mIsProxySet and mIsUdpForwardSet stay false, so a port alone does not mean the
            // feature is on.
            mProxyPort = 3128;
            mProxyAuthMode = string.Empty;

            mForwardDomain = string.Empty;
            mForwarPort = 5000;

            mDVIorVGA = "DVI_AUTO";
            mMainWindowScreenIndex = 1;
            mEnabledAEDumper = true;

            this.mSysSleepTime = 15;
            this.mScreenSaversTime = 5;
        }

        /// <summary>
        /// Returns false at the first differing field and true only when all 45 match. Strings
        /// compare by value through ==, and two nulls count as equal. config must not be null,
        /// since its fields are read without a check. Being named Equal, not Equals, it does not
        /// override object.Equals, so collections and object.Equals still compare references.
        /// </summary>
        public bool Equal(DBGalvelioRoomConfig config)
        {
            // The order of the comparisons only decides which field stops the check, never the
            // result.
            if ((mSerialNumber != config.mSerialNumber) ||
                (mDeviceName != config.mDeviceName) ||
                (mSwVersion != config.mSwVersion) ||
                (mDeviceNumber != config.mDeviceNumber) ||
                (mHwVersion != config.mHwVersion) ||
                (mServerAddress != config.mServerAddress) ||
                (mVideoInputDev != config.mVideoInputDev) ||
                (mAudioInputDev != config.mAudioInputDev) ||
                (mAudioOutputDev != config.mAudioOutputDev) ||
                (mLanguage != config.mLanguage) ||
                (mIsDhcp != config.mIsDhcp) ||
                (mAutoAnswer != config.mAutoAnswer) ||
                (mIpAddress != config.mIpAddress) ||
                (mGateway != config.mGateway) ||
                (mSubMask != config.mSubMask) ||
                (mDns1 != config.mDns1) ||
                (mDns2 != config.mDns2) ||
                (mVolmueValue != config.mVolmueValue) ||
                (mOOBFlag != config.mOOBFlag) ||
                (mHwModel != config.mHwModel) ||
                (mCameraAutoSwitchFlag != config.mCameraAutoSwitchFlag) ||
                (mDotDisturbIncall != config.mDotDisturbIncall) ||
                (mFeccControlOpened != config.mFeccControlOpened) ||
                (mScreenoffset_left != config.mScreenoffset_left) ||
                (mScreenoffset_top != config.mScreenoffset_top) ||
                (mScreenoffset_width != config.mScreenoffset_width) ||
                (mScreenoffset_height != config.mScreenoffset_height) ||
                (mLayoutmodeCount != config.mLayoutmodeCount) ||
                (mLayoutBaseMode != config.mLayoutBaseMode) ||
                (mIsProxySet != config.mIsProxySet) ||
                (mProxyDomain != config.mProxyDomain) ||
                (mProxyPort != config.mProxyPort) ||
                (mProxyAuthMode != config.mProxyAuthMode) ||
                (mIsUdpForwardSet != config.mIsUdpForwardSet) ||
                (mForwardDomain != config.mForwardDomain) ||
                (mForwarPort != config.mForwarPort) ||
                (mDVIorVGA != config.mDVIorVGA) ||
                (mMainWindowScreenIndex != config.mMainWindowScreenIndex) ||
                (mMEHardSupportTouch != config.mMEHardSupportTouch) ||
                (mSoftKeyboradOpen != config.mSoftKeyboradOpen) ||
                (mStartupOnReboot != config.mStartupOnReboot) ||
                (mEnabledAEDumper != config.mEnabledAEDumper) ||
                (mLocalViewMirror != config.mLocalViewMirror)||
                (mSysSleepTime != config.mSysSleepTime)||
                (mScreenSaversTime != config.mScreenSaversTime))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The object initializer runs after the constructor, so every default the constructor sets
        /// is overwritten with the source's value. Assignment copies string references, which
        /// suffices because strings cannot change in place, and Equal between the clone and its
        /// source returns true.
        /// </summary>
        public DBGalvelioRoomConfig Clone()
        {
            var clone = new DBGalvelioRoomConfig()
            {
                mSerialNumber = this.mSerialNumber,
                mDeviceName = this.mDeviceName,
                mDeviceNumber = this.mDeviceNumber,
                mSwVersion = this.mSwVersion,
                mHwVersion = this.mHwVersion,
                mServerAddress = this.mServerAddress,
                mVideoInputDev = this.mVideoInputDev,
                mAudioInputDev = this.mAudioInputDev,
                mAudioOutputDev = this.mAudioOutputDev,
                mLanguage = this.mLanguage,
                mIsDhcp = this.mIsDhcp,
                mAutoAnswer = this.mAutoAnswer,
                mIpAddress = this.mIpAddress,
                mGateway = this.mGateway,
                mSubMask = this.mSubMask,
                mDns1 = this.mDns1,
                mDns2 = this.mDns2,
                mVolmueValue = this.mVolmueValue,
                mOOBFlag = this.mOOBFlag,
                mHwModel = this.mHwModel,
                mCameraAutoSwitchFlag = this.mCameraAutoSwitchFlag,
                mDotDisturbIncall=this.mDotDisturbIncall,
                mFeccControlOpened=this.mFeccControlOpened,
                mScreenoffset_left=this.mScreenoffset_left,
                mScreenoffset_top=this.mScreenoffset_top,
                mScreenoffset_width=this.mScreenoffset_width,
                mScreenoffset_height=this.mScreenoffset_height,
                mLayoutmodeCount=this.mLayoutmodeCount,
                mLayoutBaseMode=this.mLayoutBaseMode,
                mIsProxySet = this.mIsProxySet,
                mProxyDomain = this.mProxyDomain,
                mProxyPort = this.mProxyPort,
                mProxyAuthMode = this.mProxyAuthMode,
                mIsUdpForwardSet=this.mIsUdpForwardSet,
                mForwardDomain = this.mForwardDomain,
                mForwarPort = this.mForwarPort,
                mDVIorVGA = this.mDVIorVGA,
                mMainWindowScreenIndex = this.mMainWindowScreenIndex,
                mMEHardSupportTouch = this.mMEHardSupportTouch,
                mSoftKeyboradOpen = this.mSoftKeyboradOpen,
                mStartupOnReboot = this.mStartupOnReboot,
                mEnabledAEDumper = this.mEnabledAEDumper,
                mLocalViewMirror = this.mLocalViewMirror,
                mSysSleepTime = this.mSysSleepTime,
                mScreenSaversTime = this.mScreenSaversTime
            };

            return clone;
        }

        /// <summary>
        /// Writes two log entries: the first runs from mSerialNumber through the screen offsets,
        /// and the second starts at the layout fields. In the first entry, strings other than
        /// mHwModel print null as "null". The second has no such check, and concatenating a null
        /// string adds nothing, so a null shows as an empty value. Three labels differ from their
        /// fields: mHwModel is logged as mModel, mLayoutmodeCount as mLayoutmode and
        /// mMainWindowScreenIndex as mPrimaryScreenIndex.
        /// </summary>
        public void PrintLog()
        {
            string info = "DBGalvelioRoomConfig: ";
            info += "mSerialNumber: " + (mSerialNumber == null ? "null" : mSerialNumber);
            info += "\r\n mDeviceName: " + (mDeviceName == null ? "null" : mDeviceName);
            info += "\r\n mDeviceNumber: " + (mDeviceNumber == null ? "null" : mDeviceNumber);
            info += "\r\n mSwVersion: " + (mSwVersion == null ? "null" : mSwVersion);
            info += "\r\n mHwVersion: " + (mHwVersion == null ? "null" : mHwVersion);
            info += "\r\n mServerAddress: " + (mServerAddress == null ? "null" : mServerAddress);
            info += "\r\n mVideoInputDev: " + (mVideoInputDev == null ? "null" : mVideoInputDev);
            info += "\r\n mAudioInputDev: " + (mAudioInputDev == null ? "null" : mAudioInputDev);
            info += "\r\n mAudioOutputDev: " + (mAudioOutputDev == null ? "null" : mAudioOutputDev);
            info += "\r\n mLanguage: " + (mLanguage == null ? "null" : mLanguage);
            info += "\r\n mIsDhcp: " + mIsDhcp;
            info += "\r\n mAutoAnswer: " + mAutoAnswer;
            info += "\r\n mIpAddress: " + (mIpAddress == null ? "null" : mIpAddress);
            info += "\r\n mGateway: " + (mGateway == null ? "null" : mGateway);
            info += "\r\n mSubMask: " + mSubMask;
            info += "\r\n mDns1: " + (mDns1 == null ? "null" : mDns1);
            info += "\r\n mDns2: " + (mDns2 == null ? "null" : mDns2);
            info += "\r\n mVolmueValue: " + mVolmueValue;
            info += "\r\n mOOBFlag: " + mOOBFlag;
            info += "\r\n mModel: " + mHwModel;
            info += "\r\n mCameraAutoSwitchFlag: " + mCameraAutoSwitchFlag;
            info += "\r\n mDotDisturbIncall: " + mDotDisturbIncall;
            info += "\r\n mFeccControlOpened: " + mFeccControlOpened;
            info += "\r\n mScreenoffset_left: " + mScreenoffset_left;
            info += "\r\n mScreenoffset_top: " + mScreenoffset_top;
            info += "\r\n mScreenoffset_width: " + mScreenoffset_width;
            info += "\r\n mScreenoffset_height: " + mScreenoffset_height;
            log.Info(info);

            // info is emptied here, so the second entry starts with a line break rather than the
            // class name.
            info = "";
            info += "\r\n mLayoutmode: " + mLayoutmodeCount;
            info += "\r\n mLayoutBaseMode: " + mLayoutBaseMode;
            info += "\r\n mIsProxySet: " + mIsProxySet;
            info += "\r\n mProxyDomain: " + mProxyDomain;
            info += "\r\n mProxyPort: " + mProxyPort;
            info += "\r\n mProxyAuthMode: " + mProxyAuthMode;
            info += "\r\n mIsUdpForwardSet: " + mIsUdpForwardSet;
            info += "\r\n mForwardDomain: " + mForwardDomain;
            info += "\r\n mForwarPort: " + mForwarPort;
            info += "\r\n mDVIorVGA: " + mDVIorVGA;
            info += "\r\n mPrimaryScreenIndex: " + mMainWindowScreenIndex;
            info += "\r\n mMEHardSupportTouch: " + mMEHardSupportTouch;
            info += "\r\n mSoftKeyboradOpen: " + mSoftKeyboradOpen;
            info += "\r\n mStartupOnReboot: " + mStartupOnReboot;
            info += "\r\n mEnabledAEDumper: " + mEnabledAEDumper;
            info += "\r\n mLocalViewMirror: " + mLocalViewMirror;
            info += "\r\n mSysSleepTime: " + mSysSleepTime;
            info += "\r\n mScreenSaversTime: " + mScreenSaversTime;
            log.Info(info);
        }

        /// <summary>
        /// Sets all four offsets to 0, the value a new instance also has, so afterwards these
        /// fields compare equal to those of a default-constructed config.
        /// </summary>
        public void ResetScreenOffset()
        {
            mScreenoffset_left = 0;
            mScreenoffset_top = 0;
            mScreenoffset_width = 0;
            mScreenoffset_height = 0;
        }
    }
}
