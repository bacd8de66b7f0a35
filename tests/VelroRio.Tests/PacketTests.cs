/*
 * Checks that each request, report and reply packet built on one side reads back with the same
 * fields on the other side. The Transfer helper copies the bytes into a fresh packet and parses
 * them in two steps, as a receiver would. The last test runs the client class against a live local
 * server built from a one-line-per-product data file, then against a port with no listener and
 * against a listener that closes without answering.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Drameza.Server.PacketLib;
using Drameza.Update;
using VelroRio.Stubs;
using Xunit;

namespace VelroRio.Tests
{
	public class PacketTests
	{
		/// <summary>Moves a packet's bytes into a new packet, as a receiver reads them.</summary>
		private static Packet00 Transfer(Packet00 sent)
		{
			// The check below requires the packet to hold more than eight bytes, which are read as
			// a leading block ahead of the body.
			int length = sent.GetDataLength();
			Assert.True(length > 8);
			Packet00 received = new Packet00();
			// One byte more than the data is asked for, so the copy below always fits.
			Assert.True(received.SetBufferSize(length + 1));
			Array.Copy(sent.CommBuf, received.CommBuf, length);
			// Only the leading bytes are exposed at first. Parsing them must give the body length:
			// a 40-byte packet reports 32.
			received.SetDataLength(received.LeadingBytesLength());
			Assert.Equal(length - 8, received.AnalLeadingBytes());
			// Once the body length is confirmed, the full length is set so the whole buffer can be
			// parsed.
			received.SetDataLength(length);
			Assert.True(received.AnalCommBuf());
			return received;
		}

		[Fact]
		public void VersionAndKeyRequests_AreReadByTheServerWithTheirNoWaitFlag()
		{
			// Both flag values are tried, so a flag that is always read back as false or always as
			// true fails one of the passes.
			foreach (bool noWait in new[] { false, true })
			{
				Packet00 version = new Packet00();
				Assert.True(version.MakeDataRequestProductVersion("UID-1", "Writer", "SERIAL-1", noWait));
				Packet00 key = new Packet00();
				Assert.True(key.MakeDataRequestKeyAndURL("UID-2", "Sheet", "SERIAL-2", noWait));

				string uniqueID, product, serial;
				bool flag;
				int command, kind;
				Packet00 received = Transfer(version);
				Assert.True(received.GetCommandKind(out command, out kind));
				Assert.Equal('v', (char)kind);
				// The version request is read with the same getter as the key request. Only the
				// kind byte ('v' here, 'r' below) tells the two apart.
				Assert.True(received.GetDataRequestKeyAndURL(out uniqueID, out product, out serial, out flag));
				Assert.Equal(new[] { "UID-1", "Writer", "SERIAL-1" }, new[] { uniqueID, product, serial });
				Assert.Equal(noWait, flag);

				received = Transfer(key);
				Assert.True(received.GetCommandKind(out command, out kind));
				Assert.Equal('r', (char)kind);
				Assert.True(received.GetDataRequestKeyAndURL(out uniqueID, out product, out serial, out flag));
				Assert.Equal(new[] { "UID-2", "Sheet", "SERIAL-2" }, new[] { uniqueID, product, serial });
				Assert.Equal(noWait, flag);
			}
		}

		[Fact]
		public void Reports_AreReadByTheServer()
		{
			string uniqueID, curPatch, newPatch;
			bool flag;

			Packet00 patch = new Packet00();
			Assert.True(patch.MakeDataReportPatchStatus("UID-1", "9.1", true));
			Assert.True(Transfer(patch).GetDataReportPatchStatus(out uniqueID, out curPatch, out flag));
			Assert.Equal(new[] { "UID-1", "9.1" }, new[] { uniqueID, curPatch });
			Assert.True(flag);

			Packet00 download = new Packet00();
			Assert.True(download.MakeDataReportDownloadStatus("UID-1", "9.1", "9.2", false));
			Assert.True(Transfer(download).GetDataReportDownloadStatus(out uniqueID, out curPatch, out newPatch, out flag));
			Assert.Equal(new[] { "UID-1", "9.1", "9.2" }, new[] { uniqueID, curPatch, newPatch });
			Assert.False(flag);

			Packet00 update = new Packet00();
			Assert.True(update.MakeDataReportUpdateStatus("UID-1", "9.1", "9.2", true));
			Assert.True(Transfer(update).GetDataReportUpdateStatus(out uniqueID, out curPatch, out newPatch, out flag));
			Assert.Equal(new[] { "UID-1", "9.1", "9.2" }, new[] { uniqueID, curPatch, newPatch });
			Assert.True(flag);
		}

		[Fact]
		public void Replies_AreReadByTheEngine_ALongUrlIncluded()
		{
			// The URL is over 300 characters long, so the reply has to carry a field longer than
			// any short length limit.
			string url = "http://127.0.0.1/" + new string('u', 300) + "/manifest.xml";
			string first, second;
			int error, delay;

			Packet00 keyAndUrl = new Packet00();
			Assert.True(keyAndUrl.MakeDataUpdateKeyAndURL(url, "KEY0001"));
			Assert.True(Transfer(keyAndUrl).GetDataUpdateKeyAndURL(out first, out second, out error, out delay));
			Assert.Equal(new[] { url, "KEY0001" }, new[] { first, second });
			Assert.Equal(0, error);
			Assert.Equal(0, delay);

			Packet00 versions = new Packet00();
			// A key-and-URL reply carrying "9" and "2" is read with the product-version getter, so
			// both replies share one field layout.
			Assert.True(versions.MakeDataUpdateKeyAndURL("9", "2"));
			Assert.True(Transfer(versions).GetDataProductVersion(out first, out second, out error, out delay));
			Assert.Equal(new[] { "9", "2" }, new[] { first, second });

			Packet00 failure = new Packet00();
			Assert.True(failure.MakeDataUpdateError(404));
			// One error reply is read with two different getters, and both must report the code
			// 404. The force flag must come back false.
			Assert.True(Transfer(failure).GetDataProductVersion(out first, out second, out error, out delay));
			Assert.Equal(404, error);

			bool force;
			Assert.True(Transfer(failure).GetDataUpdateURLKeyFF(out first, out second, out force, out error, out delay));
			Assert.Equal(404, error);
			Assert.False(force);

			Packet00 wait = new Packet00();
			Assert.True(wait.MakeDataUpdateDelay(1440));
			Assert.True(Transfer(wait).GetDataUpdateKeyAndURL(out first, out second, out error, out delay));
			Assert.Equal(0, error);
			Assert.Equal(1440, delay);
			string major, minor;
			int auth;
			// A delay-only reply also reads through the longer getter, with the delay intact and
			// the auth value 0.
			Assert.True(Transfer(wait).GetDataURL_Key_Version_Auth(out first, out second, out major, out minor, out auth, out error, out delay));
			Assert.Equal(1440, delay);
			Assert.Equal(0, auth);

			Packet00 echo = new Packet00();
			Assert.True(echo.MakeDataEcho(0));
			Assert.True(Transfer(echo).GetDataEcho(out error));
			Assert.Equal(0, error);
		}

		[Fact]
		public void PacketComm_TalksToTheStandIn()
		{
			using (UpdateWorld world = new UpdateWorld())
			{
				// The data file gets two product lines: the first has a long URL and a delay of 0,
				// and the second has a delay of 30.
				world.SetData("Writer 9 2 http://127.0.0.1/" + new string('u', 200) + "/manifest.xml KEY0001 0\nSheet 9 1 file:///x KEY0002 30");
				string major, minor, url, key;
				int delay;

				PacketComm comm = new PacketComm();
				Assert.True(comm.OpenServer("127.0.0.1", world.Server.Port));
				// A call that succeeds returns 1 and fills its out values from the matching data
				// line.
				Assert.Equal(1, comm.GetProductVersion("UID-1", "Writer", "SERIAL-1", false, out major, out minor, out delay, 5));
				Assert.Equal(new[] { "9", "2" }, new[] { major, minor });
				Assert.Equal(1, comm.GetDownloadKeyAndURL("UID-1", "Writer", "SERIAL-1", false, out url, out key, out delay, 5));
				Assert.EndsWith("/manifest.xml", url);
				Assert.Equal("KEY0001", key);
				// The second product's delay of 30 makes the call return 0 with that delay when
				// the flag is false. The same call with the flag true returns 1.
				Assert.Equal(0, comm.GetDownloadKeyAndURL("UID-1", "Sheet", "SERIAL-1", false, out url, out key, out delay, 5));
				Assert.Equal(30, delay);
				Assert.Equal(1, comm.GetDownloadKeyAndURL("UID-1", "Sheet", "SERIAL-1", true, out url, out key, out delay, 5));
				// A product missing from the data file comes back as the negated server error
				// code.
				Assert.Equal(-UpdateServer.ErrorUnknownProduct, comm.GetProductVersion("UID-1", "Nothing", "SERIAL-1", false, out major, out minor, out delay, 5));
				Assert.Equal(1, comm.ReportUpdateStatus("UID-1", "9.1", "9.2", true, 5));
				comm.Close();

				PacketComm nowhere = new PacketComm();
				// The port comes from binding and then releasing a listener, so opening a
				// connection to it is expected to fail.
				Assert.False(nowhere.OpenServer("127.0.0.1", UpdateWorld.FreePort()));
				nowhere.Close();

				// A server that reads the request and closes without a reply fails it at once.
				TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
				silent.Start();
				// The accept-and-read runs on a background task so that this thread can go on to
				// send the request.
				Task.Run(() => { using (Socket sock = silent.AcceptSocket()) sock.Receive(new byte[1024]); });
				PacketComm closed = new PacketComm();
				Assert.True(closed.OpenServer("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port));
				Stopwatch watch = Stopwatch.StartNew();
				Assert.Equal(-1, closed.GetProductVersion("UID-1", "Writer", "SERIAL-1", false, out major, out minor, out delay, 5));
				// The failure has to show up from the closed socket in under four seconds, not
				// from waiting out the call's last argument of 5.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(4));
				closed.Close();
				silent.Stop();
			}
		}
	}
}
