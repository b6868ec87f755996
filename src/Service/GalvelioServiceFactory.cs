using VellaLix.Service.Types;
using VellaLix.Utils;
using System;

namespace VellaLix.Service
{
    public class GalvelioServiceFactory
    {
        private static IGalvelioService gGalvelioService;
        
        /// <summary>
        /// Each call builds a new service and replaces the one kept for getGalvelioService; earlier
        /// instances stay alive only through callers' references.
        /// </summary>
        public static IGalvelioService createGalvelioService(IGalvelioServiceObserver galvelioObServer, String appDataPath, bool bDevEnv, WinDeviceType deviceType)
        {
            GalvelioServiceImpl galvelioService = new GalvelioServiceImpl(galvelioObServer, appDataPath, bDevEnv, deviceType);
            gGalvelioService = galvelioService;
            return galvelioService;
        }

        /// <summary>
        /// Returns null until createGalvelioService has run once.
        /// </summary>
        public static IGalvelioService getGalvelioService()
        {
            return gGalvelioService;
        }
    }
}
