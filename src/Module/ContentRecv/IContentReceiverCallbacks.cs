/*
 * Callback contract that hands a ready content frame to its receiver as a WPF BitmapSource.
 */
using System.Windows.Media.Imaging;

namespace VellaLix.Module.ContentRecv
{
    public interface IContentReceiverCallbacks
    {
        void onContentFrameReady(BitmapSource bs);
    }
}
