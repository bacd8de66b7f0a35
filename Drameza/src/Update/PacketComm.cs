/*
 * A TCP client for an update server that sends one request packet and reads back one reply.
 * OpenServer connects to a literal IP address, or SetAccept adopts a socket made elsewhere, and
 * both leave the socket non-blocking. SendPacket and ReceivePacket are resumable steps: the first
 * call, with first=true, resets progress kept in instance fields, and later calls pick up where
 * the last stopped, returning 1 when done, 0 when more is pending and -1 on failure. Each public
 * request method builds a Packet00, polls these two steps every 100 ms until they finish or a
 * count tied to timeout runs out, then decodes the reply into out values and a return code.
 * Because progress lives in the shared fields, one instance can carry only one exchange at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Drameza.Server.PacketLib;


namespace Drameza.Update
{
	 // server IP, Port, socket 정보
	 internal class PacketComm 
	 {
		  /// <summary>
		  /// Socket used by all sends and receives; replaced by each OpenServer or SetAccept call.
		  /// </summary>
		  private Socket m_sock ;
		  /// <summary>
		  /// True only while a connected or adopted socket is held; Close reads it to decide
		  /// whether to close m_sock.
		  /// </summary>
		  private bool m_opened ;
		  /// <summary>
		  /// Set by SetAccept so Close leaves a socket owned by its caller open.
		  /// </summary>
		  private bool m_accepted ;
		  private string m_server ;
		  private int m_port ;

		  /// <summary>
		  /// Offset in the packet's CommBuf of the next byte to send, kept between SendPacket
		  /// calls.
		  /// </summary>
		  private int m_sendIdx  ;
		  /// <summary>
		  /// Bytes still to send; SendPacket reports done when this reaches zero.
		  /// </summary>
		  private int m_sendRestLen;

		  /// <summary>
		  /// Bytes received so far for the current packet. It is both the write offset for the next
		  /// read and the packet's data length.
		  /// </summary>
		  private int m_recvIdx ;
		  /// <summary>
		  /// Receive phase: 0 while reading the leading bytes, 1 while reading the body that those
		  /// bytes announce.
		  /// </summary>
		  private int m_recvStatus ;
		  /// <summary>
		  /// Bytes still missing in the current phase.
		  /// </summary>
		  private int  m_recvRestLen ;

		  public PacketComm()
		  {

			   
			   // m_accepted defaults to false, so with m_opened false a Close before any open does
			   // nothing.
			   m_port = 0;
			   m_opened = false;

		  }
		  ~PacketComm()
		  {

			   // Runs at finalization; through Close it closes only a socket this instance
			   // connected itself.
			   Close();
		  }
		  //////////////////////////////////////////////////////////////////
		  //  Field : connect server and port 
		  //  Params : server IP ,port 
		  //  Returns : success or failure on connection
		  //////////////////////////////////////////////////////////////////
		  public bool OpenServer(string server, int port)
		  {
			   // Parse takes only a literal address, not a host name. A malformed string throws
			   // here, before any socket exists, and that exception is not caught below.
			   IPAddress netAddr = IPAddress.Parse(server);
			   IPEndPoint serv_addr = new IPEndPoint(netAddr, port);
			   bool ret = true;

			   m_server = server;
			   m_port = port;
			   m_opened = false;
			   m_accepted = false;

			   // The earlier m_sock is replaced without being closed here, so call Close before
			   // opening again.
			   m_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			   try
			   {
					ret = true;
					// The socket is still blocking at this point, so Connect waits for the
					// handshake to finish or fail.
					m_sock.Connect(serv_addr);
			   }
			   catch(SocketException e)
			   {
					Console.WriteLine("Error :Can't connect {0} {1}", server, port);
					Console.WriteLine(e.ToString());
					ret = false;
			   }

			   if ((ret == true) && (m_sock.Connected == true))
					m_opened = true;

			   // Set after Connect so the connect can wait. From here Send and Receive raise
			   // would-block instead of waiting, which the Net_ helpers turn into 0 so callers
			   // poll.
			   m_sock.Blocking = false;
			   // A socket that did not connect is closed here, since Close leaves it alone.
			   if (m_opened == false)
					m_sock.Close();
			   return ret;
		  }
		  public void SetAccept(System.Net.Sockets.Socket sock)
		  {
			   // The caller keeps ownership: m_accepted stops Close from closing this socket.
			   m_sock = sock;
			   m_accepted = true;
			   m_opened = true;
			   
			   m_sock.Blocking = false;

		  }

		  public void Close()
		  {
			   // Only a socket this instance connected itself is closed, even after an error left
			   // it disconnected; an accepted socket is left to whoever passed it in. The flags are
			   // reset either way, so a second Close does nothing.
			   if (m_accepted == false)
			   {
					if (m_opened == true)
					{
						 m_sock.Close();
					}

			   }
			   m_accepted = false;
			   m_opened = false;

		  }
		  //////////////////////////////////////////////////////////////////
		  //  Field : packet send
		  //  Params : send packet,  if 1st, else 
		  //  Returns : success or failure, continuation of sending
		  //////////////////////////////////////////////////////////////////
		  public int SendPacket(ref Packet00 pk, bool first)
		  {
			   int ret ;

			   // A first call starts a new packet. Later calls resume from m_sendIdx and must pass
			   // the same packet.
			   if (first == true)
			   {
					m_sendIdx = 0;

					// The whole data length is sent. A zero or negative length fails with -1
					// before anything is written.
					m_sendRestLen = pk.GetDataLength();

					if (m_sendRestLen <= 0)
						 return -1;
			   }

			   // A would-block comes back as 0, so neither counter moves and the next call retries
			   // from the same offset.
			   ret =Net_SendBuf(m_sock,  pk.CommBuf, m_sendIdx, m_sendRestLen);

			   if (ret < 0)
					return -1;

			   // Example: a 100-byte packet whose first Send takes 60 leaves index 60 and 40
			   // remaining, so the call returns 0. The next call sends 40 bytes from offset 60,
			   // the remainder reaches 0, and it returns 1.
			   m_sendIdx += ret;
			   m_sendRestLen -= ret;

			   if(m_sendRestLen > 0)
			   {
					// send하고 남은 게 있다면
					return 0;
			   }
			   return 1;
		  }

		  //////////////////////////////////////////////////////////////////
		  //  Field : packet receive
		  //  Params : receive packet,  if 1st, else 
		  //  Returns : success or failure, continuation of receiving
		  //////////////////////////////////////////////////////////////////
		  public int ReceivePacket(ref Packet00 pk, bool first)
		  {
			   int ret,len;

			   // Starts a new reply. The buffer is sized to hold exactly the leading bytes, so the
			   // first reads cannot go past them into the body.
			   if (first == true)
			   {
					pk.ClearBuf();
					m_recvIdx = 0;
					m_recvStatus = 0;

					m_recvRestLen = pk.LeadingBytesLength();
					pk.ClearBuf();

					// If the buffer cannot be sized, -1 is returned before any read.
					if (!pk.SetBufferSize(m_recvRestLen))
						 return -1;
			   }


			   // Reads at most the missing count into CommBuf at the current offset. A return of 0
			   // means no data yet, and the call falls through to report 0.
			   ret = Net_RecvBuf(m_sock, ref pk.CommBuf, m_recvIdx, m_recvRestLen);
			   if (ret  < 0)
					return -1;
		
			   m_recvRestLen -= ret;
			   m_recvIdx +=  ret;
			   
			   // The data length follows every partial read, so the packet always reflects the
			   // bytes received so far.
			   pk.SetDataLength(m_recvIdx);
			   if (m_recvRestLen > 0)
			   {
					// receive하고 남은 게 있다면
					return 0;
			   }

			   // Phase 0 is done, so the leading bytes are parsed for the body length. A length of
			   // zero or less fails the packet.
			   if (m_recvStatus == 0)  // packet leading 완료
			   {
					len = pk.AnalLeadingBytes();
					if (len <= 0)
						 return -1;
					// The buffer grows to the leading bytes plus the body plus one. Example: 8
					// leading bytes announcing 120 gives 129, and the body is then read from
					// offset 8.
					if (!pk.SetBufferSize(m_recvIdx + len + 1))
						 return -1;

					m_recvRestLen = len;

					m_recvStatus++;
	
					// Returns 0 even though the leading bytes are complete, so the caller's loop
					// calls again with first=false to read the body.
					return 0;
			   }
			   else if (m_recvStatus == 1)
			   {
					// The whole packet has arrived. AnalCommBuf parses it, and only a successful
					// parse reports 1.
					if (! pk.AnalCommBuf())
						 return -1;

					return 1;  // 모두 완료
			   }
			   else
					return -1;
		  }

		  //////////////////////////////////////////////////////////////////
		  //  Field : socket receive 
		  //  Params : socket , buffer to receive , set startning index for receiving, restrict size to receive
		  //  Returns : -1 :  return success or failure, if success, return recv size 
		  //////////////////////////////////////////////////////////////////

		  private int Net_RecvBuf(Socket sock, ref Byte[] buf, int idx, int n)
		  {
			   int ret;

			   try
			   {
					// With a positive n, a non-blocking Receive returns the bytes read, up to n,
					// or throws would-block when nothing is waiting.
					ret = sock.Receive(buf, idx, n, SocketFlags.None);
					// No bytes for a read of n > 0 means the peer closed the connection.
					if (ret == 0)
						 ret = -1;

			   }
			   catch(SocketException e)
			   {
					int err = e.ErrorCode;
					// On this non-blocking socket would-block means no data is ready yet, so it
					// maps to 0 and the caller polls again. Other socket errors come back negated
					// so they stay below zero.
					if (err == (int)SocketError.WouldBlock)
						 ret = 0;
					else
						 ret = -err;
			   }
			   catch(System.ObjectDisposedException)
			   {
					// Reached after the socket is closed, for example by Close, while a receive
					// loop is still running.
					ret = -1;
			   }
			   catch(Exception)
			   {
					// Covers other failures, such as an offset and size that do not fit the
					// buffer.
					ret = -1;
			   }			   

			   return ret;
		  }
		  //////////////////////////////////////////////////////////////////
		  //  Field : socket 
		  //  Params : socket , buffer to send , 
		  //  Returns : returns to whether  success or failure, if success, return sent size
		  //////////////////////////////////////////////////////////////////
		  private int Net_SendBuf(Socket sock, Byte[] buf, int idx, int n)
		  {	
			   int ret;
			   
			   try
			   {
					// On a non-blocking socket Send may take fewer than n bytes. The count
					// returned drives SendPacket's progress.
					ret = sock.Send(buf, idx, n, SocketFlags.None);

			   }
			   catch(SocketException e)
			   {
					int err = e.ErrorCode;
					// Same mapping as on receive: would-block reports 0 bytes sent, so the caller
					// retries from the same index. Other errors return as negative codes.
					if (err == (int)SocketError.WouldBlock)
						 ret = 0;
					else
						 ret = -err;
			   }
			   catch(Exception)
			   {
					// Everything else, including a closed socket, is reported as -1.
					ret = -1;
			   }			   

			   return ret;
		  }


		  ////////////////////  GetDownloadURL() //////////////////////
		  /// <param name="timeout"> sec</param>

		  public int GetDownloadURL(string product, string key, string version, string lastDate, out string url, int timeout)
		  {
			   // Set first so that every early -1 return still leaves a defined empty URL.
			   url = "";
			   // One packet carries both the request and, after ReceivePacket clears it, the
			   // reply.
			   Packet00 pk = new Packet00();
			   int ret, countCheck;
			   bool is_update;
			   int errorCode, rtn;

			   Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", product, key, version, lastDate);

			   if (pk.MakeDataRequestURL(product, key, version, lastDate) == false)
			   {
			   		Console.WriteLine("Error : Can;t make a packet");
			   		return -1;
			   }

			   // timeout is in seconds: each retry sleeps 100 ms and the loop gives up when the
			   // count equals timeout*10. Example: timeout 3 stops on the 30th retry after 29
			   // sleeps, about 2.9 s. A timeout of 0 or less never equals the count, so the loop
			   // runs until the send ends.
			   countCheck = 0;
			   ret = SendPacket(ref pk, true);

			   while(ret == 0)
			   {
			   		Console.WriteLine("Retry Send packet");
			   		countCheck++;
			   		if( countCheck == timeout * 10 )
			   		{
			   			ret = -1;
			   			break;
			   		}
					System.Threading.Thread.Sleep(100); 
			   		ret = SendPacket(ref pk, false);
			   }

			   // Covers both a send error and the retry limit being reached.
			   if (ret <= 0)
			   {
			   		Console.WriteLine("Error : can't send a packet");
			   		return -1;
			   }

			   countCheck = 0;
			   // The receive count starts again from zero, so sending and receiving each get their
			   // own timeout budget.
			   ret = ReceivePacket(ref pk, true);
			   while(ret == 0)
			   {
			   		countCheck++;
			   		if( countCheck == timeout * 10 )
			   		{
			   			ret = -1;
			   			break;
			   		}
					System.Threading.Thread.Sleep(100); 
			   		ret = ReceivePacket(ref pk, false);
			   }
			   // Only a negative result is a failure here, since the loop exits on 0 only after
			   // turning a timeout into -1.
			   if (ret < 0)
			   {
			   		Console.WriteLine("Error : can't receive a reply packet");
			   		return -1;
			   }



			   // The reply is decoded only after a complete, parsed packet. A reply of another
			   // kind is reported as invalid.
			   if (pk.GetDataUpdateURL(out is_update, out url, out errorCode) == false)
			   {
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
			   }
			   // Return mapping: a server error code of 5 gives -5, no update gives 0, and an
			   // update gives 1 with url set. A server code of 1 gives -1, the same as a local
			   // failure.
			   if (errorCode > 0)
			   {
			   		Console.WriteLine("Completed : Received Error Code : {0}", errorCode);
			   		rtn = -errorCode;
			   }
			   else if (is_update == false)
			   {
			   		Console.WriteLine("Completed : There is not Update");
			   		rtn = 0;
			   }
			   else
			   {
			   		Console.WriteLine("Completed :  Update Path : {0}", url);
			   		rtn = 1;
			   }
			   
			   return rtn;
		  }

		  ////////// GetDownloadKeyAndURL() ////////////////
		  public int GetDownloadKeyAndURL(string uniqueID, string product, string serial, 
				bool noWaitB, out string url, out string encodingKey,  out int delayTime, int timeout)
		  {
				// All out values are set first, so early failures return empty strings and a zero
				// delay.
				url = "";
				encodingKey = "";
				delayTime = 0;
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode, rtn;
				int delay;			// return delay time

				Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, product, serial);

				if (pk.MakeDataRequestKeyAndURL(uniqueID, product, serial, noWaitB) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				// Send and receive follow the same polling and timeout rules as in GetDownloadURL.
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}



				// url and encodingKey are filled by the decode even when an error code or a delay
				// comes back.
				if (pk.GetDataUpdateKeyAndURL(out url, out encodingKey, out errorCode, out delay) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				// Only a positive error code counts as a server error, and it is returned negated.
				if (errorCode > 0)
				{
					Console.WriteLine("Completed : Received Error Code : {0}", errorCode);
					rtn = -errorCode;
				}
				else
				{
					// The key is masked in the log, but it is still returned through encodingKey.
					Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}", url, "****");
					// A positive delay returns 0 with delayTime set, which tells the caller to
					// wait; otherwise 1 means the URL and key are ready.
					if (delay > 0)
					{
						delayTime = delay;
						rtn = 0;
					}
					else
					{
						rtn = 1;
					}
				}
			   return rtn;
		  }

		  ////////// GetProductVersion ////////////////
		  public int GetProductVersion(string uniqueID, string product, string serial, bool noWaitB, out string ver_major, 
			  out string ver_minor, out int delayTime, int timeout)
		  {
			   // Version strings start empty so that any failure path returns defined values.
			   ver_major = "";
			   ver_minor = "";
			   delayTime = 0;
			   Packet00 pk = new Packet00();
			   int ret, countCheck;
			   int errorCode, rtn;
			   int delay;

			   Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, product, serial);

			   if (pk.MakeDataRequestProductVersion(uniqueID, product, serial, noWaitB) == false)
			   {
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
			   }
			   countCheck = 0;
			   // Same polling loops as the other requests, with timeout in seconds.
			   ret = (SendPacket(ref pk, true));
			   while(ret == 0)
			   {
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						 ret = -1;
						 break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
			   }
			   if (ret <= 0)
			   {
					Console.WriteLine("Error : can't send a packet");
					return -1;
			   }

			   countCheck = 0;
			   ret = ReceivePacket(ref pk, true);
			   while(ret == 0)
			   {
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						 ret = -1;
						 break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
			   }
			   if (ret < 0)
			   {
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
			   }



			   // Reads both version parts, the server error code and a delay from the reply.
			   if (pk.GetDataProductVersion(out ver_major, out ver_minor, out errorCode, out delay) == false)
			   {
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
			   }
			   // Return mapping: a positive error code is returned negated, a positive delay gives
			   // 0 with delayTime set, and otherwise 1.
			   if (errorCode > 0)
			   {
					Console.WriteLine("Completed : Received Error Code : {0}", errorCode);
					rtn = -errorCode;
			   }
			   else
			   {
					Console.WriteLine("Completed :  Project : {0}  Delta {1}", ver_major, ver_minor);
					if (delay > 0)
					{
						 delayTime = delay;
						 rtn = 0;
					}
					else
					{
						 rtn = 1;
					}
			   }
			   return rtn;
		  }

		  ////////// GetDownloadURL_Key_Version() ////////////////
		  public int GetDownloadURL_Key_Version(string uniqueID, string product, string serial,
				bool noWaitB, out string url, out string encodingKey,  out string ver_major, out string ver_minor,
				out int delayTime, int timeout)
		  {
				// Every out value gets a default before the request is built.
				url = "";
				encodingKey = "";
				ver_major = "";
				ver_minor = "";
				delayTime = 0;
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode, rtn;
				int delay;			// return delay time

				Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, product, serial);

				// A single request that asks for URL, key and both version parts at once.
				if( pk.MakeDataRequestURL_Key_Version(uniqueID, product, serial, noWaitB) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}



				// The decode fills all four strings together with the error code and the delay.
				if (pk.GetDataURL_Key_Version(out url, out encodingKey, out ver_major, out ver_minor, out errorCode, out delay) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				if (errorCode > 0)
				{
					Console.WriteLine("Completed : Received Error Code : {0}", errorCode);
					rtn = -errorCode;
				}
				else
				{
					Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}  Project {2} Delta {3}", 
						url, "****", ver_major, ver_minor);
					// Here 0 means the server asked for a wait of delayTime; 1 means all returned
					// values are usable.
					if (delay > 0)
					{
						delayTime = delay;
						rtn = 0;
					}
					else
					{
						rtn = 1;
					}
				}
			   return rtn;
		  }

		  ////////// GetDownloadURL_Key_Version_Auth() ////////////////
		  public int GetDownloadURL_Key_Version_Auth(string uniqueID, string product, string serial, int auth_request, int last_checked,
				bool noWaitB, out string url, out string encodingKey,  out string ver_major, out string ver_minor, 
				out int auth_resp, out int delayTime, int timeout)
		  {
				url = "";
				encodingKey = "";
				ver_major = "";
				ver_minor = "";
				delayTime = 0;
				// auth_resp defaults to 0 on every failure path.
				auth_resp = 0;
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode, rtn;
				int delay;			// return delay time

				Console.WriteLine("Request : [{0}] [{1}] [{2} {3}]", uniqueID, product, serial, auth_request);

				// auth_request and last_checked go into the request, and noWaitB is passed on as
				// in the other requests.
				if( pk.MakeDataRequestURL_Key_Version_Auth(uniqueID, product, serial, auth_request, last_checked, noWaitB) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}



				if (pk.GetDataURL_Key_Version_Auth(out url, out encodingKey, out ver_major, out ver_minor, 
					out auth_resp, out errorCode, out delay) == false)
				{
					// Logs the reply's command and kind bytes as characters, so a reply of an
					// unexpected type can be seen.
					Console.WriteLine("Error : Invalid or Unknown Packet Received {0} {1}", (char)pk.m_command, (char)pk.m_kind);
					return -1;
				}
				// Same mapping as the other requests: a negated error code, 0 with a delay, or 1
				// when complete.
				if (errorCode > 0)
				{
					Console.WriteLine("Completed : Received Error Code : {0}", errorCode);
					rtn = -errorCode;
				}
				else
				{
					Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}  Project {2} Delta {3} Auth {4}", 
						url, "****", ver_major, ver_minor, auth_resp);
					if (delay > 0)
					{
						delayTime = delay;
						rtn = 0;
					}
					else
					{
						rtn = 1;
					}
				}
			   return rtn;
		  }

		  ////////// GetDownloadURLKeyFF() ////////////////
		  public int GetDownloadURLKeyFF(string uniqueID, string product, string serial, string lastError,
				bool noWaitB, out string url, out string encodeKey, out bool forceUpdate, out int delayTime, int timeout)
		  {
				url = "";
				encodeKey = "";
				// forceUpdate defaults to false, so a failed call never reports a forced update.
				forceUpdate = false;
				delayTime = 0;
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode, rtn;
				int delay;			// return delay time

				Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", uniqueID, product, serial, lastError);

				// lastError is sent along with the identifiers in this request.
				if( pk.MakeDataRequestURLKeyFF(uniqueID, product, serial, lastError, noWaitB) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}

				// The decode also yields forceUpdate, which is returned whether a delay is present
				// or not.
				if (pk.GetDataUpdateURLKeyFF(out url, out encodeKey, out forceUpdate, out errorCode, out delay) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				if (errorCode > 0)
				{
					Console.WriteLine("Completed : Received Error Code : {0}", errorCode);
					rtn = -errorCode;
				}
				else
				{
					Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}  forceUpdate {2}", url, "****", forceUpdate);
					// A positive delay returns 0 with delayTime set, and forceUpdate is still
					// passed out; otherwise the result is 1.
					if (delay > 0)
					{
						delayTime = delay;
						rtn = 0;
					}
					else
					{
						rtn = 1;
					}
				}
			   return rtn;
		  }

		  ////////// ReportPatchStatus() ////////////////
		  public int ReportPatchStatus(string uniqueID, string curPatch, bool needPatch, int timeout)
		  {
				// Status reports return only 1 or -1; no reply values are passed out.
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode;

				Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, curPatch, needPatch);

				// needPatch is carried in the request as given.
				if( pk.MakeDataReportPatchStatus(uniqueID, curPatch, needPatch) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}

				// The reply is expected to be an echo that carries just an error code.
				if (pk.GetDataEcho(out errorCode) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				// Unlike the Get methods, any non-zero code, including a negative one, counts as
				// failure here.
				if (errorCode != 0)
				{
					Console.WriteLine("Error : code : {0}", errorCode);
					return -1;
				}
			   return 1;
		  }
		  ////////// ReportDownloadStatus() ////////////////
		  public int ReportDownloadStatus(string uniqueID, string curPatch, string newPatch, bool downStatus, int timeout)
		  {
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode;

				Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", uniqueID, curPatch, newPatch, downStatus);

				// Reports the current and new patch with the download outcome.
				if( pk.MakeDataReportDownloadStatus(uniqueID, curPatch, newPatch, downStatus) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}

				// Success needs a valid echo whose code is exactly 0.
				if (pk.GetDataEcho(out errorCode) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				if (errorCode != 0)
				{
					Console.WriteLine("Error : code : {0}", errorCode);
					return -1;
				}
			   return 1;
		  }
		  ////////// ReportUpdateStatus() ////////////////
		  public int ReportUpdateStatus(string uniqueID, string curPatch, string newPatch, bool updateStatus, int timeout)
		  {
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode;

				Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", uniqueID, curPatch, newPatch, updateStatus);

				// Reports the current and new patch with the update outcome.
				if( pk.MakeDataReportUpdateStatus(uniqueID, curPatch, newPatch, updateStatus) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}

				// Any decode failure or non-zero echo code becomes -1.
				if (pk.GetDataEcho(out errorCode) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				if (errorCode != 0)
				{
					Console.WriteLine("Error : code : {0}", errorCode);
					return -1;
				}
			   return 1;
		  }
		  ////////// ReportNetffice() ////////////////
		  public int ReportNetfficeLoginStatus(string uniqueID, string serial, string netfficeID, int timeout)
		  {
				Packet00 pk = new Packet00();
				int ret, countCheck;
				int errorCode;

				Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, serial, netfficeID);

				// Sends the login report built from the three identifiers.
				if( pk.MakeDataReportNetfficeLoginStatus(uniqueID, serial, netfficeID) == false)
				{
					Console.WriteLine("Error : Can;t make a packet");
					return -1;
				}
				countCheck = 0;
				ret = (SendPacket(ref pk, true));
				while(ret == 0)
				{
					Console.WriteLine("Retry Send packet");
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = SendPacket(ref pk, false);
				}
				if (ret <= 0)
				{
					Console.WriteLine("Error : can't send a packet");
					return -1;
				}

				countCheck = 0;
				ret = ReceivePacket(ref pk, true);
				while(ret == 0)
				{
					countCheck++;
					if( countCheck == timeout * 10 )
					{
						ret = -1;
						break;
					}
					System.Threading.Thread.Sleep(100); 
					ret = ReceivePacket(ref pk, false);
				}
				if (ret < 0)
				{
					Console.WriteLine("Error : can't receive a reply packet");
					return -1;
				}

				// Same echo check as the other reports: 1 only when the code is 0.
				if (pk.GetDataEcho(out errorCode) == false)
				{
					Console.WriteLine("Error : Invalid or Unknown Packet Received");
					return -1;
				}
				if (errorCode != 0)
				{
					Console.WriteLine("Error : code : {0}", errorCode);
					return -1;
				}
			   return 1;
		  }

	 }

}
