/*
 * Serves the standard Properties interface through reflection: each DBus interface name is mapped
 * to an object, and Get, Set and GetAll find a property by name on that object and read or write
 * it. A subclass must call RegisterThis or RegisterInterface before any property call, or every
 * lookup throws ArgumentException. Subclasses announce changes with RaisePropertiesChanged, which
 * fires PropertiesChanged with either property names or new values. Ping and GetMachineId answer
 * Peer calls with no work and an empty id.
 */
namespace Telmeria.Sysatia.Sync.Linux.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using org.freedesktop.DBus; // Peer

    public abstract class DBusProperties : MarshalByRefObject, Properties, Peer
    {
        public DBusProperties()
        {
            // This runs before the derived constructor, so a derived constructor that calls
            // RegisterThis already has a dictionary.
            _ifaces = new Dictionary<string, object>();
        }

        public event PropertiesChangedCallback PropertiesChanged;

        /// <summary>
        /// Maps an interface name to the object whose public properties serve it. Add throws on a
        /// duplicate name, so registering the same interface twice throws.
        /// </summary>
        private Dictionary<string, object> _ifaces;

        /// <summary>
        /// Shared empty values for the half of PropertiesChanged that a call leaves unused;
        /// handlers see the same instances on every call.
        /// </summary>
        private static readonly string[] EMPTY_ARRAY = new string[0];

        private static readonly Dictionary<string, object> EMPTY_DICT = new Dictionary<string, object>(0);


        protected void RegisterThis()
        {
            // GetInterfaces also returns inherited interfaces. Only those that carry
            // InterfaceAttribute directly are registered, and each one maps to this object.
            Type[] ifces = GetType().GetInterfaces();
            for (int i = 0; i < ifces.Length; ++i)
            {
                // determine DBusInterface by attribute
                object[] attrs = ifces [i].GetCustomAttributes(typeof(DBus.InterfaceAttribute), false);
                if (attrs.Length > 0)
                    RegisterInterface(ifces [i], this);
            }
        }

        protected void RegisterInterface(Type iface, object subject)
        {
            foreach (DBus.InterfaceAttribute attribute in iface.GetCustomAttributes(typeof(DBus.InterfaceAttribute), true))
            {
                _ifaces.Add(attribute.Name, subject);
            }
        }


        protected void RaisePropertiesChanged(string iface, params string[] properties)
        {
            // Nothing is raised when there is no subscriber or the list is empty. The names go out
            // as invalidated, with no values, so clients have to read them again.
            if (PropertiesChanged != null && properties.Length > 0)
                PropertiesChanged(iface, DBusProperties.EMPTY_DICT, properties);
        }


        protected void RaisePropertiesChanged(string iface, IDictionary<string, object> values)
        {
            // Sends the new values with an empty invalidated list; an empty dictionary raises
            // nothing.
            if (PropertiesChanged != null && values.Count > 0)
                PropertiesChanged(iface, values, DBusProperties.EMPTY_ARRAY);
        }


        private Tuple<PropertyInfo, object> GetPropertyInfo(string iface, string propname)
        {
            object subject;

            if (false == _ifaces.TryGetValue(iface, out subject))
                throw new ArgumentException("No such interface", "iface");

            // The lookup runs on the subject's runtime type and is not limited to the interface's
            // members, so any public property of that type can be reached by name.
            PropertyInfo propInfo = subject.GetType().GetProperty(propname);
            if (propInfo == null)
                throw new ArgumentException("No such property", "propname");

            return Tuple.Create(propInfo, subject);
        }

        /**
         * Get value of the named property for the named interface
         */
        public object Get(string iface, string propname)
        {
            Tuple<PropertyInfo, object> t = GetPropertyInfo(iface, propname);
            return t.Item1.GetValue(t.Item2, null);
        }

        /**
         * Set value of the named property for the named interface
         */
        public void Set(string iface, string propname, object value)
        {
            Tuple<PropertyInfo, object> t = GetPropertyInfo(iface, propname);
            // No setter, or a value of the wrong type, makes SetValue throw back to the caller;
            // so does the setter itself, with its own exception.
            try
            {
                t.Item1.SetValue(t.Item2, value, null);
            }
            catch (TargetInvocationException e)
            {
                // Throws the setter's own exception in place of the reflection wrapper and keeps
                // its original stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        public IDictionary<string, object> GetAll(string iface)
        {
            object subject;
            if (false == _ifaces.TryGetValue(iface, out subject))
                throw new ArgumentException("No such interface", "iface");

            // Reads every public property of the subject's runtime type, not just the interface's.
            // One getter that throws, or a property with no getter, fails the whole call.
            return subject.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(subject, null));
        }

        /**
         * Method used to check that the peer is alive.
         */
        public void Ping()
        {
        }
        
        /**
         * Method used to get Unique ID of the peer.
         */
        public string GetMachineId()
        {
            return string.Empty;
        }
    }
}
