using System.Threading;
using System.Net.Sockets;

namespace PocketCoder.ExeCom
{
    /// <summary>
    /// Receives one message from a script client on its own thread and passes it to the callback
    /// once the client has sent all of it and shut down its side.
    /// </summary>
    class TCPClientHandler
    {
        private TcpClient ClientSocket;
        private bool ContinueProcess;
        private System.Threading.Thread ClientThread;
         private TCPServer.sendDataToBrain myBrain;

         /// <summary>
         /// Handler for a reqest of a Python script
         /// </summary>
         /// <param name="ClientSocket">Client Socket with contact data</param>
         /// <param name="brain">Reference to me for callback</param>
        public TCPClientHandler(TcpClient ClientSocket, TCPServer.sendDataToBrain brain)
        {
            this.ClientSocket = ClientSocket;
            myBrain = brain;
        }

        /// <summary>
        /// STart this thread
        /// </summary>
        public void Start()
        {
            ContinueProcess = true;
            ClientThread = new System.Threading.Thread(Process);
            ClientThread.Start();
        }

        /// <summary>
        /// Send data back to interpreter
        /// </summary>
        /// <param name="bytes">Data</param>
        /// <param name="size">size</param>
        private void sendToModItf(byte[] bytes, int size)
        {
            myBrain.Invoke(bytes, size);
        }

        /// <summary>
        /// Shared counter that numbers handler threads; the increment is not atomic, so two threads
        /// starting at once may get the same name.
        /// </summary>
        static int handlerNumber = 0;

        /// <summary>
        /// Thread function
        /// </summary>
        private void Process()
        {
            System.Threading.Thread.CurrentThread.Name = "TCP Handler Nr.: " + handlerNumber++;
            if (ClientSocket != null)
            {
                byte[] buffer;
				NetworkStream ClientStream = ClientSocket.GetStream();
                System.IO.MemoryStream message = new System.IO.MemoryStream();
                while (ContinueProcess)
                {
                    // Each read is added to the message; the callback receives an array of its own.
                    buffer = new byte[ClientSocket.ReceiveBufferSize];
                    try
                    {
                        int i = ClientStream.Read(buffer, 0, ClientSocket.ReceiveBufferSize);
                        if (i > 0)
                        {
                            message.Write(buffer, 0, i);
                        }
                        else
                        {
                            // The client has shut down its side: the message is complete, or
                            // there was none.
                            if (message.Length > 0)
                                sendToModItf(message.ToArray(), (int)message.Length);
                            ContinueProcess = false;
                        }
                    }
                    catch (System.IO.IOException e)
                    {
                        LogFile.LFW_Manager.Instance.log(LogFile.LFW_Manager.LogLevel.ERROR_MESSAGE, "TCPClientHandler: " + Resources.getStr("Connection of a client to the Python environment timed out!"));
                        break;
                    }
                    catch (System.Net.Sockets.SocketException e)
                    {
                        LogFile.LFW_Manager.Instance.log(LogFile.LFW_Manager.LogLevel.ERROR_MESSAGE, "TCPClientHandler: " + Resources.getStr("Connection of a client to the Python environment is broken!"));
                        break;
                    }
                }
                // The stream and socket are closed whichever way the loop ends.
                ClientStream.Close();
                ClientSocket.Close();
            }
        }

        /// <summary>
        /// Stop this thread
        /// </summary>
        public void Stop()
        {
            ContinueProcess = false;
            if (Alive)
            {
                // Join blocks until Process finishes, which can take up to a full read timeout.
                ClientThread.Join();
            }
        }

        /// <summary>
        /// Check thread state
        /// </summary>
        public bool Alive
        {
            get
            {
                try
                {
                    if (ClientThread == null)
                    {
                        return false;
                    }
                    // Accessing IsBackground throws a ThreadStateException for a dead thread
                    bool isBackground = ClientThread.IsBackground;
                    return true;
                }
                catch (ThreadStateException e)
                {
                    LogFile.LFW_Manager.Instance.log(LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClientHandler: " + Resources.getStr("Found a dead thread."));
                    return false;
                }
            }
        }
    }
}
