/*
 * Keeps one WebSocket connection to a whiteboard server and turns its messages into callbacks on
 * IWhiteboardMgrCallbacks. Public calls and socket events post their work through mHandler, so
 * connection fields are changed from that queue rather than from the caller's thread. A "start"
 * state change sets mUri and connects. On open, the manager sends either a start_stop command or a
 * page request. The server's reply reports the board size and triggers a request for existing
 * lines, which are cached for three seconds and merged per line. After a disconnect, reconnection
 * is retried with growing delays while recovery is wanted and a physical adapter has an IPv4
 * address, and network address changes can force a reconnect. shutdown must be the last call,
 * because it sets mHandler to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VellaLix.Module.RestAPI;
using VellaLix.Utils.Common;
using WinXYSDK;
using log4net;
using System.Windows;
using VellaLix.Module.WebSocket;
using System.Diagnostics;
using System.Net;
using SuperSocket.ClientEngine.Proxy;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using VellaLix.Service.Types;
using System.Net.NetworkInformation;
using VellaLix.Utils;
using System.Management;
using System.Windows.Threading;

namespace VellaLix.Module.WebSocket
{
    class WhiteboardMgr
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(WhiteboardMgr).Name);

        /// <summary>
        /// Used only by GetCurrentUid to build the uid appended to the whiteboard URL.
        /// </summary>
        VellaLix.Module.RestAPI.RestAPI mRestAPI;
        /// <summary>
        /// Target of wsConnect. When it is null, wsConnect returns at once, so clearing it (by
        /// disconnect or close code 1002) ends reconnection attempts.
        /// </summary>
        Uri mUri;
        /// <summary>
        /// Set to Connecting after Open succeeds, Connected when the socket opens, and Disconnected
        /// in handleWSDisconnected. handleNetworkAddressChanged reconnects early only in the
        /// Disconnected state.
        /// </summary>
        WSState mState;
        Handler mHandler;
        /// <summary>
        /// Index into getTimeOfDelay. It is raised on each scheduled retry and reset to 0 on open,
        /// on disconnect and on an immediate reconnect.
        /// </summary>
        int mRetryCount;
        IWhiteboardMgrCallbacks mCallbacks;
        /// <summary>
        /// Stored once so that scheduleReconnection posts and removes the same delegate.
        /// </summary>
        Action mReconnectionAction;

        /// 网卡状态监听部分
        private List<Dictionary<String, String>> mPhysicalAdapters;
        /// <summary>
        /// True once connect is called. It is cleared by disconnect and by the security-key and
        /// other-device close codes, and scheduleReconnection retries only while it is true.
        /// </summary>
        private bool mNeedWSRecovery = false;
        private WSError mLastDisconnectCode = WSError.E_INIT;//上次断开的理由code
        private String mLastDisconnectMessage = string.Empty;//上次断开的理由message
        WebSocket4Net.WebSocket mWebSocket;
        /// <summary>
        /// Local IP reported by the last open. checkNetworkAvailable compares adapter addresses
        /// with it to decide whether the connection survived a network change.
        /// </summary>
        String mLocalAddress = "";

        /// proxy
        private String mProxyHost;
        /// <summary>
        /// -1 means no proxy; createProxyEndpoint returns null for it.
        /// </summary>
        private int mProxyPort;
        /// <summary>
        /// Buffer size handed to HttpConnectProxy when a proxy is used.
        /// </summary>
        private int mProxyRecvBufferSize;

        /// message
        private WhiteboardCommandType mLatestCommandToServer;
        /// <summary>
        /// Chooses between sending start_stop and requesting the page list once the socket opens.
        /// </summary>
        private bool mIsOpenBySelf;

        /// EventHandler
        EventHandler mOpenVH;
        /// <summary>
        /// The handlers are kept in fields so that closeWebSocket can unsubscribe exactly the
        /// delegates that wsConnect subscribed.
        /// </summary>
        EventHandler<ErrorEventArgs> mErrorVH;
        EventHandler mCloseVH;
        EventHandler<MessageReceivedEventArgs> mMessageReceivedVH; 

        /// <summary>
        /// Selects which uid form GetCurrentUid builds.
        /// </summary>
        private WinDeviceType mWinClientType;

        #region 用于批量的绘制
        //Cache缓存划线线段
        private DispatcherTimer mLineCacheTimer;
        /// <summary>
        /// Keyed by GetLineId, so all segments of one line share one list, in arrival order.
        /// </summary>
        private Dictionary<String, List<DrawLineResponseData>> mCachedLineDict = new Dictionary<string, List<DrawLineResponseData>>();
        /// <summary>
        /// True from getExistingLines until the cache timer ticks. While it is set, draw-line
        /// replies are collected instead of being passed on one by one.
        /// </summary>
        private bool mIsCacheLine = false;
        #endregion

        public WhiteboardMgr(VellaLix.Module.RestAPI.RestAPI restAPI, IWhiteboardMgrCallbacks callbacks, WinDeviceType winClientType)
        {
            mRestAPI = restAPI;
            mCallbacks = callbacks;
            mWinClientType = winClientType;

            mProxyHost = string.Empty;
            mProxyPort = -1;
            mProxyRecvBufferSize = 1024;

            mHandler = new Handler("WhiteboardMgrThread");
            mReconnectionAction = this.wsConnect;

            //网卡相关
           updatePhysicalAdapters();
           // NetworkAddressChanged is a static event, so it holds this instance until shutdown
           // unsubscribes it.
           NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(onNetworkAddressChanged);

           // onWebSocketOpened acts only on ConnectedEventArgs, so the plain Opened event is
           // wrapped to supply one built from the sender.
           mOpenVH = (sender, args) => this.onWebSocketOpened(sender, new ConnectedEventArgs(sender));
           mErrorVH = this.onWebSocketError;
           mCloseVH = this.onWebSocketClosed;
           mMessageReceivedVH = this.onWebSocketMessageReceived;

            #region 批量绘制定时器
            // A DispatcherTimer runs its Tick on the dispatcher of the thread that created it,
            // which here is the constructor's thread.
            this.mLineCacheTimer = new DispatcherTimer();
            this.mLineCacheTimer.Interval = new TimeSpan(0, 0, 3);
            this.mLineCacheTimer.Tick += mLineCacheTimer_Tick;
            #endregion
        }
        #region 每3s批量读取定时器
        private void mLineCacheTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the flush happens once for each getExistingLines call.
            this.mLineCacheTimer.Stop();
            // The socket thread fills the cache under the same lock, so no segment is added while
            // it is flushed and cleared here.
            lock (this.mCachedLineDict)
            {
                // Cleared before the flush so draw replies that arrive later go straight to the
                // callback.
                this.mIsCacheLine = false;

                if (this.mCachedLineDict.Count>0)
                {
                    // Lists still in the cache belong to lines whose end never arrived within the
                    // three seconds, so their segments are delivered separately, without merging.
                    foreach (var lineList in mCachedLineDict.Values)
                    {
                        foreach (var line in lineList)
                        {
                            //这里不走线程了
                            this.mCallbacks.onWhiteboardLineDrawed(line);
                        }
                    }
                }
                this.mCachedLineDict.Clear();
            }
        }
        #endregion


        public void onWhiteboardStateChanged(WhiteboardStateInfoManaged info,bool isOpenBySelf)
        {
            try
            {
                logger.Info(string.Format("onWhiteboardStateChanged data: {0}", info.data));
                // Parses the state JSON into an action and a URL.
                WhiteboardUrlData urlData = JsonUtil.toObject(info.data, typeof(WhiteboardUrlData)) as WhiteboardUrlData;

                // A missing or null action throws here, and the catch logs it, so the message is
                // ignored.
                if (urlData.action.Equals("start", StringComparison.InvariantCultureIgnoreCase))
                {
                    mIsOpenBySelf = isOpenBySelf;
                    // The uid is appended with '&', so it joins a query the URL already carries.
                    // For a PC client this adds "uid=<profile id>@DESK".
                    this.connect(ResourceHelper.CreateUri(String.Format("{0}&uid={1}", urlData.url, GetCurrentUid())));
                }
                else if (urlData.action.Equals("stop", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Disconnect is queued, but the closed callback runs at once on the caller's
                    // thread.
                    this.disconnect();
                    this.mCallbacks.onWhiteboardClosed();
                    this.mIsOpenBySelf = false;
                }
            }
            catch (Exception e)
            {
                logger.Error("onWhiteboardStateChanged failed: " + e.Message, e);
            }
        }

        public void setWebProxy(String host, int port, int recvBufferSize)
        {
            mHandler.postAction(() =>
            {
                // A null host is treated as "no proxy", which matches the initial empty
                // mProxyHost.
                if (host == null)
                {
                    host = string.Empty;
                }

                logger.Info("setWebProxy " + host + " " + port + " recvBuffSize " + recvBufferSize);
                // Calling this again with the same host, port and buffer size does nothing. Any
                // change drops the socket and opens a new one through the new settings.
                if (!host.Equals(mProxyHost) || port != mProxyPort || recvBufferSize != mProxyRecvBufferSize)
                {
                    logger.Info("web socket proxy changed old " + mProxyHost + " " + mProxyPort);
                    mProxyHost = host;
                    mProxyPort = port;
                    mProxyRecvBufferSize = recvBufferSize;
                    // This also runs handleWSDisconnected, which may schedule a delayed retry. The
                    // wsConnect call that follows reconnects at once when mUri is set.
                    wsDisconnect(WSError.E_NOERROR, "proxy changed");
                    wsConnect();
                }
            });
        }

        public void connect(Uri uri)
        {
            // A null URI is ignored and leaves any current connection untouched.
            if (uri == null)
            {
                return;
            }
            logger.Info("connect to " + uri.ToString());
            mHandler.postAction(() =>
            {
                mUri = uri;
                mNeedWSRecovery = true;
                wsConnect();
            });
        }

        public void disconnect()
        {
            mHandler.postAction(() =>
            {
                // Clearing mUri makes any reconnect already queued return without connecting.
                mUri = null;
                mRetryCount = 0;
                // Cleared before wsDisconnect so handleWSDisconnected schedules no retry.
                mNeedWSRecovery = false;
                wsDisconnect(WSError.E_INIT, "normal stop websocket.");
            });
        }

        public void shutdown()
        {
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(onNetworkAddressChanged);

            // Runs the final close through the handler before the handler itself is shut down.
            mHandler.sendAction(() =>
            {
                wsDisconnect(WSError.E_INIT, "normal stop websocket.");
            });

            mHandler.shutdown();
            // Every later call that posts through mHandler would fail on this null, so nothing may
            // be called after shutdown.
            mHandler = null;
        }

        public void startDrawing(String color, int width, List<Point> pointList)
        {
            this.mHandler.postAction(() =>
            {
                this.mLatestCommandToServer = WhiteboardCommandType.DRAW_LINE;
                // The first segment carries the color and width with isComplete false. The
                // segments that follow come from continueDrawing.
                DrawLineRequestData request = new DrawLineRequestData(pointList, false, color, width);
                this.wsSendMessage(request.ToJsonString());
            });
        }

        public void continueDrawing(List<Point> pointList, bool isComplete)
        {
            this.mHandler.postAction(() =>
            {
                this.mLatestCommandToServer = WhiteboardCommandType.DRAW_LINE;
                // Later segments send an empty color and width 0. isComplete marks the segment
                // that ends the line.
                DrawLineRequestData request = new DrawLineRequestData(pointList, isComplete, "", 0);
                this.wsSendMessage(request.ToJsonString());
            });
        }

        public void clearAllLines()
        {
            this.mHandler.postAction(() =>
            {
                this.mLatestCommandToServer = WhiteboardCommandType.CLEAR_ALL_LINES;
                CommandTypeMetaData requestData = new CommandTypeMetaData();
                requestData.type = (int)WhiteboardCommandType.CLEAR_ALL_LINES;
                this.wsSendMessage(VellaLix.Utils.Common.JsonUtil.toJson(requestData));
            });
        }
        
        //#################################################
        //private IO Methods: 
        //######################################
        /// <summary>
        /// 自己打开白板时发送start_stop协议，否则请求页面列表。
        /// </summary>
        /// <param name="isOpenBySelf"></param>
        private void openWhiteboard(bool isOpenBySelf)
        {
            mHandler.postAction(() =>
            {
                if (isOpenBySelf)
                {
                    var startInfo = new StartOrStopData();
                    // A self-opened board starts at "wb/0" with media 1 and a 1280x720 size. The
                    // server's start/stop reply then goes through processForStartStopResponse.
                    startInfo.InitializeAsStartData("wb/0", 1, "1280x720");
                    String jsonStr = VellaLix.Utils.Common.JsonUtil.toJson(startInfo);
                    this.mLatestCommandToServer = WhiteboardCommandType.START_STOP;
                    this.wsSendMessage(jsonStr);
                }
                else
                {
                    // A board opened by someone else asks for the page list instead, and the reply
                    // goes through processForPageListResponse.
                    CommandTypeMetaData commandMetaData = new CommandTypeMetaData();
                    commandMetaData.type = (int)WhiteboardCommandType.GET_PAGES;
                    String jsonStr = VellaLix.Utils.Common.JsonUtil.toJson(commandMetaData);
                    this.mLatestCommandToServer = WhiteboardCommandType.GET_PAGES;
                    this.wsSendMessage(jsonStr);
                }
            });
        }

        private void getExistingLines()
        {
            this.mHandler.postAction(() =>
            {
                this.mLatestCommandToServer = WhiteboardCommandType.GET_EXISTING_LINES;
                CommandTypeMetaData commandMetaData = new CommandTypeMetaData();
                commandMetaData.type = (int)WhiteboardCommandType.GET_EXISTING_LINES;
                String jsonStr = VellaLix.Utils.Common.JsonUtil.toJson(commandMetaData);
                // The flag is set before the request is sent so the first replies are already
                // cached. The timer is started after the send and flushes the cache three seconds
                // later.
                this.mIsCacheLine = true;
                this.wsSendMessage(jsonStr);
                this.mLineCacheTimer.Start();
            });
        }

        private System.Net.EndPoint createProxyEndpoint()
        {
            System.Net.EndPoint proxyEp = null;
            // A port of -1 or an empty host means a direct connection.
            if (-1 == mProxyPort || mProxyHost.Length == 0)//no need to use proxyhost
            {
                return proxyEp;
            }
            try
            {
                // A numeric IP literal gives an IPEndPoint. If IPAddress.Parse throws, the host is
                // taken as a name and a DnsEndPoint is used instead.
                proxyEp = new System.Net.IPEndPoint(IPAddress.Parse(mProxyHost), mProxyPort);
                logger.Info("create ip ep");
            }
            catch (Exception)
            {
                try
                {
                    proxyEp = new System.Net.DnsEndPoint(mProxyHost, mProxyPort);
                    logger.Info("create dns ep");
                }
                catch (Exception)
                {
                    // When both forms fail, the connection is made without a proxy.
                    proxyEp = null;
                }
            }

            return proxyEp;
        }

        private void wsConnect()
        {
            if (null == mUri)
            {
                return;
            }

            //close first
            closeWebSocket();

            logger.Info("wsConnect " + mUri.ToString());
            mWebSocket = new WebSocket4Net.WebSocket(mUri.ToString());
            mWebSocket.EnableAutoSendPing = true;
            // WebSocket4Net pings every 30 seconds to keep the connection alive.
            mWebSocket.AutoSendPingInterval = 30; //30s
            System.Net.EndPoint proxyEp = createProxyEndpoint();
            if (proxyEp != null)
            {
                mWebSocket.Proxy = new HttpConnectProxy(proxyEp, mProxyRecvBufferSize, null);
            }

            mWebSocket.Opened += mOpenVH;
            mWebSocket.Error += mErrorVH;
            mWebSocket.Closed += mCloseVH;
            mWebSocket.MessageReceived += mMessageReceivedVH;
            try
            {
                mWebSocket.Open();
                // Set only if Open does not throw. On failure the error is logged, the state stays
                // as it was, and no retry is scheduled from here.
                mState = WSState.WSConnecting;
            }
            catch (Exception ex)
            {
                logger.Error("fail to connect " + ex.Message, ex);
            }
        }

        private void closeWebSocket()
        {
            if (mWebSocket != null)
            {
                // Handlers are removed before Close, so the socket's own Closed event does not
                // reach onWebSocketClosed and trigger a second disconnect or reconnect.
                mWebSocket.Opened -= mOpenVH;
                mWebSocket.Error -= mErrorVH;
                mWebSocket.Closed -= mCloseVH;
                mWebSocket.MessageReceived -= mMessageReceivedVH;
                mWebSocket.Close("EOF");
                mWebSocket = null;
            }
        }

        private void wsDisconnect(WSError code, string reason)
        {
            logger.Info("wsDisconnect " + mWebSocket);
            closeWebSocket();

            // Because closeWebSocket detached the handlers, state and callbacks are updated here
            // directly.
            handleWSDisconnected(code, reason);
        }

        private void wsSendMessage(String jsonMessage)
        {
            logger.Debug("sendMessage: " + jsonMessage);
            // Requires an open socket. mWebSocket is null before the first connect and after any
            // close.
            mWebSocket.Send(jsonMessage);
        }

        private String GetCurrentUid()
        {
            String uid = String.Empty;
            if (this.mWinClientType == WinDeviceType.PC_CLIENT)
            {
                // A PC client uses its profile id with "@DESK"; all other device types use the
                // provisioned URI.
                uid = String.Format("{0}@DESK", this.mRestAPI.loginData.userProfile.id);
            }
            else if (this.mWinClientType == WinDeviceType.PROJECTOR)
            {
                uid = this.mRestAPI.getProvision().uri;
            }
            else
            {
                uid = this.mRestAPI.getProvision().uri;
            }

            return uid;
        }
        private void handleWSDisconnected(WSError code, string reason)
        {
            logger.Info("onDisconnect, code =" + code + "message = " + reason);
            mState = WSState.WSDisconnected;
            mLastDisconnectCode = code;
            mLastDisconnectMessage = reason;

            // These two codes stop recovery, so the scheduleReconnection call below posts nothing
            // and the socket stays down.
            switch (code)
            {
                case WSError.E_INVALIDATE_SECURITY_KEY:
                case WSError.E_LOGIN_FROM_OTHER_DEVICE:
                    mNeedWSRecovery = false;
                    break;
                default:
                    break;

            }

            scheduleReconnection(false);
            // The local IP is reported as empty for every disconnect.
            this.mCallbacks.onWhiteboardServerConnChanged(new WSConnectionStatus(false, code, string.Empty));
        }

        private void onWebSocketOpened(object /*WebSocket4Net.WebSocket*/ sender, EventArgs args)
        {
            // The check always passes for events from mOpenVH, which always supplies
            // ConnectedEventArgs.
            if (EventArgs.Empty != args && args is ConnectedEventArgs)
            {
                ConnectedEventArgs e = (ConnectedEventArgs)args;
                string localIP = e.LocalAddress;
                logger.Info("WS connected with ip " + localIP);

                //execute in handler
                mHandler.postAction(() =>
                {
                    mLocalAddress = localIP;
                    mRetryCount = 0;
                    // Cancels any delayed reconnect still queued, so it cannot replace the socket
                    // that just opened.
                    mHandler.removeAction(this.wsConnect);
                    mState = WSState.WSConnected;
                });

                // Posted after the state update, so by the time the open command is sent, mState
                // is Connected.
                openWhiteboard(mIsOpenBySelf);
            }
        }

        private void onWebSocketClosed(object /*WebSocket4Net.WebSocket*/ sender, EventArgs args)
        {
            // Used when the close carries no ClosedEventArgs or has a code other than those below.
            WSError wscode = WSError.E_UNKOWN;
            string reason = "unknown";
            if (EventArgs.Empty != args && args is ClosedEventArgs)
            {
                ClosedEventArgs e = (ClosedEventArgs)args;
                reason = e.Reason;
                logger.Info("onWebSocketClosed  code " + e.Code + " reason " + reason);

                if (e.Code == 4003)
                {//special code for invalidate security key
                    logger.Info("WS INVALID SEC KEY received!");
                    wscode = WSError.E_INVALIDATE_SECURITY_KEY;
                }
                else if (e.Code == 4001)
                {//special code for login from other device
                    logger.Info("LOGIN FROM OTHER DEVICE received!");
                    wscode = WSError.E_LOGIN_FROM_OTHER_DEVICE;
                }
                else if (e.Code == 1002)
                {//try to connect a unknown host.it is treated as an permanent failure. we need reset the state of mUri to null
                    logger.Info("code is 1002, set mUri=null.");
                    // Written on the socket's event thread, outside mHandler. Because mUri is
                    // null, later reconnect attempts return without connecting.
                    mUri = null;
                }
            }

            // The close code is worked out here on the socket thread. State changes are then
            // posted through the handler.
            mHandler.postAction(() =>
            {
                handleWSDisconnected(wscode, reason);
            });
        }

        private void onWebSocketError(object /*WebSocket4Net.WebSocket*/ sender, ErrorEventArgs args)
        {
            logger.Error("onWebSocketError with exception ", args.Exception);

            // Every socket error is reported as a disconnect with E_UNKOWN. The socket object
            // itself is not closed here.
            mHandler.postAction(() =>
            {
                handleWSDisconnected(WSError.E_UNKOWN, "Websocket exception");
            });
        }

        private void onWebSocketMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            try
            {
                logger.Info("onWebSocketMessageReceived: " + args.Message);
                // Messages are handled on the socket thread, not through mHandler. Empty messages
                // are dropped.
                if (!String.IsNullOrEmpty(args.Message))
                {
                    //"{"type":0,"url":"wb/0","media":1,"prop":"1280x720"}"
                    var commandType = WhiteboardJsonDataHelper.ParseCommandType(args.Message);
                    // Types not listed here, including UNKNOWN, are ignored.
                    switch (commandType)
                    {
                        case WhiteboardCommandType.START_STOP:
                            this.processForStartStopResponse(args.Message);
                            break;
                        case WhiteboardCommandType.DRAW_LINE:
                            this.processForDrawLineResponse(args.Message);
                            break;
                        case WhiteboardCommandType.CLEAR_ALL_LINES:
                            this.processForClearAllLinesResponse(args.Message);
                            break;
                        case WhiteboardCommandType.PAGE_LIST:
                            this.processForPageListResponse(args.Message);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from parsing or from callbacks are logged here and not raised to
                // WebSocket4Net.
                logger.Error(e.Message, e);
            }
        }

        private void processForStartStopResponse(String jsonStr)
        {
            StartOrStopData startOrStopData = WhiteboardJsonDataHelper.ConverterToStartOrStopData(jsonStr);
            // A null url is a stop reply, which is not acted on here. Stopping is driven by
            // onWhiteboardStateChanged.
            if (startOrStopData != null && startOrStopData.url != null && this.mLatestCommandToServer!=WhiteboardCommandType.GET_EXISTING_LINES)
            {
                int width, height;
                // The return value is ignored, so a missing or malformed size opens the board at
                // the size GetSize left in width and height, by default 1280x720.
                startOrStopData.GetSize(out width, out height);
                this.mCallbacks.onWhiteboardOpened(width, height);
                this.getExistingLines();
            }
        }

        private String GetLineId(String uid, int lineSeq)
        {
            // For uid "u1" and seq 7 this gives "u1&seq=7".
            return String.Format("{0}&seq={1}", uid, lineSeq);
        }

        private void processForDrawLineResponse(String jsonStr)
        {
            // The cache and its flag are shared with the cache timer's tick on the dispatcher thread.
            lock (this.mCachedLineDict)
            {
                if (this.mIsCacheLine)
                {
                    Object retData = JsonUtil.toObject(jsonStr, typeof(DrawLineResponseData));
                    if (retData != null)
                    {
                        DrawLineResponseData responseData = retData as DrawLineResponseData;
                        // Segments with the same id and seq belong to the same line and collect
                        // under one key.
                        String lineId = this.GetLineId(responseData.id, responseData.seq);
                        //1、先缓存线段信息
                        if (this.mCachedLineDict.Keys.Contains(lineId))
                        {
                            this.mCachedLineDict[lineId].Add(responseData);
                        }
                        else
                        {
                            List<DrawLineResponseData> lineList = new List<DrawLineResponseData>();
                            lineList.Add(responseData);
                            this.mCachedLineDict.Add(lineId, lineList);
                        }
                        //2、继续搜集，直到收到线结束信息
                        if (responseData.IsLineEnd())
                        {
                            var cachedLineList = this.mCachedLineDict[lineId];
                            if (cachedLineList.Count > 0)
                            {
                                // The merged line takes type, id, seq and c from the first
                                // segment. Its points are all segments' points in order, so
                                // segments of 3, 2 and 4 points give one line of 9 points.
                                DrawLineResponseData mergedLine = new DrawLineResponseData();
                                mergedLine.type = cachedLineList[0].type;
                                mergedLine.id = cachedLineList[0].id;
                                mergedLine.seq = cachedLineList[0].seq;
                                mergedLine.c = cachedLineList[0].c;
                                //合并绘制点
                                var newPts = new List<WhiteboardPoint>();
                                foreach (var line in cachedLineList)
                                {
                                    newPts.AddRange(line.p);
                                }
                                mergedLine.p = newPts.ToArray();
                                this.mCallbacks.onWhiteboardLineDrawed(mergedLine);
                                this.mCachedLineDict.Remove(lineId);
                            }
                        }
                    }
                }
                else
                {
                    Object retData = JsonUtil.toObject(jsonStr, typeof(DrawLineResponseData));
                    if (retData != null)
                    {
                        // Outside the caching window, each reply is passed on as it arrived.
                        this.mCallbacks.onWhiteboardLineDrawed(retData as DrawLineResponseData);
                    }
                }
            }
        }

        private void processForClearAllLinesResponse(String jsonStr)
        {
            // The message content is not read; any CLEAR_ALL_LINES reply clears the board.
            this.mCallbacks.onWhiteboardAllLinesCleared();
        }

        private void processForPageListResponse(String jsonStr)
        {
            Object retData = JsonUtil.toObject(jsonStr, typeof(PageListData));
            if (retData != null)
            {
                PageListData pageListData = retData as PageListData;
                if (this.mLatestCommandToServer != WhiteboardCommandType.GET_EXISTING_LINES)
                {
                    int width, height;
                    // Uses the size from the first page whose prop has a WIDTHxHEIGHT form, or
                    // 1280x720 when none has.
                    pageListData.GetSize(out width, out height);
                    this.mCallbacks.onWhiteboardOpened(width, height);
                    this.getExistingLines();
                }
            }
        }

        private void onNetworkAddressChanged(object sender, EventArgs e)
        {
            // The system raises this event on its own thread, so the work is moved to the handler.
            mHandler.postAction(this.handleNetworkAddressChanged);
        }

        private void handleNetworkAddressChanged()
        {
            // The adapter list is refreshed first so that checkNetworkAvailable judges adapters
            // against the current hardware.
            updatePhysicalAdapters();
            Boolean needReconnect = true;
            Boolean available = false;
            checkNetworkAvailable(out available, out needReconnect);
            // If no physical adapter has IPv4, or the last local IP is gone, the socket is
            // dropped. Before any open, mLocalAddress is empty, no address matches it, and this
            // branch is taken.
            if (!available || needReconnect)
            {
                logger.Info("handleNetworkAddressChangedCallback: Network changed, reconnect websocket");
                // wsDisconnect goes through handleWSDisconnected, which retries only when the
                // network is available and recovery is wanted.
                wsDisconnect(WSError.E_NO_NEWTWORK, "network disconnected.");
            }
            else
            {
                if (available && mState == WSState.WSDisconnected)
                {
                    // With the network back and the old address still present, a disconnected
                    // socket is retried with the retry count reset, which is a 1 second delay.
                    scheduleReconnection(true);
                }
            }

        }

        private void scheduleReconnection(bool connectNow)
        {
            Boolean needReconnect = true;
            Boolean available = false;
            checkNetworkAvailable(out available, out needReconnect);

            // Nothing is scheduled while the network is unavailable or recovery is off. A later
            // address change brings the network back and schedules the retry then.
            if (available && mNeedWSRecovery)
            {
                // Removing the pending action first keeps at most one delayed reconnect queued.
                mHandler.removeAction(mReconnectionAction);

                if (connectNow)
                {
                    mRetryCount = 0;
                }
                else
                {
                    mRetryCount++;
                }

                // The delay is in milliseconds. The first failure after an open gives a count of
                // 1, or 5000; an immediate reconnect gives 0, or 1000.
                long delay = getTimeOfDelay(mRetryCount);
                logger.Info("delay " + delay + "s to retry connect websocket");
                this.mHandler.postActionDelay(mReconnectionAction, delay);
            }
        }

        private long getTimeOfDelay(int retryCount)
        {
            int[] dly = { 1, 5, 10, 20, 20 };
            // Negative counts are treated as 0.
            if (retryCount < 0)
            {
                retryCount = 0;
            }

            // From the fifth retry on, the delay stays at 20000 milliseconds. For example, a count
            // of 2 gives 10 * 1000 = 10000.
            if (retryCount > 4)
            {
                return 20000L;
            }

            return dly[retryCount] * 1000;
        }

        private void checkNetworkAvailable(out Boolean available, out Boolean needReconnect)
        {
            // The defaults stand when no adapter qualifies: the network is unavailable and a
            // reconnect is needed.
            needReconnect = true;
            available = false;

            foreach (System.Net.NetworkInformation.NetworkInterface item
                    in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                //judge if the interface works
                if (item.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                    && item.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback
                    && item.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                {
                    bool isPhysical = isPhysicalAdapter(item.Id);
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address
                            in item.GetIPProperties().UnicastAddresses)
                    {
                        //only IPV4 add
                        if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            // The network counts as available only when a physical adapter has an
                            // IPv4 address. A non-physical adapter can still clear needReconnect
                            // by holding the current local IP.
                            if (isPhysical)
                            {
                                available = true;
                            }

                            string newip = address.Address.ToString();
                            if (newip == mLocalAddress)
                            {//no address changed, no need to reconnect
                                needReconnect = false;
                            }

                            logger.Info("NetworkChanged: available address:" + address.Address);
                        }
                    }
                }
            }
        }

        private Boolean isPhysicalAdapter(String id)
        {
            // Before the first adapter query, no adapter counts as physical.
            if (mPhysicalAdapters == null)
            {
                return false;
            }

            foreach (Dictionary<String, String> item in mPhysicalAdapters)
            {
                // Compares the WMI adapter GUID with NetworkInterface.Id.
                if (item["GUID"] == id)
                {
                    return true;
                }
            }

            return false;
        }

        private void updatePhysicalAdapters()
        {
            // A new list replaces the old one before the query. If the query fails, the list stays
            // empty and no adapter counts as physical, so the network is judged unavailable.
            mPhysicalAdapters = new List<Dictionary<String, String>>();
            // The query leaves out adapters whose manufacturer is Microsoft and adapters whose PnP
            // device id starts with ROOT\, so only the remaining adapters count as physical.
            SelectQuery query = new SelectQuery(
                                    @"SELECT * 
                                     FROM   Win32_NetworkAdapter 
                                     WHERE  Manufacturer != 'Microsoft' 
                                            AND NOT PNPDeviceID LIKE 'ROOT\\%'");
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection managementObjects = searcher.Get())
                {
                    foreach (ManagementBaseObject info in managementObjects)
                    {
                        using (info)
                        {
                            Dictionary<String, String> item = new Dictionary<String, String>();
                            // A GUID that is missing or not a string is stored as null and matches
                            // no interface id.
                            item["GUID"] = info["GUID"] as String;
                            item["Description"] = info["Description"] as String;
                            mPhysicalAdapters.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("failed to query Win32_NetworkAdapter" + e.StackTrace);
            }
        }
 

        /// <summary>
        /// mState starts at WSDisconnected, since that is the enum's zero value.
        /// </summary>
        enum WSState
        {
            WSDisconnected = 0, WSConnected, WSConnecting,
        }
    }
}
