/*
 * Holds a single mail string; a plain data carrier with no behaviour.
 */
namespace VellaLix.Module.RestAPI
{
    public class BindEmailProfile
    {
        public string mail;
    }
}
