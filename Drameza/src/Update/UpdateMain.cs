using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Drameza.Update;

namespace VelroRio.Control
{
	/// <summary>
	/// The update engine. It asks the update server through PacketComm, reads the manifest at the
	/// URL the server gives, and downloads, applies, finalizes or rolls back the update. Settings
	/// come from HKLM\SOFTWARE\TALRETEC\Shared\VelroRio. Research, RunUpdate and DoRollback run on
	/// the caller's worker thread and tell their progress through EngineNotify, raised on it.
	/// </summary>
	public class UpdateMain
	{
		/// <summary>Both set: a check that finds no update ends on the no-update page.</summary>
		public static bool m_No_Update = true;
		public static bool m_FrontNotice = true;

		/// <summary>Carries each notification of the engine to whoever listens.</summary>
		public event EventHandler<UpdateControlEventArgs> EngineNotify;

		private const string REG_PATH = @"SOFTWARE\TALRETEC\Shared\VelroRio";
		private const string REG_PATH_6432NODE = @"SOFTWARE\Wow6432Node\TALRETEC\Shared\VelroRio";
		private const string REG_ENDSTATE = "EndState";

		private const string WORK_FOLDER = "VelroRioUpdate";
		private const string PENDING_FILE = "Pending.xml";
		private const string DOWNLOAD_FOLDER = "Download";
		private const string BACKUP_FOLDER = "Backup";
		/// <summary>Lists the files that the update added to Path, which a rollback deletes.</summary>
		private const string ADDED_FILE = "Added.txt";
		private const string INSTALLED_FILE = "InstalledList.xml";

		/// <summary>Seconds that one request may take.</summary>
		private const int TIMEOUT = 10;
		/// <summary>What a request returns when the server cannot be reached.</summary>
		private const int CONNECT_FAILED = int.MinValue;

		private readonly ManualResetEvent m_running = new ManualResetEvent(true);
		private volatile bool m_abort;

		/// <summary>The update found by Research or loaded by IsResumeDoUpdate, and its URL.</summary>
		private XmlDocument m_manifest;
		private Uri m_manifestUri;
		private ArrayList m_updateList = new ArrayList();

		#region - TRAY -
		/// <summary>
		/// Asks the server for the product's version: 0 when it is newer than the installed one,
		/// the minutes to wait when the server asks for a delay, else negative.
		/// </summary>
		public int IsOccurUpdate()
		{
			string major, minor;
			int delay;
			int ret = AskVersion(out major, out minor, out delay);
			if (ret == 0)
				return delay;
			if (ret == 1 && IsNewer(major, minor, GetSetting("Version")))
				return 0;
			return -1;
		}
		#endregion

		#region - WORKER CALLS -
		/// <summary>
		/// Checks the server and reads the manifest into the update list.
		/// </summary>
		public void Research()
		{
			BeginWork();
			m_manifest = null;
			m_manifestUri = null;
			m_updateList = new ArrayList();

			string major, minor, url;
			int delay;
			if (IsResearchEnded(AskVersion(out major, out minor, out delay)))
				return;
			if (!IsNewer(major, minor, GetSetting("Version")))
			{
				ReportPatch(false);
				Raise(UpdateControlEventArgs.States.Research, UpdateServerResult.NoUpdate);
				return;
			}

			if (IsResearchEnded(AskKeyAndURL(out url, out delay)))
				return;

			Uri manifestUri;
			byte[] data;
			try
			{
				manifestUri = new Uri(url);
				using (WebClient client = new WebClient())
					data = client.DownloadData(manifestUri);
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Manifest download failed: " + e.Message, UpdateServerResult.ErrorCannotDownloadMainFile);
				Raise(UpdateControlEventArgs.States.Error, UpdateServerResult.ErrorCannotDownloadMainFile);
				return;
			}
			XmlDocument manifest;
			try
			{
				manifest = UpdateManifest.Load(new MemoryStream(data));
			}
			catch (XmlException e)
			{
				UpdateLog.WriteLog(true, "Invalid manifest: " + e.Message, UpdateServerResult.Failure_GetManifest_InvalidManifest);
				Raise(UpdateControlEventArgs.States.Error, UpdateServerResult.Failure_GetManifest_InvalidManifest);
				return;
			}
			if (IsStopped())
			{
				Raise(UpdateControlEventArgs.States.Abort);
				return;
			}

			m_manifest = manifest;
			m_manifestUri = manifestUri;
			m_updateList = UpdateManifest.BuildUpdateList(manifest, ReadInstalled(GetSetting("Path")));

			XmlElement updater = UpdateManifest.Updater(manifest);
			if (updater != null && updater.GetAttribute("version") != GetSetting("UpdaterVersion"))
			{
				Raise(DueProducts(false).Count > 0 ? UpdateControlEventArgs.States.DoSelfUpdate : UpdateControlEventArgs.States.OnlySelfUpdate);
				return;
			}
			ReportPatch(true);
			Raise(UpdateControlEventArgs.States.Research, UpdateServerResult.None);
		}

