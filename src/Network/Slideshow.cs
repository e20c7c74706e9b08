using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Telmeria.Sysatia.Sync.Network
{
	/// <summary>
	/// The list of the first-run slideshow's pictures: one address a line, relative to the
	/// manifest's own.
	/// </summary>
	public class SlideshowManifest
	{
		public IList<Uri> Images { get; private set; }

		public static SlideshowManifest Fetch(string url)
		{
			var baseUri = new Uri(url);
			using (var client = new WebClient()) {
				var lines = client.DownloadString(baseUri).Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				return new SlideshowManifest { Images = lines.Select(l => new Uri(baseUri, l.Trim())).ToList() };
			}
		}
	}

	/// <summary>
	/// A slideshow picture, fetched when created.
	/// </summary>
	public class PrefetchedImage
	{
		public byte[] Data { get; private set; }

		public PrefetchedImage(Uri image)
		{
			using (var client = new WebClient())
				Data = client.DownloadData(image);
		}
	}
}
