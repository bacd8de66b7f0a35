/*
 * WPF control behind the selection page. A single ListView, UpdateProduct, holds category rows
 * followed by their product rows in insertion order. A browser pane shows the info URL of
 * whichever row is selected. AddCategoryItem and AddUpdateItem only append rows. ArrayControl
 * sizes the two version columns to their header content and pushes those widths into each product
 * row.
 */
using System.Windows;
using System.Windows.Controls;
using VelroRio.Control;
using VelroRio.Updater.Page.Web;

namespace VelroRio.Updater.Page
{
	public partial class PhaseSelectPage : UserControl
	{
		public PhaseSelectPage()
		{
			InitializeComponent();

		}

		public SelectCategoryItem AddCategoryItem( object obj )
		{
			// Only an object whose runtime type is exactly UpdateItem becomes a category row.
			// Anything else returns null, which AddUpdateItem then ignores. A null obj throws
			// here.
			if(obj.GetType() == typeof(UpdateItem))
			{
				UpdateItem category = obj as UpdateItem;
				SelectCategoryItem categoryItem = new SelectCategoryItem(category);

				UpdateProduct.Items.Add(categoryItem);

				return categoryItem;
			}
			return null;
		}

		public void AddUpdateItem( SelectCategoryItem categoryItem, object obj )
		{
			if(categoryItem == null || obj == null)
			    return;

			if(obj.GetType() == typeof(UpdateItem))
			{
				UpdateItem product = obj as UpdateItem;

				// Hidden products get no row, so they can never be counted as selected on Ok.
				if(product.IsShow() == false)
				    return;

				SelectUpdateItem selectUpdateItem = new SelectUpdateItem( categoryItem, product );

				// Focusable lets product rows take keyboard focus.
				selectUpdateItem.Focusable = true;

				UpdateProduct.Items.Add(selectUpdateItem);
			}
		}

		//Produce UI output in response to the selected time of engine output.  ( Item Selected )
		public void SelectItem()
		{
			// Does nothing on an empty list; otherwise the first row, normally a category, becomes
			// selected.
			if ( UpdateProduct.Items.Count >= 1 )
				this.UpdateProduct.SelectedItem = this.UpdateProduct.Items[0];
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
		}

		/// <summary>
		/// Adjust the size of the control to match the UI.
		/// </summary>
		public void ArrayControl()
		{
			// Measuring with unbounded space yields each element's natural width, which is then
			// fixed as its Width.
			InfoColumnOldVer_Text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			InfoColumnOldVer_Text.Width = InfoColumnOldVer_Text.DesiredSize.Width;
			InfoColumnOldVer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			InfoColumnOldVer.Width      = InfoColumnOldVer.DesiredSize.Width;

			InfoColumnNewVer_Text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			InfoColumnNewVer_Text.Width = InfoColumnNewVer_Text.DesiredSize.Width;
			InfoColumnNewVer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			InfoColumnNewVer.Width      = InfoColumnNewVer.DesiredSize.Width;

			foreach ( object item in UpdateProduct.Items )
			{
				if ( item.GetType() == typeof(SelectUpdateItem) )
				{
					SelectUpdateItem displayUpdateItem = item as SelectUpdateItem;

					displayUpdateItem.SetControlWidth( SelectUpdateItem.ControlTypes.OldVersion, InfoColumnOldVer.Width );
					// Example: if the new-version column measures 120, each row's new-version cell
					// gets 105, while the old-version cell gets that column's full width.
					displayUpdateItem.SetControlWidth( SelectUpdateItem.ControlTypes.NewVersion, InfoColumnNewVer.Width - 15 );
				}
			}
		}

		private void UpdateProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListView selectUpdateListView = sender as ListView;
			// SelectedItem is null when the selection is cleared; it leaves browseUri null too.
			object   selectUpdateItem     = selectUpdateListView.SelectedItem;

			System.Uri browseUri = null;
			// The null-conditional check means a cleared selection matches neither branch.
			if ( selectUpdateItem?.GetType() == typeof(SelectCategoryItem) )
			{
				SelectCategoryItem selectCategoryItem = selectUpdateItem as SelectCategoryItem;
				browseUri = selectCategoryItem.GetInfoUrl();
			}
			else if ( selectUpdateItem?.GetType() == typeof(SelectUpdateItem) )
			{
				SelectUpdateItem updateItem = selectUpdateItem as SelectUpdateItem;
				browseUri = updateItem.GetInfoUrl();
			}

			// The browser becomes visible only when Initialize accepts the URI, which may be null;
			// otherwise its visibility is left as it was.
			if ( this.browser.Initialize(browseUri) )
				this.browser.Visible();
		}


		public void HideWebBrowser()
		{
			// Called from PhaseSelect.End when the page is left.
			this.browser.Hide();
		}
	}

}
