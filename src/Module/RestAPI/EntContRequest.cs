namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Requests enterprise contacts. vs is the version the client already holds, and 0 asks for the
    /// full list.
    /// </summary>
    public class EntContRequest
    {
        public string enterpriseId;
        public int vs;//6 means just do a full update , 0 means a full update to request all enterprise contacts
    }

    public class EntContResponse
    {
        public contactProfile[] enterprises;
    }

    /// <summary>
    /// One enterprise's contact update. syncType 5 replaces all contacts and 4 updates them. Each
    /// of add and remove may be null.
    /// </summary>
    public class contactProfile
    {
        public string id;
        public int vs;//通讯录的版本号  6 means just do a full update , 0 means a full update to request all enterprise contacts.不是0或者6就进行更新所有的通讯录
        public int syncType;//确认是纯全量覆盖还是增量更新  5 全量覆盖 4 更新
        public AdminProfile admin;//管理员信息
        public AddProfile add;//添加的信息
        public RemoveProfile remove;//删除的信息
    }

    public class AdminProfile
    {
        public string phone;
        public string name;
    }

    public class AddProfile
    {
        public UserItem[] users;
        public GalvelioItem[] nemos;
        public GroupItem[] groups;
        public H323Item[] h323s;
    }

    /// <summary>
    /// Removals are given as id arrays. There is no h323 array here, so H323 entries cannot be
    /// removed through this type.
    /// </summary>
    public class RemoveProfile
    {
        public string[] nemos;
        public string[] users;
        public string[] groups;
        //服务器不做h323的处理,所以删除的时候不允许存在h323的情况
    }

    /// <summary>
    /// 企业通讯录联系人列表:user
    /// </summary>
    public class UserItem
    {
        public string id;//企业用户的Id
        public string systemId;//系统的id
        public string avatar;//头像链接
        public string cCode;
        public string phone;//电话号码
        public string name;//姓名
        public string nameCode;
    }

    /// <summary>
    /// 企业通讯录联系人列表:h323
    /// </summary>
    public class H323Item
    {
        public string id;
        public string identifier;
        public string displayName;
        public string nameCode;
        public string avatar;
    }

    /// <summary>
    /// 企业通讯录联系人列表:galvelio
    /// </summary>
    public class GalvelioItem
    {
        public string id;//企业用户的id
        public string systemId;//系统的id
        public string number;//会议室号码
        public string adminName;//管理员
        public string avatar;//头像连接
        public string name;//名称
        public string nameCode;
        public int type;//类型
        public string callUri;//会议室地址
    }

    /// <summary>
    /// 企业通讯录联系人列表:组
    /// </summary>
    public class GroupItem
    {
        public string id;
        public string name;
        public string conferenceNumber;
        public string[] nemos;
        public string[] users;
        public string[] h323s;
    }
}
