using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Telmeria.Sysatia.Sync.WPF.Properties
{
    /// <summary>
    /// The tray icons, embedded as plain .ico files under Resources/ and loaded once each.
    /// </summary>
    internal static class Resources
    {
        private static readonly Dictionary<string, Icon> _icons = new Dictionary<string, Icon>();

        private static Icon GetIcon(string name)
        {
            lock (_icons)
            {
                Icon icon;
                if (!_icons.TryGetValue(name, out icon))
                {
                    using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Telmeria.Sysatia.Sync.WPF.Resources." + name + ".ico"))
                    {
                        icon = new Icon(stream);
                    }
                    _icons[name] = icon;
                }
                return icon;
            }
        }

        /// <summary>Synchronization done.</summary>
        internal static Icon hbc_systr_hbcok => GetIcon(nameof(hbc_systr_hbcok));

        /// <summary>Logged in, synchronization not running.</summary>
        internal static Icon hbc_systr_hbcok_pause => GetIcon(nameof(hbc_systr_hbcok_pause));

        /// <summary>Disconnected.</summary>
        internal static Icon hbc_systr_ncntd => GetIcon(nameof(hbc_systr_ncntd));

        /// <summary>First frame of the synchronizing animation.</summary>
        internal static Icon hbc_systr_syn01 => GetIcon(nameof(hbc_systr_syn01));

        /// <summary>Second frame of the synchronizing animation.</summary>
        internal static Icon hbc_systr_syn02 => GetIcon(nameof(hbc_systr_syn02));

        /// <summary>Third frame of the synchronizing animation.</summary>
        internal static Icon hbc_systr_syn03 => GetIcon(nameof(hbc_systr_syn03));

        /// <summary>A conflict was found.</summary>
        internal static Icon hbc_systr_unsyn => GetIcon(nameof(hbc_systr_unsyn));

        /// <summary>A warning or an error was shown.</summary>
        internal static Icon hbc_systr_wrning => GetIcon(nameof(hbc_systr_wrning));
    }
}
