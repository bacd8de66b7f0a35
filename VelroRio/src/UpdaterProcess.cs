using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace VelroRio{
	/// <summary>
	/// Class : UpdaterProcess
	/// </summary>
	public class UpdaterProcess
	{
		#region - DEFINED EVENT -
		/// <summary>
		/// LostProcess Event Handler
		/// </summary>
		public delegate void Event_LostProcess();
		/// <summary>
		/// Defined LostProcess Event
		/// </summary>
		public event Event_LostProcess LostProcess;

		#endregion

		#region - CONST -

		private readonly string UPDATE_FILENAME = "VelroRio90.exe";

		#endregion

		#region - MEMBER VARS -
		/// <summary>
		/// Member Variable : PROCESS_PATH
		/// </summary>
		string PROCESS_PATH;
		/// <summary>
		/// Member Variable : monitorTimer
		/// </summary>
		DispatcherTimer monitorTimer;
		/// <summary>
		/// Member Variable : m_updaterProcess
		/// </summary>
		Process m_updaterProcess;
		#endregion

		#region - CONSTRUCTOR -
		/// <summary>
		/// NewClass : UpdaterProcess
		/// </summary>
		public UpdaterProcess()
		{
			Initialize();
		}

		/// <summary>
		/// DeleteClass : UpdaterProcess
		/// </summary>
		~UpdaterProcess()
		{
			EndMonitor();
		}
		#endregion

		#region - FUNCTION -
		/// <summary>
		/// FN : Initialize
		/// </summary>
		private void Initialize()
		{
			// The updater is expected beside this executable: the module name is cut off the full
			// path and UPDATE_FILENAME appended.
			Process CurProcess = Process.GetCurrentProcess();
			if (CurProcess != null) {
                PROCESS_PATH = CurProcess.MainModule.FileName.Substring(0, CurProcess.MainModule.FileName.Length - CurProcess.MainModule.ModuleName.Length);
				PROCESS_PATH += UPDATE_FILENAME;
			}

			monitorTimer = null;
		}


		/// <summary>
		/// FN : IsRunProcess
		/// </summary>
		public bool IsRunProcess()
		{
			// A cached process that has exited is dropped and reported as not running; with no
			// cache the running processes are scanned, and whether one was found is returned.
			if (m_updaterProcess != null) {
				if (m_updaterProcess.HasExited) {
					m_updaterProcess = null;
					return false;
				}
				return true;
            }
            else 
			{
				m_updaterProcess = ResearchRunProcess();
			}
            return m_updaterProcess != null;
        }

		/// <summary>
		/// FN : BeginMonitor
		/// </summary>
		public void BeginMonitor()
		{
			if (monitorTimer == null) {
				monitorTimer = new DispatcherTimer();
				monitorTimer.Interval = TimeSpan.FromSeconds(30);
				monitorTimer.Tick += new EventHandler(monitorTimer_Tick);
            }

			// Starting again while the timer runs would not add a second tick handler, but the
			// early return also skips the process lookup.
			if (monitorTimer.IsEnabled) return;

			if (m_updaterProcess == null) {
				m_updaterProcess = ResearchRunProcess();
			}

			monitorTimer.Start();
		}

		/// <summary>
		/// 모니터링 중지
		/// FN : EndMonitor
		/// </summary>
		public void EndMonitor()
		{
			if (monitorTimer == null) return;
			monitorTimer.Stop();
		}

		/// <summary>
		/// FN : RunProcess
		/// </summary>
		public void RunProcess()
		{
			// EnableRaisingEvents is never set, so Exited may not fire; the 30-second monitor
			// timer is what detects the end.
			m_updaterProcess = Process.Start(PROCESS_PATH);
			m_updaterProcess.Exited += new EventHandler(m_updaterProcess_Exited);

			// Waits a second before monitoring begins so the updater has time to start.
			System.Threading.Thread.Sleep(1000);

			BeginMonitor();
			
		}

		/// <summary>
		/// FN : ResearchRunProcess
		/// </summary>
		private Process ResearchRunProcess()
		{
			Process[] runProcList = System.Diagnostics.Process.GetProcesses();
			foreach (Process p in runProcList) {
				try {
					// MainModule throws for processes of other bitness or higher privilege; such
					// processes are skipped.
					if (p.MainModule.FileName == PROCESS_PATH) {
						return p;
					}
				} catch (System.Exception) {

				}
			}

			return null;
		}
		#endregion

		#region - EVENT FUNCTION -

		/// <summary>
		/// FN : monitorTimer_Tick
		/// </summary>
		private void monitorTimer_Tick(object sender, EventArgs e)
		{
			if (m_updaterProcess != null && m_updaterProcess.HasExited == false) {			
				return;
			}

			// Monitoring continues while nobody is subscribed, so the loss is reported only once a
			// handler exists.
			if (LostProcess != null) {
				EndMonitor();
				LostProcess();
			}
		}

		/// <summary>
		/// FN : m_updaterProcess_Exited
		/// </summary>
		private void m_updaterProcess_Exited(object sender, EventArgs e)
		{		
			EndMonitor();

			// 아무래도 프로세스 객체 활용이 끝나기전에 NULL처리되는 현상
			System.Threading.Thread.Sleep(200);
			m_updaterProcess = null;
		}

		#endregion
	}
}
