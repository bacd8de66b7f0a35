/*
 * Shows the updater's message boxes through WPF's MessageBox, always with the localized window
 * title as the caption. DlgYesNo gives Yes/No buttons with a question icon; any other type gives
 * OK with an information icon. The WPF result is then mapped onto DialogBoxResult.
 */
using System.Windows;
using UpdaterResource = VelroRio.Updater.Properties.Resources;

namespace VelroRio.Updater
{
	public enum DialogBoxType
	{
		DlgOK,
		DlgYesNo,
	}

	public enum DialogBoxResult
	{
		None,
		Yes,
		ButtonNo,
	}

	/// <summary>
	/// The updater's message box, over WPF's MessageBox.
	/// </summary>
	public static class TalretecMsgBox
	{
		public static DialogBoxResult Show(string message)
		{
			return Show(message, DialogBoxType.DlgOK);
		}

		public static DialogBoxResult Show(string message, DialogBoxType type)
		{
			// Any type other than DlgYesNo falls through to the OK layout.
			MessageBoxButton buttons = type == DialogBoxType.DlgYesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
			MessageBoxImage image = type == DialogBoxType.DlgYesNo ? MessageBoxImage.Question : MessageBoxImage.Information;
			MessageBoxResult result = MessageBox.Show(message, UpdaterResource.Str_WindowTitle, buttons, image);
			// Only Yes and No are mapped, so an OK box always returns None.
			if (result == MessageBoxResult.Yes)
				return DialogBoxResult.Yes;
			if (result == MessageBoxResult.No)
				return DialogBoxResult.ButtonNo;
			return DialogBoxResult.None;
		}
	}
}
