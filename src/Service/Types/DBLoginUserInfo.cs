/*
 * Plain saved-login record; strings start empty, autoLogin starts true and storePassword false.
 */
namespace VellaLix.Service.Types
{
    public class DBLoginUserInfo
    {
        public string userID = "";
        public string password = "";
        public bool storePassword = false;
        public bool autoLogin = true;
        public long date = 0;
    }
}
