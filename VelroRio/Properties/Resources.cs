/*
 * Gives the tray notifier its menu and balloon texts and its icon. Each string getter asks the
 * ResourceManager at the moment it is read, in Culture, so the text follows whatever Culture holds
 * at that time. A null Culture means the thread's CurrentUICulture.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace VelroRio.Properties
{
	/// <summary>
	/// The notifier's strings (Resources.resx, with satellites such as Resources.ko.resx) in the
	/// culture that App sets in Culture, and its tray icon.
	/// </summary>
	internal static class Resources
	{
		private static readonly ResourceManager s_resourceManager = new ResourceManager("VelroRio.Properties.Resources", typeof(Resources).Assembly);

		internal static CultureInfo Culture { get; set; }

		internal static string ContextMenu_Update { get { return GetString("ContextMenu_Update"); } }
		internal static string ContextMenu_Exit { get { return GetString("ContextMenu_Exit"); } }
		internal static string BalloonTitle { get { return GetString("BalloonTitle"); } }
		internal static string BalloonMessage_Update { get { return GetString("BalloonMessage_Update"); } }
		internal static string BalloonMessage_Abort { get { return GetString("BalloonMessage_Abort"); } }

		internal static Icon TrayIcon
		{
			get
			{
				// Each read opens the embedded icon again and builds a new Icon, which the caller
				// owns and must dispose.
				using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("VelroRio.Properties.TrayIcon.ico"))
					return new Icon(stream);
			}
		}

		private static string GetString(string name)
		{
			// A key found in no resource file yields null rather than an exception.
			return s_resourceManager.GetString(name, Culture);
		}
	}
}
