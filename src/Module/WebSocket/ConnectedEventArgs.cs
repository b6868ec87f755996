using System;

namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// Arguments of a socket's Opened event: the local address the connection was made from.
    /// </summary>
    public class ConnectedEventArgs : EventArgs
    {
        public string LocalAddress { get; set; }
    }
}
