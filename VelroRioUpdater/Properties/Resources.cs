/*
 * Gives the updater's window, button, page, question and error texts, each looked up by its key in
 * the culture held in Culture. Nothing is cached here, so every read goes to the ResourceManager
 * again. Changing Culture therefore affects later reads only, not text already placed on screen.
 * Each getter's key is a string literal equal to the property's name, so renaming one does not
 * rename the other. A culture without its own satellite falls back to the neutral Resources.resx.
 */
using System.Globalization;
using System.Resources;

namespace VelroRio.Updater.Properties
{
	/// <summary>
	/// The updater's strings (Resources.resx, with satellites such as Resources.ko.resx) in the
	/// culture that App sets in Culture.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The base name must match the embedded resource's name. If no resource set can be found
		/// for it, every getter throws MissingManifestResourceException instead of returning text.
		/// </summary>
		private static readonly ResourceManager s_resourceManager = new ResourceManager("VelroRio.Updater.Properties.Resources", typeof(Resources).Assembly);

		/// <summary>
		/// Null means the thread's CurrentUICulture. Set it before the first text is shown so that
		/// the whole window uses one language.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		/// <summary>
		/// TalretecMsgBox uses this as the caption of every message box, as well as being the
		/// window's title.
		/// </summary>
		internal static string Str_WindowTitle { get { return GetString("Str_WindowTitle"); } }
		/// <summary>
		/// Five button captions, named like the five buttons of PageButtonPosition.
		/// </summary>
		internal static string Str_Button_Ok { get { return GetString("Str_Button_Ok"); } }
		internal static string Str_Button_Retry { get { return GetString("Str_Button_Retry"); } }
		internal static string Str_Button_Close { get { return GetString("Str_Button_Close"); } }
		internal static string Str_Button_Cancel { get { return GetString("Str_Button_Cancel"); } }
		internal static string Str_Button_Stop { get { return GetString("Str_Button_Stop"); } }
		/// <summary>
		/// Prompts shown when the application is exiting or the update is cancelled.
		/// </summary>
		internal static string Str_AppExit { get { return GetString("Str_AppExit"); } }
		internal static string Str_UpdateCancel { get { return GetString("Str_UpdateCancel"); } }
		/// <summary>
		/// The texts that the wizard pages show for each state, from the check through download,
		/// apply and finalize to the end, error, delay and rollback outcomes.
		/// </summary>
		internal static string Str_PageMessage_Check { get { return GetString("Str_PageMessage_Check"); } }
		internal static string Str_PageMessage_SelectProduct { get { return GetString("Str_PageMessage_SelectProduct"); } }
		internal static string Str_PageMessage_Update { get { return GetString("Str_PageMessage_Update"); } }
		internal static string Str_PageMessage_Downloading { get { return GetString("Str_PageMessage_Downloading"); } }
		internal static string Str_PageMessage_Applying { get { return GetString("Str_PageMessage_Applying"); } }
		internal static string Str_PageMessage_Finalize { get { return GetString("Str_PageMessage_Finalize"); } }
		internal static string Str_PageMessage_Complete { get { return GetString("Str_PageMessage_Complete"); } }
		internal static string Str_PageMessage_Error { get { return GetString("Str_PageMessage_Error"); } }
		internal static string Str_PageMessage_Download { get { return GetString("Str_PageMessage_Download"); } }
		internal static string Str_PageMessage_NoUpdate { get { return GetString("Str_PageMessage_NoUpdate"); } }
		internal static string Str_PageMessage_Delay { get { return GetString("Str_PageMessage_Delay"); } }
		internal static string Str_PageMessage_Rollback { get { return GetString("Str_PageMessage_Rollback"); } }
		internal static string Str_PageMessage_SelfUpdateCancel { get { return GetString("Str_PageMessage_SelfUpdateCancel"); } }
		internal static string Str_PageMessage_ProductAuthCancel { get { return GetString("Str_PageMessage_ProductAuthCancel"); } }
		/// <summary>
		/// Question texts. TalretecMsgBox can show them as Yes/No boxes with
		/// DialogBoxType.DlgYesNo.
		/// </summary>
		internal static string Str_Question_UpdateCancel { get { return GetString("Str_Question_UpdateCancel"); } }
		internal static string Str_Question_ContinueUpdate { get { return GetString("Str_Question_ContinueUpdate"); } }
		internal static string Str_Question_AdminUpdate { get { return GetString("Str_Question_AdminUpdate"); } }
		internal static string Str_Question_ZeroSelect { get { return GetString("Str_Question_ZeroSelect"); } }
		/// <summary>
		/// Informational results, kept apart from the error texts that follow.
		/// </summary>
		internal static string ResStr_Message_NoUpdate { get { return GetString("ResStr_Message_NoUpdate"); } }
		internal static string ResStr_Message_Delay { get { return GetString("ResStr_Message_Delay"); } }
		internal static string ResStr_Message_NoExitUpdateTarget { get { return GetString("ResStr_Message_NoExitUpdateTarget"); } }
		/// <summary>
		/// One error text for each failure kind, from network and server problems through paths,
		/// configuration, download, extraction and apply errors to disk space.
		/// </summary>
		internal static string ResStr_Error_DisconnectNetwork { get { return GetString("ResStr_Error_DisconnectNetwork"); } }
		internal static string ResStr_Error_UnknownUpdateServer { get { return GetString("ResStr_Error_UnknownUpdateServer"); } }
		internal static string ResStr_Error_InvalidDownloadPath { get { return GetString("ResStr_Error_InvalidDownloadPath"); } }
		internal static string ResStr_Error_InvalidLocalPath { get { return GetString("ResStr_Error_InvalidLocalPath"); } }
		internal static string ResStr_Error_InvalidINIConfig { get { return GetString("ResStr_Error_InvalidINIConfig"); } }
		internal static string ResStr_Error_CannotDownloadFile { get { return GetString("ResStr_Error_CannotDownloadFile"); } }
		internal static string ResStr_Error_CannotDownloadMainFile { get { return GetString("ResStr_Error_CannotDownloadMainFile"); } }
		internal static string ResStr_Error_CannotCreateEngine { get { return GetString("ResStr_Error_CannotCreateEngine"); } }
		internal static string ResStr_Error_NoCabinetFile { get { return GetString("ResStr_Error_NoCabinetFile"); } }
		internal static string ResStr_Error_NoExistExternExecuteFile { get { return GetString("ResStr_Error_NoExistExternExecuteFile"); } }
		internal static string ResStr_Error_TimeOverTerminateExternExecuteFile { get { return GetString("ResStr_Error_TimeOverTerminateExternExecuteFile"); } }
		internal static string ResStr_Error_ApplyDelta { get { return GetString("ResStr_Error_ApplyDelta"); } }
		internal static string ResStr_Error_ApplyCabinet { get { return GetString("ResStr_Error_ApplyCabinet"); } }
		internal static string ResStr_Error_ExtractCabinet { get { return GetString("ResStr_Error_ExtractCabinet"); } }
		internal static string ResStr_Error_ApplyCopy { get { return GetString("ResStr_Error_ApplyCopy"); } }
		internal static string ResStr_Error_NotEnoughDiskspace { get { return GetString("ResStr_Error_NotEnoughDiskspace"); } }
		internal static string ResStr_Error_Excute_IExplore { get { return GetString("ResStr_Error_Excute_IExplore"); } }
		internal static string ResStr_Error_Fail_Ftp_Init { get { return GetString("ResStr_Error_Fail_Ftp_Init"); } }

		/// <summary>
		/// Shared by every getter. Looking up by name at each call means any key missing from the
		/// .resx shows up as null only when its property is read.
		/// </summary>
		private static string GetString(string name)
		{
			return s_resourceManager.GetString(name, Culture);
		}
	}
}
