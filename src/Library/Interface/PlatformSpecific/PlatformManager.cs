using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
		/// Moves a file or folder to the freedesktop trash of the user.
		/// </summary>
		public void MoveToRecycleBin(string path)
		{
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
