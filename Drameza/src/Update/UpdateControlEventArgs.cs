using System;

namespace VelroRio.Control
{
	/// <summary>
	/// A notification of the engine, raised on the thread that runs the engine call.
	/// </summary>
	public class UpdateControlEventArgs : EventArgs
	{
		public enum States
		{
			Research,
			DoUpdate,
			DoSelfUpdate,
			OnlySelfUpdate,
			Download,
			Message,
			Progress,
			Completed,
			RolledBack,
			Aborted,
			Abort,
			Error,
		}

		public UpdateControlEventArgs(States state, UpdateServerResult result, object value, bool userEvent)
		{
			State = state;
			Result = result;
			Value = value;
			UserEvent = userEvent;
		}

		public States State { get; private set; }
		public UpdateServerResult Result { get; private set; }
		/// <summary>Progress: a double from 0 to 1; Message: a DoUpdateStep.</summary>
		public object Value { get; private set; }
		/// <summary>True when the user's Abort ended the call.</summary>
		public bool UserEvent { get; private set; }
	}
}
