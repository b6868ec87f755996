/*
 * Keeps one WebSocket connection to an access server alive and routes its binary frames. connect
 * stores the URI and opens the socket. WebSocket4Net open, close and error events become actions
 * posted to mHandler, which update mState, report status through IAccessMgrCallbacks and schedule
 * reconnection with a growing delay. Operating system address-change events are posted there too,
 * and they force a reconnect when the local IPv4 address disappears. Each frame carries a
 * component byte and an extension byte before a UTF-8 payload; inbound frames are dispatched by
 * component to the callbacks or to NotificationMgr. shutdown must be the last call, since it drops
 * the handler.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Collections.Generic;

using log4net;
using WebSocket4Net;
using SuperSocket.ClientEngine.Proxy;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Windows;
using System.Management;
using VellaLix.Utils.Common;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using System.Net.NetworkInformation;
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
    class AccessMgr
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AccessMgr).Name);

        /// <summary>
        /// Set to Connecting once Open returns, to Connected in the posted open action, and to
        /// Disconnected by handleWSDisconnected. handleNetworkAddressChanged schedules a
        /// reconnection only from Disconnected.
        /// </summary>
        private enum WSState
        {
            WSDisconnected = 0,
            WSConnected = 1,
            WSConnecting = 2
        };

        /// <summary>
        /// Second header byte of every frame sent; on receipt, only frames with this value are
        /// decoded and all others are dropped without a log line.
        /// </summary>
        private const byte NO_EXT = 0;


        /*
        * Component Definitions
        */
        public const int WS_MESSAGE_ECHO = 0;
        /// <summary>
        /// Component codes are written as the first frame byte on send and read back from it on
        /// receipt; onMessage acts only on SIGNALING, BUSINESS and REAL_NOTIFICATION.
        /// </summary>
        public const int WS_MESSAGE_SIGNALING = 1;
        public const int WS_MESSAGE_BUSINESS = 2;
        public const int WS_MESSAGE_REAL_NOTIFICATION = 3;
        public const int WS_MESSAGE_BIND = 20;
        public const int WS_MESSAGE_DEBUG = 200;
        public const int WS_MESSAGE_AUTOTEST = 201;

        // UI layer and misc information

        private Uri mUri;

        private WSState mState;

        /// <summary>
        /// Set by connect and cleared by disconnect. It is also cleared when the server rejects the
        /// security key or reports a login elsewhere. scheduleReconnection does nothing while it is
        /// false.
        /// </summary>
        private bool mNeedWSRecovery;

        /// <summary>
        /// Starts true and is read only by checkPingTimeout in this class.
        /// </summary>
        private bool mIsPingTimeout = true;

        private Stopwatch mStopWatch;

        private Handler mHandler;
        /**
         * extra counting for client and to reset to zero when connected
         */
        private int mRetryCount;

        private IAccessMgrCallbacks mCallbacks;

        private NotificationMgr mNotificationMgr;

        private IDatabaseMgr mDbMgr;

        private byte[] mWSPingData;

        /// <summary>
        /// Single delegate instance for wsConnect, kept so a pending delayed reconnection can be
        /// removed from mHandler before a new one is queued.
        /// </summary>
        private Action mReconnectionAction;

        /// <summary>
        /// 记录断开连接时，websocket返回的错误码和具体原因
        /// </summary>
        private WSError mLastDisconnectCode = WSError.E_INIT;
        /// <summary>
        /// Together with mLastDisconnectCode, this is filled by handleWSDisconnected and sent in
        /// the next register message, so the server learns why the previous connection ended.
        /// </summary>
        private string mLastDisconnectMessage = string.Empty;

        /// <summary>
        /// for log: physical adapters
        /// </summary>
        List<Dictionary<string, string>> mPhysicalAdapters;

        /// <summary>
        /// for log: client local address
        /// </summary>
        private string mLocalAddress = "";

        /**Web Socket connection*/
        private WebSocket4Net.WebSocket mWebSocket;
        /// <summary>
        /// The handlers are created once so closeWebSocket can unsubscribe the exact same delegates
        /// from a socket before dropping it.
        /// </summary>
        EventHandler mOpenVH;
        EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> mErrorVH;
        EventHandler mCloseVH;
        EventHandler<MessageReceivedEventArgs> mMessageReceivedVH;
        EventHandler<WebSocket4Net.DataReceivedEventArgs> mDataReceivedVH;


        /// <summary>
        /// An empty host or a port of -1 means no proxy is set on new sockets.
        /// </summary>
        private string mProxyHost;
        private int mProxyPort;
        private int mProxyRecvBufferSize;


        private WinDeviceType mDevType;
        private RestAPI.RestAPI mRestAPI;

        /// <summary>
        /// Builds the NotificationMgr, starts the handler, reads the physical adapter list and
        /// subscribes to address changes before any connect. The open handler wraps the sender in
        /// ConnectedEventArgs so onWebSocketOpened can read the local address.
        /// </summary>
        public AccessMgr(RestAPI.RestAPI restAPI, LogUploader logMgr, IDatabaseMgr dbMgr, IAccessMgrCallbacks callbacks, WinDeviceType devType)
        {
            mCallbacks = callbacks;

            mDbMgr = dbMgr;

            mProxyHost = string.Empty;
            mProxyPort = -1;
            mProxyRecvBufferSize = 1024;

            mDevType = devType;
            mRestAPI = restAPI;

            mNotificationMgr = new NotificationMgr(restAPI, callbacks, logMgr, mDbMgr); 

            mStopWatch = Stopwatch.StartNew();

            mHandler = new Handler("AccessMgrThread");

            mReconnectionAction = wsConnect;


            updatePhysicalAdapters();

            NetworkChange.NetworkAddressChanged += onNetworkAddressChanged;

            mOpenVH = (s, e) => onWebSocketOpened(s, new ConnectedEventArgs(s));
            mErrorVH = onWebSocketError;
            mCloseVH = onWebSocketClosed;
            mMessageReceivedVH = onWebSocketMessageReceived;
            mDataReceivedVH = onWebSocketDataReceived;
        }

        ~AccessMgr()
        {

        }

        /// <summary>
        /// The event arrives outside the handler, so the work is posted to run in order with the
        /// other connection actions.
        /// </summary>
        private void onNetworkAddressChanged(object sender, EventArgs e)
        {
            mHandler.postAction(handleNetworkAddressChanged);
        }

        /// <summary>
        /// Rebuilds a list of GUID and description pairs for the adapters WMI reports from makers
        /// other than Microsoft and whose PNP IDs don't start with ROOT\. The list is replaced
        /// before the query, so after a failure it stays empty and no adapter counts as physical.
        /// </summary>
        private void updatePhysicalAdapters()
        {
            mPhysicalAdapters = new List<Dictionary<string, string>>();
            var query = new SelectQuery("SELECT * \r\n                                     FROM   Win32_NetworkAdapter \r\n                                     WHERE  Manufacturer != 'Microsoft' \r\n                                            AND NOT PNPDeviceID LIKE 'ROOT\\\\%'");
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var adapterList = searcher.Get())
                {
                    foreach (var adapter in adapterList)
                    {
                        using (adapter)
                        {
                            Dictionary<string, string> item = new Dictionary<string, string>();
                            item["GUID"] = adapter["GUID"] as string;
                            item["Description"] = adapter["Description"] as string;
                            mPhysicalAdapters.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("failed to query Win32_NetworkAdapter" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Matches a NetworkInterface Id against the WMI GUIDs; with no list or no match, the
        /// interface is not physical.
        /// </summary>
        private bool isPhysicalAdapter(string id)
        {
            if (mPhysicalAdapters == null) return false;
            foreach (var item in mPhysicalAdapters)
            {
                if (item["GUID"] == id) return true;
            }
            return false;
        }

        /// <summary>
        /// Both outputs are reset first. available becomes true only when an up, non-loopback,
        /// non-tunnel interface that is physical has an IPv4 address. needReconnect becomes false
        /// when any such interface, physical or not, still holds mLocalAddress. Before the first
        /// connection mLocalAddress is empty, which no address string equals, so needReconnect
        /// stays true.
        /// </summary>
        private void checkNetworkAvailable(ref bool available, ref bool needReconnect)
        {
            needReconnect = true;
            available = false;
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up
                    && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {

                    bool isPhysical = isPhysicalAdapter(ni.Id);
                    foreach (IPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            if (isPhysical) available = true;
                            var localAddress = ip.Address.ToString();
                            if (localAddress == mLocalAddress) needReconnect = false;
                            logger.Info("NetworkChanged: available address:" + ip.Address);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 收到网络变化后执行
        /// </summary>
        private void handleNetworkAddressChanged()
        {
            updatePhysicalAdapters();
            bool needReconnect = true;
            bool available = false;
            checkNetworkAvailable(ref available, ref needReconnect);
            // Example: Wi-Fi drops while Ethernet stays up with another IPv4 address. available is
            // true but the old address is gone, so the socket is torn down and
            // handleWSDisconnected queues a reconnect over the remaining link.
            if (!available || needReconnect)
            {
                logger.Info("handleNetworkAddressChangedCallback: Network changed, reconnect websocket");
                wsDisconnect(WSError.E_NO_NEWTWORK, "network disconnected.");
            }
            else if (available && mState == WSState.WSDisconnected)
            {
                // The network came back while no socket was open, so the retry count is reset and
                // the shortest delay is used.
                scheduleReconnection(true);
            }
        }

        /// <summary>
        /// A null URI is ignored. The URI and recovery flag are set inside the posted action, so
        /// they change in order with other queued work.
        /// </summary>
        public void connect(Uri uri)
        {
            if(uri == null)
            {
                return;
            }

            logger.Info("connect to "+uri.ToString());

            mHandler.postAction(() =>
            {
                mUri = uri;
                mNeedWSRecovery = true;
                wsConnect();
            });

        }

        /**
         * The input param is not set asynchronously
         * it may cause exception(can not get the access server info) 
         */
        public void disconnect()
        {
            // Clearing mUri makes any queued wsConnect return at once, and clearing
            // mNeedWSRecovery stops handleWSDisconnected from queuing another attempt.
            mHandler.postAction(() =>
            {
                mUri = null;
                mRetryCount = 0;
                mNeedWSRecovery = false;
                wsDisconnect(WSError.E_INIT, "normal stop websocket.");
            });
        }

        /// <summary>
        /// Unsubscribes from address changes first, so no new work is posted. It then closes the
        /// socket through sendAction before stopping the handler. mHandler is null afterwards, so
        /// no other method may be called on the instance.
        /// </summary>
        public void shutdown()
        {
            NetworkChange.NetworkAddressChanged -= onNetworkAddressChanged;
            mHandler.sendAction(() =>
            {
                wsDisconnect(WSError.E_INIT, "normal stop websocket.");
            });
            mStopWatch.Stop();
            mHandler.shutdown();
            mHandler = null;
        }

        /// <summary>
        /// Fills in the caller's RegisterVersionInfo on mHandler with the version, notification
        /// floor, OS, last disconnect code and reason, and geo coordinates when they are known. It
        /// then sends the object as REAL_NOTIFICATION JSON. hwVersion must be non-null; an empty
        /// value is replaced with the model name.
        /// </summary>
        public void register(RegisterVersionInfo registerVerionInfo)
        {
            mHandler.postAction(() =>
            {
                registerVerionInfo.version = VersionUtil.getSoftwareVersion();
                registerVerionInfo.floor = mDbMgr.getNotificationFloor();
                registerVerionInfo.osVersion = OperationSystem.getOSVersion();
                registerVerionInfo.appType = "office";
                registerVerionInfo.lastDisconnectCode = (int)mLastDisconnectCode;
                registerVerionInfo.lastDisconnectMessage = mLastDisconnectMessage;
                var geo = mRestAPI.GetGeoCoordinate();
                if (geo != null && !geo.IsUnknown)
                {
                    registerVerionInfo.latitude = geo.Latitude;
                    registerVerionInfo.longitude = geo.Longitude;
                }
                if (registerVerionInfo.hwVersion.Length <= 0)
                {
                    registerVerionInfo.hwVersion = SysInfoUtil.getModelName();
                }
                logger.Info("handle BS_WS_REGISTER, versionInfos = " + registerVerionInfo);
                wsSendMessage(WS_MESSAGE_REAL_NOTIFICATION, JsonUtil.toJson(registerVerionInfo));
            });
        }

        /// <summary>
        /// The text is sent unchanged as a SIGNALING frame; if no socket exists when the action
        /// runs, nothing is sent.
        /// </summary>
        public void sendSignalMessage(string message)
        {
            mHandler.postAction(() =>
            {
                wsSendMessage(WS_MESSAGE_SIGNALING, message);
            });
        }

        public void sendNotificationAck(string ack)
        {
            mHandler.postAction(()=>{
                wsSendMessage(WS_MESSAGE_REAL_NOTIFICATION, ack);
            });
        }

        /// <summary>
        /// A null host is treated as empty. Only a change of host, port or buffer size restarts the
        /// connection; createProxyEndpoint reads the new values in wsConnect.
        /// </summary>
        public void setWebProxy(string host, int port, int recvBufferSize)
        {
            mHandler.postAction(() => {
                if (host == null) host = string.Empty;
                logger.Info("setWebProxy " + host + " " + port + " recv buffer size " + recvBufferSize);
                if (!host.Equals(mProxyHost) ||
                        port != mProxyPort ||
                        recvBufferSize != mProxyRecvBufferSize)
                {
                    logger.Info("web socket proxy changed old " + mProxyHost + " " + mProxyPort + " " + mProxyRecvBufferSize);
                    mProxyHost = host;
                    mProxyPort = port;
                    mProxyRecvBufferSize = recvBufferSize;
                    // wsDisconnect also schedules a delayed retry through handleWSDisconnected.
                    // The wsConnect that follows connects at once and closes any existing socket
                    // before creating a new one.
                    wsDisconnect(WSError.E_NOERROR, "proxy changed");
                    wsConnect();
                }
            });
        }


        /// <summary>
        /// When the flag is set, posts a disconnect with E_KEEPALIVE_TIMEOUT, which then follows
        /// the usual retry path.
        /// </summary>
        private void checkPingTimeout()
        {
            if (mIsPingTimeout)
            {
                logger.Info("websocket keep-alive timeout");
                mHandler.postAction(() => {
                    wsDisconnect(WSError.E_KEEPALIVE_TIMEOUT, "websocket keep-alive timeout.");
                });
            }
        }

        /// <summary>
        /// Does nothing unless a physical IPv4 network exists and recovery is wanted. Any pending
        /// reconnection is removed first, so this method keeps at most one delayed wsConnect
        /// queued. connectNow resets the count to 0, giving 1 second. Otherwise the count grows, so
        /// successive failures wait 5, then 10, then 20 seconds.
        /// </summary>
        private void scheduleReconnection(bool connectNow)
        {
            bool needReconnect = true;
            bool available = false;
            checkNetworkAvailable(ref available, ref needReconnect);
            if (available && mNeedWSRecovery)
            {
                mHandler.removeAction(mReconnectionAction);

                if (connectNow)
                {
                    mRetryCount = 0;
                }
                else
                {
                    mRetryCount++;
                }

                long retryInterval = getTimeOfDelay(mRetryCount);

                logger.Info("delay " + retryInterval + "s to retry connect websocket");
                mHandler.postActionDelay(mReconnectionAction, retryInterval);
            }
        }

        /// <summary>
        /// Records the code and reason, marks the state disconnected and reports it. The
        /// invalid-key and other-device codes end recovery, so scheduleReconnection queues nothing
        /// for them.
        /// </summary>
        private void handleWSDisconnected(WSError code, string reason)
        {
            logger.Info("onDisconnect, code =" + code + "message = " + reason);
            mState = WSState.WSDisconnected;
            mLastDisconnectCode = code;
            mLastDisconnectMessage = reason;
            switch (code)
            {
                case WSError.E_INVALIDATE_SECURITY_KEY:
                case WSError.E_LOGIN_FROM_OTHER_DEVICE:
                    mNeedWSRecovery = false;
                    break;
            }

            scheduleReconnection(false);

            // The status is reported after the retry is scheduled and carries no local address.
            mCallbacks.onAccessServerConnChanged(new WSConnectionStatus(false, code, string.Empty));
        }

        /**
         * connection retry strategy implementation
         * first is 1s
         * second is 5s
         * 3rd and onward is 10s and then 20s forever
         */
        private long getTimeOfDelay(int retryCount)
        {
            // The count is clamped: negative counts use index 0, and counts above 4 return 20000
            // directly. Other results are the table value times 1000; for example, count 2 gives
            // 10 * 1000 = 10000, which is passed to postActionDelay.
            int[] connectionRetryDurations = { 1, 5, 10, 20, 20 };
            if (retryCount < 0)
            {
                retryCount = 0;
            }
            if (retryCount > 4)
            {
                return (long)20 * 1000;
            }
            return connectionRetryDurations[retryCount] * 1000;
        }

        /// <summary>
        /// Dispatches a decoded payload by component. Only REAL_NOTIFICATION is acknowledged, using
        /// the floor read from the database after handling; for example, floor 42 gives
        /// {"subtype":"ACK", "floor": 42 }.
        /// </summary>
        public void onMessage(int component, String message)
        {
            logger.Info("onWSMessage, category(" + component + "), msg:" + message);
            switch (component)
            {
                case WS_MESSAGE_SIGNALING:
                    mCallbacks.onAccessServerCallMsgReceived(message);
                    break;
                case WS_MESSAGE_BUSINESS:
                    mNotificationMgr.handleBusinessNotification(message);
                    break;
                case WS_MESSAGE_REAL_NOTIFICATION:
                    mNotificationMgr.handleRealNotificaton(message);
                    sendNotificationAck("{\"subtype\":\"ACK\", \"floor\": " + mDbMgr.getNotificationFloor().ToString() + " }");
                    break;
                case WS_MESSAGE_ECHO:
                case WS_MESSAGE_BIND:
                case WS_MESSAGE_DEBUG:
                case WS_MESSAGE_AUTOTEST:
                    //unused messages
                    break;
                default:
                    logger.Info("ignore message because no message to support code=" + component);
                    break;

            }
        }

        /// <summary>
        /// Returns null, meaning no proxy, when the port is -1 or the host is empty. A host that
        /// parses as an IP address becomes an IPEndPoint. Anything else falls back to a
        /// DnsEndPoint, or to null if that constructor throws too.
        /// </summary>
        private EndPoint createProxyEndpoint()
        {
            EndPoint endPoint = null;
            if (-1 == mProxyPort || mProxyHost.Length == 0)
            {
                return endPoint;
            }
            try
            {
                endPoint = new IPEndPoint(IPAddress.Parse(mProxyHost), mProxyPort);
                logger.Info("create ip ep");
            }
            catch (Exception)
            {
                try
                {
                    endPoint = new DnsEndPoint(mProxyHost, mProxyPort);
                    logger.Info("create dns ep");
                }
                catch (Exception)
                {
                    endPoint = null;
                }

            }
            return endPoint;
        }

        /// <summary>
        /// Does nothing without a URI. Closing first also unsubscribes the old socket, so its later
        /// events cannot change state set up for the new one.
        /// </summary>
        private void wsConnect()
        {
            if (null == mUri)
            {
                return;
            }

            //avoid to double connect the web socket
            closeWebSocket();

            logger.Info("wsConnect " + mUri.ToString());
            mWebSocket = new WebSocket4Net.WebSocket(mUri.ToString(), "", null, null, "", "", WebSocketVersion.None, null, System.Security.Authentication.SslProtocols.None, 0);
            // The library sends a ping every 30 seconds to keep the connection alive.
            mWebSocket.EnableAutoSendPing = true;
            mWebSocket.AutoSendPingInterval = 30;//30 s
            EndPoint ep = createProxyEndpoint();
            if (ep != null)
            {
                mWebSocket.Proxy = new HttpConnectProxy(ep, mProxyRecvBufferSize, null);
            }

            mWebSocket.Opened += mOpenVH;
            mWebSocket.Error += mErrorVH;
            mWebSocket.Closed += mCloseVH;
            mWebSocket.MessageReceived += mMessageReceivedVH;
            mWebSocket.DataReceived += mDataReceivedVH;

            try
            {
                // mState becomes Connecting only if Open returns; if Open throws, the error is
                // logged and no retry is queued from here.
                mWebSocket.Open();
                mState = WSState.WSConnecting;
            }
            catch (Exception e)
            {
                logger.Error("fail to connect " + e.Message, e);
            }

        }

        /// <summary>
        /// Handlers are removed before Close, so this socket's Closed event does not reach
        /// onWebSocketClosed and produce a second disconnect report.
        /// </summary>
        private void closeWebSocket()
        {
            if (mWebSocket != null)
            {
                mWebSocket.Opened -= mOpenVH;
                mWebSocket.Error -= mErrorVH;
                mWebSocket.Closed -= mCloseVH;
                mWebSocket.MessageReceived -= mMessageReceivedVH;
                mWebSocket.DataReceived -= mDataReceivedVH;
                mWebSocket.Close("EOF");
                mWebSocket = null;
            }
        }
        /// <summary>
        /// Closes locally, then reports the given code directly, since the closing socket's own
        /// events are no longer subscribed.
        /// </summary>
        private void wsDisconnect(WSError code, string reason)
        {
            logger.Info("wsDisconnect " + mWebSocket);
            closeWebSocket();
            handleWSDisconnected(code, reason);
        }

        /// <summary>
        /// Frames a message as [component][NO_EXT][UTF-8 bytes]; for example, component 1 with "hi"
        /// gives 01 00 68 69. Text containing "crypto" is not logged. A null or empty string sends
        /// nothing, and the frame is dropped when no socket exists.
        /// </summary>
        private void wsSendMessage(int component, string s)
        {

            if (s == null) return;

            int index = -1;
            index = s.IndexOf("crypto");
            if (index < 0)
            {
                logger.Info(String.Format("send message component={0}, content={1}",
                    component.ToString(), s));
            }
            
            byte[] data = System.Text.Encoding.UTF8.GetBytes(s);
            if (data != null && data.Length > 0)
            {
                byte[] msg = new byte[data.Length + 2];
                msg[0] = (Byte)component;
                msg[1] = NO_EXT;
                Array.Copy(data, 0, msg, 2, data.Length);

                if (mWebSocket != null)
                {
                    mWebSocket.Send(msg, 0, msg.Length);
                }

            }
        }

        /// <summary>
        /// Text messages are only logged and never dispatched.
        /// </summary>
        public void onWSTxtMessage(string message)
        {
            logger.Info("ignoring received text message: " + message);
        }
        /// <summary>
        /// Parses a raw frame the same way onWebSocketDataReceived does. It expects at least two
        /// bytes and decodes the rest as UTF-8 only when the extension byte is NO_EXT. Payloads
        /// containing "crypto" are not logged.
        /// </summary>
        public void onWSMessage(byte[] data)
        {
            int category = data[0] & 0xFF;
            int ext = data[1] & 0xff;

            if (ext == NO_EXT)
            {
                try
                {
                    string message = System.Text.Encoding.UTF8.GetString(data, 2, data.Length - 2);
                    int index = -1;
                    index = message.IndexOf("crypto");
                    if (index < 0)
                    {
                        logger.Info(String.Format("receive message component={0}, content={1}",
                            category.ToString(), message));
                    }
                    onMessage(category, message);
                }
                catch (DecoderFallbackException dex)
                {
                    logger.Error("ignore message because unsupported UTF8:", dex);
                }
            }
        }

        /// <summary>
        /// Only the local address is read here, and every state change is posted to mHandler. The
        /// posted action resets the retry count, cancels a pending wsConnect and registers PC
        /// client and SDK builds. It then reports the address through the callbacks and starts the
        /// REST connection test.
        /// </summary>
        private void onWebSocketOpened(object sender, EventArgs args)
        {
            if (EventArgs.Empty != args && args is ConnectedEventArgs)
            {
                var wsArgs = (ConnectedEventArgs)args;
                var localIP = wsArgs.LocalAddress;
                logger.Info("WS connected with ip " + localIP);
                mHandler.postAction(() =>
                {
                    mLocalAddress = localIP;
                    mRetryCount = 0;
                    mHandler.removeAction(wsConnect);
                    mState = WSState.WSConnected;
                    if (mDevType == WinDeviceType.PC_CLIENT || mDevType == WinDeviceType.APPSDK)
                    {
                        RegisterVersionInfo registerVersionInfo = new RegisterVersionInfo();
                        registerVersionInfo.hwVersion = "";
                        // sysType tells the PC client from the SDK build; hwVersion is left empty
                        // so register fills in the model name.
                        registerVersionInfo.sysType = mDevType == WinDeviceType.PC_CLIENT ? "Windows-APP" : "Windows-SDK";
                        register(registerVersionInfo);
                    }
                    mCallbacks.onAccessServerConnChanged(new WSConnectionStatus(true, WSError.E_NOERROR, localIP));

                    mRestAPI.connectTestRun();
                });

            }
        }

        /// <summary>
        /// Close code 4003 maps to the invalid-key error and 4001 to the other-device error, and
        /// both stop reconnection. Any other code, or arguments of another kind, give E_UNKOWN and
        /// lead to a retry.
        /// </summary>
        private void onWebSocketClosed(object sender, EventArgs args)
        {
            WSError wscode = WSError.E_UNKOWN;
            string reason = "unknown";
            if (EventArgs.Empty != args && args is ClosedEventArgs)
            {
                var wsArgs = (ClosedEventArgs)args;
                reason = wsArgs.Reason;
                logger.Info("onWebSocketClosed  code " + wsArgs.Code + " reason " + reason);
                if (wsArgs.Code == 4003)
                {
                    logger.Info("WS INVALID SEC KEY received!");
                    wscode = WSError.E_INVALIDATE_SECURITY_KEY;
                }
                else if (wsArgs.Code == 4001)
                {
                    logger.Info("LOGIN FROM OTHER DEVICE received!");
                    wscode = WSError.E_LOGIN_FROM_OTHER_DEVICE;
                }
            }

            mHandler.postAction(() => {
                handleWSDisconnected(wscode, reason);
            });
        }

        /// <summary>
        /// An error is handled like a close with E_UNKOWN, so it follows the same retry path.
        /// </summary>
        private void onWebSocketError(object sender, SuperSocket.ClientEngine.ErrorEventArgs args)
        {
            logger.Error("onWebSocketError with exception ", args.Exception);
            mHandler.postAction(() => {
                handleWSDisconnected(WSError.E_UNKOWN, "Websocket exception");
            });
        }

        private void onWebSocketMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            logger.Info("ignoring received text message: " + args.Message);
        }

        /// <summary>
        /// Binary frame entry point: byte 0 is the component and byte 1 the extension, so a frame
        /// needs at least these two bytes. Frames with any other extension are ignored. A
        /// DecoderFallbackException while decoding the payload is logged and the frame is dropped.
        /// </summary>
        private void onWebSocketDataReceived(object sender, WebSocket4Net.DataReceivedEventArgs args)
        {

            byte[] data = args.Data;
            int category = data[0] & 0xFF;
            int ext = data[1] & 0xff;

            if (ext == NO_EXT)
            {
                try
                {
                    string message = System.Text.Encoding.UTF8.GetString(data, 2, data.Length - 2);
                    int index = -1;
                    index = message.IndexOf("crypto");
                    if (index < 0)
                    {
                        logger.Info(String.Format("receive message component={0}, content={1}",
                            category.ToString(), message));
                    }
                    onMessage(category, message);
                }
                catch (DecoderFallbackException dex)
                {
                    logger.Error("ignore message because unsupported UTF8:", dex);
                }
            }
        }
    }
}
