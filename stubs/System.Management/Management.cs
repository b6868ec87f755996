// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException for every
// query. It answers the WMI classes the library reads (Win32_Processor, Win32_OperatingSystem,
// Win32_NetworkAdapter, Win32_BIOS, Win32_ComputerSystem, Win32_ComputerSystemProduct) from this
// machine's /proc, /sys, /etc and System.Net.NetworkInformation. Property lists are ignored (every
// property of the class is returned); a WHERE clause of =, != and [NOT] LIKE terms joined by AND is
// applied, with WQL's rule that a comparison with a null property is false.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryOrClassName) : base(queryOrClassName)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        private Dictionary<string, object> mValues;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            mValues = values;
        }

        public PropertyData this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here. System.Management throws
            // ManagementException for it.
            get { return new PropertyData(mValues[propertyName]); }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal Dictionary<string, object> mValues = new Dictionary<string, object>();

        /// <summary>
        /// Holds no native resource here.
        /// </summary>
        public void Dispose()
        {
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(mValues); }
        }

        public object this[string propertyName]
        {
            get { return mValues[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementClass : ManagementObject
    {
        private string mClassName;

        public ManagementClass(string path)
        {
            mClassName = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Wmi.instances(mClassName));
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private ObjectQuery mQuery;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            mQuery = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Wmi.select(mQuery.QueryString));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementBaseObject> mObjects;

        internal ManagementObjectCollection(IEnumerable<Dictionary<string, object>> instances)
        {
            mObjects = instances.Select(values => (ManagementBaseObject)new ManagementObject { mValues = values }).ToList();
        }

        public int Count
        {
            get { return mObjects.Count; }
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(mObjects.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private IEnumerator<ManagementBaseObject> mInner;

            internal ManagementObjectEnumerator(IEnumerator<ManagementBaseObject> inner)
            {
                mInner = inner;
            }

            public ManagementBaseObject Current
            {
                get { return mInner.Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return mInner.MoveNext();
            }

            public void Reset()
            {
                mInner.Reset();
            }

            public void Dispose()
            {
                mInner.Dispose();
            }
        }
    }

    internal static class Wmi
    {
        private static readonly Regex SELECT = new Regex(@"^\s*select\s.+?\sfrom\s+(\w+)(?:\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex TERM = new Regex(@"^(not\s+)?(\w+)\s*(=|!=|<>|like)\s*'((?:[^'\\]|\\.)*)'$", RegexOptions.IgnoreCase);

        internal static IEnumerable<Dictionary<string, object>> select(string query)
        {
            Match m = SELECT.Match(query);
            if (!m.Success)
            {
                return instances(query.Trim());
            }
            IEnumerable<Dictionary<string, object>> result = instances(m.Groups[1].Value);
            if (m.Groups[2].Success)
            {
                foreach (string term in Regex.Split(m.Groups[2].Value.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match t = TERM.Match(term.Trim());
                    if (!t.Success)
                    {
                        // WQL that WMI accepts but this stub does not parse, such as OR, < or
                        // unquoted numbers, throws NotSupportedException here. Windows would
                        // answer it.
                        throw new NotSupportedException("WQL term not supported: " + term);
                    }
                    result = result.Where(values => holds(values, t)).ToList();
                }
            }
            return result;
        }

        private static bool holds(Dictionary<string, object> values, Match term)
        {
            object value;
            if (!values.TryGetValue(term.Groups[2].Value, out value) || value == null)
            {
                return false;
            }
            string text = value.ToString();
            string literal = Regex.Replace(term.Groups[4].Value, @"\\(.)", "$1");
            string op = term.Groups[3].Value.ToLowerInvariant();
            bool match = op == "like"
                ? Regex.IsMatch(text, "^" + Regex.Escape(literal).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline)
                : string.Equals(text, literal, StringComparison.OrdinalIgnoreCase) == (op == "=");
            return match != term.Groups[1].Success;
        }

        internal static List<Dictionary<string, object>> instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_processor":
                    return new List<Dictionary<string, object>> { processor() };
                case "win32_operatingsystem":
                    return one("Caption", osRelease("PRETTY_NAME") ?? Environment.OSVersion.VersionString, "Version", Environment.OSVersion.Version.ToString());
                case "win32_networkadapter":
                    return NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(adapter).ToList();
                case "win32_bios":
                    return one("SerialNumber", read("/sys/class/dmi/id/product_serial") ?? read("/etc/machine-id"));
                case "win32_computersystem":
                    return one("Manufacturer", read("/sys/class/dmi/id/sys_vendor"), "Model", model());
                case "win32_computersystemproduct":
                    return one("Name", model());
            }
            // A class that WMI has but this stub lacks throws NotSupportedException. Windows would
            // list its instances.
            throw new NotSupportedException("WMI class not supported: " + className);
        }

        private static List<Dictionary<string, object>> one(params object[] pairs)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pairs.Length; i += 2)
            {
                values[(string)pairs[i]] = pairs[i + 1];
            }
            return new List<Dictionary<string, object>> { values };
        }

        private static Dictionary<string, object> processor()
        {
            // One block of "key : value" lines per logical processor.
            var cpus = (read("/proc/cpuinfo") ?? "").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(block => block.Split('\n').Where(l => l.Contains(":")).GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim()))
                .Where(cpu => cpu.ContainsKey("processor")).ToList();
            Func<string, string> first = key => cpus.Select(cpu => cpu.ContainsKey(key) ? cpu[key] : null).FirstOrDefault(v => v != null);
            string maxKHz = read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
            uint mhz = maxKHz != null ? uint.Parse(maxKHz) / 1000 : (uint)double.Parse(first("cpu MHz") ?? "0", CultureInfo.InvariantCulture);
            uint logical = cpus.Count > 0 ? (uint)cpus.Count : (uint)Environment.ProcessorCount;
            uint cores = first("core id") == null ? logical
                : (uint)cpus.Select(cpu => (cpu.ContainsKey("physical id") ? cpu["physical id"] : "") + "/" + (cpu.ContainsKey("core id") ? cpu["core id"] : "")).Distinct().Count();
            return one("Name", first("model name") ?? first("Hardware") ?? first("cpu model") ?? "", "MaxClockSpeed", mhz,
                "NumberOfCores", cores, "NumberOfLogicalProcessors", logical)[0];
        }

        private static Dictionary<string, object> adapter(NetworkInterface ni)
        {
            // An interface backed by a device (PCI, virtio, USB) counts as hardware; one without is
            // virtual and gets a ROOT\ PnP id as Windows gives software adapters.
            string dev = "/sys/class/net/" + ni.Name + "/device/";
            string bus = read(dev + "modalias");
            string vendor = read(dev + "vendor");
            string pnp = bus == null ? "ROOT\\NET\\" + ni.Name
                : bus.Split(':')[0].ToUpperInvariant() + "\\VEN_" + hex(vendor) + "&DEV_" + hex(read(dev + "device"));
            return one("GUID", ni.Id, "Description", ni.Description,
                "Manufacturer", bus == null ? null : vendor ?? bus.Split(':')[0], "PNPDeviceID", pnp)[0];
        }

        private static string hex(string id)
        {
            return id == null ? "" : id.Replace("0x", "").ToUpperInvariant();
        }

        private static string model()
        {
            return read("/sys/class/dmi/id/product_name") ?? read("/proc/device-tree/model");
        }

        private static string osRelease(string key)
        {
            string line = (read("/etc/os-release") ?? "").Split('\n').FirstOrDefault(l => l.StartsWith(key + "="));
            return line == null ? null : line.Substring(key.Length + 1).Trim('"');
        }

        private static string read(string path)
        {
            try
            {
                string text = File.ReadAllText(path).Trim('\0', ' ', '\n');
                return text.Length > 0 ? text : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
