/*
 * Builds a disposable test setup of a temporary folder tree, a data file, a running local update
 * server and a registry key of settings that point at them. The constructor creates the folders
 * and the data file, starts the server, and only then writes the settings, because the port
 * setting is read from the started server. MakeUpdate fills in a remote manifest with its files
 * and an installed list with older files for tests to compare. Dispose stops the server, removes
 * the settings key and any parent keys left empty, and deletes the folder tree. Test
 * parallelization is turned off for the assembly because every instance writes the same registry
 * key.
 */
using System;
using System.IO;
using Microsoft.Win32;
using VelroRio.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelroRio.Tests
{
	/// <summary>
	/// What the engine meets on a machine: the stand-in server on loopback, the settings in the
	/// registry, an install folder, and a remote folder with a manifest and its files. All of it is
	/// removed again on Dispose.
	/// </summary>
	public sealed class UpdateWorld : IDisposable
	{
		public const string RegPath = @"SOFTWARE\TALRETEC\Shared\VelroRio";

		/// <summary>
		/// Each instance gets a unique folder name, so leftovers from one run cannot collide with
		/// the next.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "velrorio-test-" + Guid.NewGuid().ToString("N"));
		public readonly UpdateServer Server;

		public UpdateWorld()
		{
			Directory.CreateDirectory(Remote);
			Directory.CreateDirectory(Install);
			SetData("Writer 9 2 " + ManifestUri + " KEY0001 0");
			// The server is built on port 0, and the port it actually ends up on is read back from
			// Server.Port for the settings below.
			Server = new UpdateServer(0, DataFile);
			Server.Start();

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegPath))
			{
				key.SetValue("Server", "127.0.0.1");
				key.SetValue("Port", Server.Port, RegistryValueKind.DWord);
				key.SetValue("Product", "Writer");
				key.SetValue("Serial", "SERIAL-1");
				key.SetValue("UniqueID", "UID-1");
				key.SetValue("Version", "9.1");
				key.SetValue("UpdaterVersion", "2.0");
				key.SetValue("Path", Install);
			}
		}

		public string Remote { get { return Path.Combine(Root, "remote"); } }
		public string Install { get { return Path.Combine(Root, "install"); } }
		public string DataFile { get { return Path.Combine(Root, "updates.txt"); } }
		public string ManifestUri { get { return new Uri(Path.Combine(Remote, "manifest.xml")).AbsoluteUri; } }

		/// <summary>
		/// The whole file is overwritten with a header line followed by the given text. That text
		/// may itself hold several product lines separated by newlines.
		/// </summary>
		public void SetData(string line)
		{
			File.WriteAllText(DataFile, "# product major minor url key delay\n" + line + "\n");
		}

		public static void SetSetting(string name, object value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegPath))
				key.SetValue(name, value);
		}

		/// <summary>
		/// The value is cast to string, so this suits only the settings stored as text, not the
		/// DWord port.
		/// </summary>
		public static string GetSetting(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegPath))
				return (string)key.GetValue(name);
		}

		/// <summary>
		/// Installed: Writer 9.1, Sheet 9.1, Draw 9.0. Offered: Writer and Sheet 9.2, Paint 9.2
		/// (new), Draw 9.0 (unchanged), and the updater at the given version.
		/// </summary>
		public void MakeUpdate(string updaterVersion)
		{
			File.WriteAllText(Path.Combine(Remote, "manifest.xml"),
				"<Update version=\"9.2\">\n" +
				"  <Category name=\"Office\" info=\"http://localhost/office.html\">\n" +
				"    <Product name=\"Writer\" version=\"9.2\" file=\"Writer.exe\" info=\"http://localhost/writer.html\" show=\"true\"/>\n" +
				"    <Product name=\"Sheet\" version=\"9.2\" file=\"Sheet.exe\"/>\n" +
				"    <Product name=\"Draw\" version=\"9.0\" file=\"Draw.exe\"/>\n" +
				"  </Category>\n" +
				"  <Category name=\"Tools\">\n" +
				"    <Product name=\"Paint\" version=\"9.2\" file=\"Paint.exe\"/>\n" +
				"  </Category>\n" +
				"  <Updater version=\"" + updaterVersion + "\" file=\"VelroRio90.exe\"/>\n" +
				"</Update>\n");
			// Only the changed and new products get remote files. Draw is unchanged, so it is not
			// written.
			foreach (string name in new[] { "Writer", "Sheet", "Paint" })
				File.WriteAllText(Path.Combine(Remote, name + ".exe"), "new " + name);
			File.WriteAllText(Path.Combine(Remote, "VelroRio90.exe"), "new updater");

			// The installed list has no Paint and no updater entry, so those two exist only in the
			// remote manifest.
			File.WriteAllText(Path.Combine(Install, "InstalledList.xml"),
				"<Update version=\"9.1\">\n" +
				"  <Category name=\"Office\">\n" +
				"    <Product name=\"Writer\" version=\"9.1\" file=\"Writer.exe\"/>\n" +
				"    <Product name=\"Sheet\" version=\"9.1\" file=\"Sheet.exe\"/>\n" +
				"    <Product name=\"Draw\" version=\"9.0\" file=\"Draw.exe\"/>\n" +
				"  </Category>\n" +
				"</Update>\n");
			foreach (string name in new[] { "Writer", "Sheet", "Draw" })
				File.WriteAllText(Path.Combine(Install, name + ".exe"), "old " + name);
		}

		public string Installed(string file)
		{
			string path = Path.Combine(Install, file);
			// A missing file gives null rather than an exception, so tests can assert that a file
			// was never installed.
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		/// <summary>A loopback port that nothing listens on.</summary>
		public static int FreePort()
		{
			// Binding to port 0 makes the system choose a free port, and stopping the listener
			// frees that port again.
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			// The server is stopped first, so it is no longer using the data file when the folder
			// is deleted.
			Server.Stop();
			Registry.LocalMachine.DeleteSubKeyTree(RegPath, false);
			// Parents are checked deepest first. Each one is removed only if it has no subkeys and
			// no values, so settings belonging to anything else stay in place.
			foreach (string parent in new[] { @"SOFTWARE\TALRETEC\Shared", @"SOFTWARE\TALRETEC" })
			{
				bool empty;
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(parent))
					empty = key != null && key.SubKeyCount == 0 && key.ValueCount == 0;
				if (empty)
					Registry.LocalMachine.DeleteSubKey(parent);
			}
			Directory.Delete(Root, true);
		}
	}
}
