/*
 * Carries update check data: latest and minimum supported version numbers, download URL, release
 * notes and time, plus name, code and revision fields.
 */
namespace VellaLix.Module.RestAPI
{
    public class VersionResponse
    {

        public string appUrl;
        public string platform;
        public int latestVersion;
        public string releaseNote;
        public long releaseTime;
        public int minSupportVersion;
        /**
         * GPM 3.0 checkupdate 会返回
         */
        public string versionName;
        public int versionCode;
        public int devRevision;
    }
}
