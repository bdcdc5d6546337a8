// Stand-in for System.Management (WMI), which Mono only declares (its calls throw NotImplementedException):
// only the members this program calls. A query on Win32_Process by ProcessId answers that process's
// ProcessId and ExecutablePath from the running system; every other class or query has no instances here.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;
        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }
        public object this[string propertyName] => properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects = new List<ManagementObject>();
        internal ManagementObjectCollection(ManagementObject mo = null)
        {
            if (mo != null)
                objects.Add(mo);
        }
        public IEnumerator GetEnumerator() => objects.GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementClass
    {
        public ManagementClass(string path) { }
        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection();
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;
        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"FROM\s+Win32_Process\s+WHERE\s+ProcessId\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                return new ManagementObjectCollection();
            int id = int.Parse(m.Groups[1].Value);
            string path;
            try { path = Process.GetProcessById(id).MainModule.FileName; }
            catch (ArgumentException) { return new ManagementObjectCollection(); }
            return new ManagementObjectCollection(new ManagementObject(new Dictionary<string, object> { { "ProcessId", (uint)id }, { "ExecutablePath", path } }));
        }
        public void Dispose() { }
    }
}
