using System;
using System.Windows;
using System.Globalization;
using Microsoft.Win32;

namespace VelroRio {
    public class App : Application {
        private App() {
            // Init Culture
            RegistryKey pKey = Registry.CurrentUser.OpenSubKey("Software\\TALRETEC\\Global Settings\\9.0\\User Locales");
            if (pKey == null)
                pKey = Registry.CurrentUser.OpenSubKey("Software\\TALRETEC\\Global Settings\\9.6\\User Locales");
            if (pKey != null) {
                object oLocale = pKey.GetValue("LCID");
                int nLocale = 0;
                if (oLocale != null)
                    nLocale = (int)oLocale;
                switch (nLocale) {
                    case 1033: // en-US
                        VelroRio.Properties.Resources.Culture = new CultureInfo("en-US");
                        break;
                    case 1042: // ko-KR
                        VelroRio.Properties.Resources.Culture = new CultureInfo("ko-KR");
                        break;
                    case 1025: //ar-SA
                        VelroRio.Properties.Resources.Culture = new CultureInfo("ar-SA");
                        break;
                    case 2052:// zh-CN
                        VelroRio.Properties.Resources.Culture = new CultureInfo("zh-CN");
                        break;
                    case 1028:// zh-TW  
                        VelroRio.Properties.Resources.Culture = new CultureInfo("zh-TW");
                        break;
                    default:// default en-US
                        VelroRio.Properties.Resources.Culture = new CultureInfo("en-US");
                        break;
                }
            }
            else
                VelroRio.Properties.Resources.Culture = new CultureInfo("ko-KR");
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
