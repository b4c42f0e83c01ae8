/*
 * Sends text messages to a Python server over TCP, one new connection per message. The constructor
 * fixes the target host and port, and `send` serializes callers through a mutex. Each call
 * connects, writes the whole message as ASCII, and closes both the stream and the client. Any
 * socket, IO or other failure is logged, the client is closed, the mutex is released, and a
 * KernException is thrown to the caller.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets; //Für Sockets
using System.IO;
using System.Text;

namespace PocketCoder.ExeCom
{
    /// <summary>
    /// Sends messages to Python through a TCP connection serverside
    /// </summary>
    class TCPClient
    {
        /// <summary>
        /// Replaced by a fresh TcpClient on every `send`, so it holds only the most recent
        /// connection; `close` acts on that one.
        /// </summary>
        private TcpClient tcpClient;
        /// <summary>
        /// Held for the whole of `send`, so two threads sharing one instance never interleave
        /// connect-write-close sequences.
        /// </summary>
        private System.Threading.Mutex monitor;
        private string toIP = "";
        /// <summary>
        /// Replaced by the constructor argument; the private constructor leaves this default and an
        /// empty host.
        /// </summary>
        private int toPort = 10000;

        private TCPClient()
        {
            // private
        }

        //Konstruktor

        /// <summary>
        /// Get parameters
        /// </summary>
        /// <param name="toIP">IP of server side (Python)</param>
        /// <param name="toPort">Port of server side (Python)</param>
        public TCPClient(string toIP, int toPort)
        {
            // No validation here; a bad host or port surfaces only at connect time inside `send`.
            this.toIP = toIP;
            this.toPort = toPort;
            monitor = new System.Threading.Mutex();

        }



        /// <summary>
        /// Message is sent to Python
        /// </summary>
        /// <param name="message">Message</param>
        public void send(string message)
        {
                    // Blocks until no other `send` on this instance is running; every exit path
                    // below releases it exactly once.
                    monitor.WaitOne();
	                try
	                {
	                    global::PocketCoder.LogFile.LFW_Manager.Instance.log(global::PocketCoder.LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClient: "+Resources.getStr("Sending data to Python."));
	
                        // A new client per message, because the previous one was closed at the end
                        // of the last call.
                        tcpClient = new TcpClient();

                        NetworkStream netStream = null;
                        bool done = false;
                        // Repeats the connect only while it throws InvalidOperationException; a
                        // SocketException from Connect leaves the loop through the outer catch
                        // instead.
                        while (done==false)
                        {
                            try
                            {
                                // Once this and GetStream succeed, `done` ends the loop with
                                // `netStream` set, so the CanWrite check below never sees null.
                                tcpClient.Connect(toIP, toPort);
                                netStream = tcpClient.GetStream();
                                done = true;
                            }
                            catch (InvalidOperationException)
                            {
                                done = false;
                            }


                        }

	                    if (netStream.CanWrite)
	                    {
                            // ASCII encoding turns each non-ASCII character into '?'. The bytes
                            // are written with no length prefix or delimiter.
                            byte[] sendBytes = Encoding.ASCII.GetBytes(message);
	                        netStream.Write(sendBytes,0,sendBytes.Length);
	                        // Closing the stream after writing, before closing the client, ends
	                        // the message on the connection.
	                        netStream.Close();
	                    }
	                    else
	                    {
	                        global::PocketCoder.LogFile.LFW_Manager.Instance.log(global::PocketCoder.LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClient: "+Resources.getStr("Unable to write to specified stream. Discarding this message: ")+ message);
	                    }
	
	                    tcpClient.Close();
	
	                    // Release on the success path; the catch blocks release on their own
	                    // because this line is skipped when the try throws.
	                    monitor.ReleaseMutex();
	                }
	                catch (SocketException se)
	                {
                        global::PocketCoder.LogFile.LFW_Manager.Instance.log(global::PocketCoder.LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClient: Python "+Resources.getStr("Server not available!")+se);
                        tcpClient.Close();
                        monitor.ReleaseMutex();
	                    // Wraps the original SocketException as the inner exception so callers can
	                    // inspect the cause.
	                    throw new KernException("TCPClient: " + Resources.getStr("Server not available!"),se);
	                }
	                catch (System.IO.IOException ioe)
	                {
	                    global::PocketCoder.LogFile.LFW_Manager.Instance.log(global::PocketCoder.LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClient: "+Resources.getStr("Server not available!")+ioe);
                        tcpClient.Close();
                        monitor.ReleaseMutex();
	                    throw new KernException("TCPClient: "+Resources.getStr("Server not available!"),ioe);
	                }
                    catch (Exception e)
                    {
                        global::PocketCoder.LogFile.LFW_Manager.Instance.log(global::PocketCoder.LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClient: "+e.ToString());
                        tcpClient.Close();
                        monitor.ReleaseMutex();
                        // Unlike the two catches above, this one passes no inner exception; the
                        // original is only folded into the message text.
                        throw new KernException("TCPClient: " + Resources.getStr("Unknown error: ")+ e);
                    }
        }

        /// <summary>
        /// Closes the connection of the most recent `send`. Before any `send`, `tcpClient` is null;
        /// the resulting exception is caught and only logged.
        /// </summary>
        public void close()
        {
            try
            {
                tcpClient.Close();
            }
            catch (Exception e)
            {
                global::PocketCoder.LogFile.LFW_Manager.Instance.log(global::PocketCoder.LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE, "TCPClient: " + Resources.getStr("Error closing TCP connection:")+" " + e.ToString());
            }
        }
    }
}
