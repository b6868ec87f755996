/*
 * Storage figures: an available flag plus total and used values as longs.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.RestAPI
{
    public class ChargeStorage
    {
        public bool available;
        public long total;
        public long used;
    }
}
