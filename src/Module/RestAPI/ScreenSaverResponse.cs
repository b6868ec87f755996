/*
 * Wraps an array of image strings, which is null until assigned.
 */
namespace VellaLix.Module.RestAPI
{
    public class ScreenSaverResponse
    {
        public string[] images;
    }
}
