using System;
using Gui;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PocketCoder.Tests
{
    /// <summary>
    /// Starts the program once for the tests of the "Program" collection, as the splash starts it:
    /// options, language, then PocketCoder.start. Message boxes of the log are switched off, since no
    /// one is there to close them. The test command runs on an empty /My Documents of its own.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        internal PCSplash Splash;

        public ProgramFixture()
        {
            Splash = new PCSplash();
            PocketCoder.Instance.initOptions(Splash);
            OptionStorage.Instance.setValue("MBLevel", 0);
            PocketCoder.Instance.initLanguage("English", true);
            PocketCoder.Instance.start(Splash);
        }

        public void Dispose()
        {
            PocketCoder.Instance.stop();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
