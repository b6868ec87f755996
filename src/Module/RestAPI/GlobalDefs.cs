namespace VellaLix.Module.RestAPI
{
    public sealed class GlobalDefs
    {
        /// <summary>
        /// Chooses between dev and production hosts and the upgrade channel; it is read on every
        /// access, so changing it later affects addresses built afterwards.
        /// </summary>
        public static bool IsProductionEnv = false;
        public static string mCustomerKey = "torrera";

        private static string torreRaServerDevAddress = "dev.videomeet.example";
        private static string TorreRaServerAddress = "cloud.videomeet.example";
        private static string MitaRoServerAddress = "meet.institute.example";
        public static string MitaRoCustomizedName = "mitaro";
        
        /// <summary>
        /// In production, the mitaro customer key maps to its own host and every other key to the
        /// default; outside production, all keys use the dev host.
        /// </summary>
        public static string ServerHost
        {
            get {
                if (IsProductionEnv)
                {
                    if(MitaRoCustomizedName.Equals(mCustomerKey)) 
                    {
                        return MitaRoServerAddress;
                    }
                    return TorreRaServerAddress;
                }
                return torreRaServerDevAddress;
            }
        }

        /// <summary>
        /// This value is the "type" sent in version checks.
        /// </summary>
        public static string UpgradeType
        {
            get {
                if (IsProductionEnv)
                {
                    return "release";
                }
                else
                {
                    return "adhoc";
                }
            }
        }
    }
}
