/*
 * Describes one connection change: a connected flag, a WSError code and a local IP. WhiteboardMgr
 * reports each disconnect as false, the code and an empty IP.
 */
using VellaLix.Module.WebSocket;
using VellaLix.Service;
using VellaLix.Utils;
using System;

namespace VellaLix.Service.Types
{
	public class WSConnectionStatus
	{
		public bool IsConnected{get;set;}
		public WSError ErrorCode{get;set;}
		public String LocalIP{get;set;}
        public WSConnectionStatus(bool isConnected,WSError errorCode,String localIP)
        {
            this.IsConnected = isConnected;
            this.ErrorCode = errorCode;
            this.LocalIP = localIP;
        }
	}
}
