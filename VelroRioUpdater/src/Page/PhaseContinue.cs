/*
 * Drives the wizard page that asks whether to continue an interrupted update. When a button is
 * clicked, OnClickButton asks the update server singleton whether the update can be resumed. On
 * success it ends the page as Continue for Ok, or clears the server and ends it as Abort for any
 * other button. Engine notifications are marshalled through the dispatcher to EngineNotifyResult,
 * which acts only on errors.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

using VelroRio.Control;
using VelroRio;

namespace VelroRio.Updater.Page
{
    class PhaseContinue : PhaseData
    {
        public override PagePhase GetPhase()
        {
            return PagePhase.IsContinue;
        }

        public override int GetVisibleButton()
        {
            return (int)(PageButtonPosition.Ok | PageButtonPosition.Cancel);
        }

        public override string GetMessageHead()
        {
            return Properties.Resources.Str_Question_ContinueUpdate;
        }

        delegate void ThreadCall(UpdateControlEventArgs e);

        /// <summary>
        /// Only the Error state ends the page, with the mapped message and the raw result code;
        /// every other state is ignored here.
        /// </summary>
        private void EngineNotifyResult(UpdateControlEventArgs e)
        {
            switch (e.State)
            {
                case UpdateControlEventArgs.States.Error:
                    {
                        m_threadEventRaise_NoAbort = true;
                        RaiseEvent_Ended(this, PageEventArgs.States.Error, PageUtil.ErrorCodeToMessage(e.Result), e.Result);
                    }
                    break;

                default:
                    break;
            }
            
            
        }

        public override void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
            ThreadCall thCall = EngineNotifyResult;
            // Dispatcher.Invoke runs the handler synchronously on the dispatcher's thread, so the
            // notifying thread waits until the handler has returned.
            dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, thCall, e);
        }

        public override void OnClickButton(int clickBtnID)
        {
            // The flag blocks a second click while IsResumeDoUpdate or the message box is still
            // running, and every path below clears it again.
            if (m_checkDuplicateClick == true)
                return;

            m_checkDuplicateClick = true;
            UpdateMain updateServer = UpdateCore.GetInstance().GetServer();
            UpdateServerResult returnValue = updateServer.IsResumeDoUpdate();

            TraceUtil.OutLine("return ({0}) from main.IsResumeDoUpdate()", returnValue);
            // These four codes keep the page open: the user sees the error and can click again. A
            // result that is neither one of these nor Success_Complete also leaves the page open,
            // but shows no message.
            if (returnValue == UpdateServerResult.Failure_GetManifest_InvalidEncoding
                || returnValue == UpdateServerResult.Failure_GetManifest_InvalidManifest
                || returnValue == UpdateServerResult.Manifest_Not_Found
                || returnValue == UpdateServerResult.Failure_General
                )
            {
                    TalretecMsgBox.Show(PageUtil.ErrorCodeToMessage(returnValue));
                m_checkDuplicateClick = false;
                return;
            }
            else if (returnValue == UpdateServerResult.Success_Complete)
            {
                if (clickBtnID == (int)PageButtonPosition.Ok)
                {
                    RaiseEvent_Ended(this, PageEventArgs.States.Continue);
                }
                else
                {
                    UpdateCore.GetInstance().GetServer().Clear();
                    RaiseEvent_Ended(this, PageEventArgs.States.Abort);
                }
            }
            m_checkDuplicateClick = false;
        }

        private bool m_checkDuplicateClick = false;
        private bool m_threadEventRaise_NoAbort = false;
    }
}
