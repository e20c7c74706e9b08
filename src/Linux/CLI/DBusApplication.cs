namespace Telmeria.Sysatia.Sync.Linux.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DBus;

    using Telmeria.Utility;

    using org.freedesktop.DBus; // Peer

    /**
     * Implements the following standard object: <com.sysatia/org.gtk.Application>.
     * 
     * The root object interface. This is a singleton instance accessible by
     * all clients as object path:
     * 
     *   /com/sysatia
     * 
     * See `dbus-org.gtk.Application.xml` for more documentation.
     */
    public class DBusApplication : IApplication, IDisposable, Peer
    {
        /**
         * DBus IPC object path
         */
        public const string OBJECT_PATH = "/com/sysatia";

        private DBusRegistration _registration = null;

        // C-tor

        public DBusApplication()
        {
        }

        /**
         * Register this DBus object on the specified bus.
         */
        internal void Register(Bus hostBus)
        {
            // (re-)register object
            Dispose();
            // Dispose() above runs first, so a second Register releases the previous handle and at
            // most one registration is ever held for the path.
            _registration = hostBus.RegisterWithHandle(new ObjectPath(DBusApplication.OBJECT_PATH), this);
        }

        /**
         * Unregister this ojbect from the DBus object tree (if registered)
         */
        public void Dispose()
        {
            // Safe to call repeatedly and before Register: a null handle means nothing is
            // registered, and clearing it lets Register run again.
            if (_registration != null)
            {
                _registration.Dispose();
                _registration = null;
            }
        }

        //
        // INTERFACE IApplication
        //

        /**
         * Invokes the activate signal on primary instance of the application.
         * When your application is launched again, the second instance will
         * tell the primary instance to activate itself and present a window to
         * the user by invoking the Activate() method on the
         * org.gtk.Application interface.
         *
         * platform_data is a dict containing desktop toolkit specific startup
         * suggestions. For example, on GTK, the following entries might be
         * useful in addition to any GTK+ specific entries (look for a key with a
         * 'gtk' prefix):
		 * {
		 * 	'_PWD' : dest=dbus.ByteArray; the directory the application is launched from
		 * 	'desktop-startup-id' : the startup notification id according to the
		 * 		startup notification spec
		 * 	'activation-token': an opaque blob of data to be forwarded to any other activated clients
		 * }
         */
        public void Activate(IDictionary<string, object> platform_data)
        {
            // Only logs the request; no window is shown. A null platform_data throws before
            // anything is logged.
            Log.Main.Debug("Activate({0})", string.Join(", ", platform_data.Select(p => string.Format("{0}={1}", p.Key, p.Value))));
        }

        /**
         * Opens a number of URIs. This asks the application to open the given
         * URIs such that the user can view them.
         *
         * platform_data is a dict containing desktop toolkit specific startup
         * suggestions. For example, on GTK, the following entries might be
         * useful in addition to any GTK+ specific entries (look for a key with a
         * 'gtk' prefix):
		 * {
		 * 	'desktop-startup-id' : the startup notification id according to the
		 * 		startup notification spec
		 * 	'activation-token': an opaque blob of data to be forwarded to any other activated clients
		 * }
         */
        public void Open(string[] uris, IDictionary<string, object> platform_data)
        {
            // Only logs. Null uris or platform_data throws; an empty array logs as an empty
            // string.
            Log.Main.Debug("Open({0}, {1})", string.Join(", ", uris), string.Join(", ", platform_data.Select(p => string.Format("{0}={1}", p.Key, p.Value))));
        }

        /**
         * Activate an application action. The interpretation of actionName,
         * parameter and platform_data is domain specific.
         */
        public void ActivateAction(string action_name, object[] parameter, IDictionary<string, object> platform_data)
        {
            // Only logs, and no action is dispatched. A null parameter array or platform_data
            // throws here.
            Log.Main.Debug("ActivateAction({0}, {1}, {2})", action_name, string.Join(", ", parameter), string.Join(", ", platform_data.Select(p => string.Format("{0}={1}", p.Key, p.Value))));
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
            // Always returns an empty string, so callers get no usable machine id from this
            // object.
            return string.Empty;
        }
    }
}
