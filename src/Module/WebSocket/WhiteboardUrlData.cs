using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// 开启白板时返回的地址
    /// </summary>
    [DataContract]
    class WhiteboardUrlData
    {
        /// <summary>
        /// start:白板开始  stop:白板结束
        /// </summary>
        [DataMember(IsRequired = false)]
        public string action { get; set; }
        /// <summary>
        /// 白板访问地址
        /// </summary>
        [DataMember(IsRequired = false)]
        public string url { get; set; }
    }
}
