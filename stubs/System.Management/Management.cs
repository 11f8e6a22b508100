// Stand-in for WMI, which USBManager and USBWatcher reach through System.Management. It holds only
// the members they call. Its one class, Win32_PnPEntity, is a table in memory: Win32PnPEntityTable
// plugs an entity in and unplugs it, and each started ManagementEventWatcher compares the table
// with what it saw at its last look, once per interval, and raises __InstanceCreationEvent or
// __InstanceDeletionEvent with the entity as TargetInstance.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// The Win32_PnPEntity instances; a call stands for plugging a device in or out.
    /// </summary>
    public static class Win32PnPEntityTable
    {
        private static readonly List<ManagementObject> _entities = new List<ManagementObject>();

        /// <summary>
        /// Adds an entity with these properties (DeviceID, Service and the rest).
        /// </summary>
        public static void Plug(IDictionary<string, object> properties)
        {
            lock (_entities)
            {
                _entities.Add(new ManagementObject(properties));
            }
        }

        /// <summary>
        /// Removes the entities whose DeviceID is deviceId.
        /// </summary>
        public static void Unplug(string deviceId)
        {
            lock (_entities)
            {
                _entities.RemoveAll(entity => Equals(entity.GetPropertyValue("DeviceID"), deviceId));
            }
        }

        internal static List<ManagementObject> Select(string className)
        {
            lock (_entities)
            {
                return string.Equals(className, "Win32_PnPEntity", StringComparison.OrdinalIgnoreCase)
                    ? new List<ManagementObject>(_entities)
                    : new List<ManagementObject>();
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<PropertyData> Properties
        {
            get { return _properties.Select(property => new PropertyData(property.Key, property.Value)).ToList(); }
        }

        /// <summary>
        /// The value of the property, whatever the case of its name; null when it has none.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            _properties.TryGetValue(propertyName, out value);
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> properties)
            : base(properties)
        {
        }
    }

    /// <summary>
    /// Runs "SELECT * FROM class" against the table.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public IEnumerable<ManagementObject> Get()
        {
            Match match = Regex.Match(_query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase);
            return Win32PnPEntityTable.Select(match.Groups[1].Value);
        }

        public void Dispose()
        {
        }
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            this.Options = new ConnectionOptions();
        }

        public ConnectionOptions Options { get; private set; }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
            this.EventClassName = eventClassName;
            this.WithinInterval = withinInterval;
            this.Condition = condition;
        }

        public string EventClassName { get; private set; }

        public TimeSpan WithinInterval { get; private set; }

        public string Condition { get; private set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            this.NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Watches the table for __InstanceCreationEvent or __InstanceDeletionEvent of the class named
    /// by "TargetInstance isa 'class'", looking once per WithinInterval.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery _query;
        private readonly string _className;
        private Timer _timer;
        private List<ManagementObject> _seen;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            _query = query;
            _className = Regex.Match(query.Condition, @"isa\s+'(\w+)'", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            lock (this)
            {
                if (_timer != null)
                    return;
                _seen = Win32PnPEntityTable.Select(_className);
                _timer = new Timer(this.Look, null, _query.WithinInterval, _query.WithinInterval);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        private void Look(object state)
        {
            List<ManagementObject> changed;
            lock (this)
            {
                if (_timer == null)
                    return;
                List<ManagementObject> now = Win32PnPEntityTable.Select(_className);
                changed = _query.EventClassName == "__InstanceCreationEvent"
                    ? now.Except(_seen).ToList()
                    : _seen.Except(now).ToList();
                _seen = now;
            }

            EventArrivedEventHandler handler = this.EventArrived;
            foreach (ManagementObject entity in changed)
            {
                if (handler != null)
                {
                    var properties = new Dictionary<string, object>() { { "TargetInstance", entity } };
                    handler(this, new EventArrivedEventArgs(new ManagementBaseObject(properties)));
                }
            }
        }
    }
}
