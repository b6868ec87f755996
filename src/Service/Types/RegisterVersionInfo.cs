/*
 * Holds the version, device, location, network and last-disconnect values, each in its own
 * settable property. Only version gets a value when the object is created: the constructor sets it
 * to "1.2". Every other property starts at its type's default: null for strings, 0 for numbers and
 * false for flags. Callers fill in the rest.
 */
using System;

namespace VellaLix.Service.Types
{
    public class RegisterVersionInfo
    {
        public String version { get; set; }
        public Int64 floor { get; set; }
        public String osVersion { get; set; }
        public String sysType { get; set; }                    
        public String hwVersion { get; set; }                   
        public double longitude { get; set; }                  
        public double latitude { get; set; } 
        public String location { get; set; }
        public String address { get; set; }                    

        public String language { get; set; }                   
        public int lastDisconnectCode { get; set; }            
        public String lastDisconnectMessage { get; set; }      
        public String lastShutDownReason { get; set; }          

        public String networkType { get; set; } 
        public String networkName { get; set; } 
        public int networkLevel { get; set; }  
        public String macAddress { get; set; } 
        public Boolean hiddenAP { get; set; } 
        public Boolean isprivacy { get; set; }   
        public Boolean hasBattery { get; set; }

        public String locale { get; set; }
        public String appType { get; set; }

        public RegisterVersionInfo()
        {
            version = "1.2";
        }
    }
}
