using System;
using System.Windows;
using System.Windows.Controls;

namespace VelroRio.Updater.Page.Web
{
	/// <summary>
	/// Shows the info page of the selected category or product; hidden until Visible is called.
	/// </summary>
	public class UpdateBrowser : UserControl
	{
		private readonly WebBrowser m_browser = new WebBrowser();

		public UpdateBrowser()
		{
			Content = m_browser;
			Visibility = Visibility.Collapsed;
		}

		/// <summary>Loads the page; false, and hidden, when there is none.</summary>
		public bool Initialize(Uri uri)
		{
			if (uri == null)
			{
				Hide();
				return false;
			}
			m_browser.Navigate(uri);
			return true;
		}

		public void Visible()
		{
			Visibility = Visibility.Visible;
		}

		public void Hide()
		{
			Visibility = Visibility.Collapsed;
		}
	}
}
