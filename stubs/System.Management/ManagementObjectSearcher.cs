// Stand-in for WMI's System.Management where the OS is not Windows. It holds only what
// ForceFeel calls: a searcher over Win32_PnPEntity, its result set and the property indexer;
// both are disposed as WMI's are, which here holds nothing to release.
// The devices plugged in are those listed in the file that PNP_DEVICES_FILE names, one a line:
// ClassGuid<TAB>Caption<TAB>DeviceID (the device stand-in in stubs/device writes it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        /// <summary>
        /// The entries whose class GUID matches the query's WHERE ClassGuid="..." clause; all
        /// entries when the query has no such clause.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match where = Regex.Match(query, "ClassGuid\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
            string file = Environment.GetEnvironmentVariable("PNP_DEVICES_FILE");
            var found = new List<ManagementObject>();
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                foreach (string[] entry in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(e => e.Length == 3))
                {
                    if (where.Success && !string.Equals(entry[0], where.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) continue;
                    found.Add(new ManagementObject(entry[0], entry[1], entry[2]));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject
    {
        // WMI matches property names without regard to case.
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string classGuid, string caption, string deviceId)
        {
            properties["ClassGuid"] = classGuid;
            properties["Caption"] = caption;
            properties["DeviceID"] = deviceId;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
