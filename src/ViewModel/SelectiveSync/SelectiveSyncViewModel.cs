using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Telmeria.Sysatia.Sync.ViewModel.SelectiveSync
{
	/// <summary>
	/// A folder of the tree: checked to synchronize it, unchecked to leave it out, undetermined
	/// when only some of its subfolders are synchronized.
	/// </summary>
	public class FolderNode : AViewModel
	{
		readonly FolderNode _parent;
		bool? _isChecked = true;

		internal FolderNode(FolderNode parent, string path)
		{
			_parent = parent;
			Path = path;
			Children = new ObservableCollection<FolderNode>();
		}

		public string Path { get; private set; }

		public string Name
		{
			get { return Path.Substring(Path.LastIndexOf('/') + 1); }
		}

		public ObservableCollection<FolderNode> Children { get; private set; }

		public bool? IsChecked
		{
			get { return _isChecked; }
			set { Set(value ?? false, true, true); }
		}

		void Set(bool? value, bool down, bool up)
		{
			if (!ChangeProperty("IsChecked", ref _isChecked, value))
				return;
			if (down && value != null)
				foreach (var child in Children)
					child.Set(value, true, false);
			if (up && _parent != null)
				_parent.Set(_parent.Children.All(c => c.IsChecked == true) ? true : _parent.Children.All(c => c.IsChecked == false) ? false : (bool?)null, false, true);
		}

		internal IEnumerable<FolderNode> Descendants
		{
			get { return Children.SelectMany(c => new[] { c }.Concat(c.Descendants)); }
		}
	}

	/// <summary>
	/// Chooses the folders of a hub to leave out of synchronization; the choice ends in the hub's
	/// user filters when saved.
	/// </summary>
	public class SelectiveSyncViewModel : AViewModel
	{
		readonly SynchronizedDir _dir;
		string _localPath;
		IList<string> _excluded;

		public SelectiveSyncViewModel(SynchronizedDir dir, string localPath)
		{
			_dir = dir;
			_excluded = dir.UserFilters.ExcludedFolders;
			LocalPath = localPath ?? dir.LocalPath;
		}

		public ObservableCollection<FolderNode> Folders { get; private set; }

		/// <summary>
		/// The folder whose subfolders are offered, beside the hub's folders on the server.
		/// </summary>
		public string LocalPath
		{
			get { return _localPath; }
			set
			{
				_localPath = value;
				Build();
			}
		}

		void Build()
		{
			var paths = new SortedSet<string>(StringComparer.Ordinal);
			var session = Model.Instance.Session;
			if (session != null)
				foreach (var f in session.ListFiles(_dir.Name).Where(f => f.Folder))
					paths.Add(f.RelativePath);
			if (_localPath != null && Directory.Exists(_localPath))
				foreach (var d in Directory.EnumerateDirectories(_localPath, "*", SearchOption.AllDirectories))
					paths.Add(RootPathController.RelativePath(_localPath, d));
			paths.RemoveWhere(p => Model.Instance.SystemFilters.IsMatch(p));
			var nodes = new Dictionary<string, FolderNode>();
			Folders = new ObservableCollection<FolderNode>();
			foreach (var path in paths) {
				int i = path.LastIndexOf('/');
				FolderNode parent = null;
				if (i > 0)
					nodes.TryGetValue(path.Substring(0, i), out parent);
				var node = new FolderNode(parent, path);
				nodes[path] = node;
				(parent == null ? Folders : parent.Children).Add(node);
			}
			foreach (var path in _excluded.Where(nodes.ContainsKey))
				nodes[path].IsChecked = false;
			NotifyPropertyChanged("Folders");
		}

		/// <summary>
		/// The outermost unchecked folders.
		/// </summary>
		IList<string> Chosen
		{
			get
			{
				var excluded = Folders.SelectMany(f => new[] { f }.Concat(f.Descendants)).Where(n => n.IsChecked == false).Select(n => n.Path).ToList();
				return excluded.Where(p => !excluded.Any(o => p.StartsWith(o + "/", StringComparison.Ordinal))).ToList();
			}
		}

		public bool HasChanged
		{
			get { return !_excluded.OrderBy(p => p).SequenceEqual(_dir.UserFilters.ExcludedFolders.OrderBy(p => p)); }
		}

		/// <summary>
		/// Takes the choices made in the tree.
		/// </summary>
		public void Apply()
		{
			_excluded = Chosen;
		}

		/// <summary>
		/// Hands the choices to the hub and saves it.
		/// </summary>
		public void Save()
		{
			_dir.UserFilters.ExcludedFolders = _excluded;
			_dir.Save();
		}
	}
}
