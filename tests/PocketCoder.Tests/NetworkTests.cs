/*
 * Drives the running program's multicast networking from a test socket that acts as another
 * instance. The tests cover how the program asks for and answers remote module lists and shows
 * them, and how data reaches a manual module's IO tab. They also check that own and malformed
 * packets are dropped, that large data is split and rejoined, and that NetData round-trips through
 * Serializer. Some tests point NetzwerkIO at a recording kern with netInit and always restore
 * Itf_Net.Instance in finally, so later tests see the program's own handling again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Entities;
using Gui;
using Xunit;
using static PocketCoder.Tests.Drive;

namespace PocketCoder.Tests
{
    /// <summary>
    /// The program's network (started by the fixture on 224.5.6.7:50001, routed over lo in the test
    /// command's namespace) talks to a second socket in the same group that plays another instance,
    /// in the wire format NetzwerkIO uses: sender¥receiver¥NetData-XML¥random number.
    /// </summary>
    [Collection("Program")]
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Random-number field of every packet the peer sends; PeerReceive uses it to recognise and
        /// skip the peer's own packets.
        /// </summary>
        private const int PeerRandom = 4711;
        private readonly IPEndPoint group = new IPEndPoint(IPAddress.Parse("224.5.6.7"), 50001);
        private readonly UdpClient peer = new UdpClient();

        public NetworkTests()
        {
            // ReuseAddress lets the peer bind the same port as the program's socket on the same
            // host; without it the Bind would fail while the program listens.
            peer.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            peer.Client.Bind(new IPEndPoint(IPAddress.Any, group.Port));
            peer.JoinMulticastGroup(group.Address);
            // Receive throws after 5 seconds instead of blocking forever, so a packet that never
            // arrives fails the test.
            peer.Client.ReceiveTimeout = 5000;
        }

        public void Dispose()
        {
            peer.Close();
        }

        private void PeerSend(int type, object data, string sender, string receiver)
        {
            NetData n = new NetData { type = type, data = data, modNameSender = sender, modNameReceiver = receiver };
            PeerSendRaw(sender + "¥" + receiver + "¥" + Serializer.ToXml(n, typeof(NetData)) + "¥" + PeerRandom);
        }

        private void PeerSendRaw(string packet)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(packet);
            peer.Send(bytes, bytes.Length, group);
        }

        /// <summary>The next NetData of the given type the program sent (the peer's own are skipped).</summary>
        private NetData PeerReceive(int type)
        {
            // Loops because the group socket also hears the peer's own sends and packets of other
            // types; only the first matching packet from the program is returned.
            while (true)
            {
                IPEndPoint from = null;
                string[] split = Encoding.UTF8.GetString(peer.Receive(ref from)).Split('¥');
                // Field 3 is the random number; packets carrying the peer's own value are its own
                // and are skipped.
                if (split[3] == PeerRandom.ToString()) continue;
                NetData n = (NetData)Serializer.FromXml(split[2], typeof(NetData));
                if (n.type == type) return n;
            }
        }

        /// <summary>
        /// Creates a MANUAL module and starts it, so it gets an IO tab and can take data addressed
        /// to it by name.
        /// </summary>
        private static void StartManualModule(string name)
        {
            PocketCoder.getKern_Gui().newModule(name, ModuleMode.MANUAL);
            PocketCoder.getKern_Gui().startModule(name);
        }

        [Fact]
        public void ActualizeListsTheModulesAnotherInstanceAnswersWithAsExternal()
        {
            // Asking for external modules makes the program send a type 1 packet; waiting for it
            // here means the answer below comes after the request.
            PocketCoder.getKern_Gui().externModules();
            PeerReceive(1);
            NetModuleList list = new NetModuleList();
            // The list carries each module as its own XML string, and the list's XML in turn
            // becomes the NetData's data.
            list.xmlModules.Add(Serializer.ToXml(new NetModule { name = "peerModule", status = "ACTIVE", mode = "MANUAL" }, typeof(NetModule)));
            PeerSend(2, Serializer.ToXml(list, typeof(NetModuleList)), "remModListSender", "remModListReceiver");

            // Polled with Until, because the answer is received on another thread and reaches the
            // list through GUI messages that Until pumps.
            Until(() => MainForm.Instance.MODULELISTEXT.Any(i => i.Text == "peerModule" && i.ImageIndex == 11));
        }

        /// <summary>A remote list that stops after its first module until go is set.</summary>
        private static IEnumerator<Module> SlowRemoteList(EventWaitHandle inFill, EventWaitHandle go)
        {
            yield return new Module("slowFirst", ModuleMode.MAIN, ModuleStatus.ACTIVE);
            inFill.Set();
            go.WaitOne();
            yield return new Module("slowSecond", ModuleMode.MAIN, ModuleStatus.ACTIVE);
        }

        [Fact]
        public void RemoteListArrivingOnAWorkerThreadReplacesTheShownListOnlyWhenWhole()
        {
            // Snapshot of the shown names before the slow list starts, to compare against while it
            // is half read.
            List<string> shown = MainForm.Instance.MODULELISTEXT.Select(i => i.Text).ToList();
            ManualResetEvent inFill = new ManualResetEvent(false), go = new ManualResetEvent(false);
            // recRemoteModuleList runs on a separate thread, as it would when called from the
            // network; it consumes the enumerator, which pauses after its first module.
            Thread network = new Thread(() => MainForm.Instance.recRemoteModuleList(SlowRemoteList(inFill, go)));
            network.Start();
            // Once inFill is set the first module has been taken, so the shown list is checked
            // mid-read.
            inFill.WaitOne();

            Assert.Equal(shown, MainForm.Instance.MODULELISTEXT.Select(i => i.Text));
            go.Set();
            // Until pumps GUI messages, so any invoke from the worker thread onto the GUI can
            // finish and the thread can end.
            Until(() => !network.IsAlive);
            // After the whole enumerator is read the shown list is exactly the two remote modules,
            // with the earlier entries replaced.
            Assert.Equal(new[] { "slowFirst", "slowSecond" }, MainForm.Instance.MODULELISTEXT.Select(i => i.Text));
        }

        [Fact]
        public void DataFromAnotherInstanceIsShownInTheIOTabOfItsManualReceiver()
        {
            StartManualModule("netReceiver");
            try
            {
                PeerSend(0, "hello from the peer", "peerModule", "netReceiver");

                // Single fails the test if there is not exactly one IO tab for the receiver.
                IOTabPage tab = MainForm.Instance.IOWINDOW.TABBER.TabPages.OfType<IOTabPage>().Single(p => p.MODNAME == "netReceiver");
                // The multiline text box of the tab is its output; the single-line one is its
                // input.
                TextBox output = tab.Controls.OfType<TextBox>().First(t => t.Multiline);
                Until(() => output.Text.Contains("hello from the peer"));
            }
            finally { PocketCoder.getKern_Gui().stopModule("netReceiver"); }
        }

        [Fact]
        public void RequestIsAnsweredWithTheActiveLocalModulesOnly()
        {
            StartManualModule("netActive");
            // Created but never started, so its status is not ACTIVE and it must be left out of
            // the answer.
            PocketCoder.getKern_Gui().newModule("netStopped", ModuleMode.MANUAL);
            try
            {
                // A type 1 request with the sender and receiver names swapped relative to the
                // answer the peer sends in the first test.
                PeerSend(1, null, "remModListReceiver", "remModListSender");

                NetModuleList answer = (NetModuleList)Serializer.FromXml((string)PeerReceive(2).data, typeof(NetModuleList));
                // The answer nests XML twice: the NetData's data is a NetModuleList, and each of
                // its items is a NetModule's XML string.
                List<NetModule> modules = answer.xmlModules.Cast<string>().Select(x => (NetModule)Serializer.FromXml(x, typeof(NetModule))).ToList();
                Assert.Contains(modules, m => m.name == "netActive" && m.status == "ACTIVE" && m.mode == "MANUAL");
                Assert.DoesNotContain(modules, m => m.name == "netStopped");
            }
            finally { PocketCoder.getKern_Gui().stopModule("netActive"); }
        }

        /// <summary>
        /// Stands in for the program's kern, recording each NetData passed to recData; Data is
        /// locked on both sides because NetzwerkIO calls recData while the test thread reads it.
        /// </summary>
        private class RecordingKern : KernNetInterface
        {
            public readonly List<NetData> Data = new List<NetData>();
            public void recData(NetData data) { lock (Data) Data.Add(data); }
            public void recModuleList(ModuleList e) { }
            public ModuleList getLocalModuleList() { return new ModuleList(); }
        }

        [Fact]
        public void OwnAndMalformedPacketsAreDroppedWithoutCostingTheNext()
        {
            RecordingKern kern = new RecordingKern();
            // Points NetzwerkIO at the recording kern, so packets the program accepts show up in
            // kern.Data instead of the GUI.
            NetzwerkIO.Instance.netInit(group.Port, group.Address.ToString(), kern);
            try
            {
                // Sent by the program itself, so it must be dropped on receipt as its own.
                NetzwerkIO.Instance.send(new NetData { type = 0, data = "own", modNameSender = "a", modNameReceiver = "b" });
                // 2000 characters with no separators cannot be split into the four fields, so it
                // must be dropped without stopping reception of the next packet.
                PeerSendRaw(new string('x', 2000));
                PeerSend(0, "from the peer", "a", "b");

                Until(() => { lock (kern.Data) return kern.Data.Count > 0; });
                // Exactly one datum arrived, the peer's, so neither the own packet nor the
                // malformed one reached the kern.
                Assert.Equal(new object[] { "from the peer" }, kern.Data.Select(d => d.data));
            }
            finally { NetzwerkIO.Instance.netInit(group.Port, group.Address.ToString(), Itf_Net.Instance); }
        }

        [Fact]
        public void DataLargerThanAPacketGoesInPiecesThatAreJoinedAgain()
        {
            RecordingKern kern = new RecordingKern();
            NetzwerkIO.Instance.netInit(group.Port, group.Address.ToString(), kern);
            try
            {
                // 40003 characters, far over one UDP datagram, so send has to split the XML into
                // several packets.
                string big = new string('x', 40000) + "END";
                NetzwerkIO.Instance.send(new NetData { type = 0, data = big, modNameSender = "a", modNameReceiver = "b" });

                List<string> pieces = new List<string>();
                // Pieces are read until their joined text ends with the closing NetData tag, which
                // only the last piece carries.
                while (!string.Concat(pieces).EndsWith("</xs:NetData>"))
                {
                    IPEndPoint from = null;
                    string[] split = Encoding.UTF8.GetString(peer.Receive(ref from)).Split('¥');
                    Assert.Equal(new[] { "a", "b" }, split.Take(2));
                    // Every piece keeps the full four-field format with sender and receiver, so a
                    // receiver can route each one.
                    Assert.Equal(4, split.Length);
                    pieces.Add(split[2]);
                }
                // More than one piece proves that send actually split the data.
                Assert.True(pieces.Count > 1);
                // the peer sends the pieces on as its own
                foreach (string piece in pieces)
                    PeerSendRaw("a¥b¥" + piece + "¥" + PeerRandom);

                Until(() => { lock (kern.Data) return kern.Data.Count > 0; });
                // Only the peer's copies are accepted, so this checks that the program rejoins the
                // pieces into the original 40003-character string.
                Assert.Equal(new object[] { big }, kern.Data.Select(d => d.data));
            }
            finally { NetzwerkIO.Instance.netInit(group.Port, group.Address.ToString(), Itf_Net.Instance); }
        }

        [Fact]
        public void NetDataCarryingAModuleListSurvivesTheRoundTrip()
        {
            NetModuleList list = new NetModuleList();
            // A name with angle brackets checks that XML escaping survives being nested inside two
            // more XML strings.
            list.xmlModules.Add(Serializer.ToXml(new NetModule { name = "m <1>", status = "ACTIVE", mode = "NOMAIN" }, typeof(NetModule)));
            string xml = Serializer.ToXml(new NetData { type = 2, data = Serializer.ToXml(list, typeof(NetModuleList)), modNameSender = "s", modNameReceiver = "r" }, typeof(NetData));

            NetData back = (NetData)Serializer.FromXml(xml, typeof(NetData));
            NetModuleList backList = (NetModuleList)Serializer.FromXml((string)back.data, typeof(NetModuleList));
            NetModule module = (NetModule)Serializer.FromXml((string)backList.xmlModules[0], typeof(NetModule));

            Assert.Equal(new object[] { 2, "s", "r" }, new object[] { back.type, back.modNameSender, back.modNameReceiver });
            Assert.Equal(new[] { "m <1>", "ACTIVE", "NOMAIN" }, new[] { module.name, module.status, module.mode });
        }
    }
}
