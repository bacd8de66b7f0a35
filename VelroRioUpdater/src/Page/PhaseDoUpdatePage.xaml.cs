/*
 * Shows the three update steps (download, apply, finalize) as progress items and tracks which one
 * is current. SetProgress writes to the current step's item, NextStep fills the current item and
 * moves on, and CompleteStep fills all three. The current step starts at download and only moves
 * forward.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace VelroRio.Updater.Page
{
    /// <summary>
    /// Interaction logic for PhaseDoUpdatePage.xaml
    /// </summary>
    public partial class PhaseDoUpdatePage : UserControl
    {
        enum _Step
        { 
            Download,
            Apply,
            Finalize
        }

        /// <summary>
        /// Only NextStep changes this, and only forward; once it reaches Finalize it stays there.
        /// </summary>
        private _Step m_step;

        public PhaseDoUpdatePage()
        {

            InitializeComponent();

            m_step = _Step.Download;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Highlights the download item, matching the starting step set in the constructor.
            StepDownload.IsCurrentStep = true;
        }

        /// <summary>
        /// Drops the fraction by cutting the text at the first '.', e.g. 42.7 becomes 42. The text
        /// is fixed-point in the invariant culture, so the separator is always '.'.
        /// </summary>
        public void SetProgress(double value)
        {
            UpdateProgressItem item = null;

            switch (m_step)
            {
                case _Step.Download: item = StepDownload; break;
                case _Step.Apply: item = StepApply; break;
                case _Step.Finalize: item = StepFinalize; break;
                default: break;
            }

            if (item != null)
            {
                string strValue;
                int index;

                strValue = value.ToString("F15", CultureInfo.InvariantCulture);
                index = strValue.IndexOf(".");
                // The fixed-point text always has a digit before the '.', so the index is at least
                // 1. A negative input such as -0.5 is cut to "-0", which parses as 0.
                if (1 <= index && index < strValue.Length)
                {
                    strValue = strValue.Remove(index);
                }
                item.ProgressPercent = int.Parse(strValue);
            }
        }

        public void NextStep()
        {
            switch (m_step)
            {
                case _Step.Download:
                    StepDownload.ProgressPercent = 100;
                    StepApply.IsCurrentStep = true;
                    m_step = _Step.Apply;
                    break;
                case _Step.Apply:
                    StepApply.ProgressPercent = 100;
                    StepFinalize.IsCurrentStep = true;
                    m_step = _Step.Finalize;
                    break;
                // At the last step this only fills the finalize bar, since there is no further
                // step.
                case _Step.Finalize:
                    StepFinalize.ProgressPercent = 100;
                    break;
                default: break;
            }

           
        }

        public void CompleteStep()
        {
            StepDownload.ProgressPercent = 100;
            StepApply.ProgressPercent = 100;
            StepFinalize.ProgressPercent = 100;
            // This also sets the current step's bar, which the lines above have already set to
            // 100.
            SetProgress(100);
        }
    }
}
