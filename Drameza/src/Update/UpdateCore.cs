namespace VelroRio.Control
{
	/// <summary>
	/// Holds the one engine that the updater's pages share.
	/// </summary>
	public class UpdateCore
	{
		private static readonly UpdateCore s_instance = new UpdateCore();
		private readonly UpdateMain m_server = new UpdateMain();

		public static UpdateCore GetInstance()
		{
			return s_instance;
		}

		public UpdateMain GetServer()
		{
			return m_server;
		}
	}
}
