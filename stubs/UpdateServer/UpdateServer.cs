// STAND-IN: this is not the real update server, which is not available here. It is a small
// replacement that lets the engine run: it listens on 127.0.0.1 only and answers the requests
// 'v', 'r', 'p', 'd' and 'u' with Packet00, from a data file with one line per product:
//     product major minor url key delay
// Usage: UpdateServer.exe PORT DATAFILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Drameza.Server.PacketLib;
using Drameza.Update;

namespace VelroRio.Stubs
{
	public class UpdateServer
	{
		/// <summary>Error code sent for a product the data file does not name.</summary>
		public const int ErrorUnknownProduct = 404;
		/// <summary>Error code sent for a request that cannot be read.</summary>
		public const int ErrorBadRequest = 400;

		// A connection that sends nothing for this long is closed.
		private const int IDLE_MICROSECONDS = 30 * 1000 * 1000;

		private readonly TcpListener m_listener;
		private readonly string m_dataFile;

		public UpdateServer(int port, string dataFile)
		{
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_dataFile = dataFile;
		}

		/// <summary>The port listened on; the one asked for, or the one given for port 0.</summary>
		public int Port
		{
			get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
		}

		public static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("Usage: UpdateServer.exe PORT DATAFILE");
				Environment.Exit(2);
			}
			UpdateServer server = new UpdateServer(int.Parse(args[0]), args[1]);
			server.Start();
			Console.WriteLine("Stand-in update server on 127.0.0.1:{0}, data {1}", server.Port, args[1]);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			m_listener.Start();
			Thread accept = new Thread(AcceptLoop);
			accept.IsBackground = true;
			accept.Start();
		}

		public void Stop()
		{
			m_listener.Stop();
		}

		private void AcceptLoop()
		{
			while (true)
			{
				Socket sock;
				try
				{
					sock = m_listener.AcceptSocket();
				}
				catch (Exception)
				{
					return;	// stopped
				}
				Thread serve = new Thread(() => Serve(sock));
				serve.IsBackground = true;
				serve.Start();
			}
		}

		/// <summary>
		/// Answers requests on one connection until the client closes it or stays idle.
		/// </summary>
		private void Serve(Socket sock)
		{
			PacketComm comm = new PacketComm();
			comm.SetAccept(sock);
			try
			{
				Packet00 request = new Packet00();
				while (Receive(comm, sock, ref request))
				{
					Packet00 reply = Answer(request);
					int ret = comm.SendPacket(ref reply, true);
					while (ret == 0)
					{
						Thread.Sleep(10);
						ret = comm.SendPacket(ref reply, false);
					}
					if (ret < 0)
						break;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Error : {0}", e.Message);
			}
			finally
			{
				sock.Close();
			}
		}

		// Readiness is asked first, so that an idle connection is closed: a readable socket with
		// nothing to read has been closed by the client.
		private static bool Receive(PacketComm comm, Socket sock, ref Packet00 pk)
		{
			if (!WaitData(sock))
				return false;
			int ret = comm.ReceivePacket(ref pk, true);
			while (ret == 0)
			{
				if (!WaitData(sock))
					return false;
				ret = comm.ReceivePacket(ref pk, false);
			}
			return ret == 1;
		}

		private static bool WaitData(Socket sock)
		{
			return sock.Poll(IDLE_MICROSECONDS, SelectMode.SelectRead) && sock.Available > 0;
		}

		private Packet00 Answer(Packet00 request)
		{
			Packet00 reply = new Packet00();
			int command, kind;
			request.GetCommandKind(out command, out kind);
			string uniqueID, product, serial, curPatch, newPatch;
			bool flag;
			bool ok;

			switch ((char)kind)
			{
				case 'v':
				case 'r':
					if (!request.GetDataRequestKeyAndURL(out uniqueID, out product, out serial, out flag))
					{
						reply.MakeDataUpdateError(ErrorBadRequest);
						break;
					}
					Console.WriteLine("Request '{0}' : [{1}] [{2}] [{3}] noWait {4}", (char)kind, uniqueID, product, serial, flag);
					string[] entry = FindProduct(product);
					if (entry == null)
						reply.MakeDataUpdateError(ErrorUnknownProduct);
					else if (int.Parse(entry[5]) > 0 && flag == false)
						reply.MakeDataUpdateDelay(int.Parse(entry[5]));
					else if (kind == 'v')
						reply.MakeDataUpdateKeyAndURL(entry[1], entry[2]);	// versions, same layout
					else
						reply.MakeDataUpdateKeyAndURL(entry[3], entry[4]);
					break;
				case 'p':
					ok = request.GetDataReportPatchStatus(out uniqueID, out curPatch, out flag);
					Console.WriteLine("Report 'p' : [{0}] [{1}] [{2}]", uniqueID, curPatch, flag);
					reply.MakeDataEcho(ok ? 0 : ErrorBadRequest);
					break;
				case 'd':
					ok = request.GetDataReportDownloadStatus(out uniqueID, out curPatch, out newPatch, out flag);
					Console.WriteLine("Report 'd' : [{0}] [{1}] [{2}] [{3}]", uniqueID, curPatch, newPatch, flag);
					reply.MakeDataEcho(ok ? 0 : ErrorBadRequest);
					break;
				case 'u':
					ok = request.GetDataReportUpdateStatus(out uniqueID, out curPatch, out newPatch, out flag);
					Console.WriteLine("Report 'u' : [{0}] [{1}] [{2}] [{3}]", uniqueID, curPatch, newPatch, flag);
					reply.MakeDataEcho(ok ? 0 : ErrorBadRequest);
					break;
				default:
					reply.MakeDataUpdateError(ErrorBadRequest);
					break;
			}
			return reply;
		}

		/// <summary>
		/// The data file is read for every request, so it may be changed while the server runs.
		/// </summary>
		private string[] FindProduct(string product)
		{
			foreach (string line in File.ReadAllLines(m_dataFile))
			{
				string[] entry = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (entry.Length == 6 && entry[0] == product)
					return entry;
			}
			return null;
		}
	}
}
