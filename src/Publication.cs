/*
 * Resolves an absolute path to the record of its Sync-kind container through PathController, then
 * asks the logged-in account's session to publish, unpublish or list public links. Publish and
 * unpublish report their outcome through PublicationEvent and tell the platform the item changed,
 * with server refusals mapped to event kinds; a path outside every hub and a missing session throw
 * instead. Every lookup fetches the account's publications anew and matches them on container name
 * and relative path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmeria.Sysatia.Interface;
using Telmeria.Sysatia.Sync.AI.Publication;
using Telmeria.Sysatia.Sync.Database;
using Telmeria.Sysatia.Sync.Library.Interface.PlatformSpecific;
using Telmeria.Utility;
using Telmeria.WS;

namespace Telmeria.Sysatia.Sync.AI.Publication
{
	public enum PublicationEventKind
	{
		Published,
		Unpublished,
		AlreadyPublished,
		NotPublished,
		AccountNotActivated,
		Error
	}

	public class PublicationEventArgs : EventArgs
	{
		public PublicationEventKind Kind { get; private set; }
		public FrozenFile Target { get; private set; }

		public PublicationEventArgs(PublicationEventKind kind, FrozenFile target)
		{
			Kind = kind;
			Target = target;
		}
	}

	public class PublishedItem
	{
		public string AbsolutePath { get; internal set; }
		public string Url { get; internal set; }
		public DateTime? EndDate { get; internal set; }
	}
}

namespace Telmeria.Sysatia.Sync
{
	/// <summary>
	/// Public links to synchronized files and folders.
	/// </summary>
	public class Publication
	{
		public event EventHandler<PublicationEventArgs> PublicationEvent;

		/// <summary>
		/// Read on each use; the exception it throws is never turned into an event here.
		/// </summary>
		static Session Session
		{
			get
			{
				var session = Model.Instance.Session;
				if (session == null)
					throw new InvalidOperationException("No account is logged in.");
				return session;
			}
		}

		/// <summary>
		/// The synchronized record of a file of a hub.
		/// </summary>
		static FrozenFile Find(string absolutePath)
		{
			// Only a Sync container counts; an empty relative path is the hub's root folder, which
			// is refused like a path outside every hub.
			var file = Model.Instance.PathController.GetFrozenFiles(absolutePath).FirstOrDefault(f => f.Container.Kind == ContainerKind.Sync);
			if (file == null || string.IsNullOrEmpty(file.RelativePath))
				throw new ArgumentException(absolutePath + " is not a file of a synchronized folder.", "absolutePath");
			return file;
		}

		void Raise(PublicationEventKind kind, FrozenFile target)
		{
			// Subscribers hear first, then the platform is told to refresh the item's local path.
			PublicationEvent?.Invoke(this, new PublicationEventArgs(kind, target));
			PlatformManager.Instance.ItemChanged(target.LocalPath);
		}

		/// <summary>
		/// Publishes a synchronized file or folder for the given number of days (0 for no end) and answers
		/// its public link, or null when it could not be published; the outcome is raised as
		/// PublicationEvent.
		/// </summary>
		public string WebPublish(string absolutePath, int durationDays = 0)
		{
			var file = Find(absolutePath);
			try {
				// The item must already have a record in its container; otherwise the NotFound
				// refusal is caught below and raised as Error.
				if (Model.Instance.PathController.GetContainerByName(file.Container.Name).GetFile(file.RelativePath) == null)
					throw new WebServiceException(WebserviceStatus.NotFound, file.RelativePath + " is not synchronized yet.");
				// A positive duration ends the link that many days from now in UTC, e.g. 7 gives
				// now plus seven days; zero or less gives no end date.
				var publication = Session.Publish(file.Container.Name, file.RelativePath, durationDays > 0 ? DateTime.UtcNow.AddDays(durationDays) : (DateTime?)null);
				Raise(PublicationEventKind.Published, file);
				return publication.Url;
			} catch (WebServiceException ex) {
				Log.Main.Warn("Cannot publish {0}: {1}", absolutePath, ex.Message);
				// Only server refusals land here: AlreadyExists and AccountNotActivated get their
				// own kinds, any other status Error; other exceptions propagate with no event.
				Raise(ex.Status == WebserviceStatus.AlreadyExists ? PublicationEventKind.AlreadyPublished
					: ex.Status == WebserviceStatus.AccountNotActivated ? PublicationEventKind.AccountNotActivated : PublicationEventKind.Error, file);
				return null;
			}
		}

		public void Unpublish(string absolutePath)
		{
			var file = Find(absolutePath);
			try {
				Session.Unpublish(file.Container.Name, file.RelativePath);
				Raise(PublicationEventKind.Unpublished, file);
			} catch (WebServiceException ex) {
				Log.Main.Warn("Cannot unpublish {0}: {1}", absolutePath, ex.Message);
				// A NotFound answer means the item had no link.
				Raise(ex.Status == WebserviceStatus.NotFound ? PublicationEventKind.NotPublished : PublicationEventKind.Error, file);
			}
		}

		/// <summary>
		/// The public link of an item, or null when it is not published.
		/// </summary>
		public string GetPublishUrl(string absolutePath)
		{
			var file = Find(absolutePath);
			var publication = Session.ListPublications().FirstOrDefault(p => p.Container == file.Container.Name && p.RelativePath == file.RelativePath);
			return publication == null ? null : publication.Url;
		}

		public bool IsPublished(FrozenFile file)
		{
			// The record is taken as given, with no check that its container is of Sync kind.
			return Session.ListPublications().Any(p => p.Container == file.Container.Name && p.RelativePath == file.RelativePath);
		}

		public IEnumerable<PublishedItem> PublishedFiles
		{
			get
			{
				var result = new List<PublishedItem>();
				foreach (var p in Session.ListPublications()) {
					var container = Model.Instance.PathController.GetContainerByName(p.Container);
					// Publications of containers unknown here, or with no local folder, are left
					// out.
					if (container == null || container.LocalPath == null)
						continue;
					result.Add(new PublishedItem { AbsolutePath = RootPathController.Combine(container.LocalPath, p.RelativePath), Url = p.Url, EndDate = p.EndDate });
				}
				return result;
			}
		}
	}
}
