using System;
using System.Windows.Controls;
using VelroRio.Control;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// A category's row on the end page, from the update list or from the installed list.
	/// </summary>
	public partial class EndCategoryItem : UserControl
	{
		private readonly Uri m_infoUri;

		public EndCategoryItem(UpdateItem category)
		{
			InitializeComponent();
			CategoryNameText.Text = category.GetName();
			m_infoUri = category.GetUpdateInfoUri();
		}

		public EndCategoryItem(InstallItem category)
		{
			InitializeComponent();
			CategoryNameText.Text = category.GetName();
			m_infoUri = category.GetInfoUri();
		}

		public Uri GetInfoUrl()
		{
			return m_infoUri;
		}
	}
}
