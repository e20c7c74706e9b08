using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telmeria.Sysatia.Interface;

namespace Telmeria.Sysatia.Sync.Database
{
	/// <summary>
	/// A container as it stood when the record was taken.
	/// </summary>
	public class FrozenLocalContainer : IContainer
	{
		public string Name { get; private set; }
		public ContainerKind Kind { get; private set; }
		public string LocalPath { get; private set; }

		public FrozenLocalContainer(string name, ContainerKind kind, string localPath)
		{
			Name = name;
			Kind = kind;
			LocalPath = localPath;
		}
	}

	/// <summary>
	/// A file or folder of a container, with what was known of both sides when it was last
	/// synchronized.
	/// </summary>
	public class FrozenFile
	{
		public FrozenLocalContainer Container { get; private set; }
		public IContainer IContainer { get { return Container; } }
		public string RelativePath { get; private set; }
		public bool Folder { get; private set; }
		public long Size { get; internal set; }
		/// <summary>Last write time of the local copy, in UTC ticks.</summary>
		public long LocalModified { get; internal set; }
		/// <summary>Version of the stored copy on the server.</summary>
		public string RemoteVersion { get; internal set; }
		/// <summary>An old version's id on the server; null for the current content.</summary>
		public string Version { get; internal set; }

		public FrozenFile(FrozenLocalContainer container, string relativePath, bool folder)
		{
			Container = container;
			RelativePath = relativePath ?? "";
			Folder = folder;
		}

		/// <summary>
		/// The absolute path of the item on this computer.
		/// </summary>
		public string LocalPath
		{
			get { return RootPathController.Combine(Container.LocalPath, RelativePath); }
		}

		/// <summary>
		/// The container's name and the relative path.
		/// </summary>
		public string FullPath
		{
			get { return Container.Name + "/" + RelativePath; }
		}
	}

	/// <summary>
	/// The last synchronized records of each container, kept in CONF_DIRECTORY so that a restart
	/// resumes where the program stopped.
	/// </summary>
	internal static class LocalState
	{
		static string FilePath(string container)
		{
			return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "state", container + ".tsv");
		}

		public static Dictionary<string, FrozenFile> Load(FrozenLocalContainer container)
		{
			var result = new Dictionary<string, FrozenFile>(StringComparer.Ordinal);
			if (!File.Exists(FilePath(container.Name)))
				return result;
			foreach (var fields in File.ReadAllLines(FilePath(container.Name)).Select(l => l.Split('\t')).Where(f => f.Length == 5)) {
				result[fields[0]] = new FrozenFile(container, fields[0], fields[1] == "1") {
					Size = long.Parse(fields[2], CultureInfo.InvariantCulture),
					LocalModified = long.Parse(fields[3], CultureInfo.InvariantCulture),
					RemoteVersion = fields[4],
				};
			}
			return result;
		}

		public static void Save(string container, IEnumerable<FrozenFile> files)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath(container)));
			File.WriteAllLines(FilePath(container), files.Select(f => string.Join("\t",
				f.RelativePath, f.Folder ? "1" : "0", f.Size.ToString(CultureInfo.InvariantCulture),
				f.LocalModified.ToString(CultureInfo.InvariantCulture), f.RemoteVersion)));
		}

		public static void Delete(string container)
		{
			if (File.Exists(FilePath(container)))
				File.Delete(FilePath(container));
		}
	}
}
