/*
 * Checks that ModuleListSerializer writes and reads back a module list with name, mode, status and
 * path. An empty stream reads as null and a cut-off XML document as an empty list. A second test
 * checks that LogFileWriter forwards to its CallBack only the log levels in its mask, and nothing
 * once unregistered.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Entities;
using PocketCoder.LogFile;
using Xunit;

namespace PocketCoder.Tests
{
    public class OptionsAndListTests
    {
        /// <summary>
        /// Records, in arrival order, every value the writer passes to callme.
        /// </summary>
        private class Catch : CallBackProvider
        {
            public List<object> Got = new List<object>();
            public void callme(object data) { Got.Add(data); }
        }

        [Fact]
        public void ModuleListSerializerRoundTripKeepsEveryFieldAndAnEmptyFileGivesNullADamagedOneAnEmptyList()
        {
            ModuleList list = new ModuleList();
            list.Add(new Module("a", ModuleMode.MAIN, ModuleStatus.ERROR));
            list.Add(new Module("b", ModuleMode.NOMAIN, ModuleStatus.STOPPED));
            list[0].Path = "\\My Documents\\PocketCoder\\a.vp";
            MemoryStream stream = new MemoryStream();

            // Serialize returns something the test closes; ToArray still reads a closed
            // MemoryStream's bytes, so the read-back uses a fresh stream over them.
            ModuleListSerializer.Serialize(list, stream).Close();
            ModuleList back = ModuleListSerializer.Deserialize(new MemoryStream(stream.ToArray()));

            Assert.Equal(2, back.Count);
            Module a = back[back.IndexOf("a")];
            Assert.Equal(ModuleMode.MAIN, a.Modus);
            Assert.Equal(ModuleStatus.ERROR, a.Status);
            Assert.Equal("\\My Documents\\PocketCoder\\a.vp", a.Path);
            Assert.Equal(ModuleMode.NOMAIN, back[back.IndexOf("b")].Modus);

            // A stream with no bytes gives null, while the damaged document below gives an empty
            // list; callers must handle both.
            Assert.Null(ModuleListSerializer.Deserialize(new MemoryStream()));
            LFW_Manager.createInstance();
            Assert.Equal(0, ModuleListSerializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes("<SaveModList><mods>"))).Count);
        }

        [Fact]
        public void LogFileWriterPassesOnlyTheLevelsOfItsMask()
        {
            Catch got = new Catch();
            LogFileWriter writer = new LogFileWriter();
            writer.CallBack = got;
            try
            {
                // With the writer's starting mask, the user message is passed on and the debug
                // message is not, as the expected result shows.
                LFW_Manager.Instance.logUser("user");
                LFW_Manager.Instance.logDebug("debug");
                // From here the mask is DEBUG and VERBOSE only, so the error is dropped and the
                // verbose message is passed.
                writer.Level = LFW_Manager.LogLevel.DEBUG_MESSAGE | LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE;
                LFW_Manager.Instance.logError("error");
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, "verbose");

                Assert.Equal(new object[] { "user", "verbose" }, got.Got);
                // logsLevel is true when the argument shares at least one flag with the mask:
                // DEBUG|USER overlaps DEBUG|VERBOSE on DEBUG, while ERROR shares none.
                Assert.True(writer.logsLevel(LFW_Manager.LogLevel.DEBUG_MESSAGE | LFW_Manager.LogLevel.USER_MESSAGE));
                Assert.False(writer.logsLevel(LFW_Manager.LogLevel.ERROR_MESSAGE));
            }
            finally
            {
                writer.Unregister();
            }
            LFW_Manager.Instance.logDebug("gone");
            // The count stays at 2 because Unregister stops the writer from receiving later
            // messages.
            Assert.Equal(2, got.Got.Count);
        }
    }
}
