namespace VelroRio.Updater
{
	/// <summary>
	/// Why App stopped at startup, if it did.
	/// </summary>
	public enum CheckStartup
	{
		None,
		RunOldUpdate,
		Duplicate,
		Abort_NoMutex,
	}
}
