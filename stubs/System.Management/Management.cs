// Stand-in for System.Management (WMI) under Mono, whose ManagementClass throws
// NotImplementedException. It holds only what CameraSurveyProgram calls, and answers from this
// machine: /proc/cpuinfo, /proc/meminfo, Environment.OSVersion and the current culture.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            Properties = properties;
        }

        public object this[string propertyName]
        {
            // A property name that the object lacks throws KeyNotFoundException here, from the
            // dictionary, where the WMI indexer throws ManagementException instead.
            get { return Properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string className;

        public ManagementClass(string path) : base(new Dictionary<string, object>())
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementBaseObject>();
            // A class name not listed below gives an empty collection in this stub, where WMI
            // fails with ManagementException for a class it does not know.
            switch (className)
            {
                case "Win32_Processor":
                    instances.Add(new ManagementObject(new Dictionary<string, object> { { "Name", ProcInfo("/proc/cpuinfo", "model name", "CPU part") } }));
                    break;
                // WMI gives one Win32_PhysicalMemory instance for each memory module, while this
                // stub gives a single instance that holds the machine's whole MemTotal.
                case "Win32_PhysicalMemory":
                    // /proc/meminfo gives "MemTotal: 16318324 kB"; WMI's Capacity is in bytes.
                    ulong kiloBytes = ulong.Parse(ProcInfo("/proc/meminfo", "MemTotal").Split(' ')[0], CultureInfo.InvariantCulture);
                    instances.Add(new ManagementObject(new Dictionary<string, object> { { "Capacity", kiloBytes * 1024 } }));
                    break;
                case "Win32_OperatingSystem":
                    instances.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "Version", Environment.OSVersion.Version.ToString() },
                        { "ServicePackMajorVersion", (ushort)0 },
                        { "ServicePackMinorVersion", (ushort)0 },
                        { "OSLanguage", (uint)CultureInfo.CurrentCulture.LCID }
                    }));
                    break;
            }
            return new ManagementObjectCollection(instances);
        }

        /// <summary>
        /// The value after the colon of the first "name : value" line of a /proc file, for the first
        /// of the names that the file has (an ARM /proc/cpuinfo has "CPU part", not "model name").
        /// </summary>
        private static string ProcInfo(string file, params string[] names)
        {
            var lines = File.ReadLines(file).ToList();
            string line = names.Select(name => lines.FirstOrDefault(l => l.Split(':')[0].Trim() == name)).First(l => l != null);
            return line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> instances;

        internal ManagementObjectCollection(List<ManagementBaseObject> instances)
        {
            this.instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances.GetEnumerator());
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
            private List<ManagementBaseObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current
            {
                get { return inner.Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
            }
        }
    }
}
