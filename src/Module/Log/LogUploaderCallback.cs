/*
 * Callbacks that report log upload progress and outcome per LogType, whose values are fixed
 * explicitly from 0 to 4.
 */
namespace VellaLix.Module.Log
{
    public interface ILogUploaderCallbacks
    {
        void onLogUploadResult(LogType type, bool result, int errorCode);
        void onLogUploadProgress(LogType type, int progress);
    }

    public enum LogType
    {
        LOG_TYPE_APP = 0,
        LOG_TYPE_APP_CRASH = 1,
        LOG_TYPE_AE_DIAGNOSIS = 2,
        LOG_TYPE_AE_DUMPER = 3,
        LOG_TYPE_AE_ORI_STREAM = 4
    }
}
