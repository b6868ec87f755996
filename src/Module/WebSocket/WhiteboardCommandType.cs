/*
 * Whiteboard command kinds numbered 0 to 7 in declaration order, with UNKNOWN fixed at 520.
 */
namespace VellaLix.Module.WebSocket
{
    public enum WhiteboardCommandType
    {
        START_STOP,
        DRAW_LINE,
        CLEAR_ALL_LINES,
        GET_EXISTING_LINES,
        UNDO,
        REDO,
        GET_PAGES,
        PAGE_LIST,
        UNKNOWN = 520
    }
}
