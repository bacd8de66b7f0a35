/*
 * Shows one product category as a selectable row, displaying its UpdateItem's name and returning
 * that item's update-information URL.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using VelroRio.Control;
using VelroRio;

namespace VelroRio.Updater.Page
{
    public partial class SelectCategoryItem : UserControl
    {
        private UpdateItem m_productInfo = null;

        public static DependencyProperty ItemTextProperty
            = DependencyProperty.Register("ItemText", typeof(string), typeof(SelectCategoryItem));

        public string ItemText
        {
            get { return (string)GetValue(ItemTextProperty); }
            set { SetValue(ItemTextProperty, value); }
        }

        /// <summary>
        /// Reads and writes the same dependency property as ItemText, so both always hold the same
        /// text.
        /// </summary>
        public string ItemText_ScreenReader
        {
            get { return (string)GetValue(ItemTextProperty); }
            set { SetValue(ItemTextProperty, value); }
        }

        public SelectCategoryItem(UpdateItem productInfo)
        {
            InitializeComponent();
            m_productInfo = productInfo;
            // productInfo must not be null, since its name is read here.
            ItemText = productInfo.GetName();
        }

        public Uri GetInfoUrl()
        {
            if (m_productInfo != null)
            {
                return m_productInfo.GetUpdateInfoUri();
            }

            return null;
        }
    }
}
