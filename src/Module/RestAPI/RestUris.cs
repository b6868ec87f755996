/*
 * Builds the REST, WebSocket and web-page addresses the client calls from state held on one
 * instance: the host set by SetServerAddress, the key set by SetCustomerKey, and the public
 * mSecureKey, userid and mServerCofig fields. The constructor fixes the path prefixes and the
 * deviceType query suffix from the device type. Many methods join host, prefixed path and query
 * through httpUri, which adds an https scheme when the host has none. Addresses on service hosts
 * read from mServerCofig are joined directly instead, and return null or an empty string until
 * that configuration is assigned. Several methods return format strings with a {0} placeholder
 * that the caller fills, and nothing is cached, so every call reads the fields as they are at that
 * moment.
 */
using System;
using System.Reflection;
using log4net;
using VellaLix.Utils;
using VellaLix.Utils.Common;
using VellaLix.Service.Types;
using System.Text;

namespace VellaLix.Module.RestAPI
{
    public class RestUris
    {
        private static ILog log = LogManager.GetLogger(typeof(RestUris).Name);
        /// <summary>
        /// Reassigning this after construction changes the branches in getLogin, getVersion and the
        /// hand, mute, recording and storage methods. It does not change the prefixes or the
        /// mUrlDeviceType suffix, which the constructor fixed.
        /// </summary>
        public WinDeviceType mDeviceType;
        /// <summary>
        /// Used only by getLogin. It differs from mPathPrefix just for the Bruce device type.
        /// </summary>
        private string mLoginPathPrefix = string.Empty;
        private string mPathPrefix = string.Empty;
        /// <summary>
        /// Read once when the instance is created. Every H5 page URL below sends it as the version
        /// parameter.
        /// </summary>
        public string mH5Version = VersionUtil.getSoftwareVersion();

        public long userid;          //当前登录用户的id
        public long deviceId;       //当前正在使用的Nemo deviceId
        /// <summary>
        /// Empty until a caller assigns it. Until then every request carries "securityKey=" with no
        /// value, not an omitted parameter.
        /// </summary>
        public string mSecureKey = "";

        private string mServer = string.Empty;

        private string mCustomerKey = "";

        /// <summary>
        /// Starts with "&amp;", so it can only be appended after a query that already has at least
        /// one parameter, as every caller here does.
        /// </summary>
        private string mUrlDeviceType = "";

        /// <summary>
        /// Assigned by outside code. Every method below that reads it checks for null first and
        /// falls back to null, an empty string or mServer.
        /// </summary>
        public ServerConfigResponse mServerCofig;

        /// <summary>
        /// Both branches share the "/api/rest/v3/en/" general prefix. Only Bruce gets a separate
        /// login prefix and the deviceType value 7; every other type gets 5.
        /// </summary>
        public RestUris(WinDeviceType deviceType)
        {
            mDeviceType = deviceType;
            if (deviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                mLoginPathPrefix = "/api/rest/v3/bruce/";
                mPathPrefix = "/api/rest/v3/en/";
                mUrlDeviceType = "&deviceType=7";
            }
            else
            {
                mLoginPathPrefix = "/api/rest/v3/en/";
                mPathPrefix = "/api/rest/v3/en/";
                mUrlDeviceType = "&deviceType=5";
            }
        }

        /// <summary>
        /// Returns the same number the constructor wrote into mUrlDeviceType, so numeric and query
        /// forms stay in step.
        /// </summary>
        public int deviceType()
        {         
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                return 7;
            }
            return 5;
        }
        
        private Uri httpUri(string host,string path, string query, string fragment)
        {
            string str = string.Empty;
            if (host.IndexOf("//") == -1)
            {
               str = "https://" + host + path;
            }
            else
            {
                str = host + path;
            }
            // Null and "" both mean no query, so no separator is added. Callers that already
            // embedded "?..." in the path pass "" for this reason.
            if (query != null && query != "")
            {
                // When the path already carries a query, the extra part is chained with "&".
                // Example: path "/x?a=1" plus query "b=2" gives "/x?a=1&b=2".
                if (str.Contains("?"))
                {
                    str = str + "&" + query;
                }
                else
                {
                    str = str + "?" + query;
                }
            }
            return  ResourceHelper.CreateUri(str);
        }

        /// <summary>
        /// Stored without checks. A value that already includes a scheme is kept unchanged by
        /// httpUri, because it contains "//".
        /// </summary>
        public void SetServerAddress(string address)
        {
            mServer = address;
        }

        public void SetCustomerKey(string customerKey)
        {
            mCustomerKey = customerKey;
        }

        /** 推送服务WS地址 **/
        public Uri getPushServerUri()
        {
            string str = string.Empty;
            string address = string.Empty;

            // With no server configuration there is no WebSocket host to use, so null is returned
            // rather than an address on mServer.
            if (mServerCofig == null)
                return null;

            str = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            // accessServer is joined as given, with no scheme added, so it has to carry its own ws
            // or wss scheme for the result to be usable.
            address = mServerCofig.accessServer + "/websocket/message?" + str;
           
            return ResourceHelper.CreateUri(address);
        }

