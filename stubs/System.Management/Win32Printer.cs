// Stand-in for System.Management (WMI), which is part of Windows and which Mono does not
// implement. It answers "Select * from Win32_Printer" only, from the printers that Windows keeps in
// the registry: one subkey a printer, its values "Name" (Mono's registry keeps key names in lower
// case) and "Port", the port's name.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";

        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(_query, "Select * from Win32_Printer", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(_query);

            var printers = new List<ManagementObject>();
            using (var key = Registry.LocalMachine.OpenSubKey(PrintersKey))
            {
                if (key != null)
                {
                    foreach (var name in key.GetSubKeyNames())
                    {
                        using (var printer = key.OpenSubKey(name))
                        {
                            printers.Add(new ManagementObject(new Dictionary<string, object>
                            {
                                { "Name", printer.GetValue("Name", name) },
                                { "PortName", printer.GetValue("Port", string.Empty) }
                            }));
                        }
                    }
                }
            }
            return new ManagementObjectCollection(printers);
        }

        /// <summary>
        /// Holds nothing to release: the registry keys are closed in Get.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] => _properties[propertyName];
    }
}