		/// <summary>
		/// Raises what ends Research after a request, if anything does: an abort, a delay or a
		/// failure.
		/// </summary>
		private bool IsResearchEnded(int ret)
		{
			if (IsStopped())
				Raise(UpdateControlEventArgs.States.Abort);
			else if (ret == 0)
				Raise(UpdateControlEventArgs.States.Research, UpdateServerResult.DelayUpdate);
			else if (ret != 1)
				Raise(UpdateControlEventArgs.States.Error, ResultOfRequest(ret));
			else
				return false;
			return true;
		}

		/// <summary>
		/// Downloads, applies and finalizes the products of the update list that are not excepted.
		/// </summary>
		public void RunUpdate()
		{
			BeginWork();
			string path = GetSetting("Path");
			string oldVersion = GetSetting("Version");
			string newVersion = m_manifest == null ? null : m_manifest.DocumentElement.GetAttribute("version");
			string work, download;
			List<UpdateItem> products = DueProducts(true);
			try
			{
				work = WorkFolder(path);
				download = Path.Combine(work, DOWNLOAD_FOLDER);
				Directory.CreateDirectory(download);
				SavePending(work);
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Cannot save the pending update: " + e.Message, UpdateServerResult.Failure_General);
				Raise(UpdateControlEventArgs.States.Error, UpdateServerResult.Failure_General);
				return;
			}
			SetSetting(REG_ENDSTATE, "Proc");

			Raise(UpdateControlEventArgs.States.Message, UpdateServerResult.None, DoUpdateStep.Download);
			bool done = EachFile(products, file => Download(new Uri(m_manifestUri, file), Path.Combine(download, file)), (file, e) =>
			{
				UpdateLog.WriteLog(true, "Download failed: " + file + ": " + e.Message, UpdateServerResult.ErrorCannotDownloadFile);
				return IsConnectionLost(e) ? UpdateServerResult.Failure_ConnectionLose : UpdateServerResult.ErrorCannotDownloadFile;
			});
			if (done || !m_abort)	// not after the user's abort
				Report(Ask(comm => comm.ReportDownloadStatus(GetSetting("UniqueID"), oldVersion, newVersion, done, TIMEOUT)), "download");
			if (!done)
				return;

			Raise(UpdateControlEventArgs.States.Message, UpdateServerResult.None, DoUpdateStep.Apply);
			done = EachFile(products, file => Apply(path, work, file), (file, e) =>
			{
				UpdateLog.WriteLog(true, "Apply failed: " + file + ": " + e.Message, UpdateServerResult.ErrorApplyCopy);
				try
				{
					RestoreBackups(path, work);
				}
				catch (Exception restore)
				{
					UpdateLog.WriteLog(true, "Restore failed: " + restore.Message, UpdateServerResult.ErrorApplyCopy);
				}
				return UpdateServerResult.ErrorApplyCopy;
			});
			if (!done)
				return;

			if (IsStopped())
			{
				RaiseStopped();
				return;
			}
			Raise(UpdateControlEventArgs.States.Message, UpdateServerResult.None, DoUpdateStep.Finalize);
			try
			{
				SetSetting("Version", newVersion);
				SaveInstalled(path);
				Report(Ask(comm => comm.ReportUpdateStatus(GetSetting("UniqueID"), oldVersion, newVersion, true, TIMEOUT)), "update");
				Directory.Delete(work, true);
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Finalize failed: " + e.Message, UpdateServerResult.Failure_General);
				Raise(UpdateControlEventArgs.States.Error, UpdateServerResult.Failure_General);
				return;
			}
			SetSetting(REG_ENDSTATE, "End");
			Raise(UpdateControlEventArgs.States.Progress, UpdateServerResult.None, 1.0);
			Raise(UpdateControlEventArgs.States.RolledBack);
		}

