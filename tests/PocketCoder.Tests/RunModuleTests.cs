/*
 * Runs generated Python modules through the running program and its Python core, and checks their
 * output, input prompts and messages between modules. It also covers stopping and restarting,
 * failure logging, and the handling of bad or split TCP messages. Module writes the module's file
 * and registers it, Start retries until the core accepts, and Tab, Output, Input and Asks read a
 * module's IO tab. Log entries from LFW_Manager collect in one static queue for the whole class,
 * so the assertions rely on module names to tell the tests apart.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Entities;
using Gui;
using PocketCoder.ExeCom;
using PocketCoder.LogFile;
using Xunit;
using static PocketCoder.Tests.Drive;

namespace PocketCoder.Tests
{
    /// <summary>
    /// Modules run by the program's Python core under python3, through Itf_GUI and Itf_Modul, the
    /// program's TCP server and client; each test writes the generated files of its modules.
    /// </summary>
    [Collection("Program")]
    public class RunModuleTests
    {
        /// <summary>
        /// Static and concurrent because the subscription below lives for the whole test run, and
        /// log events can arrive from the program's threads while a test reads the queue.
        /// </summary>
        static readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        readonly Itf_GUI gui = Itf_GUI.Instance;

        static RunModuleTests()
        {
            // Each entry is "level message", the exact form the log assertions match against.
            LFW_Manager.Instance.newLog += (sender, e) => log.Enqueue(e.logLevel + " " + e.logme);
        }

        [Fact]
        public void ActivatedModuleRunsAndItsOutputReachesItsTab()
        {
            Module("hello", ModuleMode.MAIN, "\tdef main(self):\n\t\toutput('Hello')\n\t\toutput('World')\n");

            Start("hello");

            Assert.Equal(ModuleStatus.ACTIVE, Itf_Modul.Instance.status("hello"));
            // Each output call adds one line ending in \r\n to the tab's output box.
            Until(() => Output("hello") == "Hello\r\nWorld\r\n");
        }

        [Fact]
        public void InputRequestShowsItsPromptAndTheAnswerGoesBackToTheModule()
        {
            Module("asker", ModuleMode.MAIN, "\tdef main(self):\n\t\toutput('Hi ' + input('Your name?'))\n");
            Start("asker");
            Until(() => Asks("asker", "Your name?"));

            MainForm.Instance.showModuleTab("asker");
            Label prompt = Tab("asker").Controls.OfType<Label>().First(l => l.Text == "Your name?");
            // Waits until no text box overlaps the prompt label vertically, so the prompt's layout
            // has settled before the answer is typed.
            Until(() => Tab("asker").Controls.OfType<TextBox>().All(box => box.Bottom <= prompt.Top || box.Top >= prompt.Top + prompt.PreferredHeight));
            Input("asker").Text = "Bob";
            Tab("asker").Controls.OfType<Button>().First().PerformClick();

            Until(() => Output("asker") == "Hi Bob\r\n");
            // Once the answer is sent, the input box goes back to read-only until the next
            // request.
            Assert.True(Input("asker").ReadOnly);
        }

        [Fact]
        public void ManualModuleSendsTextToANoMainModuleWhoseReceiveRuns()
        {
            // A NOMAIN module whose receive is called with the sender's name and the text,
            // printing them as "sender: text".
            Module("listener", ModuleMode.NOMAIN, "\tdef main(self):\n\t\tpass\n\tdef receive(self, _sender, _incoming):\n\t\toutput(_sender + ': ' + _incoming)\n");
            Module("hand", ModuleMode.MANUAL, null);
            Start("listener");
            Start("hand");
            // The combo box holds the possible receivers by name; choosing one decides where the
            // text goes.
            ComboBox receivers = Tab("hand").Controls.OfType<ComboBox>().First();

            MainForm.Instance.showModuleTab("hand");
            receivers.SelectedIndex = receivers.Items.IndexOf("listener");
            Input("hand").Text = "some text";
            Tab("hand").Controls.OfType<Button>().First().PerformClick();

            Until(() => Output("listener") == "hand: some text\r\n");
        }

        [Fact]
        public void DataOfAModuleAndPickledDataReachTheReceiverAndUnpickledDataItsTab()
        {
            Module("box", ModuleMode.MANUAL, null);
            Module("giver", ModuleMode.MAIN, "\tdef main(self):\n\t\tsend('box', 'hi')\n\t\tsend('box', [1, 'a'])\n");
            Start("box");

            Start("giver");
            // The list arrives as its Python representation, so a non-string payload is also shown
            // in the receiver's tab.
            Until(() => Output("box") == "hi\r\n[1, 'a']\r\n");

            // A raw message sent as the core would send it; the test expects its trailing text to
            // end up in box's output.
            Tell("A3.box5.giver" + "unpickled");
            Until(() => Output("box").EndsWith("unpickled\r\n"));
        }

        [Fact]
        public void StopEndsAModuleWaitingForInputAndRestartAndStopAllWork()
        {
            Module("waiter", ModuleMode.MAIN, "\tdef main(self):\n\t\toutput('started')\n\t\tinput('wait')\n");
            // The class-level n and an endless loop keep this module busy until it is stopped.
            Module("spinner", ModuleMode.MAIN, "\tn = 0\n\tdef main(self):\n\t\twhile True:\n\t\t\tself.n = self.n + 1\n");
            // Thread count of the core before the modules start, used at the end to see that their
            // threads are gone.
            int threads = CoreThreads();
            Start("waiter");
            Start("spinner");
            Until(() => Asks("waiter", "wait"));

            gui.stopModule("waiter");
            Assert.Equal(ModuleStatus.STOPPED, Itf_Modul.Instance.status("waiter"));
            // Stopping a module also removes its IO tab.
            Assert.Null(Tab("waiter"));
            gui.startModule("waiter");
            // A restart runs main again from the beginning, so the first output and the prompt
            // appear anew.
            Until(() => Output("waiter") == "started\r\n" && Asks("waiter", "wait"));

            gui.stopAllModules();
            Assert.Equal(ModuleStatus.STOPPED, Itf_Modul.Instance.status("waiter"));
            Assert.Equal(ModuleStatus.STOPPED, Itf_Modul.Instance.status("spinner"));
            // Polled because the core's module threads may take a moment to end after
            // stopAllModules returns.
            Until(() => CoreThreads() == threads);
        }

        [Fact]
        public void TabsAreRebuiltAndStoppedWhileTheInputOfOneHasTheFocus()
        {
            Module("typed", ModuleMode.MANUAL, null);
            Start("typed");
            MainForm.Instance.showModuleTab("typed");
            // The input box gets the focus, so the rebuild and the stop below run while a control
            // of the tab is focused.
            MainForm.Instance.IOWINDOW.Activate();
            Input("typed").Focus();
            Until(() => Input("typed").Focused);

            MainForm.Instance.actualize();
            gui.stopModule("typed");
            Assert.Null(Tab("typed"));
        }

        [Fact]
        public void LogOfAModuleAndItsFailureReachTheLog()
        {
            Module("faulty", ModuleMode.MAIN, "\tdef main(self):\n\t\tlog('note')\n\t\toutput(1 / 0)\n\t\toutput('never')\n");

            Start("faulty");

            Until(() => log.Contains("USER_MESSAGE note") && log.Contains("ERROR_MESSAGE Module faulty failed: ZeroDivisionError: division by zero"));
            // The exception ends main before any output, so output('never') never runs and the tab
            // stays empty.
            Assert.Equal("", Output("faulty"));
        }

        [Fact]
        public void CoreLogsMessagesWithWrongParametersCorruptedDataOrAnUnknownModule()
        {
            // Connects straight to the core's port to send it malformed messages.
            TCPClient core = new TCPClient("localhost", 60001);

            // Retried until no KernException is raised, because the core may not listen yet; the
            // two sends after it go to a listening core.
            Retry(() => core.send("4" + "5.alpha" + "x"));
            core.send("2" + "9.ab");
            core.send("2" + "7.nothere");

            // The core quotes each rejected message in full in its log entry.
            Until(() => log.Contains("ERROR_MESSAGE Python core: received a wrong number of parameters: '45.alphax'")
                && log.Contains("ERROR_MESSAGE Python core: received corrupted data: '29.ab'")
                && log.Contains("ERROR_MESSAGE Python core: unknown module nothere"));
        }

        [Fact]
        public void ProgramDropsCorruptedDataAndRejectsUnknownModules()
        {
            // A message without the expected parameters; the program logs it as corrupted.
            Tell("8" + "no parameter");

            Until(() => log.Any(l => l.StartsWith("ERROR_MESSAGE Received corrupted Data.")));
            // Starting or stopping a module the program does not know raises KernException.
            Assert.Throws<KernException>(() => gui.startModule("nothere"));
            Assert.Throws<KernException>(() => gui.stopModule("nothere"));
        }

        [Fact]
        public void MessageArrivingInPiecesIsTakenWholeAndAConnectionWithoutOneEnds()
        {
            Module("pieces", ModuleMode.MANUAL, null);
            Start("pieces");
            string text = new string('x', 3000) + "END";
            // 3012 bytes: the one-character prefix, the 8-character part and the 3003-character
            // text.
            byte[] message = Encoding.ASCII.GetBytes("8" + "6.pieces" + text);

            // Opens and closes a connection without any message; the CPU check at the end confirms
            // no handler keeps spinning on it.
            new TcpClient("localhost", 49999).Close();
            using (TcpClient client = new TcpClient("localhost", 49999))
            {
                // The first 1000 bytes, a pause, then the remaining 2012, so the message can reach
                // the program in separate reads that it must join.
                client.GetStream().Write(message, 0, 1000);
                Thread.Sleep(200);
                client.GetStream().Write(message, 1000, message.Length - 1000);
            }

            Until(() => Output("pieces") == text + "\r\n");
            TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            // Under half a second of CPU time in one idle second shows that no handler loops on
            // the closed connections.
            Assert.True(Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(500), "a handler spins");
        }

        /// <summary>
        /// Writes py__&lt;name&gt;.py into the ModuleFolder option, with the code placed under
        /// "class PCModule:", so its lines must start with a tab; MANUAL modules pass null and get
        /// no file.
        /// </summary>
        static void Module(string name, ModuleMode mode, string code)
        {
            if (code != null)
                File.WriteAllText((string)OptionStorage.Instance.getValue("ModuleFolder") + "py__" + name + ".py", "class PCModule:\n" + code);
            Itf_GUI.Instance.newModule(name, mode);
        }

        /// <summary>
        /// The first message may come before the core listens.
        /// </summary>
        static void Start(string name)
        {
            Retry(() => Itf_GUI.Instance.startModule(name));
        }

        static void Retry(Action action)
        {
            // Until repeats the action until it runs without KernException, and fails the test
            // after its 10-second limit.
            Until(() => { try { action(); return true; } catch (KernException) { return false; } });
        }

        /// <summary>
        /// A message to the program as the core sends it.
        /// </summary>
        static void Tell(string message)
        {
            using (TcpClient client = new TcpClient("localhost", 49999))
                client.GetStream().Write(Encoding.ASCII.GetBytes(message), 0, message.Length);
        }

        static IOTabPage Tab(string name)
        {
            return MainForm.Instance.IOWINDOW.TABBER.TabPages.Cast<IOTabPage>().FirstOrDefault(t => t.MODNAME == name);
        }

        static string Output(string name)
        {
            // Null when the module has no tab, otherwise the text of the multiline output box.
            return Tab(name) == null ? null : Tab(name).Controls.OfType<TextBox>().First(t => t.Multiline).Text;
        }

        static TextBox Input(string name)
        {
            return Tab(name).Controls.OfType<TextBox>().First(t => !t.Multiline);
        }

        static bool Asks(string name, string prompt)
        {
            // True only when the tab exists, its input is editable and a label shows the given
            // prompt.
            return Tab(name) != null && !Input(name).ReadOnly && Tab(name).Controls.OfType<Label>().Any(l => l.Text == prompt);
        }

        static int CoreThreads()
        {
            // Picks the first process whose command line starts with "python" as its whole first
            // argument, and counts its threads as the entries of /proc/<pid>/task.
            Process core = Process.GetProcesses().First(p => File.ReadAllText("/proc/" + p.Id + "/cmdline").StartsWith("python\0"));
            return Directory.GetDirectories("/proc/" + core.Id + "/task").Length;
        }
    }
}
