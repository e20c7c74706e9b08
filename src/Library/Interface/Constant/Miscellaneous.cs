using System;
using System.IO;

namespace Telmeria.Sysatia.Sync.Library.Interface.Constant
{
	public static class Miscellaneous
	{
		/// <summary>
		/// The user's configuration folder for the program: settings, account, local state, logs.
		/// </summary>
		public static string CONF_DIRECTORY = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sysaTia");
	}
}
