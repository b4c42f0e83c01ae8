using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using PocketCoder.LogFile;
using Entities;


namespace PocketCoder
{
    /// <summary>
    /// ungefähre Anleitung zum Lesen dieses NetzwerkIO.cs:
    /// 
    /// erstmal kommt die ganz normale UDP-Kommunikation, das Netzwerk wird gestartet mit NetzwerkIO.Instance.netInit;
    /// danach soll die Liste der Remote-Module abgeholt werden (also, welche Module laufen auf anderen PKs...?)
    /// diese wird auf dem PK, der die Anfrage senden möchte (durch Aufruf von getRemoteModuleList())
    /// als NetData type = 1 verschickt.
    ///     dazu hört der Netzwerkthread auf Pakete, die von der Kommunikationsmethode send() (der generischen),
    ///     bei der Instanziierung im Konstruktor mit einer RandomNummer versehen werden - aber nicht von recv() gehört werden
    /// die empfangene NetData.type = 1 wird von der KernNetInterface genauso an den Userthread weitergegeben wie
    /// typ = 0 (NetData) - bei NetData type = 1 wird erkannt, dass sie nur eine Anfrage nach der lokalen Modulliste ist,
    /// woraufhin sie NetData type = 2 mit den lokalen Modul (typkonvertiert mit Serializer in NetModul) verschickt.
    /// Der PK, der die ursprüngliche Anfrage stellte, empfängt diese Antwort und gibt sie weiter an den Kern, der die
    /// remModList setzt.
    /// 
    /// nebenbei natürlich: das hier- die Modulliste sind nicht unsere Module, sondern InformationOut-Instanzen der Module.
    ///     MAINModule sind dabei InformationOut, Receive und InformationIn
    ///     NOMAINModule sind InformationOut, InformationIn
    /// 
    /// </summary>
    class NetzwerkIO : NetKernInterface
    {
        /// <summary>
        /// Every datagram has the form sender¥receiver¥payload¥random and is at most BUFFERSIZE
        /// bytes. A payload that itself contains SPLITCHAR yields more than four fields on receipt
        /// and is dropped.
        /// </summary>
        private const int BUFFERSIZE = 32768;
        private const char SPLITCHAR = '¥';
        /// <summary>
        /// 8192 characters at up to 3 UTF-8 bytes each make at most 24576 bytes, which leaves room
        /// for the header within 32768.
        /// </summary>
        private const int PIECESIZE = BUFFERSIZE / 4; //Zeichen der Daten je Paketstück (UTF-8: bis zu 3 Bytes je Zeichen)

        //Singleton: Instanz des Netzwerks
        private static NetzwerkIO _instance;

        //Objekte
        private Socket socket; //Senden- und Emfpangen-Socket
        private IPEndPoint ipep; //Sender-Endpoint
        private IPEndPoint remoteEnd; //Multicast-Endpoint
        private IPAddress multicastIp; //Multicast-IP
        private byte[] sendBuffer; //Buffer für UDP-Nachrichten
        private byte[] recvBuffer; //Buffer für UDP-Nachrichten
        private Thread receiveThread; //Threadreferenz für den Empfangsthread
        private Hashtable moduleData; //Hashtable mit Packetstücken, plus Info über noch fehlende Packetstücke
        private KernNetInterface Kern; //Referenz auf den übergeordneten Kern
        private bool netState; //true wenn das Netz initialisiert wurde
        /// <summary>
        /// Tags every datagram this instance sends. recv skips datagrams carrying its own number,
        /// so its own multicasts are not processed; two instances drawing the same number would
        /// ignore each other.
        /// </summary>
        private int random; //Zufallszahl für Socketempfang

