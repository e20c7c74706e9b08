/*
 * Sends log lines to registered writers. Each Log call formats the message, prefixes a timestamp
 * and the level name, and passes the line to every writer registered at that level or lower. The
 * writers append to a file, call a delegate, or keep recent lines and send them in a bug report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telmeria.Utility
{
	/// <summary>
	/// Levels go from least to most severe. Writers are matched with &gt;=, so changing this order
	/// changes who receives what.
	/// </summary>
	public enum LogLevel
	{
		FullDebug,
		Debug,
		Information,
		Warning,
		Error
	}

	public abstract class LogWriter
	{
		public abstract void Write(LogLevel level, string line);
	}

	/// <summary>
	/// Hands every line to the writers whose level it reaches.
	/// </summary>
	public class Log
	{
		public static readonly Log Main = new Log();

		readonly List<Tuple<LogLevel, LogWriter>> _writers = new List<Tuple<LogLevel, LogWriter>>();

		public bool PrintExceptionTrace { get; set; }

		public void AddLogger(LogLevel level, LogWriter writer)
		{
			lock (_writers)
				_writers.Add(Tuple.Create(level, writer));
		}

		void Write(LogLevel level, string format, object[] args)
		{
			// Unless traces are wanted, each exception argument is replaced by its Message, so the
			// line shows only the message.
			if (!PrintExceptionTrace && args != null)
				args = args.Select(a => a is Exception ? ((Exception)a).Message : a).ToArray();
			// With no arguments the format is used as is, so braces in it are not parsed as
			// placeholders.
			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
			Tuple<LogLevel, LogWriter>[] writers;
			// Writers run on a copy of the list, outside the lock, so AddLogger can run while
			// lines are written.
			lock (_writers)
				writers = _writers.ToArray();
			// A writer added at Warning gets Warning and Error lines, but not Information.
			foreach (var w in writers.Where(w => level >= w.Item1)) {
				try {
					w.Item2.Write(level, line);
				} catch (Exception) {
					// A failing writer must not break the caller nor the other writers.
				}
			}
		}

		public void FullDebug(string format, params object[] args) { Write(LogLevel.FullDebug, format, args); }
		public void Debug(string format, params object[] args) { Write(LogLevel.Debug, format, args); }
		public void Info(string format, params object[] args) { Write(LogLevel.Information, format, args); }
		public void Warn(string format, params object[] args) { Write(LogLevel.Warning, format, args); }
		public void Error(string format, params object[] args) { Write(LogLevel.Error, format, args); }
	}

	public class FileLogger : LogWriter
	{
		readonly string _path;

		public FileLogger(string path)
		{
			_path = path;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
		}

		public override void Write(LogLevel level, string line)
		{
			lock (this)
				File.AppendAllText(_path, line + Environment.NewLine);
		}
	}

	public class CallbackWriter : LogWriter
	{
		readonly Action<string> _callback;

		public CallbackWriter(Action<string> callback)
		{
			_callback = callback;
		}

		public override void Write(LogLevel level, string line)
		{
			_callback(line);
		}
	}

	/// <summary>
	/// Keeps the last lines and, when one reaches the threshold while bug reporting is allowed,
	/// sends them with the organization id to the web service.
	/// </summary>
	public class BugReportLogger : LogWriter
	{
		readonly string _organizationUuid;
		readonly LogLevel _threshold;
		readonly int _keptLines;
		readonly Queue<string> _lines = new Queue<string>();
		bool _sending;

		public BugReportLogger(string organizationUuid, LogLevel threshold, int keptLines)
		{
			_organizationUuid = organizationUuid;
			_threshold = threshold;
			_keptLines = keptLines;
		}

		public override void Write(LogLevel level, string line)
		{
			string[] report = null;
			lock (_lines) {
				_lines.Enqueue(line);
				// With keptLines 3, the fourth line pushes out the oldest.
				while (_lines.Count > _keptLines)
					_lines.Dequeue();
				if (level >= _threshold && !_sending && Telmeria.Sysatia.Sync.GlobalOptions.Instance.AllowBugReporting) {
					report = _lines.ToArray();
					_lines.Clear();
					// Only one report is sent at a time. Lines that arrive meanwhile stay buffered
					// but cannot start another report.
					_sending = true;
				}
			}
			if (report == null)
				return;
			try {
				new Telmeria.WS.WebService(Telmeria.Sysatia.Sync.GlobalOptions.Instance.ServerRoot).SendBugReport(_organizationUuid, report);
			} finally {
				lock (_lines)
					_sending = false;
			}
		}
	}
}
