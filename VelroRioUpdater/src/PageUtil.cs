/*
 * Turns an engine result code into the text shown to the user and, as a side effect, stores a
 * matching short code string in the ErrCode registry value under the VelroRio key when that key
 * already exists. The check page uses it for engine errors, and the select page uses it when
 * preparing the update fails. GetExitTimeout returns a constant, and the class holds no fields, so
 * each call stands alone.
 */
using Microsoft.Win32;
using System;
using VelroRio.Control;
using UpdaterResource = VelroRio.Updater.Properties.Resources;

namespace VelroRio.Updater
{
	internal class PageUtil
	{
		/// <summary>
		/// The returned text is chosen only by the switch. The registry write happens after the
		/// switch and has no try/catch, so if SetValue throws, the caller gets that exception
		/// instead of the message.
		/// </summary>
		public static string ErrorCodeToMessage( UpdateServerResult result )
		{
			// The key is opened read-only and only to test whether it exists; the value is written
			// through Registry.SetValue with the key's full path, and the key is then closed.
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\VelroRio");
			// Results without a code, such as None, NoUpdate and DelayUpdate, write an empty
			// ErrCode, which overwrites the previous code.
			string ErrorCode = "";
			// Several results share one message but keep separate registry codes. For example,
			// ErrorServerReceive, ErrorServerProcess, ErrorServerPacket and ErrorServerNotSupport
			// all show the unknown-update-server text. ErrorServerPacket, though, stores
			// "Error_Packet" while ErrorServerProcess stores "Error_Process_Packet00".
			string MessageResult = "";
			switch ( result )
			{
				// This case and None use literal strings rather than resource strings. Their text
				// therefore stays the same whatever the resource language.
				case UpdateServerResult.NotCompleteFile:
					MessageResult = "No Completed";
					ErrorCode = "NO_Complete";
					break;

				case UpdateServerResult.None:
					MessageResult = "Not set";
					break;

				case UpdateServerResult.NoUpdate:
					MessageResult = UpdaterResource.ResStr_Message_NoUpdate;
					break;

				case UpdateServerResult.DelayUpdate:
					MessageResult = UpdaterResource.ResStr_Message_Delay;
					break;

				case UpdateServerResult.ErrorConnectNetwork:
					MessageResult = UpdaterResource.ResStr_Error_DisconnectNetwork;
					ErrorCode = "Error_Dissconnect_Network";
					break;

				case UpdateServerResult.ErrorServerReceive:
					MessageResult = UpdaterResource.ResStr_Error_UnknownUpdateServer;
					ErrorCode = "Error_Recevie_Packet";
					break;

				case UpdateServerResult.ErrorServerProcess:
					MessageResult = UpdaterResource.ResStr_Error_UnknownUpdateServer;
					ErrorCode = "Error_Process_Packet00";
					break;

				case UpdateServerResult.ErrorServerPacket:
					MessageResult = UpdaterResource.ResStr_Error_UnknownUpdateServer;
					ErrorCode = "Error_Packet";
					break;

				case UpdateServerResult.ErrorServerNotSupport:
					MessageResult = UpdaterResource.ResStr_Error_UnknownUpdateServer;
					ErrorCode = "Error_Unknown_Update_Server";
					break;

				case UpdateServerResult.ErrorProductRemotePath:
					MessageResult = UpdaterResource.ResStr_Error_InvalidDownloadPath;
					ErrorCode = "Error_Invalid_Download_Path";
					break;

				case UpdateServerResult.ErrorProductLocalPath:
					MessageResult = UpdaterResource.ResStr_Error_InvalidLocalPath;
					ErrorCode = "Error_Invalid_Local_Path";
					break;

				case UpdateServerResult.ErrorSelfFileUpdate:
					MessageResult = UpdaterResource.ResStr_Error_InvalidINIConfig;
					ErrorCode = "Error_Invalid_Xml_Config";
					break;

				case UpdateServerResult.ErrorCannotDownloadFile:
					MessageResult = UpdaterResource.ResStr_Error_CannotDownloadFile;
					ErrorCode = "Error_Cannot_Download_File";
					break;

				case UpdateServerResult.ErrorCannotDownloadMainFile:
					MessageResult = UpdaterResource.ResStr_Error_CannotDownloadMainFile;
					ErrorCode = "Error_Cannot_Download_MainFile";
					break;

				case UpdateServerResult.ErrorNotExitUpdateTarget:
					MessageResult = UpdaterResource.ResStr_Message_NoExitUpdateTarget;
					ErrorCode = "Error_No_Exit_Update_Target";
					break;

				case UpdateServerResult.ErrorInstanceCreate:
					MessageResult = UpdaterResource.ResStr_Error_CannotCreateEngine;
					ErrorCode = "Error_Cannot_Create_Update_Engnie";
					break;

				case UpdateServerResult.ErrorNoCabinetFile:
					MessageResult = UpdaterResource.ResStr_Error_NoCabinetFile;
					ErrorCode = "Error_No_Cabinet_File";
					break;

				case UpdateServerResult.ErrorNoExternExecuteFile:
					MessageResult = UpdaterResource.ResStr_Error_NoExistExternExecuteFile;
					ErrorCode = "Error_No_Exist_Extern_Execute_File";
					break;

				case UpdateServerResult.ErrorExternExecuteFileTimeOver:
					MessageResult = UpdaterResource.ResStr_Error_TimeOverTerminateExternExecuteFile;
					ErrorCode = "Error_TimerOver_Terminate_Extern_Execute_File";
					break;

				// A user abort reuses the same cancel caption that the end page shows as its Abort
				// heading, and it is also recorded as an error code.
				case UpdateServerResult.ErrorUserAbort:
					MessageResult = UpdaterResource.Str_UpdateCancel;
					ErrorCode = "Error_UserAbort";
					break;

				case UpdateServerResult.ErrorApplyDelta_CreateDeltaApplier:
				    MessageResult = UpdaterResource.ResStr_Error_ApplyDelta;
				    ErrorCode = "Error_Cannot_Apply_Delta";
				    break;

				case UpdateServerResult.ErrorApplyCabinet_CreateCabinetApplier:
					MessageResult = UpdaterResource.ResStr_Error_ApplyCabinet;
					ErrorCode = "Error_Cannot_Apply_Cabinet";
					break;

				case UpdateServerResult.ErrorExtractCabinet:
					MessageResult = UpdaterResource.ResStr_Error_ExtractCabinet;
					ErrorCode = "Error_Cannot_Extract_Cabinet";
					break;

				case UpdateServerResult.ErrorApplyCopy:
					MessageResult = UpdaterResource.ResStr_Error_ApplyCopy;
					ErrorCode = "Error_Cannot_Apply_Copy";
					break;

				case UpdateServerResult.ErrorNotEnoughDiskspace:
					MessageResult = UpdaterResource.ResStr_Error_NotEnoughDiskspace;
					ErrorCode = "Error_Not_Enough_Diskspace";
					break;

				case UpdateServerResult.ErrorRunIExplorer:
					MessageResult = UpdaterResource.ResStr_Error_Excute_IExplore;
					ErrorCode = "Error_Excute_IExplore";
					break;

				// Both FTP failures show the same message but are told apart by the registry code.
				case UpdateServerResult.ErrorCannotConnectFTPServer:
					MessageResult = UpdaterResource.ResStr_Error_Fail_Ftp_Init;
					ErrorCode = "Error_Fail_FTP_Host";
					break;

				case UpdateServerResult.ErrorFTPInitialize:
					MessageResult = UpdaterResource.ResStr_Error_Fail_Ftp_Init;
					ErrorCode = "Error_Fail_FTP_Protocol_Initialize";

					break;

				default:
					// Unmapped results fall back to the enum name and leave ErrCode empty.
					MessageResult = result.ToString();
					break;
			}

			// When the key is absent, nothing is written and no key is created; the message is
			// still returned. ToString on a RegistryKey gives its full path, including the root
			// hive name, which is the form Registry.SetValue expects.
			if(regKey != null)
			{
				// Writing under HKEY_LOCAL_MACHINE normally needs administrator rights; without
				// them SetValue throws.
				using (regKey)
					Registry.SetValue(regKey.ToString(), "ErrCode", ErrorCode, RegistryValueKind.String);
			}

			return MessageResult;
		}

		/// <summary>
		/// Updat exit timer time
		/// </summary>
		/// <returns>
		/// The exit timeout value
		/// </returns>
		public static int GetExitTimeout()
		{
			// This is a fixed value that does not read configuration or the registry, so changing
			// the exit timer means editing this constant.
			return 5000;
		}
	}
}
