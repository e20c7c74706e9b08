/*
 * Builds per-user IPC names once: the port name ends with the current user name, and the
 * shell-extension URL joins the port and object name.
 */
using System;

namespace Telmeria.Sysatia.Sync.IPC
{
	public static class IPCConstants
	{
		public readonly static string PORT_NAME;
		public readonly static string SHELLEXT_OBJECT_NAME = "ShellExtensionIPC";
		public readonly static string SHELLEXT_URL;

		static IPCConstants ()
		{
			PORT_NAME = "Telmeria.Sysatia.Sync.IPC:" + Environment.UserName;
			SHELLEXT_URL = "ipc://" + PORT_NAME + "/" + SHELLEXT_OBJECT_NAME;
		}
	}
}
