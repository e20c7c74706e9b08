using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// The user's settings, kept as name=value lines in CONF_DIRECTORY; a change is saved at once
	/// and raises PropertyChanged.
	/// </summary>
	public class GlobalOptions : INotifyPropertyChanged
	{
		static readonly object _lock = new object();
		static GlobalOptions _instance;

		public static GlobalOptions Instance
		{
			get
			{
				lock (_lock)
					return _instance ?? (_instance = new GlobalOptions());
			}
		}

		/// <summary>
		/// Forgets the loaded settings, so the next use reads CONF_DIRECTORY again.
		/// </summary>
		internal static void Reset()
		{
			lock (_lock)
				_instance = null;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		static string FilePath
		{
			get { return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "settings.conf"); }
		}

		static Dictionary<string, string> Defaults()
		{
			return new Dictionary<string, string> {
				{ "TimeBetweenSynchronization", "60" }, { "UseRecycleBin", "True" }, { "AllowBugReporting", "False" },
				{ "UploadSpeedLimit", "0" }, { "DownloadSpeedLimit", "0" }, { "NetworkBandwidthLimit", "0" },
				{ "NetworkSimultaneousConnections", "4" }, { "ProxyEnabled", "False" }, { "ProxyHost", "" },
				{ "ProxyPort", "0" }, { "ProxyUsername", "" }, { "ProxyPassword", "" }, { "DisplayBalloons", "True" },
				{ "DisplayOverlay", "True" }, { "Planning", new string('1', 24) }, { "PreventGoingToSleep", "True" },
				{ "OrganizationUuid", "" }, { "ServerRoot", Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "server") },
			};
		}

		/// <summary>
		/// Not user preferences: LoadDefaultValues leaves them as they are.
		/// </summary>
		static readonly string[] NotPreferences = { "OrganizationUuid", "ServerRoot" };

		GlobalOptions()
		{
			foreach (var d in Defaults())
				_values[d.Key] = d.Value;
			if (File.Exists(FilePath)) {
				foreach (var line in File.ReadAllLines(FilePath)) {
					int i = line.IndexOf('=');
					if (i > 0 && _values.ContainsKey(line.Substring(0, i)))
						_values[line.Substring(0, i)] = line.Substring(i + 1);
				}
			}
		}

		void Save()
		{
			Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
			lock (_values)
				File.WriteAllLines(FilePath, _values.Select(v => v.Key + "=" + v.Value));
		}

		string Get([CallerMemberName] string name = null)
		{
			lock (_values)
				return _values[name];
		}

		void Set(string value, [CallerMemberName] string name = null)
		{
			lock (_values) {
				if (_values[name] == (value ?? ""))
					return;
				_values[name] = value ?? "";
			}
			Save();
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		static string Format(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public uint TimeBetweenSynchronization { get { return uint.Parse(Get()); } set { Set(Format(value)); } }
		public bool UseRecycleBin { get { return bool.Parse(Get()); } set { Set(Format(value)); } }
		public bool AllowBugReporting { get { return bool.Parse(Get()); } set { Set(Format(value)); } }
		/// <summary>Bytes per second, 0 for no limit.</summary>
		public long UploadSpeedLimit { get { return long.Parse(Get()); } set { Set(Format(value)); } }
		/// <summary>Bytes per second, 0 for no limit.</summary>
		public long DownloadSpeedLimit { get { return long.Parse(Get()); } set { Set(Format(value)); } }
		/// <summary>Bytes per second for each direction, 0 for no limit.</summary>
		public ulong NetworkBandwidthLimit { get { return ulong.Parse(Get()); } set { Set(Format(value)); } }
		public uint NetworkSimultaneousConnections { get { return uint.Parse(Get()); } set { Set(Format(value)); } }
		public bool ProxyEnabled { get { return bool.Parse(Get()); } set { Set(Format(value)); } }
		public string ProxyHost { get { return NullIfEmpty(Get()); } set { Set(value); } }
		public int ProxyPort { get { return int.Parse(Get()); } set { Set(Format(value)); } }
		public string ProxyUsername { get { return NullIfEmpty(Get()); } set { Set(value); } }
		public bool DisplayBalloons { get { return bool.Parse(Get()); } set { Set(Format(value)); } }
		public bool DisplayOverlay { get { return bool.Parse(Get()); } set { Set(Format(value)); } }
		public bool PreventGoingToSleep { get { return bool.Parse(Get()); } set { Set(Format(value)); } }
		public string OrganizationUuid { get { return Get(); } set { Set(value); } }
		/// <summary>The folder the online service stand-in keeps its data in.</summary>
		public string ServerRoot { get { return Get(); } set { Set(value); } }

		/// <summary>One flag per hour of the day: synchronization runs only in the hours set.</summary>
		public IEnumerable<bool> Planning
		{
			get { return Get().Select(c => c == '1').ToArray(); }
			set
			{
				if (value == null || value.Count() != 24)
					throw new ArgumentException("The planning needs 24 hourly flags.", "value");
				Set(new string(value.Select(b => b ? '1' : '0').ToArray()));
			}
		}

		/// <summary>Kept encrypted for the current user.</summary>
		public SecureString ProxyPassword
		{
			get { return string.IsNullOrEmpty(Get()) ? null : Unprotect(Get()); }
			set { Set(value == null || value.Length == 0 ? "" : Protect(value)); }
		}

		static string NullIfEmpty(string s)
		{
			return string.IsNullOrEmpty(s) ? null : s;
		}

		internal static string Protect(SecureString secret)
		{
			IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secret);
			try {
				var plain = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(ptr));
				return Convert.ToBase64String(ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser));
			} finally {
				Marshal.ZeroFreeGlobalAllocUnicode(ptr);
			}
		}

		internal static SecureString Unprotect(string stored)
		{
			var result = new SecureString();
			foreach (var c in Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser)))
				result.AppendChar(c);
			result.MakeReadOnly();
			return result;
		}

		/// <summary>
		/// The value of a setting by its name, as it is stored; null for an empty one.
		/// </summary>
		public string GetSettingValue(string name)
		{
			lock (_values) {
				if (name == null || !_values.ContainsKey(name))
					throw new ArgumentException("No such setting: " + name, "name");
				return NullIfEmpty(_values[name]);
			}
		}

		/// <summary>
		/// Sets a setting by its name through its property, so a value is checked as the property
		/// checks it; null clears it back to its default.
		/// </summary>
		public void SetSettingValue(string name, string value)
		{
			var property = name == null ? null : GetType().GetProperty(name);
			if (property == null || !property.CanWrite)
				throw new ArgumentException("No such setting: " + name, "name");
			if (value == null) {
				string initial;
				Set(Defaults().TryGetValue(name, out initial) ? initial : "", name);
			} else if (property.PropertyType == typeof(IEnumerable<bool>))
				Planning = value.Select(c => c == '1').ToArray();
			else if (property.PropertyType == typeof(SecureString))
				ProxyPassword = ToSecureString(value);
			else
				property.SetValue(this, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
		}

		internal static SecureString ToSecureString(string s)
		{
			var result = new SecureString();
			foreach (var c in s)
				result.AppendChar(c);
			result.MakeReadOnly();
			return result;
		}

		/// <summary>
		/// Puts every user preference back to its default value.
		/// </summary>
		public void LoadDefaultValues()
		{
			foreach (var d in Defaults().Where(d => !NotPreferences.Contains(d.Key)))
				Set(d.Value, d.Key);
		}
	}
}
