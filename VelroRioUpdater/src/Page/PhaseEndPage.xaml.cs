/*
 * Backs the final page, which lists categories and their update items in one flat ListView and
 * shows the selected row's info page in an embedded browser. A caller adds a category row with
 * AddCategoryItem, then passes the returned row to AddUpdateItem for each of its items. Selecting
 * a row loads that row's info URL into the browser.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using VelroRio.Control;
using VelroRio;
using VelroRio.Updater.Page.Web;

namespace VelroRio.Updater.Page
{
    /// <summary>
    /// Interaction logic for PhaseEndPage.xaml
    /// </summary>
    public partial class PhaseEndPage : UserControl
    {
        public PhaseEndPage()
        {
            InitializeComponent();
        }

        public EndCategoryItem AddCategoryItem(object obj)
        {
            
            // Types are matched exactly, so a subclass of UpdateItem or InstallItem is not
            // accepted and the method returns null. obj must not be null.
            if (obj.GetType() == typeof(UpdateItem))
            {
                UpdateItem category = obj as UpdateItem;

                EndCategoryItem categoryItem = new EndCategoryItem(category);
                UpdateEndProduct.Items.Add(categoryItem);
                return categoryItem;
                
            }
            else if (obj.GetType() == typeof(InstallItem))
            {
                InstallItem category = obj as InstallItem;

                EndCategoryItem categoryItem = new EndCategoryItem(category);
                UpdateEndProduct.Items.Add(categoryItem);
                return categoryItem;
            }
            return null;
        }

        public void AddUpdateItem(EndCategoryItem categoryItem, object obj)
        {
            // When AddCategoryItem returned null for an unknown type, that category's items are
            // skipped here without a row.
            if (categoryItem == null || obj == null)
                return;

            if (obj.GetType() == typeof(UpdateItem))
            {
                UpdateItem pkg = obj as UpdateItem;

                // Packages that are hidden or marked Except get no row.
                if (pkg.IsShow() == false)
                    return;

                if (pkg.Except == true)
                    return;
  
                // The row is appended to the same list as the categories, so it appears under its
                // category only if the caller adds it right after that category.
                EndUpdateItem eui = new EndUpdateItem(categoryItem, pkg);
                UpdateEndProduct.Items.Add(eui);
            }
            else if (obj.GetType() == typeof(Product))
            {
                Product prd = obj as Product;
                if (prd.isShow() == false)
                    return;

                EndUpdateItem eui = new EndUpdateItem(categoryItem, prd);
                UpdateEndProduct.Items.Add(eui);
            }

            
        }

        /// <summary>
        /// A cleared selection (SelectedItem null), like an item of any other type, leaves uri null,
        /// and it is still passed to Initialize.
        /// </summary>
        private void UpdateEndProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Uri uri = null;
            ListView updateEndListView = sender as ListView;
            object obj = updateEndListView.SelectedItem;

            if (obj?.GetType() == typeof(EndCategoryItem))
            {
                EndCategoryItem item = obj as EndCategoryItem;
                uri = item.GetInfoUrl();
            }
            else if (obj?.GetType() == typeof(EndUpdateItem))
            {
                EndUpdateItem item = obj as EndUpdateItem;
                uri = item.GetInfoUrl();
            }
            // The browser is shown only when Initialize reports success; otherwise its visibility
            // is left unchanged.
            if (browser.Initialize(uri)) 
            {
                browser.Visible();
            }           
        }

        public void SelectItem()
        {
            // Setting SelectedItem to a row other than the current one raises SelectionChanged,
            // which loads that row's info page.
            if (UpdateEndProduct.Items.Count >= 1)
            {
                UpdateEndProduct.SelectedItem = UpdateEndProduct.Items[0];
            }
        }

        public void WebBrowserVisible() 
        {
            browser.Visible();
        }

        public void WebBrowserHide()
        {
            browser.Hide();
        }
    }
}
