/*
 * Pairs an authorize flag with a recordingUrl string.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.RestAPI
{
    public class RecordAuthor
    {
        public bool authorize;
        public string recordingUrl;
    }
}
