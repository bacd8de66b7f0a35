/*
 * Picks the resource culture once, from a locale number stored in the current user's registry,
 * before any App instance exists. At startup it quits if any of three named mutexes already
 * exists. It then tries to create and own a fourth mutex, and quits if another process holds it.
 * Each quit path shuts the application down and records the reason in a static field that
 * GetCheckStartup returns. On session end the user is asked to confirm, and answering No cancels
 * it.
 */
using System.Windows;
using VelroRio.Updater.Properties;
using System.Threading;
using Microsoft.Win32;

namespace VelroRio.Updater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the mutex this instance created, so its ownership lasts as long as the App object.
        /// </summary>
        private Mutex m_mutex;
        /// <summary>
        /// Static so callers can read the abort reason through GetCheckStartup after OnStartup
        /// returns; it keeps the enum's default when startup proceeds.
        /// </summary>
        private static CheckStartup m_checkStartup;

        static App()
        {
            // The second path is tried only when the first is missing; with neither key, the else
            // branch below picks ko-KR.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\TALRETEC\Global Settings\9.0\User Locales");
            if (key == null)
            {
                key = Registry.CurrentUser.OpenSubKey(@"Software\TALRETEC\Global Settings\9.6\User Locales");
            }

            if (key != null)
            {
                object o = key.GetValue("LCID");
                // Stays 0 when the value is absent, which falls to the default case.
                int lcid = 0;
                if (o != null)
                {
                    lcid = (int)o;
                }
                // For example, a stored 1042 selects ko-KR, while 0 or any unlisted number selects
                // en-US.
                switch (lcid)
                {
                    case 1033:
                        VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                        break;
                    case 1042:
                        VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ko-KR");
                        break;
                    case 1025:
                        VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ar-SA");
                        break;
                    case 2052:
                        VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("zh-CN");
                        break;
                    case 1028:
                        VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("zh-TW");
                        break;
                    default:
                        VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                        break;
                }
            }
            else
            {
                VelroRio.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ko-KR");
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Checked first, so this process creates no mutex of its own when another updater's
            // mutex already exists.
            if (IsRunOldUpdate())
            {
                Current.Shutdown();
                m_checkStartup = CheckStartup.RunOldUpdate;
                return;
            }

            if (IsDuplicateProcess() == true)
            {
                Current.Shutdown();
                m_checkStartup = CheckStartup.Duplicate;
                return;
            }

            if (m_mutex == null)
            {
                Current.Shutdown();
                m_checkStartup = CheckStartup.Abort_NoMutex;
                return;
            }

            base.OnStartup(e);
        }

        // WM_QUERYENDSESSION 윈도우 종료시 처리 메시지
        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Cancel the session ending ... 
            DialogBoxResult result = TalretecMsgBox.Show(VelroRio.Updater.Properties.Resources.Str_AppExit, DialogBoxType.DlgYesNo );
            // Only No cancels; Yes or any other result lets the session end.
            if (result == DialogBoxResult.ButtonNo)
            {
                e.Cancel = true;
                return;
            }
        }

        public static CheckStartup GetCheckStartup()
        {
            return m_checkStartup;
        }

        /// <summary>
        /// Each OpenExisting throws when the name does not exist, and the empty catch moves on to
        /// the next name; the method returns true at the first name found.
        /// </summary>
        private bool IsRunOldUpdate()
        {
            Mutex mutex = null;

            try
            {
                mutex = Mutex.OpenExisting("MutexToProtectVelroRioAuto");
                if (mutex != null)
                {
                    return true;
                }
            }
            catch
            {

            }

            try
            {
                mutex = Mutex.OpenExisting("MutexToProtectVelroRio");
                if (mutex != null)
                {
                    return true;
                }
            }
            catch
            {

            }

            try
            {
                mutex = Mutex.OpenExisting("MutexToProtectVelroRioUser");
                if (mutex != null)
                {
                    return true;
                }
            }
            catch
            {

            }

            return false;
        }

        private bool IsDuplicateProcess()
        {
            bool bOwnToken = false;
            try
            {
                // bOwnToken comes back true only when this call created the mutex and took initial
                // ownership; if the constructor throws it stays false, so the process counts as a
                // duplicate.
                m_mutex = new Mutex(true, "MutexToProtecteVelroRio90", out bOwnToken);
            }
            catch
            {

            }

            return !bOwnToken;
        }
    }
}
