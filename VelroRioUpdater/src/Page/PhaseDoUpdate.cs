/*
 * Runs the actual update as a wizard page with a Stop button and a progress bar. Begin starts
 * RunUpdate on a worker thread, and the engine's notifications are marshalled to the UI thread.
 * There EngineNotifyResult turns step messages and progress into a weighted overall percentage,
 * and turns final states into a page-ended event. Stop clicks, window close requests and End all
 * go through OnAbort, which holds the server, asks the user, and then aborts or resumes.
 * m_enableAbort, m_threadEventRaise_NoAbort and m_isApproveClose together decide whether another
 * prompt appears and whether closing is allowed.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using VelroRio.Control;
using VelroRio;
using VelroRio.Updater.Page;


namespace VelroRio.Updater.Page
{
    class PhaseDoUpdate : PhaseData
    {
        delegate void ThreadCall(UpdateControlEventArgs e);

        /// <summary>
        /// Created lazily by MakePhaseUI. EngineNotifyResult calls into it for progress and step
        /// messages, so GetUiElement has to have run before the engine reports those.
        /// </summary>
        PhaseDoUpdatePage m_ui = null;

        private System.Threading.Thread m_thread = null;
        public PhaseDoUpdate()
        {
            // A Thread can be started only once, so Begin replaces this instance once it has run.
            m_thread = new System.Threading.Thread(Thread_DoUpdate);
        }

        public override PagePhase GetPhase()
        {
            return PagePhase.DoUpdate;
        }

        public override int GetVisibleButton()
        {
            return (int)(PageButtonPosition.Stop);
        }

        public override string GetMessageHead()
        {
            return Updater.Properties.Resources.Str_PageMessage_Update;
        }

        public override string GetMessageBody()
        {
            return Updater.Properties.Resources.Str_PageMessage_Update;
        }

        public override bool IsEnableProgressBar()
        {
            return true;
        }

        public override void Begin()
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering PhaseDoUpdate.Begin()", UpdateServerResult.Success_Complete);

            if (m_thread.IsAlive == true)
                return;
            // After an earlier run the thread is no longer Unstarted and Start would throw, so a
            // fresh thread takes its place.
            if (m_thread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                m_thread = new System.Threading.Thread(Thread_DoUpdate);                
            }
            try
            {
                // A failure to start is only logged. No page event is raised, so the page stays in
                // this phase.
                m_thread.Start();
            }            
            catch (Exception e)
            {
                UpdateLog.WriteLog(true, string.Format("DEBUG: m_thread.ThreadState: {0}", m_thread.ThreadState.ToString()), UpdateServerResult.Success_Complete);
                UpdateLog.WriteLog(true, string.Format("DEBUG: Exception: {0}", e.ToString()), UpdateServerResult.Success_Complete);
            }
            
        }

        public override void End()
        {
            // Leaving the page while the worker is still running asks the user to abort, unless
            // the engine has already reported a final state.
            if (m_thread.IsAlive == true && m_threadEventRaise_NoAbort == false)
            {
                OnAbort(AbortType.User);
            }
        }

        /// <summary>
        /// Returns true only on a call after an abort has been confirmed. The first close request
        /// prompts through OnAbort with the exit wording and returns false; a Yes sets
        /// m_isApproveClose so the next request is approved. The prompt is skipped only when the
        /// update was already aborted and the engine has also reported a final state.
        /// </summary>
        public override bool IsApproveClose()
        {
            if (m_isApproveClose == true)
            {
                return true;
            }

            if (m_enableAbort == false || m_threadEventRaise_NoAbort == false)
            {
                // Holding the click guard while the dialog is open keeps the Stop button from
                // opening a second prompt.
                m_checkDuplicateClick = true;

                if (OnAbort(AbortType.System) == false)
                {
                    m_checkDuplicateClick = false;
                }
                else
                {
                    m_isApproveClose = true;
                }
            }

            return false;
        }

        public override void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
            ThreadCall thCall = EngineNotifyResult;

            dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, thCall, e);
        }

        public override UIElement GetUiElement()
        {
            return MakePhaseUI();
        }

        public override void OnClickButton(int clickBtnID)
        {
            // On a Yes the guard stays set, so later Stop clicks are ignored as well as clicks
            // made while the prompt is open.
            if (m_checkDuplicateClick == true)
                return;

            if (clickBtnID == (int)PageButtonPosition.Stop)
            {
                m_checkDuplicateClick = true;

                if (OnAbort(AbortType.User) == false)
                {
                    m_checkDuplicateClick = false;
                }
            }
        }

        private PhaseDoUpdatePage MakePhaseUI()
        {
            if (m_ui == null)
            {
                m_ui = new PhaseDoUpdatePage();
            }
            return m_ui;
        }

        /// <summary>
        /// Runs on the worker thread. RunUpdate's return value is not used; results are handled
        /// when notifications reach EngineNotifyResult.
        /// </summary>
        private void Thread_DoUpdate()
        {
            TraceUtil.OutLine("Start Thread_DoUpdate()");
            UpdateCore.GetInstance().GetServer().RunUpdate();
            TraceUtil.OutLine("after GetServer().RunUpdate() in Start Thread_DoUpdate()");
        }

        /// <summary>
        /// Returns true when the update is aborted or was already aborted; once confirmed, later
        /// calls return true at once with no dialog. Otherwise the server is held while the Yes/No
        /// dialog is open. Yes aborts it and latches m_enableAbort, and No resumes it with
        /// ContinueUpdate. The System and User types differ only in the question shown.
        /// </summary>
        private bool OnAbort(AbortType type)
        {
            if (m_enableAbort == true)
            {
                return true;
            }

            UpdateCore.GetInstance().GetServer().HoldUpdate();
            DialogBoxResult modalResult;
            if (type == AbortType.System)
            {
                modalResult = TalretecMsgBox.Show(Updater.Properties.Resources.Str_AppExit, DialogBoxType.DlgYesNo);
            }
            else
            {
                modalResult = TalretecMsgBox.Show(Updater.Properties.Resources.Str_Question_UpdateCancel, DialogBoxType.DlgYesNo);
            }
            if (modalResult == DialogBoxResult.Yes)
            {
                UpdateCore.GetInstance().GetServer().Abort();
                m_enableAbort = true;

                return true;
            }
            UpdateCore.GetInstance().GetServer().ContinueUpdate();

            return false;
        }

        /// <summary>
        /// Follows the same hold, ask, then abort-or-resume sequence as OnAbort, with a question
        /// that first reports the lost network connection.
        /// </summary>
        private bool IsAbortRetry()
        {
            if (m_enableAbort == true)
            {
                return true;
            }

            UpdateCore.GetInstance().GetServer().HoldUpdate();
            DialogBoxResult modalResult = TalretecMsgBox.Show(Updater.Properties.Resources.ResStr_Error_DisconnectNetwork + "\n" + Updater.Properties.Resources.Str_Question_UpdateCancel
                                                                                                     , DialogBoxType.DlgYesNo);            
            if (modalResult == DialogBoxResult.Yes)
            {
                UpdateCore.GetInstance().GetServer().Abort();
                m_enableAbort = true;

                return true;
            }
            UpdateCore.GetInstance().GetServer().ContinueUpdate();

            return false;
        }

        /// <summary>
        /// Set once the engine reports completion, an error, a rollback or an abort, so that End no
        /// longer prompts.
        /// </summary>
        private bool m_threadEventRaise_NoAbort = false;
        private bool m_checkDuplicateClick = false;
        private bool m_isApproveClose = false;  //Close 동작 중 체크

        /// <summary>
        /// Latched true when the user confirms an abort and never cleared, so every later abort
        /// request succeeds without asking.
        /// </summary>
        private bool m_enableAbort = false;
        
        /// <summary>
        /// A static copy of the current step's weight, shared by all instances of this page.
        /// </summary>
        static public double m_totalProgressPercent_Public = 0.0;
        /// <summary>
        /// Holds the weight of the current step (0.3, 0.6 or 0.1), and the next field holds the
        /// overall percentage reached when that step began (0, 30 or 90). Both stay 0 until the
        /// first step message, so the overall bar stays at 0 until then.
        /// </summary>
        private double m_totalProgressPercent = 0.0;
        private double m_totalProgressValue = 0.0;

        private void EngineNotifyResult(UpdateControlEventArgs e)
        {
            switch (e.State)
            {
                case UpdateControlEventArgs.States.Progress:
                    {
                        double value = 0.0;
                        // A null value counts as 0, and a value that is not a double is parsed
                        // from its text.
                        if (e.Value != null)
                        {
                            if (e.Value.GetType() == typeof(double))
                            {
                                value = (double)e.Value;
                            }
                            else
                            {
                                value = double.Parse(e.Value.ToString());
                            }
                        }

                        // The step bar gets the step fraction as a percentage; for example, 0.5
                        // becomes 50.
                        m_ui.SetProgress(value * 100);

                        // The overall value is base + fraction × 100 × weight. For example, in
                        // Apply (base 30, weight 0.6) a fraction of 0.5 gives 30 + 50 × 0.6 = 60,
                        // and Finalize at 1.0 gives 90 + 10 = 100.
                        SetProgressValue(this, m_totalProgressValue + value * 100 * m_totalProgressPercent);
                    }
                    break;
                // Completion ends the page with the Abort state and passes on the user event. When
                // a close was already approved, NoReport is also set.
                case UpdateControlEventArgs.States.Completed:
                    {
                        m_threadEventRaise_NoAbort = true;

                        if (m_isApproveClose == true)
                        {
                            PageEventArgs pe = new PageEventArgs();
                            pe.State = PageEventArgs.States.Abort;
                            pe.NoReport = true;
                            pe.UserEvent = e.UserEvent;
                            RaiseEvent_Ended(this, pe);
                        }
                        else
                        {
                            RaiseEvent_Ended(this, PageEventArgs.States.Abort, e.UserEvent);
                        }
                    }
                    break;
                case UpdateControlEventArgs.States.Error:
                    // A lost connection is first shown to the user, then ends the page as
                    // NoCompleteFileDownload with an empty message. Any other error ends it as
                    // Error with the mapped message.
                    if (e.Result == UpdateServerResult.Failure_ConnectionLose)
                    {
                        TalretecMsgBox.Show(Updater.Properties.Resources.Str_PageMessage_Error + "\n" + Updater.Properties.Resources.ResStr_Error_DisconnectNetwork
                                                                                   , DialogBoxType.DlgOK);
                        m_threadEventRaise_NoAbort = true;
                        RaiseEvent_Ended(this, PageEventArgs.States.NoCompleteFileDownload, "", e.Result);
                    }
                    else
                    {
                        m_threadEventRaise_NoAbort = true;
                        RaiseEvent_Ended(this, PageEventArgs.States.Error, PageUtil.ErrorCodeToMessage(e.Result), e.Result);
                    }
                    break;
                // A finished rollback fills every step bar and ends the page as Complete.
                case UpdateControlEventArgs.States.RolledBack:
                    {
                        m_threadEventRaise_NoAbort = true;
                        m_ui.CompleteStep();
                        RaiseEvent_Ended(this, PageEventArgs.States.Complete);
                    }
                    break;
                // An abort fills every step bar and ends the page as Terminate.
                case UpdateControlEventArgs.States.Aborted:
                    m_threadEventRaise_NoAbort = true;
                    m_ui.CompleteStep();
                    RaiseEvent_Ended(this, PageEventArgs.States.Terminate);
                    break;
                case UpdateControlEventArgs.States.Download:
                    {
                        // Unlike the final states, this one does not set
                        // m_threadEventRaise_NoAbort, so End still prompts if the worker is alive.
                        RaiseEvent_Ended(this, PageEventArgs.States.Download);
                    }
                    break;
                case VelroRio.Control.UpdateControlEventArgs.States.Message:
                    {
                        // Step messages set the weights and advance the step bars. The weights
                        // 0.3, 0.6 and 0.1 add up to 1, so the overall bar reaches 100 at the end
                        // of Finalize. Download calls no NextStep because the page already starts
                        // on the download step.
                        if (e.Value.GetType() == typeof(DoUpdateStep))
                        {
                            DoUpdateStep doUpdateStep = (DoUpdateStep)e.Value;
                            switch (doUpdateStep)
                            {
                                case DoUpdateStep.Download:
                                    m_totalProgressPercent = 0.3;
                                    m_totalProgressPercent_Public = 0.3;
                                    m_totalProgressValue = 0;
                                    SetMessage(this, Updater.Properties.Resources.Str_PageMessage_Downloading);
                                    break;
                                case DoUpdateStep.Apply:
                                    m_totalProgressPercent = 0.6;
                                    m_totalProgressPercent_Public = 0.6;
                                    m_totalProgressValue = 30;
                                    m_ui.NextStep();
                                    SetMessage(this, Updater.Properties.Resources.Str_PageMessage_Applying);
                                    break;
                                case DoUpdateStep.Finalize:
                                    m_totalProgressPercent = 0.1;
                                    m_totalProgressPercent_Public = 0.1;
                                    m_totalProgressValue = 90;
                                    m_ui.NextStep();
                                    SetMessage(this, Updater.Properties.Resources.Str_PageMessage_Finalize);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                default:
                    break;
                
            }
            
        }
    }
}
