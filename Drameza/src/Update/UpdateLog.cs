using System;
using System.IO;

namespace VelroRio.Control
{
	/// <summary>
	/// The engine's and the updater's log: one line per entry in VelroRio.log in the temp folder.
	/// </summary>
	public static class UpdateLog
	{
		private static readonly object s_lock = new object();
		private static readonly string s_logFile = Path.Combine(Path.GetTempPath(), "VelroRio.log");

		/// <param name="append">true adds the line to the log, false starts the log anew with it</param>
		public static void WriteLog(bool append, string message, UpdateServerResult result)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, result, message, Environment.NewLine);
			lock (s_lock)
			{
				try
				{
					if (append)
						File.AppendAllText(s_logFile, line);
					else
						File.WriteAllText(s_logFile, line);
				}
				catch (Exception)
				{
					// A log that cannot be written never stops an update.
				}
			}
		}
	}
}
