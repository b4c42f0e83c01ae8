/*
 * Checks that the fixture's start leaves MainForm as the program's visible GUI and creates the
 * visual programming, network and module components.
 */
using Gui;
using Xunit;

namespace PocketCoder.Tests
{
    [Collection("Program")]
    public class StartTests
    {
        [Fact]
        public void StartBringsUpTheMainWindowWithItsComponents()
        {
            Assert.Same(MainForm.Instance, PocketCoder.getGUI());
            Assert.True(MainForm.Instance.Visible);
            Assert.NotNull(PocketCoder.getVP());
            Assert.NotNull(PocketCoder.getNet());
            Assert.NotNull(PocketCoder.getMod());
        }
    }
}
