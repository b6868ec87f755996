/*
 * Nested report payload: DeviceReport holds a collection name, defaulting to deviceinfo, and a
 * DeviceReportContent, which in turn holds a DeviceReportDetail. Every field starts with a
 * non-null default and the nested objects are created at construction, so a new DeviceReport can
 * be filled in field by field without null checks.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.RestAPI
{
    public class DeviceReportDetail
    {
        public double longitude = 0.0;
        public double latitude = 0.0;
        public string location = "";
        public string osVersion = "";
        public string sysType = "windows-app"; //sysType的值为"android-mobile ","windows-app","ios-mobile","xiao-device"
        public string hwVersion = ""; //硬件版本
        public int version = 0;
    }

    public class DeviceReportContent
    {
        public long userId = 0;
        public string deviceId = "";
        public DeviceReportDetail msg = new DeviceReportDetail();
        public long deviceType = 0;
        public long createTime = 0;
        public string sn = "";
    };

    public class DeviceReport
    {
        public string collection = "deviceinfo";
        public DeviceReportContent content = new DeviceReportContent();
    };
}
