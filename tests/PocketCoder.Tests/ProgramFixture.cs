using System;
using System.Threading;
using System.Windows.Forms;
using Gui;
using PocketCoder.VP;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPLogics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PocketCoder.Tests
{
    /// <summary>
    /// Starts the program once for the tests of the "Program" and "Closing" collections, as the
    /// splash starts it: options, language, then PocketCoder.start. Message boxes of the log are
    /// switched off, since no one is there to close them. The test command runs on an empty
    /// /My Documents of its own.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        internal static PCSplash Splash;
        /// <summary>Set when the Closing collection runs after the others and ends the program.</summary>
        internal static bool ClosedLater;

        public ProgramFixture()
        {
            if (Splash != null)
                return;
            Splash = new PCSplash();
            PocketCoder.Instance.initOptions(Splash);
            OptionStorage.Instance.setValue("MBLevel", 0);
            PocketCoder.Instance.initLanguage("English", true);
            PocketCoder.Instance.start(Splash);
        }

        public virtual void Dispose()
        {
            if (!ClosedLater)
                Stop();
        }

        protected static void Stop()
        {
            if (PocketCoder.getMod() != null)
                PocketCoder.Instance.stop();
        }
    }

    public class ClosingFixture : ProgramFixture
    {
        public override void Dispose()
        {
            Stop();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// What the tests of the running program share.
    /// </summary>
    static class Drive
    {
        /// <summary>
        /// Waits until done, pumping the GUI's messages, since the program's threads invoke onto it.
        /// </summary>
        internal static void Until(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs an action that opens a message box, and answers the box as its user would.
        /// </summary>
        internal static void Answering(DialogResult answer, Action action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form.Modal)
                    {
                        form.DialogResult = answer;
                        break;
                    }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// The head of a page's row, selected as a tap selects it.
        /// </summary>
        internal static VPComponent Row(VPScope scope, int index)
        {
            VPComponentRow row = VPEnvironment.Instance.GetStartRow(scope);
            for (int i = 0; i < index; i++) row = row.Next;
            return VPEnvironment.Instance.Current = row.Head;
        }

        /// <summary>
        /// Replaces a component's logic as the context menu's items do.
        /// </summary>
        internal static VPComponent Put(VPComponent comp, VPLogic logic)
        {
            VPEnvironment.Instance.Replace(VPEnvironment.Instance.Current = comp, logic);
            return comp;
        }
    }
}
