/*
 * A row control built in code rather than XAML. A DockPanel holds the percent text docked right
 * and the progress bar beside it. ProgressPercent sets the bar and the text together, and
 * IsCurrentStep dims the whole row to half opacity when false.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// One step's row on the update page: a progress bar with its percent; dimmed until the step
	/// becomes current.
	/// </summary>
	public class UpdateProgressItem : UserControl
	{
		private readonly ProgressBar m_bar = new ProgressBar();
		private readonly TextBlock m_percent = new TextBlock();
		private bool m_isCurrentStep;

		public UpdateProgressItem()
		{
			m_bar.Minimum = 0;
			m_bar.Maximum = 100;
			m_bar.Height = 14;
			m_percent.Width = 40;
			m_percent.TextAlignment = TextAlignment.Right;

			DockPanel panel = new DockPanel();
			panel.Margin = new Thickness(0, 3, 0, 3);
			DockPanel.SetDock(m_percent, Dock.Right);
			panel.Children.Add(m_percent);
			// The bar is added last, so the DockPanel's last child fills the space the percent
			// text leaves.
			panel.Children.Add(m_bar);
			Content = panel;

			// Going through the properties makes a new row start dimmed and showing "0%".
			IsCurrentStep = false;
			ProgressPercent = 0;
		}

		public bool IsCurrentStep
		{
			get { return m_isCurrentStep; }
			set
			{
				m_isCurrentStep = value;
				Opacity = value ? 1.0 : 0.5;
			}
		}

		public int ProgressPercent
		{
			get { return (int)m_bar.Value; }
			set
			{
				m_bar.Value = value;
				m_percent.Text = value + "%";
			}
		}
	}
}
