/*
 * Holds one screen count, defaulting to 1.
 */
namespace VellaLix.Service.Types
{
    public class ScreenCountCofig
    {
        public int screenNum = 1;
    }
}
