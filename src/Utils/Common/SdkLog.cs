using log4net;

namespace VellaLix.Utils.Common
{
    /// <summary>
    /// Forwards the call engine's log lines to log4net.
    /// </summary>
    public static class SdkLog
    {
        private static ILog mLogger = LogManager.GetLogger(typeof(SdkLog).Name);

        public static void log(string message)
        {
            mLogger.Info(message);
        }
    }
}
