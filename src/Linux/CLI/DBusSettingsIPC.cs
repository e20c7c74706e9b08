/*
 * Publishes the program's settings as a DBus object at its own path, reading and writing the
 * GlobalOptions singleton. The constructor registers the DBus interfaces this type declares with
 * the DBusProperties base, so DBus Get, Set and GetAll reach the properties below through
 * reflection. Plain settings are passed straight through without checks. The proxy fields can only
 * be changed through SetProxy, SetAuthenticatedProxy and UnsetProxy, which write all the fields
 * together and then call Model.Instance.InstallProxy. Register and Unregister add and remove the
 * object at OBJECT_PATH on the given bus.
 */
namespace Telmeria.Sysatia.Sync.Linux.CLI
{
    using System;
    using DBus;
    using DBus.Protocol;
    using Telmeria.Sysatia.Sync;
    using Telmeria.Utility;

    [DBus.ExportInterfaceMembersOnly] // only publish our custom interface via DBus
    public class DBusSettingsIPC : DBusProperties, IDBusSettings
    {
        public const string OBJECT_PATH = "/com/sysatia/Settings";


        /**
         * c-tor
         */
        public DBusSettingsIPC()
        {
            // Must come before any DBus property call; without it Get, Set and GetAll throw "No
            // such interface".
            RegisterThis();
        }


        internal void Register(Bus hostBus)
        {
            hostBus.Register(new ObjectPath(DBusSettingsIPC.OBJECT_PATH), this);
        }

        internal void Unregister(Bus hostBus)
        {
            // Unregisters by path alone, so this must be the same path Register used.
            hostBus.Unregister(new ObjectPath(DBusSettingsIPC.OBJECT_PATH));
        }

        /**
         * Reinstall the proxy from the current settings
         */
        private void InstallProxy()
        {
            // reinstall proxy
            if (false == GlobalOptions.Instance.ProxyEnabled)
                Model.Instance.InstallProxy();
            if (GlobalOptions.Instance.ProxyPort > 0 && false == string.IsNullOrEmpty(GlobalOptions.Instance.ProxyHost))
                Model.Instance.InstallProxy();
        }

        //
        // INTERFACE IDBusSettings - Properties
        // all(s) are remoting calls
        // properties without set(s) are readonly
        //
        // STYLE    member are named like the properties in GlobalOptions, even if they are CamelCase.
        //          This makes copying property values much easier.
        //

        public uint TimeBetweenSynchronization
        {
            get { return GlobalOptions.Instance.TimeBetweenSynchronization; }
            // These setters do no range checks; a DBus Set writes the value straight into
            // GlobalOptions.
            set { GlobalOptions.Instance.TimeBetweenSynchronization = value; }
        }

        public bool UseRecycleBin
        {
            get { return GlobalOptions.Instance.UseRecycleBin; }
            set { GlobalOptions.Instance.UseRecycleBin = value; }
        }

        public bool AllowBugReporting
        {
            get { return GlobalOptions.Instance.AllowBugReporting; }
            set { GlobalOptions.Instance.AllowBugReporting = value; }
        }


        public long UploadSpeedLimit
        {
            get { return GlobalOptions.Instance.UploadSpeedLimit; }
            set { GlobalOptions.Instance.UploadSpeedLimit = value; }
        }

        public long DownloadSpeedLimit
        {
            get { return GlobalOptions.Instance.DownloadSpeedLimit; }
            set { GlobalOptions.Instance.DownloadSpeedLimit = value; }
        }

        public bool ProxyEnabled
        {
            // Has no setter, so a DBus Set on this property fails inside reflection and the error
            // goes back to the caller. Proxy changes go through the methods below.
            get { return GlobalOptions.Instance.ProxyEnabled; }
        }

        public string ProxyHost
        {
            // A DBus string cannot be null, so an unset host is reported as an empty string.
            get { return GlobalOptions.Instance.ProxyHost ?? string.Empty; }
        }

        public int ProxyPort
        {
            get { return GlobalOptions.Instance.ProxyPort; }
        }

        public string ProxyUsername
        {
            get { return GlobalOptions.Instance.ProxyUsername ?? string.Empty; }
        }


        /**
         * Get setting's value by using its registry key's name
         */
        public string GetSetting(string setting)
        {
            string res = GlobalOptions.Instance.GetSettingValue(setting);
            // An unknown or unset setting comes back as an empty string, for the same reason.
            return res ?? String.Empty;
        }

        /**
         * Update setting
         */
        public void SetSetting(string setting, string value)
        {
            // Mirrors GetSetting: an empty value is stored as null, so a client that sends "" gets
            // "" back.
            GlobalOptions.Instance.SetSettingValue(setting, string.IsNullOrEmpty(value) ? null : value);
        }

        /**
         * Sets the proxy configuration and removed all authentication information (which would refer to the previously set proxy instead)
         */
        public void SetProxy(string hostname, int port)
        {
            // CheckHostName accepts DNS names, IPv4 and IPv6 literals and returns Unknown for
            // null, empty or malformed input. Both checks run before any field is written, so a
            // rejected call leaves the old proxy settings as they were.
            if (Uri.CheckHostName(hostname) == UriHostNameType.Unknown)
                throw new ArgumentException("not a valid hostname", "hostname");
            // Accepts ports 1 to 65535: 0 and 70000 are rejected, 8080 is accepted.
            if (port <= 0 || port > 65535)
                throw new ArgumentException("not a valid port number", "port");

            GlobalOptions.Instance.ProxyHost = hostname;
            GlobalOptions.Instance.ProxyPort = port;
            GlobalOptions.Instance.ProxyUsername = null;
            GlobalOptions.Instance.ProxyPassword = null;
            GlobalOptions.Instance.ProxyEnabled = true;

            // Runs only after every proxy field has been written, so it sees the complete new
            // configuration.
            Model.Instance.InstallProxy();
        }

        /**
         * Sets the proxy configuration including authentication information
         */
        public void SetAuthenticatedProxy(string hostname, int port, string username, string password)
        {
            if (Uri.CheckHostName(hostname) == UriHostNameType.Unknown)
                throw new ArgumentException("not a valid hostname", "hostname");
            if (port <= 0 || port > 65535)
                throw new ArgumentException("not a valid port number", "port");

            GlobalOptions.Instance.ProxyHost = hostname;
            GlobalOptions.Instance.ProxyPort = port;
            // The username is stored as given, null included, unlike the password below.
            GlobalOptions.Instance.ProxyUsername = username;

            // A null or empty password is stored as null, so no password is kept.
            if (string.IsNullOrEmpty(password))
                GlobalOptions.Instance.ProxyPassword = null;
            else
            {
                using (var p = new System.Security.SecureString())
                {
                    foreach (var c in password)
                        p.AppendChar(c);

                    p.MakeReadOnly();
                    GlobalOptions.Instance.ProxyPassword = p;
                }
            }
            GlobalOptions.Instance.ProxyEnabled = true;

            Model.Instance.InstallProxy();
        }


        /**
         * Removes any proxy configuration
         */
        public void UnsetProxy()
        {
            GlobalOptions.Instance.ProxyEnabled = false;
            GlobalOptions.Instance.ProxyHost = null;
            // Port 0 and a null host put the settings back in the state that SetProxy's checks
            // would reject.
            GlobalOptions.Instance.ProxyPort = 0;
            GlobalOptions.Instance.ProxyUsername = null;
            GlobalOptions.Instance.ProxyPassword = null;

            Model.Instance.InstallProxy();
        }
    }
}
