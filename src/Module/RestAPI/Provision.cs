/*
 * Gathers local hardware facts and turns them into the media capability settings the client
 * reports. CPUSpec reads processor data from WMI in its constructor. Provision's typed constructor
 * counts the attached screens, then overrides default frame rates, resolutions, received-video
 * limits and UI flags by device type. It uses a CPUSpec to lower content-video limits on weak PCs.
 * Resolutions are written as width_height strings such as 1280_720.
 */
using log4net;
using VellaLix.Service.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Forms;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// If the WMI query throws, the error is logged and fields not yet read keep their defaults.
    /// With several processor entries, the values of the last one read remain.
    /// </summary>
    public class CPUSpec
    {
        private static ILog log = LogManager.GetLogger(typeof(CPUSpec).Name);
        public string CPU_Name = "unknown";
        public int CPU_MaxClockSpeed = 0;
        public int CPU_NumberOfCores = 0;
        public int CPU_NumberOfLogicalProcessors = 0;
        public CPUSpec()
        {
            try
            {
                SelectQuery query = new SelectQuery("select Name,MaxClockSpeed,NumberOfCores,NumberOfLogicalProcessors from Win32_Processor  ");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject mo in results)
                    {
                        using (mo)
                        {
                            CPU_Name = mo.Properties["Name"].Value.ToString();
                            // WMI reports MaxClockSpeed in MHz; Provision.isLowSpecPC multiplies
                            // it by the logical processor count.
                            CPU_MaxClockSpeed = Int32.Parse(mo.Properties["MaxClockSpeed"].Value.ToString());
                            CPU_NumberOfCores = Int32.Parse(mo.Properties["NumberOfCores"].Value.ToString());
                            CPU_NumberOfLogicalProcessors = Int32.Parse(mo.Properties["NumberOfLogicalProcessors"].Value.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to get CPU spec:ex=" + ex.ToString());
            }
        }
    }

    public class Provision
    {
        private static ILog log = LogManager.GetLogger(typeof(RestAPI).Name);
        public String id = string.Empty;
        public long deviceId;
        public String uri = "@DESK";
        public String displayName = "";
        public String softwareVersion = "";
        public String callMode = "AUDIO_VIDEO"; /* AUDIO  等有限制 and so on*/
        public bool enableOpus = true;
        public bool enableIce = false;
        public bool enableDba = true;
        public string layoutMode = "1+N"; /* 1+N 手机专用模式  */
        public string stunServer = "";
        public string KEY_FORCE_MEDIA_REMOTE_ADDR = "";
        public int iceRto = 500;
        public int iceRc = 5;
        public int iceRm = 16;
        public int screenNum = 1;
        public string deviceType = string.Empty;/* "DESK","BRUCE"*/
        public long KEY_DBA_DOWN_LINK_LIMIT = 8192000L;
        public long KEY_DBA_UP_LINK_LIMIT = 8192000L;

        public int maxFrameRateTx = 30;
        public int maxFrameRateRx = 30;
        public string maxResolutionTx = "1280_720";
        public string maxResolutionRx = "1280_720";
        public int maxRecvVideo = 0;
        public int maxFrameRateCVRx = 30;
        public int maxFrameRateCVTx = 30;
        public string maxResolutionCVRx = "1920_1080";
        public string maxResolutionCVTx = "1920_1080";
        public List<string> encoderGroups = new List<string>();
        public string RemoteSDKConfig = "{}";

        public bool toggleCustomLayout = false;

        public bool uiNeedRoster = false;

        public int feccOri = -1;

        /// <summary>
        /// Leaves every field at its default and does not query the screens.
        /// </summary>
        public Provision()
        { 
        }

        /// <summary>
        /// The screen count is read first. BRUCE then gets 60 fps 1080p in both directions, up to
        /// 20 received videos, and the custom layout and roster flags. PC_CLIENT reports DESK with
        /// 8 received videos and both UI flags on. APPSDK reports DESK with 12 received videos and
        /// both flags off. Any other type keeps the field defaults and an empty deviceType.
        /// </summary>
        public Provision(WinDeviceType type,CPUSpec cpuSpec)
        {
            updateScreenCount();
            if(type == WinDeviceType.BRUCE)
            {
                maxFrameRateTx = 60;
                maxFrameRateRx = 60;
                maxResolutionTx = "1920_1080";
                maxResolutionRx = "1920_1080";
                deviceType = "BRUCE";
                maxRecvVideo = 20;
                displayName = "BRUCE";
                feccOri = 22;
    
                enableIce = false;

                toggleCustomLayout = true;
                uiNeedRoster = true;
            }else if (type == WinDeviceType.PC_CLIENT)
            {
                deviceType = "DESK";
                maxRecvVideo = 8;
                // On a weak CPU only content-video limits drop: both directions go to 15 fps and
                // sending to 1280_720, while receiving stays at 1920_1080.
                if (isLowSpecPC(cpuSpec))
                {
                    maxFrameRateCVRx = 15;
                    maxFrameRateCVTx = 15;
                    maxResolutionCVRx = "1920_1080";
                    maxResolutionCVTx = "1280_720";
                }

                toggleCustomLayout = true;
                uiNeedRoster = true;
            }
            else if (type == WinDeviceType.APPSDK)
            {
                deviceType = "DESK";
                maxRecvVideo = 12;
                toggleCustomLayout = false;
                uiNeedRoster = false;
            }
        }
        /// <summary>
        /// Public so the count can be refreshed after construction; a null screen array leaves the
        /// previous value in place.
        /// </summary>
        public void updateScreenCount()
        {
            Screen[] screens = Screen.AllScreens;
            if (screens != null)
            {
                screenNum = screens.Length;
            }
        }

        /// <summary>
        /// Multiplies logical processors by maximum clock speed and compares the product with 6000.
        /// For example, 4 × 1400 = 5600 is low spec, while 8 × 2400 = 19200 is not. A failed
        /// CPUSpec query leaves both values at 0, so such a machine counts as low spec.
        /// </summary>
        private bool isLowSpecPC(CPUSpec cpuSpec)
        {
            UInt32 totalClockSpeed = (UInt32)(cpuSpec.CPU_NumberOfLogicalProcessors * cpuSpec.CPU_MaxClockSpeed);
            if (totalClockSpeed < 6000) return true;
            return false;
        }
        
    }
}
