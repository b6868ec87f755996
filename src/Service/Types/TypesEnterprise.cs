namespace VellaLix.Service.Types
{
    /// <summary>
    /// A locally stored enterprise contact. The constructor turns null arguments into empty
    /// strings, except id and deviceType.
    /// </summary>
    public class DBEnterpriseContactInfo
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string id=string.Empty;

        /// <summary>
        /// 用户标识
        /// </summary>
        public string uId=string.Empty;

        /// <summary>
        /// 号码
        /// </summary>
        public string number=string.Empty;
        /// <summary>
        /// 名称
        /// </summary>
        public string name=string.Empty;
        /// <summary>
        /// 地址
        /// </summary>
        public string url=string.Empty;
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType=string.Empty;

        public DBEnterpriseContactInfo(){}
        public DBEnterpriseContactInfo(string Id, string UId,string Number, string  Name, string Url, string DeviceType)
        {
            id = Id;
            uId = UId ==null?string.Empty:UId;
            number = Number == null ? string.Empty : Number;
            name = Name == null ? string.Empty : Name;
            url = Url == null ? string.Empty : Url;
            // deviceType is stored as passed, so it can be null.
            deviceType = DeviceType;
        }

    }

    /// <summary>
    /// 用于版本的比较
    /// </summary>
    public class EnterpriseContactVersion
    {
        /// <summary>
        /// 企业通讯录的版本
        /// </summary>
        public int vs=0;

        /// <summary>
        /// 当前用户的账号
        /// </summary>
        public string userID=string.Empty;
        /// <summary>
        /// 当前企业的id
        /// </summary>
        public string enterpriseId=string.Empty;

    }
}
