/*
 * Runs the server's update research on a background thread while the page offers only Cancel, then
 * turns the engine's result into a page-ended event. Engine notifications enter through
 * HandlingEngineNotify, which marshals them onto the dispatcher thread, where EngineNotifyResult
 * maps each engine state to a page state. Cancel clicks and window-close requests both go through
 * OnAbort, which pauses the server while a yes/no dialog is shown. Three flags are shared across
 * these paths: one records that a result was handled, one that the user confirmed cancelling, and
 * one that closing was approved.
 */
using VelroRio.Control;
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using UpdaterResource = VelroRio.Updater.Properties.Resources;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// Update check phase
	/// </summary>
	public class PhaseCheck : PhaseData
	{
		/// <summary>
		/// Signature matches EngineNotifyResult so it can be passed to Dispatcher.Invoke together
		/// with its argument.
		/// </summary>
		private delegate void ThreadCall( UpdateControlEventArgs e );

		/// <summary>
		/// A Thread object can be started only once, so Begin replaces this instance whenever it
		/// has left the Unstarted state.
		/// </summary>
		private Thread m_thread;
		/// <summary>
		/// Set by every state EngineNotifyResult handles; once set, End no longer prompts to abort
		/// a still-running thread.
		/// </summary>
		private bool m_threadEventRaise_NoAbort = false;

		//apply button duplicate click check
		private bool m_checkDuplicateClick = false;
		/// <summary>
		/// Once true, later IsApproveClose calls return true at once, and an engine Abort result is
		/// raised with NoReport set.
		/// </summary>
		private bool m_isApproveClose      = false;
		/// <summary>
		/// Set after the user answered Yes and Abort was sent; from then on OnAbort returns true
		/// without asking again.
		/// </summary>
		private bool m_enableAbort         = false;

		public PhaseCheck()
		{
			// Created here but not started until Begin.
			m_thread = new Thread( Thread_UpdateCheck );
		}

		public override PagePhase GetPhase()
		{
			return PagePhase.Check;
		}

		public override int GetVisibleButton()
		{
			return (int)PageButtonPosition.Cancel;
		}

		public override string GetMessageHead()
		{
			return UpdaterResource.Str_PageMessage_Check;
		}

#region Virtual Function

		public override void Begin()
		{
			UpdateLog.WriteLog( true, "DEBUG: Entering PhaseCheck.Begin()", UpdateServerResult.None );
			// Re-entering the page while a check is running does not start a second one.
			if( m_thread.IsAlive )
			    return;

			// A finished thread reports Stopped, and starting it again would throw, so a fresh
			// thread is built for a repeated check.
			if ( m_thread.ThreadState != System.Threading.ThreadState.Unstarted )
			    m_thread = new Thread( Thread_UpdateCheck );

			// Any exception from Start is only logged, and in that case no result event is raised
			// for this page.
			try
			{
				m_thread.Start();	// Async Thread Start
			}
			catch ( Exception ex )
			{
				UpdateLog.WriteLog( true, string.Format("DEBUG: m_thread.ThreadState: {0}", m_thread.ThreadState.ToString()), UpdateServerResult.None );
				UpdateLog.WriteLog( true, string.Format("DEBUG: Exception: {0}", ex.ToString()), UpdateServerResult.None );
			}
		}

		public override void End()
		{
			// Leaving the page while research still runs and before any result was handled routes
			// through the cancel prompt.
			if ( m_thread.IsAlive && m_threadEventRaise_NoAbort == false )
				this.OnAbort();
		}

		public override bool IsApproveClose()
		{
			// Check Overlapping & Recursive Call.
			if (m_isApproveClose)
			    return true;

			// A dialog appears only while m_enableAbort is false. After a confirmed abort, OnAbort
			// returns true without asking, so approval is recorded unless the engine has already
			// reported, in which case nothing changes.
			if( m_enableAbort == false || m_threadEventRaise_NoAbort == false )
			{
				m_checkDuplicateClick = true;
				if( OnAbort() )
				    m_isApproveClose = true;
				else
				    m_checkDuplicateClick = false;
			}

			// Returns false even when the user just confirmed; only a later call sees
			// m_isApproveClose and returns true.
			return false;
		}
#endregion

		public override void HandlingEngineNotify( Dispatcher dispatcher, UpdateControlEventArgs e )
		{
			ThreadCall commitUISyncCall = new ThreadCall( this.EngineNotifyResult );
			// Invoke blocks the engine's calling thread until EngineNotifyResult has finished on
			// the UI thread.
			dispatcher.Invoke( DispatcherPriority.Normal, commitUISyncCall, e );
		}

		public override void OnClickButton(int clickBtnID )
		{
			// The flag stays set after a confirmed cancel, so later clicks are ignored; it is
			// cleared only when the user answers No.
			if( m_checkDuplicateClick == true )
			    return;

			if( clickBtnID == (int)PageButtonPosition.Cancel )
			{
				m_checkDuplicateClick = true;
				if( OnAbort() == false )
				    m_checkDuplicateClick = false;
			}
		}

		private void Thread_UpdateCheck()
		{
			UpdateLog.WriteLog( true, "DEBUG: Entering PhaseCheck.Thread_UpdateCheck()", UpdateServerResult.None );
			// Research runs synchronously on this background thread; the page learns the outcome
			// only through HandlingEngineNotify.
			UpdateCore.GetInstance().GetServer().Research();
			UpdateLog.WriteLog( true, "DEBUG: Leaving PhaseCheck.Thread_UpdateCheck()", UpdateServerResult.None );
		}

		public void SelfUpdate(bool onlySelfUpdate)
		{
			UpdateCore.GetInstance().GetServer().SelfUpdate(onlySelfUpdate);
		}

		/// <summary>
		/// EngineNotify Result Event Delegate
		/// </summary>
		/// <param name="e"></param>
		private void EngineNotifyResult(UpdateControlEventArgs e)
		{
			// States not listed here raise no event and leave m_threadEventRaise_NoAbort
			// unchanged.
			switch ( e.State )
			{
				case UpdateControlEventArgs.States.Abort:
					{
						m_threadEventRaise_NoAbort = true;
						// An abort that came through the close path carries NoReport, which sets
						// it apart from a Cancel-button abort.
						if( m_isApproveClose )
						{
							PageEventArgs pe = new PageEventArgs();
							pe.State    = PageEventArgs.States.Abort;
							pe.NoReport = true;
							RaiseEvent_Ended( this, pe );
						}
						else
						    RaiseEvent_Ended( this, PageEventArgs.States.Abort );
					}
					break;
				// Self-update sets the no-abort flag too, since the engine's thread is still alive
				// inside Dispatcher.Invoke when the page is left.
				case UpdateControlEventArgs.States.DoSelfUpdate:
					{
						m_threadEventRaise_NoAbort = true;
						RaiseEvent_Ended( this, PageEventArgs.States.SelfUpdate );
					}
					break;
				case UpdateControlEventArgs.States.DoUpdate:
					{
						m_threadEventRaise_NoAbort = true;
						RaiseEvent_Ended( this, PageEventArgs.States.Download );
					}
					break;
				case UpdateControlEventArgs.States.Error:
					{
						m_threadEventRaise_NoAbort = true;
						RaiseEvent_Ended( this, PageEventArgs.States.Error, PageUtil.ErrorCodeToMessage(e.Result) );
					}
					break;
				case UpdateControlEventArgs.States.Research:
					{
						m_threadEventRaise_NoAbort = true;

						// Mapping: NoUpdate goes to the NoUpdate page only when both UpdateMain
						// flags are true, and to NextPage otherwise. DelayUpdate goes to Delay,
						// and any other result, such as updates being found, goes to NextPage.
						if ( e.Result == UpdateServerResult.NoUpdate )
						{
							if( UpdateMain.m_No_Update && UpdateMain.m_FrontNotice )
							    RaiseEvent_Ended( this, PageEventArgs.States.NoUpdate   );
							else
							    RaiseEvent_Ended( this, PageEventArgs.States.NextPage   );
						}
						else if ( e.Result == UpdateServerResult.DelayUpdate )
						{
							RaiseEvent_Ended( this, PageEventArgs.States.Delay   );
						}
						else
						{
							RaiseEvent_Ended( this, PageEventArgs.States.NextPage    );
						}
					}
					break;
				case UpdateControlEventArgs.States.OnlySelfUpdate:
					{
						m_threadEventRaise_NoAbort = true;
						RaiseEvent_Ended( this, PageEventArgs.States.OnlySelfUpdate );
					}
					break;
			}
		}

		private bool OnAbort()
		{
			if( m_enableAbort )
			    return true;

			DialogBoxResult modalResult;

			// The server is held while the dialog is open. A No answer resumes it with
			// ContinueUpdate, and a Yes answer sends Abort instead.
			UpdateCore.GetInstance().GetServer().HoldUpdate();

			modalResult = TalretecMsgBox.Show( UpdaterResource.Str_Question_UpdateCancel, DialogBoxType.DlgYesNo );
			if ( modalResult == DialogBoxResult.Yes )
			{
				UpdateCore.GetInstance().GetServer().Abort();
				m_enableAbort = true;
				return true;
			}

			UpdateCore.GetInstance().GetServer().ContinueUpdate();
			return false;
		}
	}
}
