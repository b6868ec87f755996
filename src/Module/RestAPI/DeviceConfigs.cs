/*
 * Pairs a deviceId with a nested ConfigInfo of string settings and boolean flags. Strings start
 * empty, so an unset one reads as an empty string rather than null. enableFecc, enableWhiteboard
 * and enableAEDumper default to true, and the other flags to false.
 */
using System;


namespace VellaLix.Module.RestAPI
{
    public class DeviceConfigs
    {
        public string deviceId = string.Empty;
        public ConfigInfo config;
        public class ConfigInfo
        {
            public string mediaConfig = string.Empty;                   //当前设备关于media的设置
            public string RemoteSDKConfig = string.Empty;               //当前设备关于socket的配置
            public string audio_spkpos = string.Empty;
            public string autoAnswer = string.Empty;

            public Boolean enableFecc = true;
            public Boolean enableWhiteboard = true;
            public Boolean enableAEDumper = true;

            public bool audio_bestmicselect = false;
            public bool noDisturbIncall = false;

            public bool enableAEStreamAliNew = false;
        }
    }
}
