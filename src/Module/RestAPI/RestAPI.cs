/*
 * A client for a conferencing REST service. Each public method builds a URI through RestUris,
 * sends a GET, PUT or POST through HttpConnector, and names a private handler for the response.
 * That handler turns the HttpResponse into a RestAPIResults value with GetRestResponseStatusCode,
 * parses any JSON body, and reports through IRestAPICallBacks. A user, SDK, anonymous or Galvelio
 * room login must come first: its handler writes the security key, user id and device id into
 * RestUris and Provision, then queues follow-up requests that rely on those values. The server
 * config that those follow-ups store in RestUris later drives the connection tests, whose reports
 * carry a round counter and are resent a bounded number of times. Provision collects media,
 * display and identity settings, some from outside callers and some learned from responses, and is
 * serialized to JSON on demand.
 */
using log4net;
using Newtonsoft.Json;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using VellaLix.Utils.http;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Management;
using System.Reflection;
using System.Text;
using System.Windows;
using WinXYSDK;

namespace VellaLix.Module.RestAPI
{


    /// <summary>
    /// Holds the state that all requests share: the URI builder and its session values, the
    /// provision settings, the reusable login request, and a few values kept between a request and
    /// its handler. Handlers run when HttpConnector hands back a response, so a field's value
    /// depends on which responses have already been handled.
    /// </summary>
    public class RestAPI
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(RestAPI).Name);
        /// <summary>
        /// Builds every request URI and also stores session values that the handlers write into it:
        /// security key, user id, device id and the most recent server config.
        /// </summary>
        private RestUris mUris;
        /// <summary>
        /// Reused by every user, SDK and anonymous login. Logout handlers leave its account set,
        /// and Logout compares its argument with that account.
        /// </summary>
        public LoginRequest loginRequest;
        /// <summary>
        /// Serialized by getProvisionConfigJson. Public setters and the login and server-config
        /// handlers both write into it, so its JSON reflects whichever of those calls have
        /// completed.
        /// </summary>
        private Provision mProvision;
        /// <summary>
        /// Holds the last successful user or anonymous login response. Galvelio room logins do not
        /// touch it.
        /// </summary>
        public LoginResponse loginData;
        private IRestAPICallBacks mCallbacks;

        /// <summary>
        /// Reads and clears the locally cached enterprise contact versions and contact data.
        /// </summary>
        private DataCenter.IDatabaseMgr mDbMgr;
        /// <summary>
        /// Keeps the new password from changePassword so handleChangePasswordResponse can pass it
        /// to the callback. Each call overwrites it, so it holds only the value from the latest
        /// call.
        /// </summary>
        private String mChangedPassword = string.Empty;
        /// <summary>
        /// Starts as an empty profile and is replaced only in handleLoginResponse. changePassword
        /// falls back to its cellPhone when it is given no phone.
        /// </summary>
        private UserProfile mUserProfile = new UserProfile();
        /// <summary>
        /// Stays null if anything in the constructor's try block throws before the watcher is
        /// created. GetGeoCoordinate and sendDeviceEventReport check for that null.
        /// </summary>
        private GeoCoordinateWatcher mGeoCoordinateWatcher;
        /// <summary>
        /// Empty until GalvelioRoomlogin runs. getLatestVersion and Galvelio-type device reports
        /// send it.
        /// </summary>
        private string mGalvelioRoomSn = "";
        /// <summary>
        /// Counts connection-test rounds. All tests in one round carry the same value, and a 409
        /// reply to a report resets it to zero.
        /// </summary>
        private int mConnectTestSeq =0;

        /// <summary>
        /// Sets up the login defaults and the provision from the device type, logs hardware and OS
        /// facts, and starts location tracking. An exception in the logging or location steps is
        /// logged, and the object is still built.
        /// </summary>
        public RestAPI(IRestAPICallBacks callbacks, DataCenter.IDatabaseMgr dbMgr, VellaLix.Service.Types.WinDeviceType deviceType)
        {
            mCallbacks = callbacks;
            mDbMgr = dbMgr;
            mUris = new RestUris(deviceType);
            loginRequest = new LoginRequest();
            loginRequest.account = "";
            // The device serial is read once here and kept for every later login that reuses this
            // request.
            loginRequest.deviceSn = VellaLix.Utils.Common.SysInfoUtil.getSystemSerial();
            // sendDeviceEventReport sends the same value 5 as the device type for non-Galvelio
            // devices.
            loginRequest.deviceType = 5;
            loginRequest.model = "";
            loginRequest.password = "";
            CPUSpec cpuSpec = new CPUSpec();

            // The CPUSpec instance given to Provision is the same one whose fields are logged
            // below.
            mProvision = new Provision(deviceType, cpuSpec);

            //启动日志打印SysInfo
            try
            {
                log.Info("SysInfo: Manufactuer = " + VellaLix.Utils.Common.SysInfoUtil.getManufacturer());
                log.Info("SysInfo: Model       = " + VellaLix.Utils.Common.SysInfoUtil.getModel());

                // Queries WMI for the operating system. The using blocks dispose the class and the
                // instance collection, and the inner using disposes each returned object.
                using (ManagementClass mc = new ManagementClass("Win32_OperatingSystem"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        using (mo)
                        {
                            log.Info("SysInfo: OS Caption  = " + mo.Properties["Caption"].Value);
                            log.Info("SysInfo: OS Version  = " + mo.Properties["Version"].Value);
                        }
                    }
                }
                log.Info("SysInfo: CPU Name                      = " + cpuSpec.CPU_Name);
                log.Info("SysInfo: CPU MaxClockSpeed             = " + cpuSpec.CPU_MaxClockSpeed);
                log.Info("SysInfo: CPU NumberOfCores             = " + cpuSpec.CPU_NumberOfCores);
                log.Info("SysInfo: CPU NumberOfLogicalProcessors = " + cpuSpec.CPU_NumberOfLogicalProcessors);

                // Created inside the try block, so a WMI or CPU logging failure above leaves the
                // watcher null instead of started.
                mGeoCoordinateWatcher = new GeoCoordinateWatcher();
                // Passing true to Start suppresses the location permission prompt. Positions are
                // read later by GetGeoCoordinate and sendDeviceEventReport.
                mGeoCoordinateWatcher.Start(true);

            }
            catch (Exception e)
            {
                // Only the stack trace is logged. The login defaults set above stay in place.
                log.Error(e.StackTrace);
            }

        }

     

        /// <summary>
        /// Maps a response to one RestAPIResults value. A null response gives NoResponse, and any
        /// 2xx code gives NoError without reading the body. For other codes, the body's errorCode
        /// picks the result for 400 and 403, while 401 and 410 ignore the body. For example, status
        /// 400 with body {"errorCode":3080} gives E_400_3080_InvalidPassword, and status 403 with
        /// no body gives E_403_UserPasswordError.
        /// </summary>
        private RestAPIResults GetRestResponseStatusCode(HttpResponse httpResponse)
        {
            if (httpResponse == null)
            {
                log.Info("GetRestResponseStatusCode httpResponse is null");
                return RestAPIResults.NoResponse;
            }

            int statusCode = httpResponse.Code;
            if (statusCode >= 200 && statusCode < 300)
                return RestAPIResults.NoError;

            // Stays -1 when there is no body or the parsed body is null. For 400 and 403 that
            // leads to each switch's default branch.
            int errorCode = -1;
            if (httpResponse.hasData())
            {
                try
                {
                    string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("GetRestResponseStatusCode exception data is: " + data);
                    // A body that is not JSON in the expected shape throws here. The catch below
                    // then returns ServerError before the status code is looked at.
                    RestAPIExecptionResponse response = (RestAPIExecptionResponse)JsonUtil.toObject(data, typeof(RestAPIExecptionResponse));
                    if (response != null)
                        errorCode = response.errorCode;
                }
                catch (Exception e) {
                    log.Info("GetRestResponseStatusCode exception : " + e.ToString());
                    // Even a 401 or 410 whose body fails to parse ends up as ServerError here.
                    return RestAPIResults.ServerError; }                
            }

            // Any status without a case here, such as a 3xx, 404 or 500, falls to ServerError.
            switch (statusCode)
            {
                case 401:
                    return RestAPIResults.E_401_InvalidConfPassword;
                case 400:
                    // Error codes under 400 are matched separately from those under 403, so the
                    // same number can mean different results under each status.
                    switch (errorCode)
                    {
                        case 2034:
                            return RestAPIResults.E_400_2034_ActivationCodeError;
                        case 2037:
                            return RestAPIResults.E_400_2037_BindCodeError;
                        case 3080:
                            return RestAPIResults.E_400_3080_InvalidPassword;
                        case 3903:
                            return RestAPIResults.E_400_3903_NotEnterpriseMeeting;
                        case 3904:
                            return RestAPIResults.E_400_3904_NoStorageSpace;
                        // The same code 2030 under status 403 gives E_403_2030_PhoneNumberError
                        // instead.
                        case 2030:
                            return RestAPIResults.E_400_2030_PasswordExpired;
                        // Both licence codes give the same invalid-licence result. Only 700003 is
                        // reported as already used.
                        case 700001:
                        case 700002:
                            return RestAPIResults.E_400_700001_TouchLicenseInvalid;
                        case 700003:
                            return RestAPIResults.E_400_700003_TouchLicenseUsed;
                        // 600001 gives the same E_40X result under both 400 and 403.
                        case 600001:
                            return RestAPIResults.E_40X_600001_EmailExist;

                        default:
                            return RestAPIResults.E_400_Error;
                     }
                case 403:
                    switch (errorCode)
                    {
                        case 2018:
                            return RestAPIResults.E_403_2018_NotEnterpriseUser;
                        case 2001:
                            return RestAPIResults.E_403_2001_InvalidAccountPsw;
                        case 2009:
                            return RestAPIResults.E_403_2009_TooManyCountCode;
                        case 2030:
                            return RestAPIResults.E_403_2030_PhoneNumberError;
                        case 2032:
                            return RestAPIResults.E_403_2032_AlreadyRegistered;
                        case 2033:
                            return RestAPIResults.E_403_2033_PhoneNumberNull;
                        case 2034:
                            return RestAPIResults.E_403_2034_VertifyCodeError;
                        case 2035:
                            return RestAPIResults.E_403_2035_MaxRequestTimes;
                        case 2036:
                            return RestAPIResults.E_403_2036_NotRegistered;
                        case 4101:
                            return RestAPIResults.E_403_4101_MaxRequestTimes;
                        case 4103:
                            return RestAPIResults.E_403_4103_PswErrorOver5Times;
                        case 4104:
                            return RestAPIResults.E_403_4104_PasswordError;
                        case 600001:
                            return RestAPIResults.E_40X_600001_EmailExist;

                        default:
                            return RestAPIResults.E_403_UserPasswordError;
                     }
                case 410:
                    return RestAPIResults.E_410_VersionTooLow;
                // Reached only by non-2xx statuses other than 400, 401, 403 and 410.
                default:
                    return RestAPIResults.ServerError;
            }
        }

        /// <summary>
        /// Passes the address to RestUris, which builds every later request URI.
        /// </summary>
        public void setServerAddress(string address)
        {
            mUris.SetServerAddress(address);
        }
         /// <summary>
         /// Stored in RestUris along with the server address.
         /// </summary>
         public void setCustomerKey(string customerKey)
        {
            mUris.SetCustomerKey(customerKey);
        }
        /// <summary>
        /// Writes the same Provision fields as setAppVideoParam, except layout and bandwidth.
        /// Whichever of the two runs last decides the values.
        /// </summary>
        public void setProvisionMediaConfig(int pvrxFrameRate, int pvtxFrameRate, string pvrxResolution, string pvtxResolution, List<string> pvtxEncoderGroups)
        {
            mProvision.maxFrameRateRx = pvrxFrameRate;
            mProvision.maxFrameRateTx = pvtxFrameRate;
            mProvision.maxResolutionRx = pvrxResolution;
            mProvision.maxResolutionTx = pvtxResolution;
            mProvision.encoderGroups = pvtxEncoderGroups;
        }

        public void setProvisionRemoteSDKConfig(string config)
        {
            mProvision.RemoteSDKConfig = config;
        }

        public void setDisplayName(string displayName)
        {
            mProvision.displayName = displayName;
        }
        /// <summary>
        /// The default of 22 applies only when the caller passes no argument.
        /// </summary>
        public void setFeccOri(int ori = 22)
        {
            mProvision.feccOri = ori;
        }

        public void setMediaProxy(string hostAddr, int port)
        {
            // An empty host or a port of -1 clears the value. Otherwise host and port are joined,
            // so host "media" with port 8443 gives "media:8443".
            mProvision.KEY_FORCE_MEDIA_REMOTE_ADDR = (hostAddr == string.Empty || port == -1) ? string.Empty : hostAddr + ":" + port;
        }

        /// <summary>
        /// Copies the frame rates, resolutions, layout mode and encoder groups. One MaxBandwidth
        /// value sets both the downlink and the uplink limit.
        /// </summary>
        public void setAppVideoParam(Service.Types.AppVideoParam param)
        {
            mProvision.maxFrameRateRx = param.MaxRxFrameRate;
            mProvision.maxFrameRateTx = param.MaxTxFrameRate;
            mProvision.maxResolutionRx = param.MaxRxResolution;
            mProvision.maxResolutionTx = param.MaxTxResolution;
            mProvision.layoutMode = param.layoutMode;
            mProvision.encoderGroups = param.EncoderGroupsPVTX;
            mProvision.KEY_DBA_DOWN_LINK_LIMIT = param.MaxBandwidth;
            mProvision.KEY_DBA_UP_LINK_LIMIT = param.MaxBandwidth;
        }

        /// <summary>
        /// Sends the shared loginRequest with only the display name changed. Account, password and
        /// model keep whatever a previous login set, which at first are the empty defaults from the
        /// constructor.
        /// </summary>
        public void anonymousLogin(string displayName)
        {
            
            log.Info("<--anonymousLogin--> displayName :" + displayName);
            loginRequest.deviceDisplayName = displayName;
            string rqBody = JsonUtil.toJson(loginRequest);
            Uri uri = mUris.getAnonymousLoginUrl();
            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.setData(rqBody);
            // The reply goes to handlAnonymouseLoginResponse, which reports through
            // onRestLoginResult.
            HttpConnector.postExecute(httpRequest, handlAnonymouseLoginResponse);
        }

        /// <summary>
        /// On success this stores the session values, queues the follow-up requests and reports the
        /// profile. It then always calls onRestLoginResult. If parsing or any of those steps
        /// throws, the result becomes ServerError, and the response passed along may already be
        /// filled in.
        /// </summary>
        private void handlAnonymouseLoginResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            LoginResponse response = null;
            if (restRes == RestAPIResults.NoError)
            {
                // Reached only on a 2xx status, without checking hasData.
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                try
                {
                    response = (LoginResponse)JsonUtil.toObject(strQueryResult, typeof(LoginResponse));
                    // Copies the account from the shared loginRequest, which for an anonymous
                    // login is whatever the last user login left there.
                    response.indentity = loginRequest.account;
                    loginData = response;
                    // The key and user id are written to mUris before the follow-up requests below
                    // build their URIs.
                    mUris.mSecureKey = response.securityKey;
                    mUris.userid = response.userProfile.id;
                    mProvision.deviceId = response.userDevice.id;
                    UserProfile user = response.userProfile;
                    if (user != null)
                    {
                        // The call URI joins the user id and the provision's device type with "@"
                        // through startCallUri.
                        mProvision.id = user.id.ToString();
                        mProvision.uri = startCallUri(user.id.ToString(), mProvision.deviceType);
                        mProvision.displayName = user.displayName;
                    }
                    mProvision.softwareVersion = VersionUtil.getSoftwareVersion();

                    // Needs mProvision.id, set just above, because the cached contact version is
                    // looked up by that id.
                    checkContactVersion();
                    getServerConfig();
                    getDeviceConfig();
                    getDeviceList();
                    getCloudMeetingList();
                    // Sends the profile's display name back to the server. The user login instead
                    // sends the device's display name.
                    SetDisplayName(user.displayName);
 
                    // Reported before onRestLoginResult, so the profile callback arrives first.
                    // This handler leaves mUserProfile unchanged.
                    mCallbacks.onRestUserProfileChanged(response.userProfile, response.userInEnterprise, response.userDevice);

                }
                catch (Exception e) { 
                    log.Info("handlAnonymouseLoginResponse, JsonUtil.toObject exception:" + e.StackTrace);
                    restRes = RestAPIResults.ServerError;
                }
            }
            mCallbacks.onRestLoginResult(response, restRes);
        }
        /*匿名登录呼叫分享码*/
        public void anonymousCallInfo(string shareCode)
        {
            log.Info("<--getSDKCallUriInfo--> shareCode :" + shareCode);
            // Looks up call details for a share code with a GET. The reply is reported with
            // CallInfoType.ANONYMOUS, which is how the callback tells it apart from the other
            // call-URL lookups.
            Uri uri = mUris.getAnonymousCallUriInfo(shareCode);
        
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleAnonymousCallInfo);
            
        }

        /// <summary>
        /// The parsed body is passed on only for a successful status with data. Otherwise the
        /// callback gets null together with the status result.
        /// </summary>
        private void handleAnonymousCallInfo(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + strQueryResult);
                response = (CallUrlInfoResponse)JsonUtil.toObject(strQueryResult, typeof(CallUrlInfoResponse));

            }
            mCallbacks.onRestCallUrlInfo(CallInfoType.ANONYMOUS,response, restRes);
        }

        /// <summary>
        /// Uses the same logout URI as Logout but a different handler, which sends no callback.
        /// </summary>
        public void anonymousLogout()
        {
            Uri uri = mUris.getLogout();
            // The loginRequest field is left unchanged by anonymous logout.
            HttpRequest httpRequest = new HttpPut(uri);
            HttpConnector.postExecute(httpRequest, handleAnonLogoutResponse);
        }

        private void handleAnonLogoutResponse(HttpResponse httpResponse)
        {
            // Clears the call URI, display name, key and user id whatever the status was. Only the
            // log records the outcome.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            mProvision.uri = "@DESK";
            mProvision.displayName = "";
            mUris.mSecureKey = "";
            mUris.userid = -1;
            log.Info("handleAnonLogoutResponse res: " + restRes);
        }

        /// <summary>
        /// Builds the same request as Login and shares its handler. The display name is emptied,
        /// and the model is the user name plus "Win", so "user1" gives "user1Win".
        /// </summary>
        public void sdkLogin(string extId, string username, string password)
        {
            //匿名展示名为空；sdk的用户的ID为字母(id_u)或数字(extId),以及密码
            loginRequest.deviceDisplayName = string.Empty;
            loginRequest.account = username;
            loginRequest.password = password;
            loginRequest.model = (username + "Win");

            String rqBody = JsonUtil.toJson(loginRequest);
            Uri uri = mUris.getLogin();
            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.setData(rqBody);
            // handleLoginResponse stores the session and queues the follow-up requests, as it does
            // for Login.
            HttpConnector.postExecute(httpRequest, handleLoginResponse);
        }
        
        /// <summary>
        /// Shares handleLogoutResponse, so it clears the session values and calls
        /// onRestLogoutResult like Logout. Unlike Logout, it sends no matter which account is
        /// logged in.
        /// </summary>
        public void sdkLogout()
        {
            Uri uri = mUris.getSDKLogout();
            HttpRequest httpRequest = new HttpPut(uri);
            HttpConnector.postExecute(httpRequest, handleLogoutResponse);
        }


        public void sdkGetUser(string extId, string displayName, string extUserId)
        {

            // The URI is built from the three arguments, and the request goes out as a GET with no
            // body.
            Uri uri = mUris.getSDKUser(extId, displayName, extUserId);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleSDKUserResponse);

        }
        /**
         *@summary response handler for get sdk user response
         *
         * @param httpResponse
         */
        private void handleSDKUserResponse(HttpResponse httpResponse)
        {
            // The parsed user goes to the callback only for a 2xx status with a body. Any other
            // outcome sends null with the status result.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);

            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                SDKUserResponse response = (SDKUserResponse)JsonUtil.toObject(strQueryResult, typeof(SDKUserResponse));
                
                mCallbacks.onRestSDKUserResponse(response,RestAPIResults.NoError);

            }
            else
            {

                mCallbacks.onRestSDKUserResponse(null, restRes);
            }
        }
        /**
         *@summary get Sdk Conference
         *
         * @param extId login extId
         * @param request sdkget
         */       
        public void sdkGetConference(string extId, SDKConferenceRequest request)
        {
            // The request object is serialized to JSON as the POST body.
            Uri uri = mUris.getSDKConference(extId);

            string rqBody = JsonUtil.toJson(request);
            HttpRequest httpRequest = new HttpPost(uri);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleSDKConferenceResponse);
        }

        /**
         *@summary response handler for sdkGetConference response
         *
         * @param httpResponse
         */        
        private void handleSDKConferenceResponse(HttpResponse httpResponse)
        {
            // As in handleSDKUserResponse, the callback gets either the parsed conference with
            // NoError or null with the status result.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);

            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                SDKConferenceResponse response = (SDKConferenceResponse)JsonUtil.toObject(strQueryResult, typeof(SDKConferenceResponse));
                mCallbacks.onRestSDKConferenceResponse(response, RestAPIResults.NoError);

            }
            else
            {

                mCallbacks.onRestSDKConferenceResponse(null, restRes);
            }

        }
  
        /// <summary>
        /// The account, password, empty display name and derived model are written into the shared
        /// loginRequest, so later anonymous logins and Logout see this account.
        /// </summary>
        public void Login(string username, string password)
        {
            loginRequest.deviceDisplayName = string.Empty;
            loginRequest.account = username;
            loginRequest.password = password;
            loginRequest.model = (username + "Win");

                String rqBody = JsonUtil.toJson(loginRequest);
                Uri uri = mUris.getLogin();
                HttpRequest httpRequest = new HttpPut(uri);
                httpRequest.setData(rqBody);
                HttpConnector.postExecute(httpRequest, handleLoginResponse);
        }

        /// <summary>
        /// Joins a value and a type with "@", so "1001" and "X" give "1001@X".
        /// </summary>
        private string startCallUri(string value, string type)
        {
            return value + "@" + type;
        }

        /// <summary>
        /// On success this stores the session values and profile, queues the follow-up requests,
        /// and reports the profile before the login result. Any exception turns the result into
        /// ServerError. onRestLoginResult is called once in every case, with the response possibly
        /// already filled in.
        /// </summary>
        private void handleLoginResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            LoginResponse response = null;
            if (restRes == RestAPIResults.NoError)
            {
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                try
                {
                    log.Info("---login--- response:" + strQueryResult);
                    response = (LoginResponse)JsonUtil.toObject(strQueryResult, typeof(LoginResponse));
                    // Tags the response with the account that was sent, taken from the shared
                    // loginRequest.
                    response.indentity = loginRequest.account;
                    loginData = response;
                    mUris.mSecureKey = response.securityKey;
                    mUris.userid = response.userProfile.id;
                    mProvision.deviceId = response.userDevice.id;
                    // Replaced only here. changePassword later reads this profile's cellPhone.
                    mUserProfile = response.userProfile;
                    if (mUserProfile != null)
                    {
                        mProvision.id = mUserProfile.id.ToString();
                        mProvision.uri = startCallUri(mUserProfile.id.ToString(), mProvision.deviceType);
                    }
                    mProvision.softwareVersion = VersionUtil.getSoftwareVersion();

                    // Runs after mProvision.id is set, because the contact version is looked up by
                    // the new id.
                    checkContactVersion();
                    getServerConfig();
                    getDeviceConfig();
                    getDeviceList();
                    getCloudMeetingList();
                    // Uses the device's display name, while the anonymous path uses the profile's.
                    SetDisplayName(response.userDevice.displayName);
                    
                    // Comes before onRestLoginResult, so listeners see the profile before the
                    // login result.
                    mCallbacks.onRestUserProfileChanged(response.userProfile, response.userInEnterprise, response.userDevice);

                } catch (Exception e) 
                { 
                    log.Info("handleLoginResponse, JsonUtil.toObject exception:" + e.StackTrace);
                    restRes = RestAPIResults.ServerError; 
                }

            }
            mCallbacks.onRestLoginResult(response, restRes);
        }

        /// <summary>
        /// The serial is stored before sending, so getLatestVersion and device reports use it even
        /// if the login later fails.
        /// </summary>
        public void GalvelioRoomlogin(string sn, string model)
        {
            mGalvelioRoomSn = sn;
            // The JSON is built by string concatenation. sn "A1" and model "M" give {"sn":"A1",
            // "model":"M"}. It is sent to the same login URI as a user login.
            string rqBody = "{\"sn\":\"" + sn + "\", \"model\":\"" + model + "\"}";
            Uri uri = mUris.getLogin();
            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.setData(rqBody);

            HttpConnector.postExecute(httpRequest, handleGalvelioRoomLoginResponse);
        }

        /// <summary>
        /// Shared by the plain and touch room logins. Unlike the user login, it needs a body, skips
        /// the device list, meeting list and display-name update, and leaves loginData and
        /// mUserProfile as they were.
        /// </summary>
        private void handleGalvelioRoomLoginResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleGalvelioRoomLoginResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                LoginEPResponse response = null;
                try
                {
                    string resultText = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("<--ep login resp info --> buf :" + resultText);
                    response = (LoginEPResponse)JsonUtil.toObject(resultText, typeof(LoginEPResponse));
                    mUris.mSecureKey = response.securityKey;
                    // The number must be a decimal integer. int.Parse throws otherwise, and the
                    // catch below reports ServerError.
                    mUris.userid = int.Parse(response.number);
                    mUris.deviceId = response.id;
                    mProvision.deviceId = response.id;
                    mProvision.id = response.number;
                    mProvision.uri = startCallUri(mProvision.id, mProvision.deviceType);
                    mProvision.displayName = response.name;
                    // Replaces the stored serial only when the server returns a non-empty one that
                    // differs.
                    if (response.sn != null && response.sn.Length>0 && mGalvelioRoomSn != response.sn)
                    {
                        mGalvelioRoomSn = response.sn;
                    }
                    mProvision.softwareVersion = VersionUtil.getSoftwareVersion();             

                    // The contact check and both config requests run after the ids are stored,
                    // because they read mProvision and mUris.
                    checkContactVersion();
                    getServerConfig();
                    getDeviceConfig();
                    // As for the user login, the result comes after the follow-up requests are
                    // queued, so an exception while queuing them is the only result reported.
                    mCallbacks.onRestLoginResult(response, restRes);

                }
                catch (Exception e)
                {
                    log.Info("handleGalvelioRoomLoginResponse, JsonUtil.toObject exception:" + e.StackTrace) ;
                    // The callback gets null with ServerError, even when the parse succeeded and a
                    // later step threw.
                    mCallbacks.onRestLoginResult(null, RestAPIResults.ServerError);
                }
            }
            else
            {
                // A failed status, or a success without a body, is reported with null and the
                // status result.
                mCallbacks.onRestLoginResult(null, restRes);
            }
        }

        /// <summary>
        /// Logs in by machine code on a separate URI. The body is concatenated the same way, and
        /// the reply takes the same path as GalvelioRoomlogin. The serial stored by that method is
        /// not touched here.
        /// </summary>
        public void GalvelioRoomTouchlogin(string machineCode)
        {
            string rqBody = "{\"machineCode\":\"" + machineCode + "\"}";
            Uri uri = mUris.getBruceTouchLogin();
            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleGalvelioRoomLoginResponse);
        }

        public void GalvelioRoomTouchLicenseActive(string machineCode, string activationCode)
        {
            // Both codes are placed into hand-built JSON. Licence failures come back as the
            // E_400_700001 and E_400_700003 results from GetRestResponseStatusCode.
            string rqBody = "{\"machineCode\":\"" + machineCode + "\", \"activationCode\":\"" + activationCode + "\"}";
            Uri uri = mUris.getBruceTouchLicenseActive();
            HttpRequest httpRequest = new HttpPost(uri);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleGalvelioRoomTouchLicenseActiveResponse);
        }

        /// <summary>
        /// The callback gets the parsed reply only on a successful status with a body, and null
        /// otherwise, along with the status result in both cases.
        /// </summary>
        private void handleGalvelioRoomTouchLicenseActiveResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleGalvelioRoomTouchLicenseActiveResponse res: " + restRes);
            TouchLicenseActiveResp response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string resultText = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--ep license active resp info --> buf :" + resultText);

                response = (TouchLicenseActiveResp)JsonUtil.toObject(resultText, typeof(TouchLicenseActiveResp));
            }
            mCallbacks.onRestLicenseActiveResult(response, restRes);
        }

        /// <summary>
        /// Delegates to RestUris with no request sent.
        /// </summary>
        public string getGalvelioRoomLiveUrl()
        {
            return mUris.getGalvelioRoomLiveUrl();
        }

        /// <summary>
        /// Returns the provision without calling updateScreenCount, which getProvisionConfigJson
        /// does before serializing.
        /// </summary>
        public Provision getProvision()
        {
            return mProvision;
        }
        public void Logout(string user)
        {
            // Only the account last placed in loginRequest can log out. Any other name is logged
            // and ignored, and no callback is sent.
            if (user != loginRequest.account)
            {
                log.Error("<--logout-->this user " + user + " isn't valid user");
                return;
            }
            

            Uri uri = mUris.getLogout();
            HttpRequest httpRequest = new HttpPut(uri);
            HttpConnector.postExecute(httpRequest, handleLogoutResponse);

        }

        /// <summary>
        /// Used by both Logout and sdkLogout. The session values are cleared before the callback
        /// whatever the status, so the client ends up logged out locally even when the server call
        /// fails.
        /// </summary>
        private void handleLogoutResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);

            mProvision.uri = "@DESK";
            mProvision.displayName = "";
            mUris.mSecureKey = "";
            mUris.userid = -1;
            log.Info("handleLogoutResponse res: " + restRes);
            mCallbacks.onRestLogoutResult(restRes);
        }

        public void getCustomConfig()
        {
            log.Info("<--get custom config -->");
            // Keyed by the device id that a login response stored in mProvision, so it needs a
            // login first.
            Uri uri = mUris.getCustomConfigUri(mProvision.deviceId);
            HttpRequest httpRequest = new HttpGet(uri);
            // The extra argument 6 goes to HttpConnector as given.
            HttpConnector.postExecute(httpRequest, handleCustomConfigResponse, 6);
        }

        private void handleCustomConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            // Starts as an empty object, so the callback gets an instance even on failure or an
            // empty body. The status is not passed on.
            CustomConfigs response = new CustomConfigs();

            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleCustomConfigResponse: " + data);
                if (data.Length > 0)
                {
                    response = (CustomConfigs)JsonUtil.toObject(data, typeof(CustomConfigs));
                }
            }
            
            log.Info("handleDeviceConfigResponse res: " + restRes);
            mCallbacks.onRestCustomConfigResponse(response);
        }

        public void getDeviceConfig()
        {
            log.Info("<--get device config -->");
            Uri uri = mUris.getDeviceConfigUri(mProvision.deviceId);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleDeviceConfigResponse);
        }

        private void handleDeviceConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);

            // Failures and empty bodies are only logged. The callback runs only when a non-null
            // ConfigInfo was parsed.
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleDeviceConfigResponse: " + data);
                if (data.Length > 0)
                {
                    // The parsed JSON is the ConfigInfo alone, which is wrapped in a new
                    // DeviceConfigs for the callback.
                    DeviceConfigs response = new DeviceConfigs();
                    response.config = (DeviceConfigs.ConfigInfo)JsonUtil.toObject(data, typeof(DeviceConfigs.ConfigInfo));

                    if (response != null && response.config != null)
                    {
                        mCallbacks.onRestDeviceConfigResponse(response);
                    }
                }
            }

            log.Info("handleDeviceConfigResponse res: " + restRes);
        }

        /// <summary>
        /// Sends the caller's JSON unchanged as a PUT to the same device-config URI that
        /// getDeviceConfig reads. The result is only logged.
        /// </summary>
        public void SetDeviceConfig(string configJson)
        {
            log.Info("<--SetDeviceConfig--> : " + configJson);
            Uri uri = mUris.getDeviceConfigUri(mProvision.deviceId);
            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.setData(configJson);
            HttpConnector.postExecute(httpRequest, handlSetDeviceConfigResponse);
        }

        private void handlSetDeviceConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handlSetDeviceConfigResponse res: " + restRes);
        }


        /// <summary>
        /// Queued by every login handler. Its handler fills mUris.mServerCofig, which
        /// connectTestRun, getLogServer and the HTML5 URL getters depend on.
        /// </summary>
        public void getServerConfig()
        {
            log.Info("<--get server config-->");

            Uri uri = mUris.getConfig();
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleServerConfigResponse);
        }

        private void handleServerConfigResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);

            // Failures are only logged. The stored config and the callbacks change only for a
            // successful, non-null parse.
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleServerConfigResponse: " + data);
                ServerConfigResponse response = (ServerConfigResponse)JsonUtil.toObject(data, typeof(ServerConfigResponse));
                if (response != null)
                {
                    // Stored first, because the HTML5 URLs below are built by mUris after this
                    // value is in place.
                    mUris.mServerCofig = response;
                    mProvision.stunServer = mUris.mServerCofig.stunserver;

                    // The HTML5 URL set is rebuilt from mUris and reported before
                    // onRestServerConfigChanged.
                    Html5Urls html5Urls = new Html5Urls();
                    html5Urls.meetingControlUrl = mUris.getMeetingControlUrl();
                    html5Urls.shareCenterUrl = mUris.getShareCenterUrl();
                    html5Urls.liveListUrl = mUris.getGalvelioLiveListUrl();
                    html5Urls.liveInfoUrl = mUris.getGalvelioLiveInfoUrl();
                    html5Urls.liveHostUrl = mUris.getHostLiveUrl();
                    html5Urls.pcScheduledMeetingUrl = mUris.getScheduledMeetingUrl();
                    html5Urls.pcEditScheduledMeetingUrl = mUris.getEditScheduledMeetingUrl();
                    html5Urls.pcJoinMeetingUrl = mUris.getJoinMeetingUrl();
                    html5Urls.pcInviteMeetingUrl = mUris.getInviteMeetingUrl();
                    html5Urls.pcHostMeetingUrl = mUris.getHostMeetingUrl();
                    html5Urls.pcEditLiveUrl = mUris.getEditLiveUrl();
                    html5Urls.pcCalendarUrl = mUris.getMyCalendarUrl();
                    html5Urls.pcContactUrl = mUris.getContactUrl();
                    html5Urls.pcMeetingDetailUrl = mUris.getMeetingDetailUrl();
                    mCallbacks.onRestHtml5UrlChanged(html5Urls);

                    mCallbacks.onRestServerConfigChanged(response);


                }

            }

            log.Info("handleServerConfigResponse res: " + restRes);
        }

        /// <summary>
        /// Starts one round of connection tests from the stored server config. It does nothing if
        /// no config has been loaded or the config lists no tests. Each test with a non-empty
        /// address gets its own GET, carrying the test and the round number.
        /// </summary>
        public void connectTestRun()
        {
            log.Info("<--connectTestRun-->");
            // Checks that the config exists, has a test list, and that the list is not empty.
            if (mUris.mServerCofig != null
                && mUris.mServerCofig.connectionTest != null
                && mUris.mServerCofig.connectionTest.Length > 0)
            {

                foreach (connectionTestInfo test in mUris.mServerCofig.connectionTest)
                {
                    if (test.addr.Length > 0)
                    {


                        Uri uri = Utils.ResourceHelper.CreateUri(test.addr);
                        HttpRequest httpRequest = new HttpGet(uri);
                        // The callback data travels with the request, so each reply knows which
                        // test and which round it belongs to.
                        ConnectTestCallBackData connectTestCallBackData = new ConnectTestCallBackData();
                        connectTestCallBackData.testTarget = test;
                        connectTestCallBackData.sequence = mConnectTestSeq;
                        httpRequest.RespCallbackData = connectTestCallBackData;
                        // Each request uses the timeout named by its own test.
                        HttpConnector.postExecuteConnectTest(httpRequest, connectTestResponse, test.timeout);
                    }
                }
                // Incremented once per round, not per test. Three tests in the first round all
                // carry 0, and the next round uses 1.
                mConnectTestSeq++;
            }
        }


        /// <summary>
        /// Builds a one-entry report for one test reply and sends it. A reply with no matching test
        /// in the current config is dropped without a report.
        /// </summary>
        private void connectTestResponse(HttpResponse httpResponse)
        {
            log.Info("<--connectTestResponse-->");

            if (httpResponse == null || !(httpResponse.RespCallbackData is ConnectTestCallBackData))
            {
                log.Warn("connectTestResponse : httpResponse or RespCallbackData is null.");
                return;
            }

            ConnectTestCallBackData connectTestData = httpResponse.RespCallbackData as ConnectTestCallBackData;

            ConnectTestResultReport reportResult = new ConnectTestResultReport();

            reportResult.sequence = connectTestData.sequence;
            reportResult.type = mUris.deviceType();

            // Each report carries exactly one test result, so a round with three tests produces
            // three separate reports.
            reportResult.test = new ConnectTestResultReport.testResult[1];
            ConnectTestResultReport.testResult result = new ConnectTestResultReport.testResult();

            reportResult.test[0] = result;

            reportResult.test[0].addr = connectTestData.testTarget.addr;
            // Starts as FAILURE with an empty reason. Only a matching body changes it to OK.
            reportResult.test[0].result = "FAILURE";
            reportResult.test[0].reason = string.Empty;

            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);

            connectionTestInfo test = null;
            // Looks the address up in the config held now, which a newer server config may have
            // replaced since the test was sent.
            foreach (connectionTestInfo cti in mUris.mServerCofig.connectionTest)
            {
                if (cti.addr == reportResult.test[0].addr)
                {
                    test = cti;
                    break;
                }
            }
            if (test == null)
            {
                log.Info("connectTestResponse, can't find test url: " + reportResult.test[0].addr);              
                return;

            }

            // A 2xx reply is OK only if the body equals the test's expected result string exactly.
            // Any other body, or no body, is reported as UNPARSABLE_RESPONSE.
            if (restRes == RestAPIResults.NoError)
            {
                if (httpResponse.hasData())
                {
                    string responsestr = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                    log.Info("connectTestResponse, responsestr: " + responsestr + ", test.result: " + test.test.result);
                    if (responsestr == test.test.result)
                    {
                        reportResult.test[0].result = "OK";

                    }
                    else
                    {
                        reportResult.test[0].reason = "UNPARSABLE_RESPONSE";       
                    }

                }
                else
                {
                    reportResult.test[0].reason = "UNPARSABLE_RESPONSE";
                }                
            }
            else if (restRes == RestAPIResults.NoResponse)
            {
                reportResult.test[0].reason = "TIMEOUT";
            }
            else
            {
                // Any other status result, such as ServerError for a 404, is reported as
                // UNREACHABLE.
                reportResult.test[0].reason = "UNREACHABLE";
            }

            ConnectTestReportCallBackData reportResultData = new ConnectTestReportCallBackData();
            reportResultData.reportResult = reportResult;
            // A new report starts with zero retries. handleConnectTestReportResponse raises this
            // count on each resend.
            reportResultData.retry = 0;

            sendConnectTestReport(reportResultData);
        }

        /// <summary>
        /// PUTs the report as JSON. The whole callback data, including the retry count, rides along
        /// with the request so a failed send can be resent.
        /// </summary>
        private void sendConnectTestReport(ConnectTestReportCallBackData reportResultData)
        {

            log.Info("reportResult, test url: " + reportResultData.reportResult.test[0].addr + ", result: " + reportResultData.reportResult.test[0].result);

            Uri uri = mUris.getConnectTestReportUrl();

            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.RespCallbackData = reportResultData;
            httpRequest.setData(JsonUtil.toJson(reportResultData.reportResult));
            HttpConnector.postExecute(httpRequest, handleConnectTestReportResponse);
        }



        /// <summary>
        /// Resends a report that did not get a 2xx reply while its retry count is 3 or less.
        /// Counting from 0, that allows four resends, so at most five sends of one report.
        /// Successes are only logged.
        /// </summary>
        private void handleConnectTestReportResponse(HttpResponse httpResponse)
        {
            if (httpResponse == null || !(httpResponse.RespCallbackData is ConnectTestReportCallBackData))
            {
                log.Warn("handleConnectTestReportResponse : httpResponse or RespCallbackData is null.");
                return;
            }

            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("<--handleConnectTestReportResponse, result: " + restRes + " -->");

            if (restRes != RestAPIResults.NoError)
            {
                ConnectTestReportCallBackData connectTestReportCallBackData = httpResponse.RespCallbackData as ConnectTestReportCallBackData;
                log.Info("<--handleConnectTestReportResponse, Code : " + httpResponse.Code + ", retry: " + connectTestReportCallBackData.retry + " -->");
                if (connectTestReportCallBackData.retry <= 3)
                {
                    // A 409 resets the round counter to zero, both in this class and in this
                    // report, before the resend. Reports already built for other tests keep their
                    // own sequence.
                    if (httpResponse.Code == 409)
                    {
                        this.mConnectTestSeq = 0;
                        connectTestReportCallBackData.reportResult.sequence = this.mConnectTestSeq;
                    }

                    // The same callback-data object is changed and sent again, so its retry count
                    // keeps growing across attempts.
                    connectTestReportCallBackData.retry++;
                    sendConnectTestReport(connectTestReportCallBackData);
                }
            }
        }

        /// <summary>
        /// The GET's reply updates the user id in mUris and the provision id.
        /// </summary>
        public void getGalvelioNumber()
        {
            log.Info("<--get galvelio number-->");
            Uri uri = mUris.getGalvelioNumber();
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleGalvelioNumberResponse);
        }

        private void handleGalvelioNumberResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            string strQueryResult = string.Empty;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                // The body must be a decimal integer. int.Parse throws on anything else before the
                // callback is reached.
                mUris.userid = int.Parse(strQueryResult);
                mProvision.id = strQueryResult;
            }
            // On failure the callback gets an empty string with the status result.
            mCallbacks.onRestGalvelioNumberChanged(strQueryResult, restRes);
        }

        public void getDeviceList()
        {
            log.Info("<--get device list-->");
            Uri uri = mUris.getDevicesList();
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleDeviceListResponse);
        }

        /// <summary>
        /// Passes the parsed list only for a successful status with a body, and null otherwise.
        /// </summary>
        private void handleDeviceListResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            List<UserDevice> response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (List<UserDevice>)JsonUtil.toObject(data, typeof(List<UserDevice>));
            }
            mCallbacks.onRestUserDeviceListChanged(response, restRes);
        }

        public void getUserIdCallUrlInfo(string userId)
        {
            log.Info("<--getUserIdCallUriInfo--> userId :" + userId);
            // The reply takes the same path as getCallUrlInfo and is reported as NORMAL.
            Uri uri = mUris.getCallUriInfoWithUserId(userId);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCallUrlInfo);
        }

        public void getIncomingCallUrlInfo(string callUrl, bool isConfReplace)
        {
            log.Info("<--getIncomingCallUrlInfo--> callUrl :" + callUrl);
            Uri uri = mUris.getIncomingCallUriInfo(callUrl);

            HttpRequest httpRequest = new HttpGet(uri);
            // The flag only chooses the handler. A conference replace is reported as NORMAL and
            // any other call as INCOMING, and both parse the same reply type.
            if (isConfReplace)
            {
                HttpConnector.postExecute(httpRequest, handleReplaceIncomingCallUrlInfo);
            }
            else
            {
                HttpConnector.postExecute(httpRequest, handleIncomingCallUrlInfo);
            }
        }

        /**
               *@summary response handler for get call url info response
               *
               * @param httpResponse
               */
        private void handleReplaceIncomingCallUrlInfo(HttpResponse httpResponse)
        {
            // Identical to handleIncomingCallUrlInfo except that it reports CallInfoType.NORMAL.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + strQueryResult);
                response = (CallUrlInfoResponse)JsonUtil.toObject(strQueryResult, typeof(CallUrlInfoResponse));

            }
            mCallbacks.onRestCallUrlInfo(CallInfoType.NORMAL,response, restRes);
        }

        /**
         *@summary response handler for get call url info response
         *
         * @param httpResponse
         */
        private void handleIncomingCallUrlInfo(HttpResponse httpResponse)
        {
            // The parsed info is passed only for a successful status with a body, tagged INCOMING.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + strQueryResult);
                response = (CallUrlInfoResponse)JsonUtil.toObject(strQueryResult, typeof(CallUrlInfoResponse));

            }
            mCallbacks.onRestCallUrlInfo(CallInfoType.INCOMING, response, restRes);
        }

        public void getCallUrlInfo(string number)
        {
            log.Info("<--get call url info --> number :" + number);
            // Passes an empty second argument to the URI builder.
            Uri uri = mUris.getCallUriInfo(number, "");
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCallUrlInfo);
        }
        /**
        *@summary Get InApp room Scheduled 
        *
        * @param number InApp room number
        */  
        public void sdkGetCallUrlInfo(string number)
        {
            // Uses the SDK URI builder but the shared handleCallUrlInfo, so its reply is reported
            // as NORMAL.
            log.Info("<--getSDKCallUriInfo--> number :" + number);
            Uri uri = mUris.getSDKCallUriInfo(number, "");
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCallUrlInfo);
        }

        /**
         *@summary response handler for get call url info response
         *
         * @param httpResponse
         */
        private void handleCallUrlInfo(HttpResponse httpResponse)
        {
            // Shared by getUserIdCallUrlInfo, getCallUrlInfo and sdkGetCallUrlInfo, so the
            // callback cannot tell which of them made the request.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            CallUrlInfoResponse response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strQueryResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("<--get call url info --> buf :" + strQueryResult);
                response = (CallUrlInfoResponse)JsonUtil.toObject(strQueryResult, typeof(CallUrlInfoResponse));

            }
            mCallbacks.onRestCallUrlInfo(CallInfoType.NORMAL, response, restRes);
        }

        public void validateCalleePassword(string number, string password)
        {
            log.Info("<--validate callee password-->, number=" + number);
            Uri uri = mUris.getValidatePwd();
            // The anonymous object serializes to a JSON object with fields number and passwd.
            String rqBody = JsonUtil.toJson(new { number = number, passwd = password });
            HttpRequest httpRequest = new HttpPut(uri);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleValidatePWResponse);
        }

        private void handleValidatePWResponse(HttpResponse httpResponse)
        {
            // Only the status result is reported. A 401 maps to E_401_InvalidConfPassword.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            mCallbacks.onRestValidatePasswordResult(restRes);
        }

        public void getCloudMeetingList()
        {
            log.Info("<--get cloud meeting list-->");
            Uri uri = mUris.getCloudMettingRoomsList();
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCloudMeetingList);
        }

        /// <summary>
        /// Passes the parsed room list only on a successful status with a body, and null otherwise.
        /// Login handlers queue this request.
        /// </summary>
        private void handleCloudMeetingList(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            List<CloudMeetingRoom> response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (List<CloudMeetingRoom>)JsonUtil.toObject(data, typeof(List<CloudMeetingRoom>));
            }
            mCallbacks.onRestCloudMeetingListChanged(response, restRes);
        }

        public void getCircleOfGalvelio(string galvelioId)
        {
            log.Info("<--get circle--> galvelio id: " + galvelioId);
            Uri uri = mUris.getCircleOfGalvelio(galvelioId);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCirCleGalvelioResponse);
        }

        private void handleCirCleGalvelioResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            // Sends nothing to the callbacks. The outcome only reaches the log.
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                ServerConfigResponse response = (ServerConfigResponse)JsonUtil.toObject(data, typeof(ServerConfigResponse));
            }
            log.Info("handleCirCleGalvelioResponse res: " + restRes);
        }

        public void getLatestVersion(string platform)
        {
            log.Info("<--get lastest version-->");
            // Sends the stored room serial, which stays empty unless GalvelioRoomlogin has run.
            Uri uri = mUris.getVersion(platform, mGalvelioRoomSn);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleSWVersionResponse);
        }

        private void handleSWVersionResponse(HttpResponse httpResponse)
        {
            // The callback gets either the parsed version reply or null, together with the status
            // result.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            VersionResponse response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (VersionResponse)JsonUtil.toObject(data, typeof(VersionResponse));
            }
            mCallbacks.onRestUpgradeEvent(response, restRes);
        }

        public void getEnterpriseContacts()
        {
            Uri uri = mUris.getEnterContactUrl();
            HttpRequest httpRequest = new HttpPost(uri);

            // Reads the cached contact version for the current provision id.
            EnterpriseContactVersion ecv = mDbMgr.getContactsVersion(mProvision.id);

            // Wraps the one serialized version record in brackets, so the POST body is a JSON
            // array with a single element.
            string msgBody = "[" + JsonUtil.toJson(ecv) + "]";
            httpRequest.setData(msgBody);

            log.Info("<--get enterprise contacts--> msgBody: " + msgBody);
            HttpConnector.postExecute(httpRequest, handleEntContResponse);
        }

        private void handleEntContResponse(HttpResponse httpResponse)
        {
            // The parsed contacts go to the callback only on a successful status with a body, and
            // null otherwise.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            EntContResponse response = null;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (EntContResponse)JsonUtil.toObject(data, typeof(EntContResponse));
            }
            mCallbacks.onRestEnterpriseContactsResult(response, restRes);

        }

        /// <summary>
        /// Clears all cached enterprise contact versions and contact data when the stored version
        /// for the current id is missing or incomplete: a null record, a null or empty user id, a
        /// null enterprise id, or a version of zero.
        /// </summary>
        private void checkContactVersion()
        {
            EnterpriseContactVersion ecv = mDbMgr.getContactsVersion(mProvision.id);

            if (ecv == null
                || ecv.userID == null
                || ecv.enterpriseId == null
                || ecv.userID == string.Empty
                || ecv.vs == 0)
            {
                this.mDbMgr.clearAllEntConVer();
                this.mDbMgr.clearAllEntConInfo();
            }

        }

        /**
         *@summary Check if the conference need record authority
         *
         * @param conferenceNo
         */
        public void checkRecordAuth(string conferenceNo)
        {
            // The conference number becomes part of the URI, and the request is a GET with no
            // body.
            log.Info("<--checkRecordAuth--> conferenceNo: " + conferenceNo);
            Uri uri = mUris.getRecordAuthorUrl(conferenceNo);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleRecordAuthResponse);
        }

        /**
        *@summary response handler for record authority query response
        *
        * @param httpResponse
        */
        private void handleRecordAuthResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleRecordAuthResponse res: " + restRes);
            // A default instance is sent when the request fails or returns no body, so the
            // callback gets an object in every case.
            RecordAuthor response = new RecordAuthor();
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (RecordAuthor)JsonUtil.toObject(data, typeof(RecordAuthor));
            }
            mCallbacks.onRestRecordAuthResult(response, restRes);
        }

        /**
         *@summary check if user has storage authority to record
         *
         * @param recordingUrl
         */
        public void checkChargeStorage(string recordingUrl)
        {
            log.Info("<--checkChargeStorage--> recordingUrl: " + recordingUrl);
            // The recording URL is handed to the URI builder, and the request is a GET with no
            // body.
            Uri uri = mUris.getChargeStorageUrl(recordingUrl);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleChargeStorageResponse);
        }

        /**
        *@summary response handler for storage authority query response
        *
        * @param httpResponse
        */
        private void handleChargeStorageResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleChargeStorageResponse res: " + restRes);
            // As with the record-authority check, a default instance reaches the callback when no
            // body is parsed.
            ChargeStorage response = new ChargeStorage();
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (ChargeStorage)JsonUtil.toObject(data, typeof(ChargeStorage));
            }
            mCallbacks.onRestChargeStorageResult(response, restRes);
        }
        /**
         *@summary change displayname  upon user's request
         *
         * @param displayname
         */
        public void SetDisplayName(string name)
        {
            // PUTs a JSON object holding only the display name. Both user login handlers call it
            // after login, and its result is only logged.
            log.Info("<--SetDisplayName--> name: " + name);
            Uri uri = mUris.getSetDisplayNameUrl();
            HttpRequest httpRequest = new HttpPut(uri);
            DisplayName displayName = new DisplayName();
            displayName.displayName = name;
            string rqBody = JsonUtil.toJson(displayName);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handlSetDisplayNameResponse);

        }

        private void handlSetDisplayNameResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handlSetDisplayNameResponse res: " + restRes);
        }

        /**
         *@summary post handsUp message
         *
         * @param conferenceNo handsUp conference number
         */
        public void handsUp(string conferenceNo)
        {
            log.Info("<--handsUp--> conferenceNo: " + conferenceNo);
            Uri uri = mUris.getHandsUpUrl(conferenceNo);
            // POSTs with no body. The reply is only logged.
            HttpRequest httpRequest = new HttpPost(uri);
            HttpConnector.postExecute(httpRequest, handleHandsUpResponse);
        }

        /**
        *@summary post handsUp response result
        *
        * @param httpResponse 
        */
        private void handleHandsUpResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleHandsUpResponse res: " + restRes);
        }

        /**
        *@summary post handsDown message
        *
        * @param conferenceNo handsDown conference number
        */
        public void handsDown(string conferenceNo)
        {
            log.Info("<--handsDown--> conferenceNo: " + conferenceNo);
            Uri uri = mUris.getHandsDownUrl(conferenceNo);
            // POSTs with no body. The reply is only logged.
            HttpRequest httpRequest = new HttpPost(uri);
            HttpConnector.postExecute(httpRequest, handleHandsDownResponse);
        }

        /**
         *@summary post handsDown response result
         *
         * @param httpResponse 
         */
        private void handleHandsDownResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleHandsDownResponse res: " + restRes);
        }

        /**
         *@summary post stop presentation message
         *
         * @param conferenceNo stop  conference number
         */
        public void endSpeaking(string conferenceNo)
        {
            log.Info("<--endSpeaking--> conferenceNo: " + conferenceNo);
            Uri uri = mUris.getEndSpeakingUrl(conferenceNo);
            // POSTs with no body, and the result is only logged.
            HttpRequest httpRequest = new HttpPost(uri);
            HttpConnector.postExecute(httpRequest, handleEndSpeakingResponse);
        }

        /**
         *@summary post endSpeaking response result
         *
         * @param httpResponse 
         */
        private void handleEndSpeakingResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleEndSpeakingResponse res: " + restRes);
        }

        public void changePassword(string password, string newPassword, string phone, string verficationCode)
        {
            log.Info("<--changePassword--> ");
            Uri uri = mUris.getPasswordModifyUrl();
            HttpRequest httpRequest = new HttpPut(uri);
            PasswordProfile psProfile = new PasswordProfile();
            // A non-empty phone argument becomes the account. Otherwise the cell phone from the
            // last user login profile is used, and that is empty before any such login.
            if (phone.Length > 0)
            {
                psProfile.account = phone;
            }
            else
            {
                psProfile.account = mUserProfile.cellPhone;
            }
            psProfile.deviceSn = SysInfoUtil.getSystemSerial();
            psProfile.verificationCode = verficationCode;
            psProfile.password = password;
            psProfile.newPassword = newPassword;
            // Saved before sending so the handler can report the new password. The handler reports
            // it whatever the outcome.
            mChangedPassword = newPassword;
            string rqBody = JsonUtil.toJson(psProfile);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleChangePasswordResponse);
        }


        private void handleChangePasswordResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleChangePasswordResponse res: " + restRes);
            // The new password is passed with every result, including failures.
            mCallbacks.onRestChangedPasswordResult(mChangedPassword, restRes);
        }

        public void vertifyVerficationCode(string cellPhone, string vertificationCode)
        {
            log.Info("<--getVerficationCode--> ");
            // The phone and code are placed in the URI of a GET.
            Uri uri = mUris.getVertifyVertificationCodeUrl(cellPhone, vertificationCode);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleVerifyVerificationCodeResponse);
        }

        private void handleVerifyVerificationCodeResponse(HttpResponse httpResponse)
        {
            // The body is only logged. The callback gets just the status result.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleVertifyVerificationCodeResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strVertifyVerificationCodeResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleVertifyVerificationCodeResponse: buf: " + strVertifyVerificationCodeResult);
            }

            mCallbacks.onRestVerifyVerficationCodeResult(restRes);
        }

        public void getVerficationCode(string cellPhone, bool isRegister)
        {
            log.Info("<--getVerficationCode--> ");
            // The flag picks the URI. The POST body carries the phone and this machine's serial.
            Uri uri = mUris.getVerificationCodeUrl(isRegister);
            HttpRequest httpRequest = new HttpPost(uri);
            VerificationCodeProfile vcProfile = new VerificationCodeProfile();
            vcProfile.phone = cellPhone;
            vcProfile.deviceSn = SysInfoUtil.getSystemSerial();
            string rqBody = JsonUtil.toJson(vcProfile);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleVerificationCodeResponse);
        }

        private void handleVerificationCodeResponse(HttpResponse httpResponse)
        {
            // The body is only logged, and the callback gets just the status result.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleVerifyCodeResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strVerificationCodeResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleVerificationCodeResponse: buf: " + strVerificationCodeResult);
            }

            mCallbacks.onRestGetVerficationCodeResult(restRes);
        }

        public void registerAccount(string cellPhone, string displayName, string password, string email, string verificationCode)
        {
            log.Info("<--registerAccount--> ");
            Uri uri = mUris.getRegisterUrl();
            HttpRequest httpRequest = new HttpPost(uri);
            RegisterProfile registerProfile = new RegisterProfile();
            RegisterUserProfile registerUser = new RegisterUserProfile();
            registerUser.cellPhone = cellPhone;
            registerUser.displayName = displayName;
            registerProfile.password = password;
            // The cell phone serves both as the profile's phone and as the login identifier.
            registerProfile.loginIdentifier = cellPhone;
            registerProfile.verificationCode = verificationCode;
            registerProfile.email = email;
            registerProfile.user = registerUser;
            string rqBody = JsonUtil.toJson(registerProfile);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleRegisterResponse);
        }

        private void handleRegisterResponse(HttpResponse httpResponse)
        {
            // Only the status result reaches the callback. A 600001 error code maps to
            // E_40X_600001_EmailExist.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleRegisterResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strRegisterResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleRegisterResponse: buf: " + strRegisterResult);
            }
            mCallbacks.onRestRegisterResult(restRes);
        }

        public void bindEmail(string email)
        {
            log.Info("<--registerAccount--> ");
            Uri uri = mUris.getBindEmailUrl();
            HttpRequest httpRequest = new HttpPut(uri);
            // PUTs a profile whose mail field holds the address.
            BindEmailProfile emailProfile = new BindEmailProfile();
            emailProfile.mail = email;
            string rqBody = JsonUtil.toJson(emailProfile);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleBindEmailResponse);
        }

        private void handleBindEmailResponse(HttpResponse httpResponse)
        {
            // The body is only logged. The callback gets the status result alone.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleBindEmailResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strBindEmailResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleBindEmailResponse: buf: " + strBindEmailResult);
            }
            mCallbacks.onRestBindEmailResult(restRes);
        }

        public void checkRegisterFormat(int type, string validateStr)
        {
            log.Info("<--checkRegisterInfoFormat--> ");
            // The type and the string to check are both placed in the URI of a GET.
            Uri uri = mUris.getCheckRegisterFormatUrl(type, validateStr);
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCheckRegisterFormatResponse);
        }

        private void handleCheckRegisterFormatResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleCheckRegisterFormatResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strRegisterFormatResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("handleCheckRegisterFormatResponse: buf: " + strRegisterFormatResult);
                // A 2xx reply counts as success only if its body is exactly "true". A body of
                // "false" is reported as ServerError.
                if (!strRegisterFormatResult.Equals("true"))
                {
                    restRes = RestAPIResults.ServerError;
                }
            }
            mCallbacks.onRestCheckRegisterFormatResult(restRes);
        }

        public void modifyCloudMeeting(CloudMeetingRoom meeting)
        {
            log.Info("<--modifyCloudMeeting--> ");
            // The meeting's id picks the URI, and the whole meeting is sent as JSON. The result is
            // only logged.
            Uri uri = mUris.getCloudMeetingModifyUrl(meeting.id);
            HttpRequest httpRequest = new HttpPut(uri);
            String rqBody = JsonUtil.toJson(meeting);
            httpRequest.setData(rqBody);
            HttpConnector.postExecute(httpRequest, handleModifyCloudMeetingResponse);
        }

        private void handleModifyCloudMeetingResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleModifyCloudMeetingResponse res: " + restRes);
        }

        public void checkWssTime()
        {
            log.Info("<--endSpeaking--> conferenceNo: ");
            // Asks for the server time. The handler compares it with the local clock.
            Uri uri = mUris.getCheckWssTimeUrl();
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleCheckWssTimeResponse);
        }

        private void handleCheckWssTimeResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleCheckWssTimeResponse res: " + restRes);
            WssTimeResponse response = new WssTimeResponse();
            // Stays 0 unless the reply parsed, so a failed request compares 0 with the default
            // instance's time.
            Int64 localTime = 0;
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string data = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                response = (WssTimeResponse)JsonUtil.toObject(data, typeof(WssTimeResponse));
                // Subtracting the 1970 start from the UTC now gives milliseconds since the Unix
                // epoch.
                DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                TimeSpan span = DateTime.UtcNow - jan1st1970;
                localTime = (Int64)span.TotalMilliseconds;
            }
            Int64 diff = Math.Abs(localTime - response.time);
            log.Debug("handleCheckWssTimeResponse time : " + diff);
            // 72 * 60 * 60 * 1000 is 259,200,000 ms. A server time that differs by 300,000,000 ms
            // in either direction triggers onRestLocalTimeError.
            if (diff >= 72 * 60 * 60 * 1000) //72小时
            {
                mCallbacks.onRestLocalTimeError(restRes);
            }
        }

        public string getProvisionConfigJson()
        {
            // Refreshes the screen count before serializing, so the JSON reflects the current
            // displays.
            mProvision.updateScreenCount();
            return Utils.Common.JsonUtil.toJson(mProvision);
        }

        /// <summary>
        /// Both getters return what RestUris builds from its stored state.
        /// </summary>
        public Uri getLogUploadServerUri()
        {
            return mUris.getDebugLogUpload();
        }

        public Uri getPushServerUri()
        {
            return mUris.getPushServerUri();
        }
        /// <summary>
        /// 获取当前Geo坐标
        /// </summary>
        /// <returns></returns>
        public GeoCoordinate GetGeoCoordinate()
        {
            // Returns null when the watcher was never created or reading the position throws.
            // Otherwise it returns the watcher's current location, which may be unknown.
            GeoCoordinate thisCoordinate = null;
            if (mGeoCoordinateWatcher != null)
            {
                try
                {
                    thisCoordinate = mGeoCoordinateWatcher.Position.Location;
                }
                catch (Exception e)
                {
                    log.Error(e.StackTrace);
                }
                
            }
            return thisCoordinate;
        }

        public string getLogServer()
        {
            // Needs a server config stored by handleServerConfigResponse. With none stored,
            // reading it throws a NullReferenceException.
            return mUris.mServerCofig.logServer;
        }
        /// <summary>
        /// 发送包含位置坐标的设备事件上报
        /// </summary>
        public void sendDeviceEventReport()
        {
            // POSTs a device-info report built from the device id, user id, serial, OS and model
            // data, with location included only when known.
            Uri uri = mUris.getEventReportUrl();
            HttpRequest httpRequest = new HttpPost(uri);
            DeviceReport deviceReport = new DeviceReport();

            DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Milliseconds since the Unix epoch become the report's createTime.
            TimeSpan span = DateTime.UtcNow - jan1st1970;

            GeoCoordinate thisCoordinate = null;
            if (mGeoCoordinateWatcher != null)
            {
                try
                {
                    thisCoordinate = mGeoCoordinateWatcher.Position.Location;
                }
                catch (Exception e)
                {
                    log.Error(e.StackTrace);
                }
            }

            deviceReport.collection = "deviceinfo";
            deviceReport.content.createTime = (Int64)span.TotalMilliseconds;
            deviceReport.content.deviceId = mProvision.deviceId.ToString();
            // Galvelio devices report type 7 with the serial from room login. All others report 5
            // with this machine's serial, the same 5 used as the login device type.
            if( mUris.mDeviceType == WinDeviceType.Galvelio)
            {
                deviceReport.content.deviceType = 7;
                deviceReport.content.sn = mGalvelioRoomSn;
            }
            else
            {
                deviceReport.content.deviceType = 5;
                deviceReport.content.sn = SysInfoUtil.getSystemSerial();
            }
            deviceReport.content.userId = mUris.userid;

            deviceReport.content.msg.hwVersion = SysInfoUtil.getModelName();
            // Coordinates are filled only when a location was read and is not unknown.
            if (thisCoordinate != null && !thisCoordinate.IsUnknown)
            {
                deviceReport.content.msg.latitude = thisCoordinate.Latitude;
                deviceReport.content.msg.longitude = thisCoordinate.Longitude;
            }
            deviceReport.content.msg.osVersion = Environment.OSVersion.ToString();

            deviceReport.content.msg.sysType = "windows-app";
            deviceReport.content.msg.version = 1;

            string msgBody = JsonUtil.toJson(deviceReport);
            httpRequest.setData(msgBody);

            log.Info("<-- post device event report --> msgBody: " + msgBody);
            HttpConnector.postExecute(httpRequest, handleDeviceEventReportResponse);
        }

        private void handleDeviceEventReportResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleEventReportResponse res: " + restRes);
        }

        public void sendEventReport(EventReportInfoManaged info)
        {
            Uri uri = mUris.getEventReportUrl();
            // Returns without sending when no report URI is available. The same check appears in
            // sendCDRReport.
            if (uri == null)
                return;
            HttpRequest httpRequest = new HttpPost(uri);

            // The caller's prepared string is posted as-is, without further serialization.
            string msgBody =  info.reportInfo; 
            httpRequest.setData(msgBody);

            log.Info("<-- post event report --> msgBody: " + msgBody);
            HttpConnector.postExecute(httpRequest, handleEventReportResponse);
        }

       

        private void handleEventReportResponse(HttpResponse httpResponse)
        {
            // The result is only logged.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleEventReportResponse res: " + restRes);

        }

        /// <summary>
        /// 发送CDR上报
        /// </summary>
        /// <param name="info"></param>
        public void sendCDRReport(CDREventInfoManaged info)
        {
            // Skips the report when no event URI is available.
            Uri uri = mUris.getEventReportUrl();
            if (uri == null)
                return;
            HttpRequest httpRequest = new HttpPost(uri);

            DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan span = DateTime.UtcNow - jan1st1970;
            // Writes into the caller's info object: the timestamp in Unix-epoch milliseconds and
            // the device string.
            info.content.timestamp = (Int64)span.TotalMilliseconds;
            info.content.device = mProvision.deviceId.ToString();
            // Appends a fixed suffix to the device id, so id 42 becomes
            // "42:DESKTOP:Windows:0.0.0".
            info.content.device += ":DESKTOP:Windows:0.0.0";

            string msgBody = JsonUtil.toJson(info);
            httpRequest.setData(msgBody);

            log.Info("<-- post CDR report --> msgBody: " + msgBody);
            HttpConnector.postExecute(httpRequest, handleCDRReportResponse);
        }

        private void handleCDRReportResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleCDRReportResponse res: " + restRes);
        }

        public void getScreenSaver()
        {
            // Both arguments are fixed constants passed to the URI builder. The request is skipped
            // if no URI comes back.
            Uri uri = mUris.getScreenSaverUrl("0010030000009000111238FACADFF4F3", "ME-80");
            if (uri == null)
                return;
            HttpRequest httpRequest = new HttpGet(uri);
            HttpConnector.postExecute(httpRequest, handleSCreenSaverResponse);

        }

        /// <summary>
        /// The parsed screen-saver reply is only logged, and nothing reaches the callbacks.
        /// </summary>
        private void handleSCreenSaverResponse(HttpResponse httpResponse)
        {
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleCDRReportResponse res: " + restRes);
            if (restRes == RestAPIResults.NoError
                && httpResponse.hasData())
            {
                string strResult = System.Text.Encoding.UTF8.GetString(httpResponse.Data);
                log.Info("buf: " + strResult);
                ScreenSaverResponse response = new ScreenSaverResponse();
                response = (ScreenSaverResponse)JsonUtil.toObject(strResult, typeof(ScreenSaverResponse));
                log.Info("screenSaver response: " + response.ToString());
            }
        }



        /// <summary>
        /// 上报通话记录
        /// </summary>
        /// <param name="callHistory"></param>
        public void SetCallHistory2Server(CallHistory callHistory)
        {
            // PUTs the serialized call history. The reply is only logged.
            Uri uri = mUris.getCallHistoryUrl();
            HttpRequest httpRequest = new HttpPut(uri);
            string msgBody = JsonUtil.toJson(callHistory);
            httpRequest.setData(msgBody);
            HttpConnector.postExecute(httpRequest, handleSetCallHistoryResponse);
        }

        private void handleSetCallHistoryResponse(HttpResponse httpResponse)
        {
            // The result goes only to the log. Callers hear nothing back.
            RestAPIResults restRes = this.GetRestResponseStatusCode(httpResponse);
            log.Info("handleSetCallHistoryResponse res: " + restRes);
        }

    }
}
