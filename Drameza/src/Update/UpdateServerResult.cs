namespace VelroRio.Control
{
	/// <summary>
	/// Outcome of an engine call or notification.
	/// </summary>
	public enum UpdateServerResult
	{
		None,
		NoUpdate,
		DelayUpdate,
		NotCompleteFile,
		Success_Complete,
		Manifest_Not_Found,
		Failure_General,
		Failure_ConnectionLose,
		Failure_GetManifest_InvalidEncoding,
		Failure_GetManifest_InvalidManifest,
		ErrorConnectNetwork,
		ErrorServerReceive,
		ErrorServerProcess,
		ErrorServerPacket,
		ErrorServerNotSupport,
		ErrorProductRemotePath,
		ErrorProductLocalPath,
		ErrorSelfFileUpdate,
		ErrorCannotDownloadFile,
		ErrorCannotDownloadMainFile,
		ErrorNotExitUpdateTarget,
		ErrorInstanceCreate,
		ErrorNoCabinetFile,
		ErrorNoExternExecuteFile,
		ErrorExternExecuteFileTimeOver,
		ErrorUserAbort,
		ErrorApplyDelta_CreateDeltaApplier,
		ErrorApplyCabinet_CreateCabinetApplier,
		ErrorExtractCabinet,
		ErrorApplyCopy,
		ErrorNotEnoughDiskspace,
		ErrorRunIExplorer,
		ErrorCannotConnectFTPServer,
		ErrorFTPInitialize,
	}

	/// <summary>
	/// Step of RunUpdate, carried as the Value of a Message notification.
	/// </summary>
	public enum DoUpdateStep
	{
		Download,
		Apply,
		Finalize,
	}
}
