/*
 * Holds the service addresses and web page URLs the server returns as client configuration, each
 * kept as a plain string. It also carries connection test targets. connectionTest lists addresses,
 * each with a timeout and a nested test object holding a result string. netTestServer names one
 * host and port used for network testing.
 */
namespace VellaLix.Module.RestAPI
{
    public class ServerConfigResponse
    {
        #region 配置管理相关
        public string serviceLine;
        public string vodBroker;
        public string vodPub;
        public string logServer;                  // nemoplaysvr
        public string appDownload;                // appDownload for device, 暂时固定新appDownload URL status/checkUpdate
        public string officialSite;               // 用于"意见反馈"和相应的URL
        public string bbs;                        // 用于"帮助"和相应的URL
        public string shopping;                   // 用于"购买"和相应的URL
        public string accessServer;
        public string vodUpload;
        public string aiUpload;
        public string albumServerPrefix;
        public string albumServerClearPrefix;
        public string stunserver;
        public string emptyAlbumImage; //视频文件名对应的图片不存在时的缺省图片

        public string contentSourceServer;
        public string semanticServer;
        public string serviceNumber;

        public string vodBrokerHost;
        public string galvelioPublicnemo;
        public string customerServiceGalvelio;
        public string yellowPageUrl;
        public string conferenceControlUrl;
        public string shareCenterUrl;

        public string pcclientLiveEntryUrl;
        public string pcScheduledMeetingUrl;
        public string pcEditScheduledMeetingUrl;
        public string pcJoinMeetingUrl;
        public string pcInviteMeetingUrl;
        public string pcHostMeetingUrl;
        public string pcEditLiveUrl;
        public string pcCalendarUrl;
        public string pcContactUrl;
        public string webServerUrl;
        public string pcMeetingDetailUrl;

        /// <summary>
        /// Each entry pairs an address to reach with a timeout and a test object that carries its
        /// result.
        /// </summary>
        public connectionTestInfo[] connectionTest;


        public NetTestServer netTestServer;

        #endregion
    }

    /// <summary>
    /// Wrapper holding only a result string, nested inside each connection test entry.
    /// </summary>
    public class testRest 
    { 
        public string result; 
    }
    public class connectionTestInfo { 
        public testRest test; 
        public string addr; 
        public int timeout; 
    }
}
