/*
 * Callback contract through which a content sender reports a detected large send delay.
 */
namespace VellaLix.Module.ContentMgr
{
    public interface IContentSenderCabllbacks
    {
        void onContentSendLargeDelayDetected(long sendDelay);
    }
}
