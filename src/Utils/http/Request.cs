/*
 * Internal contract for a payload: its bytes and whether it has any.
 */
namespace VellaLix.Utils.http
{
    interface Request
    {
        byte[] getData();
        bool hasData();
    }
}
