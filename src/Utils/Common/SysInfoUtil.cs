using log4net;
using System;
using System.Management;

namespace VellaLix.Utils.Common
{
    /// <summary>
    /// Machine facts read through WMI. Each getter gives "" when WMI has no answer, and never throws.
    /// </summary>
    public static class SysInfoUtil
    {
        private static ILog mLogger = LogManager.GetLogger(typeof(SysInfoUtil).Name);

        public static string getSystemSerial()
        {
            return queryWmi("Win32_BIOS", "SerialNumber");
        }

        public static string getManufacturer()
        {
            return queryWmi("Win32_ComputerSystem", "Manufacturer");
        }

        public static string getModel()
        {
            return queryWmi("Win32_ComputerSystem", "Model");
        }

        public static string getModelName()
        {
            return queryWmi("Win32_ComputerSystemProduct", "Name");
        }

        private static string queryWmi(string wmiClass, string property)
        {
            try
            {
                // The names are pasted into the WQL text as given. Only fixed names are passed in
                // this class.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("select " + property + " from " + wmiClass));
                foreach (ManagementObject mo in searcher.Get())
                {
                    object value = mo.Properties[property].Value;
                    // The first instance with a non-null value wins, and later ones are not read.
                    if (value != null)
                    {
                        // Surrounding whitespace is dropped.
                        return value.ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.Error("WMI query failed: " + wmiClass + "." + property + " ex=" + ex.Message);
            }
            return "";
        }
    }
}
