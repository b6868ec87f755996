using System.Reflection;

namespace VellaLix.Utils.Common
{
    /// <summary>
    /// The library's own version, always in four parts ("a.b.c.d").
    /// </summary>
    public static class VersionUtil
    {
        public static string getSoftwareVersion()
        {
            return typeof(VersionUtil).Assembly.GetName().Version.ToString(4);
        }
    }
}
