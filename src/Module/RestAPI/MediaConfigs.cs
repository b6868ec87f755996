/*
 * Push and receive video settings: encoder group list, frame rates and resolution strings; only
 * the list is created up front.
 */
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    public class MediaConfigs
    {
        public List<string> pvtxEncoderGroups = new List<string>(); //推流的视频编码组合
        public int pvtxFrameRate;//推流帧率    
        public int pvrxFrameRate;//收流帧率
        public string pvtxResolution; //推流显示分辨率  
        public string pvrxResolution; //收流显示分辨率    
    }
}
