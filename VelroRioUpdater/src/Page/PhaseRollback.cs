/*
 * Rolls back an update on a worker thread, shown as a wizard page with no buttons. Initialize
 * creates the thread and Begin starts DoRollback on it. Any engine notification, whatever its
 * state, is marshalled to the UI thread and ends the page as UserCancel. Closing the window is
 * refused while this page is active.
 */
using System.Windows;
using System.Windows.Threading;

using VelroRio.Control;
using VelroRio;

namespace VelroRio.Updater.Page
{
    class PhaseRollback : PhaseData
    {
        private PhaseDoUpdatePage m_ui = null;

        private System.Threading.Thread m_thread = null;

        public PhaseRollback()
        {
        }

        public override PagePhase GetPhase()
        {
            return PagePhase.Rollback;
        }

        public override int GetVisibleButton()
        {
            return (int)(PageButtonPosition.None);
        }

        public override string GetMessageHead()
        {
            return Updater.Properties.Resources.Str_PageMessage_Rollback;
        }

        public override bool Initialize()
        {
            // Initialize must run before Begin, which uses this thread. Each call gives a fresh
            // thread that has not been started.
            m_thread = new System.Threading.Thread(Thread_Rollback);
            return true;
        }

        public override void Begin()
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering PhaseRollback.Begin()", UpdateServerResult.Success_Complete);

            if (m_thread.IsAlive == true)
                return;

            m_thread.Start();
        }

        public override bool IsApproveClose()
        {
            // Always false, so every close request is refused during rollback.
            return false;
        }

        delegate void ThreadCall(UpdateControlEventArgs e);

        public override void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
            ThreadCall thCall = EngineNotifyResult;
            dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, thCall, e);
        }

        public override UIElement GetUiElement()
        {
            return m_ui;
        }

        private void Thread_Rollback()
        {
            UpdateCore.GetInstance().GetServer().DoRollback();
        }

        private void EngineNotifyResult(UpdateControlEventArgs e)
        {
            // The state in e is not checked: every notification, the first included, raises the
            // same UserCancel event.
            RaiseEvent_Ended(this, PageEventArgs.States.UserCancel);
        }
    }
}
