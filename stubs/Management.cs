// Stand-in for Windows' WMI (System.Management), which is absent off Windows.
// It holds only the members that VelteRex.HwInfoUtils calls. It stands in for the
// machine's device inventory: "select * from CLASS" gives the instances of CLASS
// read from the text file that the WMI_DEVICE_FILE environment variable names,
// one instance a line: the class name, then its properties as name=value, all
// separated by '|'. With no variable or no file there are no instances.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ConnectionOptions
    {
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
        }
    }

    public class ManagementScope
    {
        /// <summary>
        /// Path and options are ignored here, so every query reads the same device file, whereas
        /// real WMI connects to the namespace the path names.
        /// </summary>
        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
        }
    }

    public class ObjectQuery
    {
        internal string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, string> m_Values;

        internal PropertyDataCollection(Dictionary<string, string> values)
        {
            m_Values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                // A property the line lacks gives a null Value here, and every value is a string,
                // whereas WMI throws ManagementException for an unknown property and gives typed
                // values.
                string value;
                m_Values.TryGetValue(propertyName, out value);
                return new PropertyData { Value = value };
            }
        }
    }

    public class ManagementObject : IDisposable
    {
        internal ManagementObject(Dictionary<string, string> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> m_Objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_Objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(m_Objects.GetEnumerator());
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
            private List<ManagementObject>.Enumerator m_Enumerator;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator enumerator)
            {
                m_Enumerator = enumerator;
            }

            public ManagementObject Current
            {
                get { return m_Enumerator.Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return m_Enumerator.MoveNext();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                m_Enumerator.Dispose();
            }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private const string DeviceFileVariable = "WMI_DEVICE_FILE";

        private readonly string m_Query;

        public ManagementObjectSearcher(string queryString)
        {
            m_Query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_Query = query.QueryString;
        }

        public ManagementObjectCollection Get()
        {
            // "select * from CLASS": the class is the last word
            string[] words = m_Query.Trim().Split(' ');
            // The query is not parsed as WQL: a trailing WHERE clause would be taken as the class
            // name and match no line, where WMI would filter by it.
            string className = words[words.Length - 1];

            var objects = new List<ManagementObject>();
            string path = Environment.GetEnvironmentVariable(DeviceFileVariable);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split('|');
                    if (!string.Equals(fields[0].Trim(), className, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var values = new Dictionary<string, string>();
                    for (int i = 1; i < fields.Length; i++)
                    {
                        int pos = fields[i].IndexOf('=');
                        if (pos > 0)
                        {
                            values[fields[i].Substring(0, pos).Trim()] = fields[i].Substring(pos + 1);
                        }
                    }
                    objects.Add(new ManagementObject(values));
                }
            }

            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }
}