		/// <summary>
		/// Runs the step on each product's file, with a Progress after each. False when Abort
		/// stopped it (Completed is raised) or a step failed (Error is raised with the result that
		/// failed gives).
		/// </summary>
		private bool EachFile(List<UpdateItem> products, Action<string> step, Func<string, Exception, UpdateServerResult> failed)
		{
			for (int i = 0; i < products.Count; i++)
			{
				if (IsStopped())
				{
					RaiseStopped();
					return false;
				}
				string file = products[i].Element.GetAttribute("file");
				try
				{
					step(file);
				}
				catch (Exception e)
				{
					Raise(UpdateControlEventArgs.States.Error, failed(file, e));
					return false;
				}
				Raise(UpdateControlEventArgs.States.Progress, UpdateServerResult.None, (double)(i + 1) / products.Count);
			}
			return true;
		}

		/// <summary>
		/// Puts the backed-up files back, deletes the added ones and drops the pending update.
		/// </summary>
		public void DoRollback()
		{
			BeginWork();
			DropPending();
			Raise(UpdateControlEventArgs.States.RolledBack);
		}
		#endregion

		#region - CONTROL -
		/// <summary>Pauses the worker at its next step.</summary>
		public void HoldUpdate()
		{
			m_running.Reset();
		}

		/// <summary>Releases a held worker.</summary>
		public void ContinueUpdate()
		{
			m_running.Set();
		}

		/// <summary>Stops the worker at its next step, releasing a hold.</summary>
		public void Abort()
		{
			m_abort = true;
			SetSetting(REG_ENDSTATE, "Cancel");
			m_running.Set();
		}

		/// <summary>
		/// Loads an interrupted update, for RunUpdate to resume.
		/// </summary>
		public UpdateServerResult IsResumeDoUpdate()
		{
			try
			{
				string path = GetSetting("Path");
				if (string.IsNullOrEmpty(path))
					return UpdateServerResult.Manifest_Not_Found;
				string pending = Path.Combine(WorkFolder(path), PENDING_FILE);
				if (!File.Exists(pending))
					return UpdateServerResult.Manifest_Not_Found;

				XmlDocument manifest = UpdateManifest.Load(pending);
				Uri manifestUri;
				if (!Uri.TryCreate(manifest.DocumentElement.GetAttribute("url"), UriKind.Absolute, out manifestUri))
					return UpdateServerResult.Failure_GetManifest_InvalidManifest;
				m_updateList = UpdateManifest.BuildUpdateList(manifest, ReadInstalled(path));
				m_manifest = manifest;
				m_manifestUri = manifestUri;
				return UpdateServerResult.Success_Complete;
			}
			catch (XmlException)
			{
				return UpdateServerResult.Failure_GetManifest_InvalidManifest;
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Cannot read the pending update: " + e.Message, UpdateServerResult.Failure_General);
				return UpdateServerResult.Failure_General;
			}
		}

