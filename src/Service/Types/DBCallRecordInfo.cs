/*
 * Plain call-history record whose string fields start empty rather than null, with needPassword
 * false and date 0.
 */
namespace VellaLix.Service.Types
{
    public class DBCallRecordInfo
    {
        public string id = "";
        public string userID = "";
        public string displayName = "";
        public string dialNumber = "";
        public bool needPassword = false;
        public string portrailUrl = "";
        public int type;
        public long date = 0;
        public int category;
    }
}