        /** TouchBruce等待激活推送服务WS地址 **/
        public Uri getWaitActivate(string deviceSn)
        {
            if(mServerCofig == null)
                return null;

            // Sends only the serial number, with no securityKey or deviceType, which suits a
            // device that is not yet logged in.
            string str = string.Format("deviceSn={0}", deviceSn);
            string address = mServerCofig.accessServer + "/websocket/message?" + str;

            return ResourceHelper.CreateUri(address);
        }

        /** 获取设备配置服务地址**/
        public Uri getDeviceConfigUri(long deviceId)
        {
            // Example: deviceId 12 gives "/api/rest/v3/en/device/12/configs".
            string path = string.Format((mPathPrefix + "device/{0}/configs"), deviceId);
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;

            return httpUri(mServer, path, query, null);
        }

        /** 获取客制化配置信息 **/
        public Uri getCustomConfigUri(long deviceId)
        {
            string path = string.Format(mPathPrefix + "clientcustomization", deviceId);
            // Identifies the customer by key rather than by security key, so this works before
            // login.
            string query = string.Format("customizedkey={0}", mCustomerKey) + mUrlDeviceType;

            return httpUri(mServer, path, query, null);
        }

        /** 获取用户权限配置 **/
        public Uri getUserObserverPermission(long deviceId, long userId)
        {
            string path = string.Format((mPathPrefix + "galvelio/{0}/user/{1}/config"), deviceId, userId);
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, path, query, null);
        }

        /** 更新Nemo状态**/
        public Uri getUpdateGalvelioStatus()
        {
            string query = string.Format("securityKey={0}", mSecureKey);
            return httpUri(mServer, mPathPrefix + "nemostatus", query, null);
        }

        /** 获取nemo number **/
        public Uri getGalvelioNumber()
        {
            // The path takes the deviceId field, not a parameter, so that field must be set first.
            // The query always says deviceType=7, whatever mDeviceType is.
            string path = string.Format((mPathPrefix + "device/{0}/galvelio_number"), deviceId);
            string query = string.Format("securityKey={0}&deviceType=7", mSecureKey);

            return httpUri(mServer, path, query, null);
        }

        /** 解除绑定 **/
        public Uri getUnbind(long deviceId,string deviceSn)
        {
            string path = string.Format((mPathPrefix + "galvelio/{0}/unbindItself"), userid);
            string query = string.Format("deviceSn={0}&&securityKey={1}", deviceSn,mSecureKey);

            return httpUri(mServer, path, query, null);
        }

        /** 获取配置服务地址信息 **/
        public Uri getConfig()
        {
            // Built on mServer alone, so it can be called before mServerCofig exists.
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            return httpUri(mServer, mPathPrefix + "getServerConfig", query,null);
        }
        
        public Uri getGalvelioRoomConfig(string sn)
        {
            // Every value except the serial number is a fixed literal, and deviceType is always 7
            // here, regardless of mDeviceType.
            string query = string.Format("galvelioSn={0}&softVersion=1.0.0-12345&hardVersion=1.0.0&model=bruce&os=0.0.1-001&deviceType=7",sn);

            return httpUri(mServer, mPathPrefix + "getServerConfig", query,null);
        }
        /** 获取匿名登录 **/
        public Uri getAnonymousLoginUrl()
        {
            return httpUri(mServer,( mPathPrefix + "anonymous/login"),null,null);
        }

        /** 获取登录地址 **/
        public Uri getLogin()
        {
            // Bruce gets "/api/rest/v3/bruce/loginv2" with no query. Other types get
            // "/api/rest/v3/en/login?customizedkey=" followed by the customer key.
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                return httpUri(mServer,( mLoginPathPrefix + "loginv2"),null,null);
            }
            else
            {
                return httpUri(mServer, mLoginPathPrefix + "login", "customizedkey=" + mCustomerKey,null);
            }
        }
        /** 获取登录地址 **/
        public Uri getBruceTouchLogin()
        {
            // Both Bruce soft-client addresses use fixed paths, independent of the prefixes chosen
            // in the constructor.
            return httpUri(mServer, ("/api/rest/v3/bruce/soft/login"), null, null);
        }
        /** 获取激活地址 **/
        public Uri getBruceTouchLicenseActive()
        {
            return httpUri(mServer, ("/api/rest/v3/bruce/soft/activation"), null, null);
        }

        /** 退出登录 **/
        public Uri getLogout()
        {
            // Needs userid set. Example: userid 42 gives
            // "/api/rest/v3/en/42/logout?securityKey=...&customizedkey=...".
            string path = string.Format((mPathPrefix + "{0}/logout"), userid);
            string query = string.Format("securityKey={0}&customizedkey={1}", mSecureKey, mCustomerKey);

            return httpUri(mServer, path, query, null);
        }

        /** 获取设备列表 **/
        public Uri getDevicesList()
        {
            string query;
            query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            string path = string.Format((mPathPrefix + "user/{0}/nemos"), userid.ToString());

            return httpUri(mServer, path, query,null);
        }
        /** 获取云会议室列表 **/
        public Uri getCloudMettingRoomsList()
        {
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;
            string path = string.Format((mPathPrefix + "user/{0}/cloudMeetingRooms"), userid.ToString());

            return httpUri(mServer, path, query,null);
        }

        /** 获取绑定码 **/
        public Uri getRemoteBindCode(string deviceSn)
        {
            // No securityKey, so this can be fetched before a session exists.
            string query = string.Format("deviceSn={0}", deviceSn);

            return httpUri(mServer, (mPathPrefix + "bindCode"), query,null);
        }

        /** 获取呼叫请求UUID ***/
        public Uri getCycleCallNotification()
        {
            string query;
            query = string.Format("securityKey={0}", mSecureKey);

            string path = string.Format((mPathPrefix + "circleofnemo/{0}/callNotification"), userid);
            return httpUri(mServer, path, query,null);
        }

        /** 获取Nemo视频通信记录 **/
        public Uri getCircleOfGalvelio(string galvelioId)
        {
            string path = string.Format((mPathPrefix + "circleofnemo/{0}"), galvelioId);
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, path, query,null);
        }

        /** 获取Nemo功能开关 **/
        public Uri getCustomizedfeaturesOfGalvelio()
        {
            string path = string.Format((mPathPrefix + "galvelio/{0}/customizedfeatures"), userid);
            // An empty query makes httpUri add no "?" at all.
            string query = "";

            return httpUri(mServer, path, query,null);
        }

        /** 获取Nemo Debuglog上传地址**/
        public Uri getDebugLogUpload()
        {
            if(mServerCofig == null)
                return null;

            string query = string.Format("securityKey={0}", mSecureKey);
            string server = mServerCofig.logServer;
                
            return httpUri(server,(mPathPrefix + "debugLogUpload"), query,null);
        }

        /** 获取Nemo Album资源地址**/
        public Uri getAlbumOfGalvelio()
        {
            string path = string.Format((mPathPrefix + "album/records/{0}"), userid);
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, path, query,null);
        }

        /** 获取Nemo Vod资源地址**/
        public Uri getVodMetadataOfGalvelio()
        {
            string path = string.Format((mPathPrefix + "favorites/{0}"), userid);
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, path, query,null);
        }

        /** 查询特定相册资源**/
        public Uri getAlbumItem(string item_key)
        {
            string path = string.Format((mPathPrefix + "albumitem/{0}"), item_key);
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, path, query,null);
        }

        /** 获取openapi实时截图接口 **/
        public Uri getRealtimePicture()
        {
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, (mPathPrefix + "galvelioPicture"), query,null);
        }

        /** 获取Nemo应用Crash地址**/
        public Uri getCrashUpload()
        {
            string query = string.Format("securityKey={0}", mSecureKey);

            // With configuration present, logServer plus prefix and query are joined directly with
            // no scheme check. Without it, the same path is built on mServer via httpUri.
            if (mServerCofig != null)
            {
                string server = mServerCofig.logServer;
                string fullUri = server + mPathPrefix + "crashLogUpload?" + query;

                return ResourceHelper.CreateUri(fullUri);
            }
            return httpUri(mServer, (mPathPrefix + "crashLogUpload"), query, null);
        }

        /** 上传录屏文件 **/
        public Uri getUploadRecordingFile()
        {
            string query = string.Format("securityKey={0}", mSecureKey);

            if (mServerCofig != null)
            {
                // Uses the vodUpload host when configured and falls back to mServer otherwise,
                // with the path under the general prefix.
                string server = mServerCofig.vodUpload;
                string fullUri = server + mPathPrefix + "upload?" + query;

                return ResourceHelper.CreateUri(fullUri);
            }
            return httpUri(mServer, (mPathPrefix + "upload"), query, null);
        }

        public Uri getAIFeatureUploadUri()
        {
            string query = string.Format("securityKey={0}", mSecureKey);

            if (mServerCofig != null)
            {
                // The AI path is "/ai/v2/upload" rather than under mPathPrefix, in both branches.
                string server = mServerCofig.aiUpload;
                string fullUri = server + "/ai/v2/upload?" + query;

                return ResourceHelper.CreateUri(fullUri);
            }
            return httpUri(mServer, "/ai/v2/upload", query, null);
        }

        /** 获取Debuglog上传服务器地址 **/
        public string getDebuglogServer()
        {
            // Returns "" when unconfigured, whereas getAlbumClearUriPrefix returns null, so
            // callers must test each one differently.
            if (mServerCofig != null)
            {
                return mServerCofig.logServer;
            }
            return "";
        }

        /** 获取相册地址前缀**/
        public string getAlbumClearUriPrefix()
        {
            if (mServerCofig != null)
            {
            	return mServerCofig.albumServerClearPrefix;
            }
            return null;

        }

        /** 获取Nemo应用最新版本**/
        public Uri getVersion(string platform,string queryStr)
        {
            // The type parameter is "release" in production and "adhoc" otherwise, per
            // GlobalDefs.UpgradeType. Bruce identifies itself by serial number (queryStr), and
            // other types identify by customer key.
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                return httpUri(this.mServer, "/api/rest/version", "platform=" + platform + "&type=" + GlobalDefs.UpgradeType + "&sn=" + queryStr, null);
            }
            else
            {
                return httpUri(this.mServer, "/api/rest/version", "platform=" + platform + "&type=" + GlobalDefs.UpgradeType + "&customizedkey=" + mCustomerKey, null);
            }
        }

        /** 获取视频缩略图**/
        public Uri getVodThumbnailUri(string fileName, long fileId,string secureKey)
        {
            // Takes the security key as a parameter instead of mSecureKey, so it can build a link
            // for a key other than the current session's.
            string query = string.Format("fileName={0}&fileId={1}&securityKey={2}", fileName, fileId, secureKey);

            return httpUri(this.mServer, (mPathPrefix + "thumbnail"), query,null);
        }

        public Uri getVodPlayUrl(string cryptoKey, long fid)
        {
            if (mServerCofig == null)
            {
                return null;
            }

            string query = string.Format("fid={0}&cryptoKey={1}&securityKey={2}", fid, cryptoKey, mSecureKey);

            // vodBrokerHost is joined as given, with no scheme added.
            return ResourceHelper.CreateUri(mServerCofig.vodBrokerHost + "/vod/v3/en/play.link?" + query);
        }

        /** 获取号码归属地区**/
        public Uri getPhoneAreaCode(string province,string city)
        {
            string provinceEncode = null;
            try
            {
                // Each name is sent as Base64 of its UTF-8 bytes. Example: "ab" encodes to "YWI=",
                // which becomes "YWI%3d" after the replacements below.
                provinceEncode = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(province));
                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Console.Write(e.StackTrace);
            }
            if (provinceEncode != null)
            {
                // "+" and "=" are percent-escaped so they survive as literal characters in the
                // query. "/" is left unescaped.
                provinceEncode = provinceEncode.Replace("+", "%2B");
                provinceEncode = provinceEncode.Replace("=", "%3d");
            }
            else
            {
                // A name that failed to encode is sent as an empty parameter instead of being
                // omitted.
                provinceEncode = "";
            }

            string cityEncode = null;
            try
            {
                cityEncode = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(city));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Console.Write(e.StackTrace);
            }
            if (cityEncode != null)
            {
                cityEncode = cityEncode.Replace("+", "%2B");
                cityEncode = cityEncode.Replace("=", "%3d");
            }
            else
            {
                cityEncode = "";
            }

            // Both encoded names go into the same query next to the session key.
            string query = string.Format("securityKey={0}&provincename={1}&cityname={2}", mSecureKey, provinceEncode, cityEncode);

            return httpUri(mServer, (mPathPrefix + "cityinfo/areacode"), query,null);
        }

        /** 获取话机网关可用时间 **/
        public Uri getPhoneAvailableTime()
        {
            string query = String.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, (mPathPrefix + "pstn/availabletime"), query,null);
        }

        /** 获取IDUri **/
        public Uri getGalvelioInfo(string galvelioNumber)
        {
            string path = string.Format((mPathPrefix + "galvelio_number/{0}"), galvelioNumber);
            string query = string.Format("securityKey={0}", mSecureKey);

            return httpUri(mServer, path, query,null);
        }

        /** 获取Nemo用户信息 **/
        public Uri getContactInfo(string phoneNumber)
        {
            string query = string.Format("phone={0}&securityKey={1}", phoneNumber, mSecureKey);

            return httpUri(mServer, (mPathPrefix + "users/query"), query,null);
        }

        /** 获取匿名呼叫Uri转化服务 **/
        public Uri getAnonymousCallUriInfo(string shareCode)
        {
            string query = string.Format("securityKey={0}", mSecureKey) + mUrlDeviceType;

            // shareCode is spliced into the path unescaped, so it must be path-safe.
            return httpUri(mServer, (mPathPrefix + "meetingrooms/" + shareCode + "/callUrlInfo"), query,null);
        }

        /** 获取IncomingCallUri转化服务 **/
        public Uri getIncomingCallUriInfo(string callUrl)
        {
            // callUrl is inserted verbatim. Any "&" or "?" inside it would split into separate
            // query parameters.
            string query = string.Format("securityKey={0}&callUrl={1}&version=v4", mSecureKey, callUrl) + mUrlDeviceType;

            return httpUri(mServer, (mPathPrefix + "incomingcallUrlInfo"), query,null);
        }

        //根据uid获取该用户会议室列表
        public Uri getCallUriInfoWithUserId( string UserId)
        {
            string query = string.Format("securityKey={0}", mSecureKey) ;
            // Takes the user id as a string parameter rather than using the userid field.
            string str = mPathPrefix + "user/" + UserId + "/meetingroom/callurl";

            return httpUri(mServer, str, query,null);
        }

        /** 获取呼叫Uri转化服务 **/
        public Uri getCallUriInfo(string inputNumber,string areaCode)
        {
            // The same query shape is used by getSDKCallUriInfo. Only the endpoint path differs.
            string query = string.Format("securityKey={0}&number={1}&areaCode={2}&version=v4", mSecureKey, inputNumber, areaCode) + mUrlDeviceType;

            return httpUri(mServer, (mPathPrefix + "callUrlInfoV2"), query,null);
        }

        /** 获取呼叫Uri转化服务 **/
        public Uri getSDKCallUriInfo(string inputNumber, string areaCode)
        {
            string query = string.Format("securityKey={0}&number={1}&areaCode={2}&version=v4", mSecureKey, inputNumber, areaCode)+ mUrlDeviceType;

            return httpUri(mServer, (mPathPrefix + "sdk/callUrlInfo"), query,null);
        }

        //获取URI信息
        public Uri getRemoteUriInfo(string uri)
        {
            // Same endpoint as getIncomingCallUriInfo, but without version=v4 or the deviceType
            // suffix.
            string query = string.Format("securityKey={0}&callUrl={1}", mSecureKey, uri);

            return httpUri(mServer, (mPathPrefix + "incomingcallUrlInfo"), query,null);
        }

        public Uri getSemanticsUnderstandUri()
        {
            // The semantic and content-source addresses exist only on configured hosts, so each
            // returns null without configuration instead of falling back to mServer.
            if (mServerCofig == null)
            {
                return null;
            }

            string serviceUri = mServerCofig.semanticServer + "/semantics/rest/v1/understand";

            return ResourceHelper.CreateUri(serviceUri);
        }

        public Uri getContentSourceQueryUri()
        {
            if (mServerCofig == null)
            {
                return null;
            }

            // getContentSourceQuerySizeUri uses the same host with a "querySize" path.
            string serviceUri = mServerCofig.contentSourceServer + "/contentsource/rest/v1/query";

            return ResourceHelper.CreateUri(serviceUri);
        }

        public Uri getContentSourceQuerySizeUri()
        {
            if (mServerCofig == null)
            {
                return null;
            }

            string serviceUri = mServerCofig.contentSourceServer + "/contentsource/rest/v1/querySize";

            return ResourceHelper.CreateUri(serviceUri);
        }
        public Uri getEnterpriseMode(string deviceSN)
        {
            // Uses a fixed path outside the v3 prefix, and no securityKey.
            string query = string.Format("galvelioSN={0}", deviceSN);

            return httpUri(mServer, ("/api/rest/enterprisenemos"), query,null);
        }
        public Uri getGalvelioUseMode(string deviceSN, string profileId)
        {
            string path = string.Format((mPathPrefix + "enterprisenemos/{0}"), deviceSN);
            string query = string.Format("profileId={0}&securityKey={1}", profileId, mSecureKey);

            return httpUri(mServer, path, query,null);
        }

        public Uri getValidatePwd()
        {
            // The only difference is the extra deviceType=7 for Bruce. The path is the same.
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
               string query = string.Format("securityKey={0}&deviceType={1}", mSecureKey, "7");
               return httpUri(mServer, mPathPrefix + "cloudmeeting/validation", query,null);
            }
            else
            {
               string query = string.Format("securityKey={0}", mSecureKey);
               return httpUri(mServer, mPathPrefix + "cloudmeeting/validation", query,null);
            }
        }
        public string getMeetingControlUrl()
        {
            // All H5 builders require a non-empty configured URL and otherwise return "", which
            // callers can test with string.IsNullOrEmpty.
            if (mServerCofig != null && mServerCofig.conferenceControlUrl != null && mServerCofig.conferenceControlUrl.Length > 0)
            {
                string query = string.Format("version={0}&securityKey={1}&customizedkey={2}", mH5Version, mSecureKey, mCustomerKey);
                // The result is a format string: the caller replaces {0} with the conference
                // number, for example by passing it to string.Format.
                return mServerCofig.conferenceControlUrl + "?conferenceNo={0}&platform=pc&" + query;
            }
            return string.Empty;
        }

        public string getShareCenterUrl()
        {
            if (mServerCofig != null && mServerCofig.shareCenterUrl != null && mServerCofig.shareCenterUrl.Length > 0)
            {
                string query = string.Format("&version={0}&securityKey={1}&customizedkey={2}", mH5Version, mSecureKey, mCustomerKey);
                // Here {0} stands for a whole query fragment supplied by the caller, placed right
                // after "?".
                return mServerCofig.shareCenterUrl + "?{0}&platform=pc&" + query;
            }
            return string.Empty;
        }

        public string getGalvelioLiveListUrl()
        {
            if (mServerCofig != null && mServerCofig.pcclientLiveEntryUrl != null && mServerCofig.pcclientLiveEntryUrl.Length > 0)
            {
                // Needs userid set. The live entry URL is expected to end where "list" can be
                // appended directly.
                return mServerCofig.pcclientLiveEntryUrl + "list?uid=" + userid + "&version=" + mH5Version + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getGalvelioLiveInfoUrl()
        {
            if (mServerCofig != null && mServerCofig.pcclientLiveEntryUrl != null && mServerCofig.pcclientLiveEntryUrl.Length > 0)
            {
                // {0} sits right after "control", so the caller supplies whatever follows,
                // including any "?".
                return mServerCofig.pcclientLiveEntryUrl + "control{0}&version=" + mH5Version + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getHostLiveUrl()
        {
            if (mServerCofig != null && mServerCofig.pcclientLiveEntryUrl != null && mServerCofig.pcclientLiveEntryUrl.Length > 0)
            {
                // Same placeholder layout as getGalvelioLiveInfoUrl, with the user id added after
                // the caller's part.
                return mServerCofig.pcclientLiveEntryUrl + "manage{0}&uid=" + userid + "&version=" + mH5Version + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getScheduledMeetingUrl()
        {
            if (mServerCofig != null && mServerCofig.pcScheduledMeetingUrl != null && mServerCofig.pcScheduledMeetingUrl.Length > 0)
            {
                // Shared pattern for the following page URLs: configured base, then
                // caller-supplied {0}, then version, session key and customer key.
                return mServerCofig.pcScheduledMeetingUrl + "{0}&version=" + mH5Version + "&securityKey="+ mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getEditScheduledMeetingUrl()
        {
            if (mServerCofig != null && mServerCofig.pcEditScheduledMeetingUrl != null && mServerCofig.pcEditScheduledMeetingUrl.Length > 0)
            {
                return mServerCofig.pcEditScheduledMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getJoinMeetingUrl()
        {
            if (mServerCofig != null && mServerCofig.pcJoinMeetingUrl != null
                && mServerCofig.pcJoinMeetingUrl.Length > 0)
            {
                return mServerCofig.pcJoinMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getInviteMeetingUrl()
        {
            if (mServerCofig != null && mServerCofig.pcInviteMeetingUrl != null
                && mServerCofig.pcInviteMeetingUrl.Length > 0)
            {
                return mServerCofig.pcInviteMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }
        public string getHostMeetingUrl()
        {
            if (mServerCofig != null && mServerCofig.pcHostMeetingUrl != null
                && mServerCofig.pcHostMeetingUrl.Length > 0)
            {
                return mServerCofig.pcHostMeetingUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getEditLiveUrl()
        {
            if (mServerCofig != null && mServerCofig.pcEditLiveUrl != null
                && mServerCofig.pcEditLiveUrl.Length > 0)
            {
                return mServerCofig.pcEditLiveUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getMyCalendarUrl()
        {
            if (mServerCofig != null && mServerCofig.pcCalendarUrl != null
                && mServerCofig.pcCalendarUrl.Length > 0)
            {
                return mServerCofig.pcCalendarUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getContactUrl()
        {
            if (mServerCofig != null && mServerCofig.pcContactUrl != null
                && mServerCofig.pcContactUrl.Length > 0)
            {
                // The h parameter uses webServerUrl when it is non-empty and otherwise falls back
                // to contentSourceServer.
                String defaultSearchServer = String.IsNullOrEmpty(mServerCofig.webServerUrl) ? mServerCofig.contentSourceServer : mServerCofig.webServerUrl;

                // Unlike the other page URLs, "?" precedes the placeholder here, so the base must
                // have no query of its own.
                return mServerCofig.pcContactUrl + "?{0}&h=" + defaultSearchServer + "&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public string getMeetingDetailUrl()
        {
            if (mServerCofig != null && mServerCofig.pcMeetingDetailUrl != null
                && mServerCofig.pcMeetingDetailUrl.Length > 0)
            {
                return mServerCofig.pcMeetingDetailUrl + "{0}&version=" + mH5Version + "&securityKey=" + mSecureKey + "&customizedkey=" + mCustomerKey;
            }
            return string.Empty;
        }

        public Uri getSDKUser(string extId, string displayName, string extUserId)
        {
            // The SDK builders format the query into the path and pass "" as the query, so httpUri
            // only adds the host and scheme.
            string path = mPathPrefix + "sdk/user?extId={0}&displayName={1}";
            string query = string.Format(path, extId, displayName);
            if ((extUserId != null) && (extUserId.Length > 0))
            {
                // externalUserId is appended only for a non-empty value. Null and "" both leave it
                // out.
                query += "&externalUserId=" + extUserId;
            }

            return httpUri(mServer, query, "",null);

        }

        public Uri getSDKConference(string extId)
        {
            string path = mPathPrefix + "sdk/conference?extId={0}";
            string query = string.Format(path, extId);

            return httpUri(mServer, query, "",null);
        }

        public Uri getSDKLogin(string extId)
        {
            string path = mPathPrefix + "sdk/login?extId={0}";
            string query = string.Format(path, extId);

            return httpUri(mServer, query, "",null);
        }

        public Uri getSDKLogout()
        {
            string path = mPathPrefix + "sdk/{0}/logout?securityKey={1}&customizedkey={2}";
            // Needs userid set. Example: userid 42 gives ".../sdk/42/logout?securityKey=...".
            string query = string.Format(path, userid, mSecureKey, mCustomerKey);

            return httpUri(mServer, query, "",null);
        }
        public Uri getSetDisplayNameUrl()
        {
            string path = mPathPrefix + "userDevice?securityKey={0}";
            string query = string.Format(path, mSecureKey);

            return httpUri(mServer, query, "",null);
        }

        public Uri getEnterContactUrl()
        {
            string path = mPathPrefix + "buffet/contacts3?securityKey={0}&type={1}";
            // The type value "5" is fixed and does not follow mDeviceType.
            string query = string.Format(path, mSecureKey, "5");

            return httpUri(mServer, query, "",null);
        }

        public Uri getHandsUpUrl(string meetingId)
        {
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                // The di value is the numeric userid followed by a device tag. Example: meetingId
                // "m1" and userid 42 give "meetingId=m1&di=42@BRUCE". Only Bruce adds
                // deviceType=7.
                string path = "/api/rest/v2/page/handup?meetingId={0}&di={1}@BRUCE&securityKey={2}&deviceType={3}";
                string query = string.Format(path, meetingId, userid, mSecureKey, "7");
                return httpUri(mServer, query, "",null);
            }
            else
            {
                string path = "/api/rest/v2/page/handup?meetingId={0}&di={1}@DESK&securityKey={2}";
                string query = string.Format(path, meetingId, userid, mSecureKey);
                return httpUri(mServer, query, "",null);
            }
        }

        public Uri getHandsDownUrl(string meetingId)
        {
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                // Same layout as getHandsUpUrl. Only the "handdown" path differs.
                string path = "/api/rest/v2/page/handdown?meetingId={0}&di={1}@BRUCE&securityKey={2}&deviceType={3}";
                string query = string.Format(path, meetingId, userid, mSecureKey, "7");
                return httpUri(mServer, query, "",null);
            }
            else { 
                string path = "/api/rest/v2/page/handdown?meetingId={0}&di={1}@DESK&securityKey={2}";
                string query = string.Format(path, meetingId, userid, mSecureKey);
                return httpUri(mServer, query, "",null);
            }
        }

        public Uri getEndSpeakingUrl(string meetingId)
        {
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                // Same layout as getHandsUpUrl, but with the "mute" path.
                string path = "/api/rest/v2/page/mute?meetingId={0}&di={1}@BRUCE&securityKey={2}&deviceType={3}";
                string query = string.Format(path, meetingId, userid, mSecureKey, "7");
                return httpUri(mServer, query, "",null);
            }
            else
            {
                string path = "/api/rest/v2/page/mute?meetingId={0}&di={1}@DESK&securityKey={2}";
                string query = string.Format(path, meetingId, userid, mSecureKey);
                return httpUri(mServer, query, "",null);
            }
        }

        public Uri getRecordAuthorUrl(string conferenceNo)
        {
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                // The full v3 path is written out here instead of taken from mPathPrefix. Bruce
                // again adds deviceType=7.
                string path = "/api/rest/v3/en/recording/authorization?confNumber={0}&securityKey={1}&deviceType={2}";
                string query = string.Format(path, conferenceNo, mSecureKey, "7");
                return httpUri(mServer, query, "",null);
            }
            else
            {
                string path = "/api/rest/v3/en/recording/authorization?confNumber={0}&securityKey={1}";
                string query = string.Format(path, conferenceNo, mSecureKey);
                return httpUri(mServer, query, "",null);
            }
        }

        public Uri getChargeStorageUrl(string recordingUrl)
        {
            if (mDeviceType == WinDeviceType.TYPE_BRUCE_WINDOWS)
            {
                // recordingUrl is inserted verbatim into the query.
                string path = "/api/rest/v3/en/charge/storage?recordingUrl={0}&securityKey={1}&deviceType={2}";
                string query = string.Format(path, recordingUrl, mSecureKey, "7");
                return httpUri(mServer, query, "",null);
            }
            else
            {
                string path = "/api/rest/v3/en/charge/storage?recordingUrl={0}&securityKey={1}";
                string query = string.Format(path, recordingUrl, mSecureKey);
                return httpUri(mServer, query, "",null);
            }
        }

        public Uri getPasswordModifyUrl()
        {
            // The trailing slash before "?" is part of the path sent.
            string path = "/api/rest/v3/en/password/?customizedkey=" + mCustomerKey;
            return httpUri(mServer, path, "",null);
        }

        public Uri getVertifyVertificationCodeUrl(string phone, string vertificationCode)
        {
            // Returns null unless both phone and code are non-empty, so callers must check before
            // requesting.
            if ((phone != null && phone.Length > 0) && (vertificationCode != null && vertificationCode.Length > 0))
            {
                string path = "/api/rest/v3/en/verificationCode?phone={0}&verificationCode={1}&action=register&customizedkey={2}";
                string query = string.Format(path, phone, vertificationCode, mCustomerKey);
                return httpUri(mServer, query, "",null);
            }
            return null;
        }

        public Uri getVerificationCodeUrl(bool isRegister = true)
        {
            // Defaults to the register action. Passing false selects resetpwd; the channel is sms
            // in both cases.
            string path = "/api/rest/v3/en/verificationCode?action=resetpwd&channel=sms&customizedkey=" + mCustomerKey;
            if (isRegister == true)
            {
                path = "/api/rest/v3/en/verificationCode?action=register&channel=sms&customizedkey=" + mCustomerKey;
            }
            return httpUri(mServer, path, "",null);
        }

        public Uri getRegisterUrl()
        {
            string path = "/api/rest/v3/en/register?customizedkey=" + mCustomerKey;
            return httpUri(mServer, path, "",null);
        }

        public Uri getBindEmailUrl()
        {
            string path = "/api/rest/v3/en/email/bind?securityKey={0}&customizedkey={1}";
            string query = string.Format(path, mSecureKey, mCustomerKey);
            return httpUri(mServer, query, "",null);
        }

        public Uri getCheckRegisterFormatUrl(int type, string validataStr)
        {
            // Returns null when type is -1 or the value is null or empty.
            if ((type != -1) && (validataStr != null && validataStr.Length > 0))
            {
                string path = "/api/rest/v3/en/account/info/validate?type={0}&validate={1}&customizedkey={2}";
                string query = string.Format(path,type,validataStr, mCustomerKey);
                return httpUri(mServer, query, "",null);
            }
            return null;
        }

        public Uri getCloudMeetingModifyUrl(string id)
        {
            // id goes into the path as given.
            string path = "/api/rest/v3/en/cloudMeetingRooms/{0}?securityKey={1}&customizedkey={2}";
            string query = string.Format(path, id,mSecureKey, mCustomerKey);
            return httpUri(mServer, query, "",null);
        }

        public Uri getCheckWssTimeUrl()
        {
            // Neither key is sent, so this can be called without a session or customer key.
            string path = "/api/rest/crtt2";
            return httpUri(mServer, path, "",null);
        }


        public Uri getEventReportUrl()
        {
            // Like the other configured-host builders, this returns null until mServerCofig is
            // assigned, with no fallback to mServer.
            if (mServerCofig == null)
            {
                return null;
            }

            string reportUri = mServerCofig.logServer + "/api/rest/v3/en/eventReport";

            return ResourceHelper.CreateUri(reportUri);
        }

        public Uri getScreenSaverUrl(string sn, string model)
        {
            // Both serial number and model must be non-empty, or null is returned.
            if ((sn != null && sn.Length > 0) && (model != null && model.Length > 0))
            {
                string path = "/api/rest/v3/en/device/screensaver?sn={0}&model={1}";
                string query = string.Format(path, sn, model);
                return httpUri(mServer, query, "",null);
            }
            return null;
        }

        public Uri getCallHistoryUrl()
        {

            // Needs userid set. The v3 path is written out in full here.
            string path = "/api/rest/v3/en/user/{0}/callhistory?securityKey={1}&customizedkey={2}";
            string query = string.Format(path, userid, mSecureKey, mCustomerKey);
            return httpUri(mServer, query, "",null);
        }

        public string getGalvelioRoomLiveUrl()
        {
            // Returns a string rather than a Uri, and mServer is used as given, so no https scheme
            // is added as httpUri would add.
            return string.Format(mServer + "/live/liveVideo/galvelio/?securityKey={0}", mSecureKey);
        }

        public Uri getConnectTestReportUrl()
        {
            // The session key goes into the path string, and "" is passed as the query, so httpUri
            // adds no further separator.
            string query = string.Format(mPathPrefix + "networktopology?securityKey={0}", mSecureKey);

            return httpUri(mServer, query, "",null);
        }
    }
}
