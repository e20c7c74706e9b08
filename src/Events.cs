/*
 * Event argument types through which the engine reports to front ends: the outcome of a login, a
 * greeting from the server, the account quota, warnings, conflicts over an item, the state of
 * synchronization for an item, and what initialization found among the hubs. Each carries its
 * values as properties that callers only read; the engine sets them through constructors or
 * internal setters.
 */
using System;
using System.Collections.Generic;
using Telmeria.Sysatia.Sync.Database;

namespace Telmeria.Sysatia.Sync
{
	public class LoginEventArgs : EventArgs
	{
		public enum eLoginState
		{
			Logged,
			Failed
		}

		/// <summary>
		/// Whether the login succeeded or failed, with Message giving the text to show.
		/// </summary>
		public eLoginState Logged { get; private set; }
		public string Message { get; private set; }

		public LoginEventArgs(eLoginState logged, string message)
		{
			Logged = logged;
			Message = message;
		}
	}

	public class GreetingEventArgs : EventArgs
	{
		/// <summary>
		/// Set only by the engine; a front end reads them.
		/// </summary>
		public string Message { get; internal set; }
		public bool IsCritical { get; internal set; }
		public string UpdateLink { get; internal set; }
	}

	public class QuotaEventArgs : EventArgs
	{
		public enum AccountType
		{
			Limited,
			Gold
		}

		public long Used { get; internal set; }
		public long Total { get; internal set; }
		public AccountType Account { get; internal set; }
	}

	public class WarnEventArgs : EventArgs
	{
		public enum eWarnLevel
		{
			info,
			warning,
			error
		}

		/// <summary>
		/// Level, title and message are fixed at construction.
		/// </summary>
		public eWarnLevel WarnLevel { get; private set; }
		public string Title { get; private set; }
		public string Message { get; private set; }
		/// <summary>The message stays shown until the state changes.</summary>
		public bool Persist { get; private set; }

		public WarnEventArgs(eWarnLevel level, string title, string message, bool persist)
		{
			WarnLevel = level;
			Title = title;
			Message = message;
			Persist = persist;
		}
	}

	public class ConflictEventArgs : EventArgs
	{
		public enum ConflictKind
		{
			Content,
			Casing,
			IllegalCharacter,
			IllegalName,
			TooLongName
		}

		/// <summary>The item as it stands on the server.</summary>
		public FrozenFile First { get; private set; }
		/// <summary>
		/// Why the item conflicts: a content clash or a name the other side cannot take.
		/// </summary>
		public ConflictKind Kind { get; private set; }

		public ConflictEventArgs(FrozenFile first, ConflictKind kind)
		{
			First = first;
			Kind = kind;
		}
	}

	public class SynchonizationStatusEventArgs : EventArgs
	{
		public enum eStatus
		{
			IndexingWholeStarted,
			IndexingWholeError,
			Modified,
			DiskSpaceNeeded,
			QuotaExceeded,
			Skipped
		}

		public eStatus Status { get; private set; }
		public FrozenFile Target { get; private set; }
		public string Message { get; private set; }
		public long BytesNeeded { get; private set; }

		/// <summary>
		/// Message and bytesNeeded default to null and 0, so a status that carries neither can
		/// leave them out.
		/// </summary>
		public SynchonizationStatusEventArgs(eStatus status, FrozenFile target, string message = null, long bytesNeeded = 0)
		{
			Status = status;
			Target = target;
			Message = message;
			BytesNeeded = bytesNeeded;
		}
	}

	public class InitializationDoneEventArgs : EventArgs
	{
		/// <summary>
		/// Each list starts empty with the event and is get-only, so the engine fills it in place.
		/// </summary>
		public List<SynchronizedDir> NewSynchronizedDirs { get; } = new List<SynchronizedDir>();
		/// <summary>Names of the hubs gone from the server.</summary>
		public List<string> DeletedSynchronizedDirs { get; } = new List<string>();
		public List<SynchronizedDir> SyncPathMissingSynchronizedDirs { get; } = new List<SynchronizedDir>();
	}
}
