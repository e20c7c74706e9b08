using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telmeria.Sysatia.Sync.AI
{
	/// <summary>
	/// The counters of the work under way: a pass, or a transfer outside of one.
	/// </summary>
	public class SynchronizationStatus
	{
		public int TotalDownloads;
		public int CompletedDownloads;
		public long TotalBytesToDownload;
		public long BytesDownloaded;
		public int TotalUploads;
		public int CompletedUploads;
		public long TotalBytesToUpload;
		public long BytesUploaded;
		public int TotalMiscOperations;
		public int CompletedMiscOperations;

		public SynchronizationStatus Copy()
		{
			return (SynchronizationStatus)MemberwiseClone();
		}

		internal void Add(bool upload, int transfers, long totalBytes, int completed, long bytes)
		{
			if (upload) {
				TotalUploads += transfers;
				TotalBytesToUpload += totalBytes;
				CompletedUploads += completed;
				BytesUploaded += bytes;
			} else {
				TotalDownloads += transfers;
				TotalBytesToDownload += totalBytes;
				CompletedDownloads += completed;
				BytesDownloaded += bytes;
			}
		}
	}

	/// <summary>
	/// The engine's controls and figures as the front ends use them.
	/// </summary>
	public class ApiProxy
	{
		readonly Model _model;

		internal ApiProxy(Model model)
		{
			_model = model;
		}

		public void SynchronizeNow()
		{
			_model.TriggerSynchronization();
		}

		/// <summary>
		/// Runs a whole pass after the delay, e.g. once new settings are in place.
		/// </summary>
		public void QueueEverything(int delayMs)
		{
			Task.Delay(Math.Max(delayMs, 0)).ContinueWith(_ => _model.TriggerSynchronization());
		}

		public SynchronizationStatus GetSynchronizationStatus()
		{
			lock (_model.StatusLock)
				return _model.Status.Copy();
		}

		/// <summary>Bytes per second over the last seconds.</summary>
		public long CurrentUploadSpeed
		{
			get { return _model.UploadMeter.Speed; }
		}

		public long CurrentDownloadSpeed
		{
			get { return _model.DownloadMeter.Speed; }
		}
	}

	/// <summary>
	/// Measures a transfer speed over a short sliding window.
	/// </summary>
	internal class SpeedMeter
	{
		const int WINDOW_MS = 2000;
		readonly Queue<Tuple<DateTime, long>> _samples = new Queue<Tuple<DateTime, long>>();

		public void Add(long bytes)
		{
			lock (_samples) {
				_samples.Enqueue(Tuple.Create(DateTime.UtcNow, bytes));
				Trim();
			}
		}

		void Trim()
		{
			while (_samples.Count > 0 && (DateTime.UtcNow - _samples.Peek().Item1).TotalMilliseconds > WINDOW_MS)
				_samples.Dequeue();
		}

		public long Speed
		{
			get
			{
				lock (_samples) {
					Trim();
					return _samples.Sum(s => s.Item2) * 1000 / WINDOW_MS;
				}
			}
		}
	}

	/// <summary>
	/// A speed limit shared by several streams: each read takes its time after the reads before it.
	/// </summary>
	internal class Throttle
	{
		DateTime _free = DateTime.MinValue;

		public void Take(long bytes, long limit)
		{
			TimeSpan due;
			lock (this) {
				var now = DateTime.UtcNow;
				_free = (_free > now ? _free : now) + TimeSpan.FromSeconds((double)bytes / limit);
				due = _free - now;
			}
			Thread.Sleep(due);
		}
	}

	/// <summary>
	/// Reads a stream no faster than a limit (bytes per second, 0 for none) shared through a
	/// throttle, reporting what it reads, and once it is closed.
	/// </summary>
	internal class ThrottledStream : Stream
	{
		readonly Stream _inner;
		readonly Throttle _throttle;
		readonly long _limit;
		readonly Action<long> _progress;
		Action _closed;

		public ThrottledStream(Stream inner, Throttle throttle, long limit, Action<long> progress, Action closed)
		{
			_inner = inner;
			_throttle = throttle;
			_limit = limit;
			_progress = progress;
			_closed = closed;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_limit > 0)
				count = (int)Math.Min(count, Math.Max(_limit / 4, 1));
			int n = _inner.Read(buffer, offset, count);
			_progress(n);
			if (_limit > 0 && n > 0)
				_throttle.Take(n, _limit);
			return n;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return _inner.CanSeek; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return _inner.Length; } }
		public override long Position { get { return _inner.Position; } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				_inner.Dispose();
				var closed = _closed;
				_closed = null;
				closed?.Invoke();
			}
			base.Dispose(disposing);
		}
	}
}
