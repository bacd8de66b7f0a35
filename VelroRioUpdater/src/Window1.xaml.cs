/*
 * Runs the update wizard as a chain of PhaseData objects, one of them current in m_phase at a
 * time. ShowPhase hooks the phase's events, asks it for texts, content, progress bar and a button
 * mask, then calls Begin. Phase_Ended picks the next phase from the current phase and the end
 * state. Engine notifications and button clicks go to whichever phase is current. Closing asks
 * that phase for approval, except where CloseWizard leaves the phase first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using VelroRio.Control;
using VelroRio.Updater.Page;
using UpdaterResource = VelroRio.Updater.Properties.Resources;

namespace VelroRio.Updater
{
	/// <summary>
	/// The update wizard. It shows one phase at a time, sends it the button clicks and the engine's
	/// notifications, and moves on when the phase ends.
	/// </summary>
	public partial class Window1 : Window
	{
		private PhaseData m_phase;
		/// <summary>The update was aborted by closing the window: close after the rollback.</summary>
		private bool m_abortNoReport;

		public Window1()
		{
			InitializeComponent();
			Title = UpdaterResource.Str_WindowTitle;
			SetButton(ButtonOk, PageButtonPosition.Ok, UpdaterResource.Str_Button_Ok);
			SetButton(ButtonRetry, PageButtonPosition.Retry, UpdaterResource.Str_Button_Retry);
			SetButton(ButtonStop, PageButtonPosition.Stop, UpdaterResource.Str_Button_Stop);
			SetButton(ButtonCancel, PageButtonPosition.Cancel, UpdaterResource.Str_Button_Cancel);
			SetButton(ButtonClose, PageButtonPosition.Close, UpdaterResource.Str_Button_Close);

			// The engine is subscribed for the window's lifetime and unsubscribed in OnClosed; the
			// first phase is chosen only once the window has loaded.
			UpdateMain engine = UpdateCore.GetInstance().GetServer();
			engine.EngineNotify += Engine_Notify;
			Loaded += delegate
			{
				if (engine.IsResumeDoUpdate() == UpdateServerResult.Success_Complete)
					ShowPhase(new PhaseContinue());
				else
					ShowPhase(new PhaseCheck());
			};
		}

		private static void SetButton(Button button, PageButtonPosition position, string text)
		{
			// The Tag holds the button's flag, so ShowPhase can test it against the phase's mask
			// and Button_Click can tell which button was pressed.
			button.Tag = position;
			button.Content = text;
		}

		/// <summary>
		/// Ends the current phase and shows the next one; a phase whose Initialize fails closes the
		/// window.
		/// </summary>
		private void ShowPhase(PhaseData next)
		{
			LeavePhase();
			m_phase = next;
			// Hooked before Initialize, so a phase that fails Initialize is unhooked again by
			// CloseWizard's LeavePhase.
			next.Ended += Phase_Ended;
			next.ProgressValueChanged += Phase_ProgressValueChanged;
			next.MessageChanged += Phase_MessageChanged;

			if (!next.Initialize())
			{
				CloseWizard();
				return;
			}
			MessageHead.Text = next.GetMessageHead();
			MessageBody.Text = next.GetMessageBody();
			ContentHost.Content = next.GetUiElement();
			Progress.Value = 0;
			Progress.Visibility = next.IsEnableProgressBar() ? Visibility.Visible : Visibility.Collapsed;
			int buttons = next.GetVisibleButton();
			// With a mask of Ok|Cancel (2|1024 = 1026), ButtonOk shows since 1026 & 2 = 2, and
			// ButtonStop (2048) is collapsed since 1026 & 2048 = 0.
			foreach (Button button in new[] { ButtonOk, ButtonRetry, ButtonStop, ButtonCancel, ButtonClose })
				button.Visibility = (buttons & (int)button.Tag) != 0 ? Visibility.Visible : Visibility.Collapsed;
			next.Begin();
		}

		private void LeavePhase()
		{
			if (m_phase == null)
				return;
			m_phase.End();
			m_phase.Ended -= Phase_Ended;
			m_phase.ProgressValueChanged -= Phase_ProgressValueChanged;
			m_phase.MessageChanged -= Phase_MessageChanged;
			m_phase = null;
		}

		/// <summary>
		/// Closes the window where the wizard itself ends, past the phase's IsApproveClose (the
		/// rollback phase never approves).
		/// </summary>
		private void CloseWizard()
		{
			// m_phase is null after this, so OnClosing does not consult IsApproveClose.
			LeavePhase();
			Close();
		}

		private void ShowEnd(PageEventArgs e)
		{
			PhaseEnd end = new PhaseEnd();
			end.SetMessage(e);
			ShowPhase(end);
		}

		/// <summary>
		/// Where each phase leads, by the way it ended.
		/// </summary>
		private void Phase_Ended(object sender, PageEventArgs e)
		{
			// An Ended raised by anything other than the current phase is ignored.
			if (sender != m_phase)
				return;
			PagePhase phase = m_phase.GetPhase();

			if (phase == PagePhase.Check && e.State == PageEventArgs.States.NextPage)
				ShowPhase(new PhaseSelect());
			else if (phase == PagePhase.Check && (e.State == PageEventArgs.States.SelfUpdate || e.State == PageEventArgs.States.OnlySelfUpdate))
			{
				((PhaseCheck)m_phase).SelfUpdate(e.State == PageEventArgs.States.OnlySelfUpdate);
				// SelfUpdate is called while the check phase is still current, before ShowEnd
				// leaves it.
				ShowEnd(new PageEventArgs(PageEventArgs.States.SelfUpdate));
			}
			else if ((phase == PagePhase.Check || phase == PagePhase.IsContinue) && e.State == PageEventArgs.States.Abort)
			{
				if (e.NoReport)
					CloseWizard();
				else
					ShowEnd(e);
			}
			else if (phase == PagePhase.Select && e.State == PageEventArgs.States.NextPage)
				ShowPhase(new PhaseDoUpdate());
			else if (phase == PagePhase.IsContinue && e.State == PageEventArgs.States.Continue)
				ShowPhase(new PhaseDoUpdate());
			else if (phase == PagePhase.DoUpdate && e.State == PageEventArgs.States.Abort)
			{
				// Kept because the rollback phase raises its own Ended; this flag decides whether
				// that ending closes without the end page.
				m_abortNoReport = e.NoReport;
				ShowPhase(new PhaseRollback());
			}
			else if (phase == PagePhase.Rollback && e.State == PageEventArgs.States.UserCancel && m_abortNoReport)
				CloseWizard();
			else
				ShowEnd(e);
		}

		private void Phase_ProgressValueChanged(object sender, double value)
		{
			Progress.Value = value;
		}

		private void Phase_MessageChanged(object sender, string message)
		{
			MessageBody.Text = message;
		}

		/// <summary>Runs on the engine's thread; the phase passes it to the window's thread.</summary>
		private void Engine_Notify(object sender, UpdateControlEventArgs e)
		{
			// Copied once, since this runs off the window's thread and m_phase can change between
			// the check and the call.
			PhaseData phase = m_phase;
			if (phase != null)
				phase.HandlingEngineNotify(Dispatcher, e);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			PageButtonPosition position = (PageButtonPosition)((Button)sender).Tag;
			// Close still goes through OnClosing, so the current phase can refuse it; Retry
			// restarts from a new check phase, whatever phase is current.
			if (position == PageButtonPosition.Close)
				Close();
			else if (position == PageButtonPosition.Retry)
				ShowPhase(new PhaseCheck());
			else if (m_phase != null)
				m_phase.OnClickButton((int)position);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (m_phase != null && !m_phase.IsApproveClose())
				e.Cancel = true;
			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			UpdateCore.GetInstance().GetServer().EngineNotify -= Engine_Notify;
			base.OnClosed(e);
		}
	}
}
