using System;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	/// <summary>
	/// The daemon's platform manager: items the engine changes are forwarded to a callback (the
	/// D-Bus ItemChanged signal).
	/// </summary>
	public class LinuxPlatformManager : PlatformManager
	{
		readonly Action<string> _itemChanged;

		LinuxPlatformManager(Action<string> itemChanged)
		{
			_itemChanged = itemChanged;
		}

		public static void Setup(Action<string> itemChanged)
		{
			PlatformManager.Instance = new LinuxPlatformManager(itemChanged);
		}

		public override void ItemChanged(string absolutePath)
		{
			_itemChanged(absolutePath);
		}
	}
}
