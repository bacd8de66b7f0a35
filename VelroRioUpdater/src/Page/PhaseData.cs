using System;
using System.Windows;
using System.Windows.Threading;
using VelroRio.Control;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// The wizard's phases.
	/// </summary>
	public enum PagePhase
	{
		Check,
		Select,
		DoUpdate,
		End,
		IsContinue,
		Rollback,
	}

	/// <summary>
	/// The window's buttons; GetVisibleButton returns a combination of them.
	/// </summary>
	[Flags]
	public enum PageButtonPosition
	{
		None = 0,
		Ok = 2,
		Retry = 4,
		Close = 512,
		Cancel = 1024,
		Stop = 2048,
	}

	/// <summary>
	/// Who asks to abort: the user with a button, or the system with a close request.
	/// </summary>
	public enum AbortType
	{
		User,
		System,
	}

	/// <summary>
	/// One phase of the wizard. Window1 shows it (Initialize, then its texts, element and buttons,
	/// then Begin), sends it the button clicks and the engine's notifications, and moves on when
	/// it raises Ended.
	/// </summary>
	public abstract class PhaseData
	{
		/// <summary>The phase is over; the arguments tell how.</summary>
		public event EventHandler<PageEventArgs> Ended;
		/// <summary>The progress bar's value, 0 to 100.</summary>
		public event EventHandler<double> ProgressValueChanged;
		/// <summary>The message body's text.</summary>
		public event EventHandler<string> MessageChanged;

		public abstract PagePhase GetPhase();

		public virtual int GetVisibleButton()
		{
			return (int)PageButtonPosition.None;
		}

		public virtual string GetMessageHead()
		{
			return "";
		}

		public virtual string GetMessageBody()
		{
			return "";
		}

		public virtual bool IsEnableProgressBar()
		{
			return false;
		}

		/// <summary>False: the phase is not shown, and the window closes.</summary>
		public virtual bool Initialize()
		{
			return true;
		}

		public virtual void Begin()
		{
		}

		public virtual void End()
		{
		}

		/// <summary>False cancels the window's closing.</summary>
		public virtual bool IsApproveClose()
		{
			return true;
		}

		/// <summary>Called on the engine's thread with each of its notifications.</summary>
		public virtual void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
		{
		}

		public virtual UIElement GetUiElement()
		{
			return null;
		}

		public virtual void OnClickButton(int clickBtnID)
		{
		}

		protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs e)
		{
			EventHandler<PageEventArgs> handler = Ended;
			if (handler != null)
				handler(sender, e);
		}

		protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state)
		{
			RaiseEvent_Ended(sender, new PageEventArgs(state));
		}

		protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state, bool userEvent)
		{
			PageEventArgs e = new PageEventArgs(state);
			e.UserEvent = userEvent;
			RaiseEvent_Ended(sender, e);
		}

		protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state, string message)
		{
			PageEventArgs e = new PageEventArgs(state);
			e.Message = message;
			RaiseEvent_Ended(sender, e);
		}

		protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state, string message, UpdateServerResult result)
		{
			PageEventArgs e = new PageEventArgs(state);
			e.Message = message;
			e.Result = result;
			RaiseEvent_Ended(sender, e);
		}

		protected void SetProgressValue(PhaseData sender, double value)
		{
			EventHandler<double> handler = ProgressValueChanged;
			if (handler != null)
				handler(sender, value);
		}

		protected void SetMessage(PhaseData sender, string message)
		{
			EventHandler<string> handler = MessageChanged;
			if (handler != null)
				handler(sender, message);
		}
	}
}
