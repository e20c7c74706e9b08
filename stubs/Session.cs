// Stand-in for the online service: a logged-in account's storage, kept as plain files under the
// server root (containers, their files and old versions, publications, quota).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telmeria.WS
{
	public class RemoteContainer
	{
		public string Name { get; set; }
		public string Kind { get; set; }
		public Dictionary<string, string> Properties { get; set; }
	}

	public class RemoteFile
	{
		public string RelativePath { get; set; }
		public bool Folder { get; set; }
		public long Size { get; set; }
		public string Version { get; set; }
	}

	public class RemotePublication
	{
		public string Container { get; set; }
		public string RelativePath { get; set; }
		public string Url { get; set; }
		public DateTime? EndDate { get; set; }
	}

	public class Session
	{
		/// <summary>
		/// Held while the stored files change or are counted, so that transfers may run at once.
		/// </summary>
		static readonly object _lock = new object();

		readonly WebService _ws;
		readonly string _folder;
		readonly Dictionary<string, string> _account;

		internal Session(WebService ws, string folder, Dictionary<string, string> account)
		{
			_ws = ws;
			_folder = folder;
			_account = account;
		}

		public string Email { get { return _account["Email"]; } }

		/// <summary>
		/// Read from the account's file each time: activating the account there takes effect at once.
		/// </summary>
		public bool Activated { get { return WebService.ReadProperties(Path.Combine(_folder, "account.txt"))["Activated"] == "True"; } }

		/// <summary>
		/// A file URL of the account's storage, the stand-in's web application.
		/// </summary>
		public string WebAppUrl { get { return new Uri(Path.Combine(_folder, "containers") + "/").AbsoluteUri; } }

		string ContainerFolder(string name)
		{
			if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name.StartsWith("."))
				throw new WebServiceException(WebserviceStatus.InvalidArgument, "Invalid container name " + name);
			return Path.Combine(_folder, "containers", name);
		}

		string ExistingContainer(string name)
		{
			var folder = ContainerFolder(name);
			if (!Directory.Exists(folder))
				throw new WebServiceException(WebserviceStatus.NotFound, "No container " + name);
			return folder;
		}

		static string CheckedPath(string folder, string relativePath)
		{
			var parts = (relativePath ?? "").Split('/');
			if (parts.Any(p => p == ".." || p == "."))
				throw new WebServiceException(WebserviceStatus.InvalidArgument, "Invalid path " + relativePath);
			return Path.Combine(folder, relativePath ?? "");
		}

		string FilePath(string container, string relativePath)
		{
			return CheckedPath(Path.Combine(ExistingContainer(container), "files"), relativePath);
		}

		public IList<RemoteContainer> ListContainers()
		{
			var root = Path.Combine(_folder, "containers");
			if (!Directory.Exists(root))
				return new List<RemoteContainer>();
			return Directory.GetDirectories(root).Select(d => {
				var properties = WebService.ReadProperties(Path.Combine(d, "container.txt"));
				var kind = properties["Kind"];
				properties.Remove("Kind");
				return new RemoteContainer { Name = Path.GetFileName(d), Kind = kind, Properties = properties };
			}).OrderBy(c => c.Name, StringComparer.Ordinal).ToList();
		}

		public void CreateContainer(string name, string kind, IDictionary<string, string> properties)
		{
			var folder = ContainerFolder(name);
			if (Directory.Exists(folder))
				throw new WebServiceException(WebserviceStatus.AlreadyExists, "Container " + name + " exists");
			Directory.CreateDirectory(Path.Combine(folder, "files"));
			var all = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
			all["Kind"] = kind;
			WebService.WriteProperties(Path.Combine(folder, "container.txt"), all);
		}

		public void SetContainerProperties(string name, IDictionary<string, string> properties)
		{
			var file = Path.Combine(ExistingContainer(name), "container.txt");
			var all = WebService.ReadProperties(file);
			foreach (var p in properties)
				all[p.Key] = p.Value;
			WebService.WriteProperties(file, all);
		}

		public void DeleteContainer(string name)
		{
			foreach (var p in ListPublications().Where(p => p.Container == name))
				Unpublish(name, p.RelativePath);
			Directory.Delete(ExistingContainer(name), true);
		}

		static RemoteFile Describe(string root, FileSystemInfo info)
		{
			var file = info as FileInfo;
			return new RemoteFile {
				RelativePath = info.FullName.Substring(root.Length + 1).Replace('\\', '/'),
				Folder = file == null,
				Size = file == null ? 0 : file.Length,
				Version = file == null ? "" : info.LastWriteTimeUtc.Ticks + "-" + file.Length,
			};
		}

		public IList<RemoteFile> ListFiles(string container)
		{
			var root = Path.Combine(ExistingContainer(container), "files");
			return new DirectoryInfo(root).EnumerateFileSystemInfos("*", SearchOption.AllDirectories)
				.Select(i => Describe(root, i)).ToList();
		}

		public void CreateFolder(string container, string relativePath)
		{
			Directory.CreateDirectory(FilePath(container, relativePath));
		}

		/// <summary>
		/// Stores the content; with versionsKept above 0 the replaced content becomes an old version
		/// and only the newest versionsKept old versions stay.
		/// </summary>
		public RemoteFile Upload(string container, string relativePath, Stream content, int versionsKept = 0)
		{
			var path = FilePath(container, relativePath);
			var quota = GetQuota();
			if (content.CanSeek && quota.Item1 + content.Length > quota.Item2)
				throw new WebServiceException(WebserviceStatus.QuotaExceeded, "Quota exceeded");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var temporary = path + ".uploading";
			using (var output = File.Create(temporary))
				content.CopyTo(output);
			lock (_lock) {
				KeepVersion(container, relativePath, versionsKept);
				if (File.Exists(path))
					File.Delete(path);
				File.Move(temporary, path);
				// Each upload is a new version, even within the file system's timestamp resolution.
				var previous = File.GetLastWriteTimeUtc(path);
				File.SetLastWriteTimeUtc(path, new DateTime(Math.Max(DateTime.UtcNow.Ticks, previous.Ticks + 1), DateTimeKind.Utc));
				return Describe(Path.Combine(ExistingContainer(container), "files"), new FileInfo(path));
			}
		}

		void KeepVersion(string container, string relativePath, int versionsKept)
		{
			var path = FilePath(container, relativePath);
			if (versionsKept <= 0 || !File.Exists(path))
				return;
			var versions = CheckedPath(Path.Combine(ExistingContainer(container), "versions"), relativePath);
			Directory.CreateDirectory(versions);
			File.Copy(path, Path.Combine(versions, File.GetLastWriteTimeUtc(path).Ticks.ToString()), true);
			foreach (var old in Directory.GetFiles(versions).OrderByDescending(f => long.Parse(Path.GetFileName(f))).Skip(versionsKept))
				File.Delete(old);
		}

		/// <summary>
		/// Old versions of a file, newest first: the id and the date the version was stored.
		/// </summary>
		public IList<Tuple<string, DateTime, long>> ListVersions(string container, string relativePath)
		{
			var versions = CheckedPath(Path.Combine(ExistingContainer(container), "versions"), relativePath);
			if (!Directory.Exists(versions))
				return new List<Tuple<string, DateTime, long>>();
			return Directory.GetFiles(versions).Select(f => long.Parse(Path.GetFileName(f)))
				.OrderByDescending(t => t)
				.Select(t => Tuple.Create(t.ToString(), new DateTime(t, DateTimeKind.Utc), new FileInfo(Path.Combine(versions, t.ToString())).Length))
				.ToList();
		}

		public Stream OpenRead(string container, string relativePath, string version = null)
		{
			var path = version == null ? FilePath(container, relativePath)
				: Path.Combine(CheckedPath(Path.Combine(ExistingContainer(container), "versions"), relativePath), version);
			if (!File.Exists(path))
				throw new WebServiceException(WebserviceStatus.NotFound, "No file " + relativePath);
			return File.OpenRead(path);
		}

		public void Delete(string container, string relativePath, int versionsKept = 0)
		{
			var path = FilePath(container, relativePath);
			if (Directory.Exists(path)) {
				Directory.Delete(path, true);
			} else if (File.Exists(path)) {
				KeepVersion(container, relativePath, versionsKept);
				File.Delete(path);
			}
			var publication = ListPublications().FirstOrDefault(p => p.Container == container && p.RelativePath == relativePath);
			if (publication != null)
				Unpublish(container, relativePath);
		}

		string PublicationsFile { get { return Path.Combine(_folder, "publications.txt"); } }

		/// <summary>
		/// Lines of container, path, public folder and end date (ticks, 0 for none); expired ones
		/// are dropped when read.
		/// </summary>
		List<string[]> ReadPublications()
		{
			if (!File.Exists(PublicationsFile))
				return new List<string[]>();
			var all = File.ReadAllLines(PublicationsFile).Select(l => l.Split('\t')).ToList();
			var expired = all.Where(p => p[3] != "0" && long.Parse(p[3]) < DateTime.UtcNow.Ticks).ToList();
			foreach (var p in expired)
				DeletePublicCopy(p[2]);
			if (expired.Count > 0)
				WritePublications(all.Except(expired));
			return all.Except(expired).ToList();
		}

		void WritePublications(IEnumerable<string[]> publications)
		{
			File.WriteAllLines(PublicationsFile, publications.Select(p => string.Join("\t", p)));
		}

		void DeletePublicCopy(string token)
		{
			var folder = Path.Combine(_ws.Root, "public", token);
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}

		RemotePublication ToPublication(string[] p)
		{
			var folder = Path.Combine(_ws.Root, "public", p[2]);
			return new RemotePublication {
				Container = p[0], RelativePath = p[1],
				Url = new Uri(Path.Combine(folder, Path.GetFileName(p[1]))).AbsoluteUri,
				EndDate = p[3] == "0" ? (DateTime?)null : new DateTime(long.Parse(p[3]), DateTimeKind.Utc),
			};
		}

		public IList<RemotePublication> ListPublications()
		{
			return ReadPublications().Select(ToPublication).ToList();
		}

		/// <summary>
		/// Copies the stored file or folder to a public folder and answers the link that opens it.
		/// </summary>
		public RemotePublication Publish(string container, string relativePath, DateTime? endDate)
		{
			if (!Activated)
				throw new WebServiceException(WebserviceStatus.AccountNotActivated, "The account is not activated.");
			var source = FilePath(container, relativePath);
			if (!File.Exists(source) && !Directory.Exists(source))
				throw new WebServiceException(WebserviceStatus.NotFound, "No file " + relativePath);
			var publications = ReadPublications();
			if (publications.Any(p => p[0] == container && p[1] == relativePath))
				throw new WebServiceException(WebserviceStatus.AlreadyExists, relativePath + " is already published.");
			var entry = new[] { container, relativePath, Guid.NewGuid().ToString("N"), endDate == null ? "0" : endDate.Value.ToUniversalTime().Ticks.ToString() };
			var copy = Path.Combine(_ws.Root, "public", entry[2], Path.GetFileName(relativePath));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			if (File.Exists(source)) {
				File.Copy(source, copy);
			} else {
				foreach (var folder in Directory.GetDirectories(source, "*", SearchOption.AllDirectories).Prepend(source))
					Directory.CreateDirectory(copy + folder.Substring(source.Length));
				foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
					File.Copy(file, copy + file.Substring(source.Length));
			}
			publications.Add(entry);
			WritePublications(publications);
			return ToPublication(entry);
		}

		public void Unpublish(string container, string relativePath)
		{
			var publications = ReadPublications();
			var entry = publications.FirstOrDefault(p => p[0] == container && p[1] == relativePath);
			if (entry == null)
				throw new WebServiceException(WebserviceStatus.NotFound, relativePath + " is not published.");
			DeletePublicCopy(entry[2]);
			publications.Remove(entry);
			WritePublications(publications);
		}

		/// <summary>
		/// Bytes used by every stored file and old version, and the account's quota.
		/// </summary>
		public Tuple<long, long> GetQuota()
		{
			var containers = Path.Combine(_folder, "containers");
			long used;
			lock (_lock)
				used = Directory.Exists(containers)
					? Directory.EnumerateFiles(containers, "*", SearchOption.AllDirectories)
						.Where(f => Path.GetFileName(f) != "container.txt").Sum(f => new FileInfo(f).Length)
					: 0;
			return Tuple.Create(used, long.Parse(WebService.ReadProperties(Path.Combine(_folder, "account.txt"))["Quota"]));
		}

		public void ResendActivationMail()
		{
			_ws.SendMail(Email, "Activation de votre compte sysaTia", "Bonjour, " + WebService.ActivationText(Email, Activated, _folder));
		}
	}
}
