using System;
using System.Windows.Controls;
using VelroRio.Control;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// A product's row on the select page: a check box that picks it, its name, and its old and
	/// new versions.
	/// </summary>
	public partial class SelectUpdateItem : UserControl
	{
		public enum ControlTypes
		{
			OldVersion,
			NewVersion,
		}

		private readonly SelectCategoryItem m_categoryItem;
		private readonly UpdateItem m_productInfo;

		public SelectUpdateItem(SelectCategoryItem categoryItem, UpdateItem productInfo)
		{
			InitializeComponent();
			m_categoryItem = categoryItem;
			m_productInfo = productInfo;
			UpdateCheck.IsChecked = !productInfo.Except;
			ProductNameText.Text = productInfo.GetName();
			OldVersionText.Text = productInfo.GetOldVersion() ?? "";
			NewVersionText.Text = productInfo.GetNewVersion();
		}

		/// <summary>
		/// Writes the check box into the product's Except and returns it: false when the product
		/// is to be updated.
		/// </summary>
		public bool ApplyExceptionUpdate()
		{
			m_productInfo.Except = UpdateCheck.IsChecked != true;
			return m_productInfo.Except;
		}

		public void SetControlWidth(ControlTypes type, double width)
		{
			if (type == ControlTypes.OldVersion)
				OldVersionText.Width = width;
			else
				NewVersionText.Width = width;
		}

		/// <summary>The product's info page, or its category's when it has none.</summary>
		public Uri GetInfoUrl()
		{
			return m_productInfo.GetUpdateInfoUri() ?? m_categoryItem.GetInfoUrl();
		}
	}
}
