using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.FileIO;

namespace Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific
{
	public interface IFileInfo
	{
		bool Exists { get; }
		bool Folder { get; }
	}

	public class FileSystem
	{
		class Info_ : IFileInfo
		{
			public bool Exists { get; set; }
			public bool Folder { get; set; }
		}

		public IFileInfo Info(string path)
		{
			bool folder = Directory.Exists(path);
			return new Info_ { Exists = folder || File.Exists(path), Folder = folder };
		}

		public bool Exists(string path)
		{
			return Directory.Exists(path) || File.Exists(path);
		}

		public IEnumerable<string> List(string path)
		{
			return Directory.EnumerateFileSystemEntries(path);
		}

		/// <summary>
		/// Moves a file or folder to the user's recycle bin: Windows' own, elsewhere the
		/// freedesktop trash.
		/// </summary>
		public void MoveToRecycleBin(string path)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
				SendToWindowsRecycleBin(path);
				return;
			}
			var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			if (string.IsNullOrEmpty(dataHome))
				dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
			var trash = Path.Combine(dataHome, "Trash");
			Directory.CreateDirectory(Path.Combine(trash, "files"));
			Directory.CreateDirectory(Path.Combine(trash, "info"));
			var name = Path.GetFileName(path);
			for (int i = 2; File.Exists(Path.Combine(trash, "info", name + ".trashinfo")) || Exists(Path.Combine(trash, "files", name)); ++i)
				name = Path.GetFileNameWithoutExtension(path) + "." + i + Path.GetExtension(path);
			File.WriteAllText(Path.Combine(trash, "info", name + ".trashinfo"), string.Format("[Trash Info]\nPath={0}\nDeletionDate={1:yyyy-MM-ddTHH:mm:ss}\n",
				Uri.EscapeUriString(path), DateTime.Now));
			if (Directory.Exists(path))
				Directory.Move(path, Path.Combine(trash, "files", name));
			else
				File.Move(path, Path.Combine(trash, "files", name));
		}

		/// <summary>
		/// Apart, so that elsewhere the Windows-only call is never loaded.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void SendToWindowsRecycleBin(string path)
		{
			if (Directory.Exists(path))
				Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			else
				Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
		}
	}

	/// <summary>
	/// What differs from one platform to another. The default instance serves the desktop app;
	/// a front end may install its own.
	/// </summary>
	public class PlatformManager
	{
		public static PlatformManager Instance { get; set; } = new PlatformManager();

		public FileSystem FileSystem { get; } = new FileSystem();

		/// <summary>
		/// Called by the engine when it has changed an item on disk; a front end that shows items
		/// refreshes it.
		/// </summary>
		public virtual void ItemChanged(string absolutePath)
		{
			Telmeria.Utility.Log.Main.FullDebug("Item changed: {0}", absolutePath);
		}
	}
}
