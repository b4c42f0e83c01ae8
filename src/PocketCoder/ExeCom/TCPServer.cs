using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using PocketCoder.LogFile;
using PocketCoder.ExeCom;

namespace PocketCoder.ExeCom
{

	/// <summary>
	/// The TCPServer receives data on all client connections. If a message is completed, the brain is informed with its bytes and number of bytes.
	/// 
	/// <para>Code Tidbits: Singleton Pattern + delegate for events</para>
	/// </summary>
	public class TCPServer
	{
		/// <summary>
		/// Receives the message bytes together with the number of valid bytes.
		/// </summary>
		public delegate void sendDataToBrain (byte[] bytes, int size);

		///<summary>default port number</summary>
		private const int DEFAULT_PORT = 10001;
		
		///<summary>list of sockets on which connections have been accepted</summary>
		private static ArrayList ClientSockets = null;

		///<summary>true if thread should run, set false to terminate</summary>
		private static bool ContinueReclaim = true;

		///<summary>true if thread should run, set false to terminate</summary> 
		private static bool ContinueListening = true;

		///<summary>reclaims unused client sockets</summary>
		private static Thread ThreadReclaim = null;

		///<summary>general socket on which connections are accepted</summary>
		private static TcpListener listener = null;

		///<summary>number of active connections</summary>
		private static int NbrOfClients = 0;

		///<summary>current port number</summary>
		private static int portNum = -1;

		///<summary>current port IP address</summary>
		private static IPAddress myIP = null;

		private static TCPServer _instance = null;

		/// <summary>
		/// Without an address, connections are accepted on every local address; without a port, on
		/// 10001.
		/// </summary>
		private TCPServer (sendDataToBrain myBrain, int port):this(myBrain, port, IPAddress.Any) {}
		private TCPServer (sendDataToBrain myBrain): this(myBrain, DEFAULT_PORT) {}

		/// <summary>
		/// Create a TCPServer and reads for incomming connections in a loop
		/// </summary>
		/// <param name="myBrain">Send data to this delegate</param>
		/// <param name="port">Port the handlers serve packets from</param>
		/// <param name="myIP">To which IP the handlers serve packets from</param>
		private TCPServer (sendDataToBrain myBrain, int port, IPAddress myIP)
		{
			// Setup lists, portnum, listener etc.
			portNum = port;
			TCPServer.myIP = myIP;
			ClientSockets = new ArrayList();
			ThreadReclaim = new Thread(new ThreadStart(Reclaim));
			// The reclaim thread starts before listening so that dead handlers are removed while
			// the accept loop runs.
			ThreadReclaim.Start();
			listener = new TcpListener(myIP, portNum);

			try
			{
				listener.Start();
				LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPServer : " + string.Format(Resources.getStr("Waiting for connection on IP {0}, Port {1}"), myIP, portNum));

				// The constructor runs the accept loop itself, so setupInstance does not return,
				// and Instance stays null, until listening ends.
				while (ContinueListening)
				{
					// Blocks until a client connects; listener.Stop in Close makes this throw a
					// SocketException, which ends the loop below.
					TcpClient client = listener.AcceptTcpClient();
					if (client == null)
						break;
					LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPServer : Client accepted!");
					int index;

					// Critical beginning!
					// Adding a socket to the collection
					lock(ClientSockets.SyncRoot)
					{
						index = ClientSockets.Add( new TCPClientHandler (client, myBrain));
						((TCPClientHandler) ClientSockets[index]).Start();
						NbrOfClients++;
					}
					// Critical ending
				}
			}
			catch (SocketException)
			{
				LFW_Manager.Instance.logDebug("TCPServer: Aborted listening");
			}
			catch (Exception e)
			{
				LFW_Manager.Instance.logError("TCPServer: An Error occured: " + e.ToString());
			}
		}

		/// <summary>
		/// Setup the instance for TCPServer
		/// </summary>
		/// <param name="port">Port the handlers serve packets</param>
		/// <param name="myBrain">The delegate for sending</param>
		public static void setupInstance(int port, sendDataToBrain myBrain)
		{
			if (_instance == null)
			{
				// Only the first call creates the server; later calls are ignored while an
				// instance exists.
				_instance = new TCPServer(myBrain, port);
			}
		}

		/// <summary>
		/// Setup the instance for TCPServer
		/// </summary>
		/// <param name="port">Port the handlers serve packets</param>
		/// <param name="myIP">IPAdress the handlers serve packets</param>
		/// <param name="myBrain">The delegate for sending</param>
		public static void setupInstance(int port, IPAddress myIP, sendDataToBrain myBrain)
		{
			if (_instance == null)
			{
				_instance = new TCPServer(myBrain, port, myIP);
			}
		}

		public static TCPServer Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Close connection to TCP. If an error, return to brain and tell GUI.
		/// Stop all handlers afterwards.
		/// </summary>
		public static void Close()
		{
			try
			{
				LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPServer : Closing...");
				listener.Stop();
				ContinueReclaim = false;
				ContinueListening = false;
				// Waits at most 201 ms, just over one 200 ms sleep of Reclaim, for that thread to
				// see the cleared flag.
				ThreadReclaim.Join(201);
				lock(ClientSockets.SyncRoot)
				{
					foreach (object o in ClientSockets)
					{
						((TCPClientHandler) o).Stop();
					}
				}

				LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPServer : Closed.");

				// set instance to null
				_instance = null;
			}
			catch (SocketException e)
			{
				LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPServer : Error while closing the server: " + e);
			}
		}

		/// <summary>
		/// Wake every 200 ms and look if some client has died.
		/// </summary>
		private static void Reclaim()
		{
			while (ContinueReclaim)
			{
				int i;
				object o;

				// Critical beginning!
				// Removing dead TCP clients
				lock(ClientSockets.SyncRoot)
				{
					// Running backwards _because_ we are removing elements
					for (i = ClientSockets.Count - 1; i >= 0; i--)
					{
						o = ClientSockets[i];

						// Handlers that are no longer alive are dropped from the list.
						if (!((TCPClientHandler) o).Alive)
						{
							ClientSockets.Remove(o);
							NbrOfClients--;
							LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPServer : A Client left.");
						}
					}
				}
				// Critical end

				// Wait 200 Ms before restarting cleanup
				Thread.Sleep(200);
			}
		}
	} // class TCPServer
} // namespace PocketCoder.ExeCom