		/// <summary>
		/// Restores the backups and drops the pending update.
		/// </summary>
		public void Clear()
		{
			DropPending();
			m_manifest = null;
			m_manifestUri = null;
			m_updateList = new ArrayList();
		}

		/// <summary>
		/// Whether RunUpdate can start: Path must exist and an update must have been found.
		/// </summary>
		public UpdateServerResult IsPrepareDoUpdate()
		{
			string path = GetSetting("Path");
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				return UpdateServerResult.ErrorProductLocalPath;
			if (m_manifestUri == null)
				return UpdateServerResult.ErrorProductRemotePath;
			return UpdateServerResult.None;
		}

		/// <summary>
		/// Puts the manifest's updater file in place of the running one and, unless
		/// onlySelfUpdate, starts it.
		/// </summary>
		public void SelfUpdate(bool onlySelfUpdate)
		{
			try
			{
				XmlElement updater = UpdateManifest.Updater(m_manifest);
				string file = updater.GetAttribute("file");
				string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
				string fetched = target + ".new";
				string aside = target + ".old";

				Download(new Uri(m_manifestUri, file), fetched);
				if (File.Exists(aside))
					File.Delete(aside);
				if (File.Exists(target))
					File.Move(target, aside);	// a running file can be renamed, not replaced
				File.Move(fetched, target);
				SetSetting("UpdaterVersion", updater.GetAttribute("version"));

				if (!onlySelfUpdate)
					Process.Start(target);
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Self update failed: " + e.Message, UpdateServerResult.ErrorSelfFileUpdate);
			}
		}

		/// <summary>The category UpdateItems of the update found.</summary>
		public ArrayList GetUpdateList()
		{
			return m_updateList;
		}

		/// <summary>The InstallItems of the installed list, or null when there is none.</summary>
		public ArrayList GetInstallList()
		{
			XmlDocument installed = ReadInstalled(GetSetting("Path"));
			if (installed == null)
				return null;
			ArrayList list = new ArrayList();
			foreach (XmlElement category in installed.DocumentElement.SelectNodes("Category"))
				list.Add(new InstallItem(category));
			return list;
		}

		public bool IsAdmin()
		{
			try
			{
				return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region - WIRE -
		/// <summary>
		/// Opens a connection to the server in the settings, makes one request on it and closes
		/// it. Returns the request's result, or CONNECT_FAILED.
		/// </summary>
		private int Ask(Func<PacketComm, int> request)
		{
			PacketComm comm = new PacketComm();
			try
			{
				if (!comm.OpenServer(GetSetting("Server"), Convert.ToInt32(GetSetting("Port"))))
					return CONNECT_FAILED;
				return request(comm);
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Request failed: " + e.Message, UpdateServerResult.ErrorConnectNetwork);
				return CONNECT_FAILED;
			}
			finally
			{
				comm.Close();
			}
		}

		private int AskVersion(out string major, out string minor, out int delay)
		{
			string uniqueID = GetSetting("UniqueID"), product = GetSetting("Product"), serial = GetSetting("Serial");
			string replyMajor = "", replyMinor = "";
			int replyDelay = 0;
			int ret = Ask(comm => comm.GetProductVersion(uniqueID, product, serial, false, out replyMajor, out replyMinor, out replyDelay, TIMEOUT));
			major = replyMajor;
			minor = replyMinor;
			delay = replyDelay;
			return ret;
		}

		private int AskKeyAndURL(out string url, out int delay)
		{
			string uniqueID = GetSetting("UniqueID"), product = GetSetting("Product"), serial = GetSetting("Serial");
			string replyUrl = "", key;
			int replyDelay = 0;
			// The key is not used by this engine.
			int ret = Ask(comm => comm.GetDownloadKeyAndURL(uniqueID, product, serial, false, out replyUrl, out key, out replyDelay, TIMEOUT));
			url = replyUrl;
			delay = replyDelay;
			return ret;
		}

		private void ReportPatch(bool needPatch)
		{
			Report(Ask(comm => comm.ReportPatchStatus(GetSetting("UniqueID"), GetSetting("Version"), needPatch, TIMEOUT)), "patch");
		}

		/// <summary>A failed report is logged and otherwise ignored.</summary>
		private static void Report(int ret, string what)
		{
			if (ret != 1)
				UpdateLog.WriteLog(true, "The " + what + " report failed: " + ret, UpdateServerResult.ErrorServerReceive);
		}

		private static UpdateServerResult ResultOfRequest(int ret)
		{
			if (ret == CONNECT_FAILED)
				return UpdateServerResult.ErrorConnectNetwork;
			if (ret == -1)
				return UpdateServerResult.ErrorServerReceive;	// no reply, or one that cannot be read
			return UpdateServerResult.ErrorServerProcess;		// the server's error code, negated
		}

		private static bool IsNewer(string major, string minor, string installed)
		{
			int serverMajor, serverMinor;
			if (!int.TryParse(major, out serverMajor) || !int.TryParse(minor, out serverMinor))
				return false;
			Version current;
			if (!Version.TryParse(installed ?? "", out current))
				return true;	// nothing installed yet
			return new Version(serverMajor, serverMinor) > current;
		}
		#endregion

		#region - FILES -
		private static void Download(Uri source, string destination)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(destination));
			using (WebClient client = new WebClient())
				client.DownloadFile(source, destination);
		}

