/*
 * Callbacks for the whiteboard server: connection state, opening with width and height, closing,
 * each drawn line and clearing all lines.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
    public interface IWhiteboardMgrCallbacks
    {
        void onWhiteboardServerConnChanged(WSConnectionStatus status);
        void onWhiteboardOpened(int width, int height);
        void onWhiteboardClosed();
        void onWhiteboardLineDrawed(DrawLineResponseData data);
        void onWhiteboardAllLinesCleared();
    }
}
