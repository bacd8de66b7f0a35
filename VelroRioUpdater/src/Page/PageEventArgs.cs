using System;
using VelroRio.Control;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// How a phase ended.
	/// </summary>
	public class PageEventArgs : EventArgs
	{
		public enum States
		{
			NextPage,
			Continue,
			SelfUpdate,
			OnlySelfUpdate,
			Complete,
			NoUpdate,
			Delay,
			Download,
			NoCompleteFileDownload,
			Error,
			Abort,
			Terminate,
			UserCancel,
			ProductAuth,
		}

		public PageEventArgs()
		{
		}

		public PageEventArgs(States state)
		{
			State = state;
		}

		public States State { get; set; }
		public string Message { get; set; }
		public UpdateServerResult Result { get; set; }
		/// <summary>The window's closing caused the end: close without the end page.</summary>
		public bool NoReport { get; set; }
		/// <summary>The user's abort caused the end.</summary>
		public bool UserEvent { get; set; }
	}
}
