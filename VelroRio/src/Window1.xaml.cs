/*
 * Runs as a hidden tray helper that periodically decides whether to offer an update, using values
 * under a local-machine registry key. The constructor reads the cycle type and closes the window
 * at once unless the value is "Auto". Otherwise it wires the tray and updater events and starts a
 * timer whose first tick comes after 5 seconds. Each tick calls NotifyUpdate, which stays idle
 * while an updater runs or after one was started, shows balloons based on the EndState value, then
 * lets UpdateMain.IsOccurUpdate set the next interval or close the window. A tray click starts the
 * updater and closes; a lost updater's end state decides whether to notify again or close.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Controls;
using VelroRio.Control;

namespace VelroRio
{
	/// <summary>
	/// Window1.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class Window1 : Window
	{
		//----------------------------------------------------------------------------
		// 타입 정의
		//----------------------------------------------------------------------------
		#region - DEFINED TYPE -
		private enum CYCLE_TYPES
		{
			/// <summary>
			/// Matched against the CycleType registry text through ToString, so the stored value
			/// must read exactly "Manual" or "Auto".
			/// </summary>
			Manual,
			Auto,
		}
		#endregion

		//----------------------------------------------------------------------------
		// 상수 정의
		//----------------------------------------------------------------------------
		#region - DEFINED CONST -
		private readonly string HKLM_REGPATH            = "SOFTWARE\\TALRETEC\\Shared\\VelroRio";
        /// <summary>
        /// OpenRegistryHKLM tries this path only when the first one is absent; Wow6432Node holds
        /// the 32-bit registry view on 64-bit Windows.
        /// </summary>
        private readonly string HKLM_REGPATH_6432NODE   = "SOFTWARE\\Wow6432Node\\TALRETEC\\Shared\\VelroRio";
		private readonly string REG_KEY_CYCLETYPE       = "CycleType";
		private readonly string REG_KEY_ENDSTATE        = "EndState";
		private readonly string REG_VALUE_PROC			= "Proc";
		private readonly string REG_VALUE_CANCEL        = "Cancel";
		/// <summary>
		/// Never compared against registry text on its own path; GetRegValueEndState returns it
		/// when the key or the EndState value is missing.
		/// </summary>
		private readonly string REG_VALUE_UNKNOWN       = "UNKNOWN";
		#endregion

		//----------------------------------------------------------------------------
		// 전역 인스턴스 선언
		//----------------------------------------------------------------------------
		#region - GLOBAL INSTANCE -
		private Tray notifyTray                         = new Tray();
		private UpdaterProcess updateProcess            = new UpdaterProcess();
		private DispatcherTimer m_timer                 = new DispatcherTimer();
        /// <summary>
        /// NotifyUpdate reads the integer from IsOccurUpdate: 0 offers an update, a positive number
        /// is the minutes until the next check, and a negative number closes the helper.
        /// </summary>
        private VelroRio.Control.UpdateMain m_updateServer    = new VelroRio.Control.UpdateMain();
		#endregion

		//----------------------------------------------------------------------------
		// 멤버 변수 선언
		//----------------------------------------------------------------------------
		#region - MEMBER VARIABLES -
		private bool m_procTickEvent					= false;
		/// <summary>
		/// Set once the user starts the updater from the tray, after which NotifyUpdate returns at
		/// once on every tick.
		/// </summary>
		private bool m_runUpdate						= false;
        private CYCLE_TYPES cycleType;
		#endregion

		#region - CONSTRUCTOR -
		/// <summary>
		/// 클래스 생성자
		/// </summary>
		public Window1()
		{
			InitializeComponent();
			InitializeCycle();

			// In manual mode the window closes before any tray, event or timer setup, so no checks
			// ever run.
			if (cycleType == CYCLE_TYPES.Manual) {
				Close();
				return;
            }

			InitializeTray();

			updateProcess.LostProcess += new UpdaterProcess.Event_LostProcess(updateProcess_LostProcess);

			// The first check comes 5 seconds after start; NotifyUpdate later replaces this
			// interval with 10 minutes or with the server's value.
			m_timer.Interval = TimeSpan.FromSeconds(5);
			m_timer.Tick += new EventHandler(timer_Tick);
			m_timer.Start();
        }

		/// <summary>
		/// 클래스 소멸자
		/// </summary>
		~Window1()
		{
			if (notifyTray != null) { }
		}
        #endregion

		#region - QUERY FUNCTION -
		/// <summary>
		/// FN : timer_Tick
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			// The flag makes a tick that arrives while a previous NotifyUpdate is still in
			// progress do nothing.
			if (m_procTickEvent) 
				return;
			m_procTickEvent = true;
			NotifyUpdate();
			m_procTickEvent = false;
        }

		/// <summary>
		/// FN : updateProcess_LostProcess
		/// </summary>
		private void updateProcess_LostProcess()
		{
			// Runs when the monitored updater is gone. A "Cancel" end state offers the update
			// again, "Proc" or "UNKNOWN" (also the default for a missing value) reports an abort,
			// and any other value closes the helper.
			string curEndState = GetRegValueEndState();

			if (curEndState == REG_VALUE_CANCEL)
				notifyTray.OnNotify(Tray.BALLOON_TYPE.Update);
			else if (curEndState == REG_VALUE_PROC)
				notifyTray.OnNotify(Tray.BALLOON_TYPE.Abort);
			else if (curEndState == REG_VALUE_UNKNOWN)
				notifyTray.OnNotify(Tray.BALLOON_TYPE.Abort);
			else {
				// The icon is hidden before closing so it is taken out of the notification area.
				notifyTray.Visible(false);
				Close();
			}
		}

		/// <summary>
		/// FN : InitializeTray
		/// </summary>
		private void InitializeTray()
		{
			// Both tray events end in Close; a click also launches the updater first.
			notifyTray.CommandClick += new Tray.Event_CommandClick(notifyTray_CommandClick);
			notifyTray.CommandExit += new Tray.Event_CommandExit(notifyTray_CommandExit);
		}

		/// <summary>
		/// Reads a "Path" value from a subkey of the shared key and appends "temp". When
		/// UpdateRenewal is "True" and that directory exists, it starts a renewal installer from
		/// the relative .\Temp folder with /verysilent, then force-ends a process by image name
		/// with taskkill. The relative path resolves against the current working directory, and any
		/// other UpdateRenewal value returns with nothing done.
		/// </summary>
		private void InitializeRenewal()
        {
            RegistryKey user = null;
			RegistryKey CheckSource = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TALRETEC\Shared\VelroRio\TalretecUtils\VelroRio");
			object sourceinfo = CheckSource.GetValue("Path");
			string path = sourceinfo.ToString()+"temp";

			DirectoryInfo dirInfo = new DirectoryInfo(path);

			// Only the existence of SysWOW64 is tested, and it decides which taskkill copy is
			// started.
			DirectoryInfo CPUCheck32 = new DirectoryInfo(@"C:\Windows\System32");
			DirectoryInfo CPUCheck64 = new DirectoryInfo(@"C:\Windows\SysWOW64");
			
			OpenRegistryHKLM(ref user);

			if (user == null) return;
			
			object updateinfo = user.GetValue("UpdateRenewal");
			if (updateinfo != null) {
				string updateInfoValue = updateinfo.ToString();
				if (updateInfoValue == "True" && dirInfo.Exists == true)
				{
					Process.Start(@".\Temp\Renewal_AlviTro.exe", "/verysilent");
					if (CPUCheck64.Exists == true)
						Process.Start(@"C:\Windows\SysWOW64\taskkill.exe", @"/f /im AlviTro.exe");
					else
						Process.Start(@"C:\Windows\System32\taskkill.exe", @"/f /im AlviTro.exe");
				}
				else if (updateInfoValue == "False") return;                
			}
		}
		#endregion

		#region - EVENT FUNCTION -
		/// <summary>
		/// FN : notifyTray_CommandClick
		/// </summary>
		private void notifyTray_CommandClick()
		{
			// Set before launching so that any tick arriving before the window closes does
			// nothing.
			m_runUpdate = true;

			// RunProcess sleeps the calling UI thread for one second after starting the updater,
			// then starts its 30-second monitor.
			updateProcess.RunProcess();
			notifyTray.Visible(false);

			Close();		
		}

		/// <summary>
		/// FN : notifyTray_CommandExit
		/// </summary>
		private void notifyTray_CommandExit()
		{
			notifyTray.Visible(false);
			Close();
		}
		#endregion
		
		#region - FUNCTION -
		/// <summary>
		/// FN : InitializeCycle
		/// </summary>
		private void InitializeCycle()
		{
            // A missing key, a missing value or unrecognized text all leave Manual, and that makes
            // the constructor close the window.
            cycleType = CYCLE_TYPES.Manual;

			RegistryKey user = null;
			OpenRegistryHKLM(ref user);

			if (user == null) return;

			object cycletype = user.GetValue(REG_KEY_CYCLETYPE);
			if (cycletype != null) {
				string strCycletype = cycletype.ToString();
				
				// A stored "Auto" matches CYCLE_TYPES.Auto.ToString(); "auto" in lower case does
				// not, so the cycle stays Manual.
				if (strCycletype == CYCLE_TYPES.Auto.ToString())
					cycleType = CYCLE_TYPES.Auto;
				else if (strCycletype == CYCLE_TYPES.Manual.ToString())
					cycleType = CYCLE_TYPES.Manual;
			}
			user.Close();
		}

		/// <summary>
		/// FN : UpdateCheck
		/// </summary>
		/// <returns></returns>
		private int UpdateCheck()
		{
            return m_updateServer.IsOccurUpdate();
        }
        /// <summary>
        /// FN : NotifyUpdate
        /// </summary>
		private void NotifyUpdate()
		{
			if (m_runUpdate)
				return;

			// No balloon is shown while the updater process is alive, whether this helper started
			// it or found it running.
			if (updateProcess.IsRunProcess())
				return;

			// EndState Check
			string endState = GetRegValueEndState();
			// These end-state balloons come before the server check, so an UNKNOWN or other end
			// state shows nothing here.
			if (endState == REG_VALUE_PROC)
				notifyTray.OnNotify(Tray.BALLOON_TYPE.Abort);
			else if (endState == REG_VALUE_CANCEL)
				notifyTray.OnNotify(Tray.BALLOON_TYPE.Update);

			// A result of 30 sets the next tick 30 minutes out, 0 shows the update balloon and
			// waits 10 minutes, and -1 hides the icon and closes.
			int validCheckResult = UpdateCheck();
			if (validCheckResult == 0) {
				notifyTray.OnNotify(Tray.BALLOON_TYPE.Update);
				m_timer.Interval = TimeSpan.FromMinutes(10);
			} else if (validCheckResult > 0) {
				m_timer.Interval = TimeSpan.FromMinutes(validCheckResult);
			} else {
				notifyTray.Visible(false);
				Close();
			}
		}
        /// <summary>
        /// FN : GetRegValueEndState
        /// </summary>
        /// <returns></returns>
        private string GetRegValueEndState()
        {
            // A missing value reads as the unknown state, which updateProcess_LostProcess reports
            // as an abort.
            string strEndState = REG_VALUE_UNKNOWN;

            RegistryKey user = null;
            OpenRegistryHKLM(ref user);

            if (user != null)
            {
                object endState = user.GetValue(REG_KEY_ENDSTATE);
                if (endState != null)
                {
                    strEndState = endState.ToString();
                }
                // The key is closed here, as in InitializeCycle, while InitializeRenewal leaves its
                // open.
                user.Close();
            }

            return strEndState;
        }
        /// <summary>
        /// FN : OpenRegistryHKLM(RegistryKey)<br/>
        /// 로컬머신의 환경설정 레지스트리를 불러옵니다. 파라메터의 registry는 설정 이후 Close 합니다.
        /// </summary>
        /// <param name="registry"></param>
        /// <returns></returns>
        private bool OpenRegistryHKLM(ref RegistryKey registry)
        {
            // A key passed in is closed first, so a caller can reuse one variable; every caller
            // here passes null.
            if (registry != null)
            {
                registry.Close();
                registry = null;
            }

            // The native path is tried before the Wow6432Node one; if neither opens, registry
            // stays null, which is what callers test.
            registry = Registry.LocalMachine.OpenSubKey(HKLM_REGPATH);
            if (registry == null)
            {
                registry = Registry.LocalMachine.OpenSubKey(HKLM_REGPATH_6432NODE);
            }

            if (registry == null)
                return false;

            // Callers ignore this result and test the returned key for null instead.
            return true;
        }
		#endregion
	}
}
