using System;

namespace Telmeria.Sysatia.Sync
{
	public class StateChangedEventArgs : EventArgs
	{
		public StateManager.State OldState { get; private set; }
		public StateManager.State NewState { get; private set; }

		public StateChangedEventArgs(StateManager.State oldState, StateManager.State newState)
		{
			OldState = oldState;
			NewState = newState;
		}
	}

	/// <summary>
	/// Where the program stands, from logged out to everything in step.
	/// </summary>
	public class StateManager
	{
		/// <summary>
		/// Ordered: below Started nothing is active, from Paused on an account is running.
		/// </summary>
		public enum State
		{
			Disconnected,
			SynchonizationStopped,
			NotLoaded,
			Connected,
			Starting,
			Paused,
			Started,
			Synchonizing,
			SynchonizationDone
		}

		readonly object _lock = new object();
		State _state = State.Disconnected;
		bool _paused;

		public event EventHandler<StateChangedEventArgs> StateChangedEvent;

		/// <summary>
		/// Called when the user resumes synchronization.
		/// </summary>
		internal event Action Resumed;

		public State CurrentState
		{
			get { return _state; }
		}

		public bool IsIndexing { get; internal set; }

		/// <summary>
		/// Pausing stops the passes and moves a running engine to Paused; resuming moves it back to
		/// Started and asks for a pass.
		/// </summary>
		public bool IsPaused
		{
			get { return _paused; }
			set
			{
				lock (_lock) {
					if (_paused == value)
						return;
					_paused = value;
				}
				if (value && _state > State.Paused)
					ChangeState(State.Paused);
				else if (!value && _state == State.Paused) {
					ChangeState(State.Started);
					Resumed?.Invoke();
				}
			}
		}

		internal void ChangeState(State state)
		{
			State old;
			lock (_lock) {
				old = _state;
				// While paused a running engine stays Paused.
				if (_paused && state > State.Paused)
					state = State.Paused;
				if (old == state)
					return;
				_state = state;
			}
			StateChangedEvent?.Invoke(this, new StateChangedEventArgs(old, state));
		}
	}
}
