using System;
using System.Net;

namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// Arguments of a socket's Opened event: the local address the connection was made from.
    /// WebSocket4Net raises Opened with EventArgs.Empty, so the managers build these from the socket.
    /// </summary>
    public class ConnectedEventArgs : EventArgs
    {
        public string LocalAddress { get; set; }

        public ConnectedEventArgs(object socket)
        {
            LocalAddress = ((IPEndPoint)((WebSocket4Net.WebSocket)socket).LocalEndPoint).Address.MapToIPv4().ToString();
        }
    }
}
