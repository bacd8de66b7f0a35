using System;
using System.Windows.Controls;
using VelroRio.Control;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// A product's row on the end page: an updated product, or an installed one.
	/// </summary>
	public partial class EndUpdateItem : UserControl
	{
		private readonly EndCategoryItem m_categoryItem;
		private readonly Uri m_infoUri;

		public EndUpdateItem(EndCategoryItem categoryItem, UpdateItem product)
		{
			InitializeComponent();
			m_categoryItem = categoryItem;
			ProductNameText.Text = product.GetName();
			VersionText.Text = product.GetNewVersion();
			m_infoUri = product.GetUpdateInfoUri();
		}

		public EndUpdateItem(EndCategoryItem categoryItem, Product product)
		{
			InitializeComponent();
			m_categoryItem = categoryItem;
			ProductNameText.Text = product.GetName();
			VersionText.Text = product.GetVersion();
			m_infoUri = product.GetInfoUri();
		}

		/// <summary>The product's info page, or its category's when it has none.</summary>
		public Uri GetInfoUrl()
		{
			return m_infoUri ?? m_categoryItem.GetInfoUrl();
		}
	}
}