        //Singleton-Service
        public static NetzwerkIO Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NetzwerkIO();
                }
                return _instance;
            }
        }

        //Konstruktor
        private NetzwerkIO()
        {
            netState = false;
            Random rNo = new Random();
            random = rNo.Next();
            LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, Resources.getStr("Random number:") + " " + random);
            sendBuffer = new byte[BUFFERSIZE];
            recvBuffer = new byte[BUFFERSIZE];
            moduleData = new Hashtable();
        }

        /// <summary>
        /// Initzialisiert den UDP-Socket und joint die Multicast-Gruppe
        /// </summary>
        public void netInit(int port, String multicastgroup, KernNetInterface myKern)
        {
            //Inits für das Netzwerk
            try
            {
                Kern = myKern;
                // Only the first successful call opens the socket; later calls just replace Kern.
                if (!netState)
                {
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Creating UDP socket..."));
                    //Allgemeine Sockeninitialisierung
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("UDP socket initialized"));

                    //IPEndpunkt des Senders initialisieren, auf einen Port binden
                    ipep = new IPEndPoint(IPAddress.Any, port);
                    // Bound on the same port the multicast target uses, so all instances have to
                    // agree on one port to hear each other.
                    socket.Bind(ipep);
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("UDP socket listening on port") + port);
                    //binden ok
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Joining multicast group") + multicastgroup);

                    //remoteEnd: Zielinfo für das Multicasting
                    remoteEnd = new IPEndPoint(IPAddress.Parse(multicastgroup), port);
                    multicastIp = IPAddress.Parse(multicastgroup);

                    //Socketoptionen setzen: Multicast
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastIp, IPAddress.Any));
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Successfully joined multicast group") + multicastgroup);

                    //Senden&Empfangen anschmeissen
                    recvInit();
                    // netState turns true only after the receive thread is running. On any failure
                    // the socket is closed and the cause is wrapped in a NetException.
                    netState = true;
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, Resources.getStr("Network is up and running"));
                }
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, Resources.getStr("Network not initialized"));
                if (socket != null) socket.Close();
                throw new NetException(Resources.getStr("Initializing network failed"), e);
            }


        }

        /// <summary>
        /// Empfängt UDP-Pakete im einem eigenen Thread,
        /// </summary>
        private void recv()
        {
            while (true)//Empfangsschleife
            {
                int received;
                // A SocketException skips to the next receive instead of ending the thread.
                try { received = socket.Receive(recvBuffer); }
                catch (SocketException) { continue; }
                if (received > 0)
                {
                    String tempStr = Encoding.UTF8.GetString(recvBuffer, 0, received);

                    string[] split = tempStr.Split(SPLITCHAR);//Aufteilung der empfangenen Packete
                    try
                    {
                        // Fewer than four fields make split[3] throw, and more than four reach the
                        // NetException below. Either way the catch logs the message and the
                        // datagram is dropped.
                        Int32 randTmp = Int32.Parse(split[3]); //holt sich der Wert nach den dritten splitchar
                        recvBuffer = new byte[BUFFERSIZE];
                        if (split.Length == 4)
                        {
                            if (randTmp != random)
                            {

                                // A payload that starts with the XML declaration and holds the
                                // closing NetData tag is a whole message. The first piece of a
                                // split message starts with the declaration but lacks the closing
                                // tag, so it goes to the joining branch.
                                if (split[2].IndexOf("<?xml") == 0 && split[2].IndexOf("</xs:NetData>") != -1)
                                { //Prüft ob die übergebenen Daten Serialized sind

                                    //KernNetInterface Objekt deserialisieren
                                    NetData newdata = (NetData)Serializer.FromXml(split[2], typeof(NetData));
                                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Deserializing done"));

                                    // Type 0 is data for the kernel, 1 a request for the module
                                    // list, and 2 a module list; other values are ignored.
                                    if (newdata.type == 0) //Nachricht
                                    {
                                        Kern.recData(newdata);
                                        LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Data package processed"));
                                    }
                                    else if (newdata.type == 1) //Anfrage von einem anderen Modul nach Modulen
                                    {
                                        sendLocalModuleList();
                                    }
                                    else if (newdata.type == 2)//erhaltene Modulliste
                                    {
                                        processIncomingModuleList((String)newdata.data);
                                    }

                                }
                                else
                                { //Paketstück zwischenspeichern und zusammensetzen
                                    // Pieces are keyed by sender and receiver only and appended in
                                    // arrival order. Joining relies on the pieces of one message
                                    // arriving in order and not interleaved with another message
                                    // for the same pair.
                                    String moduleKey = split[0] + SPLITCHAR + split[1];
                                    if (!moduleData.ContainsKey(moduleKey))
                                    {
                                        moduleData.Add(moduleKey, "");
                                    }
                                    String storedData = (String)moduleData[moduleKey];
                                    String joinedData = storedData + split[2];
                                    moduleData[moduleKey] = joinedData;

                                    // The message counts as complete once the joined text starts
                                    // with the declaration and holds the closing tag; until then
                                    // the partial text stays in moduleData.
                                    if (joinedData.IndexOf("<?xml") == 0 && joinedData.IndexOf("</xs:NetData>") != -1)
                                    {
                                        NetData joinedNetData = (NetData)Serializer.FromXml(joinedData, typeof(NetData));

                                        if (joinedNetData.type == 0) //Nachricht
                                        {
                                            Kern.recData(joinedNetData);
                                            LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Data package processed"));
                                        }
                                        else if (joinedNetData.type == 1) //Anfrage von einem anderen Modul nach Modulen
                                        {
                                            sendLocalModuleList();
                                        }
                                        else if (joinedNetData.type == 2)//erhaltene Modulliste
                                        {
                                            processIncomingModuleList((String)joinedNetData.data);
                                        }
                                        // The entry is removed only after dispatch. If
                                        // deserializing or dispatch throws, the entry stays and
                                        // later pieces for the same key are appended to it.
                                        moduleData.Remove(moduleKey);
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new NetException(Resources.getStr("Receiving data failed. (Invalid data structure)"));
                        }
                    }
                    catch (Exception e)
                    {
                        LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, e.Message);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Replies with type 2. Each module is serialized to XML on its own and the list of those
        /// strings is serialized again, so processIncomingModuleList unwraps twice. The reply goes
        /// to the whole group, not only to the requester.
        /// </summary>
        private void sendLocalModuleList()
        {
            NetData remModData;
            remModData = new NetData();
            remModData.type = 2;
            remModData.modNameReceiver = "remModListReceiver";
            remModData.modNameSender = "remModListSender";

            
            ModuleList tempModuleList = Kern.getLocalModuleList();
            NetModuleList tempNMList = new NetModuleList();
            for (int i = 0; i < tempModuleList.Count; i++)
            {
                string tempNetModuleXML = Serializer.ToXml(new NetModule()
                {
                    name = tempModuleList[i].Name, 
                    status = tempModuleList[i].Status.ToString() , 
                    mode = tempModuleList[i].Modus.ToString()
                }, typeof(NetModule));

                tempNMList.xmlModules.Add(tempNetModuleXML);
            }
            remModData.data = Serializer.ToXml(tempNMList, typeof(NetModuleList));
            send(remModData);
            LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Sent internal module list"));

        }
        private void processIncomingModuleList(String xmlModuleList)
        {
            NetModuleList tempNMList = (NetModuleList)Serializer.FromXml(xmlModuleList, typeof(NetModuleList));

            ModuleList remList = new ModuleList();
            for (int i = 0; i < tempNMList.xmlModules.Count; i++)
            {
                NetModule tempNetModule = (NetModule)Serializer.FromXml((String)tempNMList.xmlModules[i], typeof(NetModule));
                // Mode and status travel as enum names from ToString and are parsed
                // case-insensitively. An unknown name throws, and in recv that drops the whole
                // list.
                Module remModule = new Module(tempNetModule.name, (ModuleMode)Enum.Parse(typeof(ModuleMode), tempNetModule.mode, true), (ModuleStatus)Enum.Parse(typeof(ModuleStatus), tempNetModule.status, true));

                remList.Add(remModule);

            }
            Kern.recModuleList(remList);
        }
        /// <summary>
        /// schickt eine Anfrage an die anderen Pockethirns, dass sie ihre laufenden Module zurückschicken
        /// sollen.
        /// </summary>
        public void getRemoteModuleList()
        {
            // Announces the local list first, then sends the type 1 request; every instance that
            // receives the request answers with its own type 2 list.
            sendLocalModuleList();
            NetData remModData;
            remModData = new NetData();
            remModData.type = 1;
            remModData.modNameReceiver = "remModListSender";
            remModData.modNameSender = "remModListReceiver";
            try
            {
                send(remModData);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE | LFW_Manager.LogLevel.DEBUG_MESSAGE, Resources.getStr("Request for remote module list failed"));
                throw new NetException(Resources.getStr("Request for remote module list failed"), e);
            }
        }

        /// <summary>
        /// Initialisiert den Empfangsthread
        /// </summary>
        private void recvInit()
        {
            // Empfangsthread
            try
            {
                receiveThread = new Thread(new ThreadStart(this.recv));
                // A background thread does not keep the process alive once the foreground threads
                // have ended.
                receiveThread.IsBackground = true;
                receiveThread.Start();

            }
            catch (Exception e)
            {
                throw new NetException(Resources.getStr("Couldn't start receiving thread"), e);
            }
        }

        /// <summary>
        /// Versendet einen beliebigen String an die Multicastgruppe, Splittet Pakete > BUFFERSIZE
        /// </summary>
        public void send(NetData n)
        {
            try
            {
                String stmp = Serializer.ToXml(n, typeof(NetData));
                String rest = stmp;
                do
                {
                    // Example with a 40000-character ASCII XML text: it does not fit, so the first
                    // 8192 characters go out as one piece. The remaining 31808 plus a header under
                    // 960 bytes fit into 32768 bytes and are sent whole, two datagrams in all.
                    stmp = n.modNameSender + SPLITCHAR + n.modNameReceiver + SPLITCHAR + rest + SPLITCHAR + random;
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Outgoing data:") + stmp);

                    // The size check covers the whole datagram including the header, counted in
                    // UTF-8 bytes rather than characters.
                    if (Encoding.UTF8.GetByteCount(stmp) <= BUFFERSIZE)//Falls Paket <= BUFFERSIZE Bytes
                    {
                        sendBuffer = Encoding.UTF8.GetBytes(stmp);
                        socket.SendTo(sendBuffer, remoteEnd);
                        sendBuffer = new byte[BUFFERSIZE];
                        break;
                    }
                    else
                    {
                        //jedes Stück trägt Sender, Empfänger und Zufallszahl; PIECESIZE Zeichen passen in BUFFERSIZE Bytes
                        sendBuffer = Encoding.UTF8.GetBytes(n.modNameSender + SPLITCHAR + n.modNameReceiver + SPLITCHAR + rest.Substring(0, PIECESIZE) + SPLITCHAR + random);
                        socket.SendTo(sendBuffer, remoteEnd);
                        rest = rest.Substring(PIECESIZE);// den Rest
                        sendBuffer = new byte[BUFFERSIZE];
                    }
                }
                while (rest.Length > 0);
            }
            catch (Exception e)
            {
                throw new NetException(Resources.getStr("Sending data failed"), e);
            }

        }

        /// <summary>
        /// Shutddown des Netzwerksockets, Beenden des Empfangsthreads
        /// </summary>
        public void netKill()
        {
            if (netState)
            {
                try
                {
                    // netState turns false only if both steps succeed; otherwise a later call runs
                    // them again.
                    receiveThread.Abort();
                    socket.Close();
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, Resources.getStr("Network closed"));
                    netState = false;
                }
                catch (Exception e)
                {
                    throw new NetException(Resources.getStr("Couldn't properly shutdown the network"), e);
                }

            }
        }
    }
}
