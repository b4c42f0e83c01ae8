using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gui;
using Xunit;
using Xunit.Abstractions;
using static PocketCoder.Tests.Drive;

[assembly: TestCollectionOrderer("PocketCoder.Tests.ClosingLast", "PocketCoder.Tests")]

namespace PocketCoder.Tests
{
    /// <summary>
    /// PC > Close ends the program that the other tests share, so it runs in a collection of its
    /// own, last.
    /// </summary>
    [Collection("Closing")]
    public class CloseTests
    {
        [Fact]
        public void CloseAfterEveryModuleIsRemovedLeavesTheNextStartAnEmptyList()
        {
            string list = (string)OptionStorage.Instance.getValue("ModuleList");
            MainForm.Instance.createModule("removed");
            using (FileStream file = new FileStream(list, FileMode.Create))
            {
                // the list an earlier Close left
                ModuleListSerializer.Serialize(PocketCoder.getMod().internModules(), file).Close();
            }

            foreach (string name in MainForm.Instance.MODULELISTINT.Select(i => i.Text).ToList())
            {
                MainWindowTests.Select(name);
                Answering(DialogResult.OK, () => MainForm.Instance.onRemove(null, EventArgs.Empty));
            }
            Assert.Empty(MainForm.Instance.MODULELISTINT);
            Answering(DialogResult.OK, () => MainWindowTests.Call(MainForm.Instance, "onRealclose", null, EventArgs.Empty));

            Assert.Equal(0, new ModuleListContextProvider().CountLocalModules());
            Assert.Empty(new ModListFiller(list).fillModuleList());
        }
    }

    [CollectionDefinition("Closing")]
    public class ClosingCollection : ICollectionFixture<ClosingFixture>
    {
    }

    /// <summary>
    /// Orders the Closing collection last, and tells the program's fixture that it ends the program.
    /// </summary>
    public class ClosingLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            List<ITestCollection> ordered = testCollections.OrderBy(c => c.DisplayName == "Closing").ToList();
            ProgramFixture.ClosedLater = ordered.Any(c => c.DisplayName == "Closing");
            return ordered;
        }
    }
}
