/*
 * Customer-service and site strings plus two feature flags, each with a default used until
 * overwritten; DisplayName wraps a single name string.
 */
namespace VellaLix.Module.RestAPI
{
    public class CustomConfigs
    {
        //自定义配置：客服电话，会议室客服nemo，官网
        public string customerServiceGalvelio = "000000";
        public string officialSite = "http://www.vendor.example";
        public string customerServicePhone = "000-0000000";
        public bool enableShareCenter = true;
        public bool enableLive = true;
    }

    //用户信息-昵称
    public class DisplayName
    {
        public string displayName;
    }
}