		private static bool IsConnectionLost(Exception e)
		{
			WebException webException = e as WebException;
			if (webException == null)
				return false;
			switch (webException.Status)
			{
				case WebExceptionStatus.ConnectFailure:
				case WebExceptionStatus.NameResolutionFailure:
				case WebExceptionStatus.ConnectionClosed:
				case WebExceptionStatus.ReceiveFailure:
				case WebExceptionStatus.SendFailure:
				case WebExceptionStatus.Timeout:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Backs up the file in Path once (or notes that it is new), then copies the downloaded one
		/// over it.
		/// </summary>
		private static void Apply(string path, string work, string file)
		{
			string target = Path.Combine(path, file);
			string backup = Path.Combine(work, BACKUP_FOLDER, file);
			string added = Path.Combine(work, ADDED_FILE);
			if (!File.Exists(backup) && !ReadAdded(work).Contains(file))
			{
				if (File.Exists(target))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(backup));
					File.Copy(target, backup);
				}
				else
					File.AppendAllText(added, file + Environment.NewLine);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(Path.Combine(work, DOWNLOAD_FOLDER, file), target, true);
		}

		private static void RestoreBackups(string path, string work)
		{
			string backupFolder = Path.Combine(work, BACKUP_FOLDER);
			if (Directory.Exists(backupFolder))
			{
				foreach (string backup in Directory.GetFiles(backupFolder, "*", SearchOption.AllDirectories))
					File.Copy(backup, Path.Combine(path, backup.Substring(backupFolder.Length + 1)), true);
			}
			foreach (string file in ReadAdded(work))
				File.Delete(Path.Combine(path, file));
		}

		private static List<string> ReadAdded(string work)
		{
			string added = Path.Combine(work, ADDED_FILE);
			List<string> files = new List<string>();
			if (File.Exists(added))
				files.AddRange(File.ReadAllLines(added));
			files.RemoveAll(string.IsNullOrEmpty);
			return files;
		}

		/// <summary>
		/// Restores the backups, deletes the work folder and sets EndState Cancel.
		/// </summary>
		private void DropPending()
		{
			string path = GetSetting("Path");
			try
			{
				string work = string.IsNullOrEmpty(path) ? null : WorkFolder(path);
				if (work != null && Directory.Exists(work))
				{
					RestoreBackups(path, work);
					Directory.Delete(work, true);
				}
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Rollback failed: " + e.Message, UpdateServerResult.Failure_General);
			}
			SetSetting(REG_ENDSTATE, "Cancel");
		}

		/// <summary>
		/// Keeps the update found, with the URL it came from and the user's exceptions, in the work
		/// folder, where IsResumeDoUpdate finds it.
		/// </summary>
		private void SavePending(string work)
		{
			foreach (UpdateItem product in DueProducts(false))
			{
				if (product.Except)
					product.Element.SetAttribute("except", "true");
				else
					product.Element.RemoveAttribute("except");
			}
			m_manifest.DocumentElement.SetAttribute("url", m_manifestUri.AbsoluteUri);
			m_manifest.Save(Path.Combine(work, PENDING_FILE));
		}

		/// <summary>
		/// Keeps the applied manifest in Path as the installed list. An excepted product keeps its
		/// installed version, or is left out when it was not installed.
		/// </summary>
		private void SaveInstalled(string path)
		{
			XmlDocument previous = ReadInstalled(path);
			XmlDocument installed = (XmlDocument)m_manifest.Clone();
			installed.DocumentElement.RemoveAttribute("url");
			foreach (XmlElement product in new List<XmlNode>(UpdateManifest.Products(installed).Cast<XmlNode>()))
			{
				if (product.GetAttribute("except") != "true")
					continue;
				product.RemoveAttribute("except");
				string oldVersion = UpdateManifest.InstalledVersion(previous, product.GetAttribute("name"));
				if (oldVersion == null)
					product.ParentNode.RemoveChild(product);
				else
					product.SetAttribute("version", oldVersion);
			}
			installed.Save(Path.Combine(path, INSTALLED_FILE));
		}

		private static XmlDocument ReadInstalled(string path)
		{
			try
			{
				string file = Path.Combine(path, INSTALLED_FILE);
				return File.Exists(file) ? UpdateManifest.Load(file) : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static string WorkFolder(string path)
		{
			return Path.Combine(path, WORK_FOLDER);
		}

		/// <summary>The product UpdateItems of the update list, all or only those not excepted.</summary>
		private List<UpdateItem> DueProducts(bool notExcepted)
		{
			List<UpdateItem> products = new List<UpdateItem>();
			foreach (UpdateItem category in m_updateList)
			{
				foreach (UpdateItem product in category.GetProductList())
				{
					if (!notExcepted || !product.Except)
						products.Add(product);
				}
			}
			return products;
		}
		#endregion

		#region - SETTINGS -
		private static RegistryKey OpenSettings(bool writable)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_PATH, writable);
			if (key == null)
				key = Registry.LocalMachine.OpenSubKey(REG_PATH_6432NODE, writable);
			return key;
		}

		private static string GetSetting(string name)
		{
			using (RegistryKey key = OpenSettings(false))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? null : value.ToString();
			}
		}

		private static void SetSetting(string name, string value)
		{
			try
			{
				using (RegistryKey key = OpenSettings(true))
				{
					if (key != null)
						key.SetValue(name, value);
				}
			}
			catch (Exception e)
			{
				UpdateLog.WriteLog(true, "Cannot write " + name + ": " + e.Message, UpdateServerResult.Failure_General);
			}
		}
		#endregion

		#region - NOTIFY -
		private void BeginWork()
		{
			m_abort = false;
			m_running.Set();
		}

		/// <summary>Waits while held; true when Abort was called.</summary>
		private bool IsStopped()
		{
			m_running.WaitOne();
			return m_abort;
		}

		private void RaiseStopped()
		{
			Raise(UpdateControlEventArgs.States.Completed, UpdateServerResult.ErrorUserAbort, null, true);
		}

		private void Raise(UpdateControlEventArgs.States state, UpdateServerResult result = UpdateServerResult.None, object value = null, bool userEvent = false)
		{
			UpdateLog.WriteLog(true, "Notify " + state + " " + value, result);
			EventHandler<UpdateControlEventArgs> handler = EngineNotify;
			if (handler != null)
				handler(this, new UpdateControlEventArgs(state, result, value, userEvent));
		}
		#endregion
	}
}
