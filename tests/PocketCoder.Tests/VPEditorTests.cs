/*
 * Builds small programs in the VP editor through the same calls the row context menu makes, then
 * checks the row listing, the variable manager, the info panel text or the Python the translator
 * produces. Each test starts from a freshly created module. BuildCounter and GlobalArray set up
 * shared shapes so that renaming, deleting, copying and translating can be checked on the same
 * program. The tests all act on the one VPEnvironment singleton, so the Program collection runs
 * them one after another instead of in parallel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PocketCoder.VP;
using PocketCoder.VP.VPControls;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPTranslation;
using Xunit;
using static PocketCoder.Tests.Drive;

namespace PocketCoder.Tests
{
    /// <summary>
    /// The VP editor's operations, done as VPContextHandler does them on a row's context menu:
    /// Env.Current is the tapped block, menu items call VPEnvironment, VPFactory and the clipboard,
    /// Set and Rename go through the input control, arrays through VPCreateArrayControl.
    /// </summary>
    [Collection("Program")]
    public class VPEditorTests
    {
        /// <summary>
        /// Every helper reads the singleton through this property, so all edits in a test land in
        /// the same environment.
        /// </summary>
        static VPEnvironment Env { get { return VPEnvironment.Instance; } }

        public VPEditorTests()
        {
            // Close(false) discards the module the previous test left open. Only then are a fresh
            // module named vptest created, opened and its form shown, in that order.
            Env.Close(false);
            Env.CreateDefault("vptest");
            Env.Open();
            Env.MainForm.Show();
        }

        /// <summary>
        /// Walks the Next chain from the scope's start row and writes each row as "depth headText",
        /// joined by '|'. For example, a while holding one output reads "0 while|1 output|1
        /// &lt;&lt;Block&gt;&gt;".
        /// </summary>
        static string Rows(VPScope scope)
        {
            List<string> rows = new List<string>();
            for (VPComponentRow row = Env.GetStartRow(scope); row != null; row = row.Next) rows.Add(row.Niveau + " " + row.Head.Text);
            return string.Join("|", rows);
        }

        /// <summary>
        /// Looks up a logic by its menu key, such as "while" or "&lt;", and hands it with the
        /// component to Put. Callers reach the new slots through the returned component's Children.
        /// </summary>
        static VPComponent Menu(VPComponent comp, string key)
        {
            return Put(comp, Env.Manager.GetLogic(key));
        }

        /// <summary>
        /// Like Menu, but uses the primitive package's constructor, which the builders use to make
        /// a row with a left name and a right value.
        /// </summary>
        static VPComponent Primitive(VPComponent comp)
        {
            return Put(comp, VPFactory.PrimPackage.Constructor);
        }

        /// <summary>
        /// Fills the input dialog and presses Ok as a user would. In this file, false is passed
        /// when naming a new variable, and true when setting a value or renaming.
        /// </summary>
        static void Type(VPComponent comp, bool rename, string text)
        {
            // Current must be set first, because OpenInputDialog is given no component of its own.
            Env.Current = comp;
            Env.OpenInputDialog(rename);
            Env.InputControl.TextField.Text = text;
            Ok(Env.InputControl).PerformClick();
        }

        static Button Ok(Control control)
        {
            // Finds Ok by its localized caption. First throws if no button carries that text.
            return control.Controls.OfType<Button>().First(b => b.Text == Resources.getStr("Ok"));
        }

        static string Box(string panel, string box)
        {
            // Reads a text box inside a named info panel, for example tracerBox in tracerPanel,
            // where CheckTranslation reports.
            return Env.InfoPanel.Controls[panel].Controls[box].Text;
        }

        /// <summary>Global: count = 5, Main: i = 0 and while i &lt; count: output(i).</summary>
        static void BuildCounter()
        {
            // Each right side is first replaced by the Integer placeholder and only then typed, so
            // "5" and later "0" go into an Integer slot. This gives count = 5 in Global and i = 0
            // in Main.
            VPComponent count = Primitive(Row(VPScope.GLOBAL, 0));
            Type(count.GetLeftChild(), false, "count");
            Env.Replace(Env.Current = count.GetRightChild(), Env.Manager.GetPlaceholderLogic(VPPlaceholders.INTEGER));
            Type(count.GetRightChild(), true, "5");

            VPComponent i = Primitive(Row(VPScope.MAIN, 0));
            Type(i.GetLeftChild(), false, "i");
            Env.Replace(Env.Current = i.GetRightChild(), Env.Manager.GetPlaceholderLogic(VPPlaceholders.INTEGER));
            Type(i.GetRightChild(), true, "0");

            // Row 1 of Main is the block under the assignment. The while's condition becomes "<"
            // and both operands are bound. count is looked up from MAIN yet resolves to the global
            // one.
            VPComponent lt = Menu(Menu(Row(VPScope.MAIN, 1), "while").Children[0], "<");
            Env.Factory.ReplaceByAssignment((VPDynComponent)lt.Children[0], Env.Manager.GetVariable("i", VPScope.MAIN));
            Env.Factory.ReplaceByAssignment((VPDynComponent)lt.Children[1], Env.Manager.GetVariable("count", VPScope.MAIN));
            // Row 2 is the block nested in the while. Afterwards Main reads "0 =|0 while|1
            // output|1 <<Block>>|0 <<Block>>".
            VPComponent arg = Menu(Row(VPScope.MAIN, 2), "output").Children[0];
            Env.Replace(Env.Current = arg, Env.Manager.GetPlaceholderLogic(VPPlaceholders.INTEGER));
            Env.Factory.ReplaceByAssignment((VPDynComponent)arg, Env.Manager.GetVariable("i", VPScope.MAIN));
        }

        /// <summary>Global: arr, an Integer array of the given length, made by the array control.</summary>
        static VPComponent GlobalArray(string length)
        {
            // The row is captured before the control runs, so the caller gets the row the control
            // fills.
            VPComponent row = Row(VPScope.GLOBAL, 0);
            VPCreateArrayControl control = new VPCreateArrayControl(true, false, false, true);
            control.Show();
            control.Controls["nameInput"].Text = "arr";
            ((CheckBox)control.Controls["checkBox"]).Checked = false;
            control.Controls["lengthInput"].Text = length;
            ((ComboBox)control.Controls["typeComboBox"]).SelectedItem = "Integer";
            // Pressing Ok makes the declaration. With length "3", the value is a nested pair that
            // the later test fills with three elements.
            Ok(control).PerformClick();
            return row;
        }

        [Fact]
        public void ANewModuleHasMainReceiveAndGlobalWithOneBlockAndTheDebugTab()
        {
            Assert.Equal(new[] { "Main", "Receive", "Global", "Debug" }, Env.TabControl.TabPages.Cast<TabPage>().Select(p => p.Name));
            foreach (VPScope scope in new[] { VPScope.MAIN, VPScope.RECEIVE, VPScope.GLOBAL })
                Assert.True(Row(scope, 0).Logic.IsBlock() && Rows(scope) == "0 " + Row(scope, 0).Text);
        }

        [Fact]
        public void ControlsAndLibraryFunctionsBecomeRowsAndPython()
        {
            // The names are sorted before comparing, so the manager's list order does not matter.
            Assert.Equal(new[] { "if", "ifelse", "region", "while" },
                         Env.Manager.GetList(VPEvalType.Void_SF_Exp).Cast<VPLogic>().Select(l => l.Name).OrderBy(n => n));
            string[] menus = { "+", "int", "and", "join", "send" };
            VPEvalType[] types = { VPEvalType.NumberExp, VPEvalType.IntegerExp, VPEvalType.BooleanExp, VPEvalType.StringExp, VPEvalType.VoidExp };
            for (int m = 0; m < menus.Length; m++) Assert.Contains(menus[m], Env.Manager.GetList(types[m]).Cast<VPLogic>().Select(l => l.Name));
            // Row indices shift as rows nest. Region goes into row 1 (the if's block) and log into
            // row 2 (region's block). Row 6 is then the block under else.
            Env.Current = Menu(Row(VPScope.MAIN, 0), "ifelse").Children[0];
            Env.Current.ChangeText(Env.Translator.TranslationInfos.GetInfo(true));
            Type(Menu(Row(VPScope.MAIN, 1), "region").Children[0], true, "part");
            Type(Menu(Row(VPScope.MAIN, 2), "log").Children[0], true, "x");
            Env.Current = Menu(Menu(Row(VPScope.MAIN, 6), "while").Children[0], "not").Children[0];
            Env.Current.ChangeText(Env.Translator.TranslationInfos.GetInfo(false));

            Assert.Equal("0 if|1 region|2 log|2 <<Block>>|1 <<Block>>|0 else|1 while|2 <<Block>>|1 <<Block>>|0 <<Block>>", Rows(VPScope.MAIN));
            // The tracer text is the failure message, so a broken check shows its errors.
            Assert.True(Env.CheckTranslation(), Box("tracerPanel", "tracerBox"));
            // Every nested block ends in pass, and the region becomes an always-true if that
            // carries its name as a comment.
            Assert.Contains("\t\tif True :\r\n\t\t\tif True: # \"part\"\r\n\t\t\t\tlog(\"x\")\r\n\t\t\t\tpass\r\n\t\t\tpass\r\n" +
                            "\t\telse :\r\n\t\t\twhile not(False):\r\n\t\t\t\tpass\r\n", Env.Translator.Translate());
        }

        [Fact]
        public void AssignmentsAndVariablesGiveGlobalsAndLocalsTheirPlaceInTheClass()
        {
            BuildCounter();

            // The global is emitted one tab deep at class level and read through self. The local
            // stays two tabs deep in the method body.
            Assert.True(Env.Manager.GetVariable("count", VPScope.MAIN).IsGlobal());
            Assert.False(Env.Manager.GetVariable("i", VPScope.MAIN).IsGlobal());
            string code = Env.Translator.Translate();
            Assert.Contains("\tcount = 5\r\n", code);
            Assert.Contains("\t\ti = 0\r\n\t\twhile (i < self.count) :\r\n\t\t\toutput(i)", code);
        }

        [Fact]
        public void OnlyNamesMatchingIdPatternAreIdentifiers()
        {
            // The examples accept underscores and digits after the first character, and reject a
            // leading digit, a space, a hyphen and the empty string.
            foreach (string name in new[] { "i", "_a1", "Count_2" }) Assert.Matches(VPEnvironment.IDPATTERN, name);
            foreach (string name in new[] { "1a", "a b", "a-b", "" }) Assert.False(Regex.IsMatch(name, VPEnvironment.IDPATTERN));
        }

        [Fact]
        public void RenamingAVariableRenamesItsUsesAndDeletingItClearsThem()
        {
            BuildCounter();
            // This is the second operand of the while's "<", the read of count.
            VPComponent use = Row(VPScope.MAIN, 1).Children[0].Children[1];

            Type(Row(VPScope.GLOBAL, 0).GetLeftChild(), true, "total");
            Assert.Equal("total", use.Text);
            Assert.Contains("while (i < self.total) :", Env.Translator.Translate());

            // Once its declaration is deleted, the use falls back to the Number placeholder, not
            // the Integer one it held before binding.
            Env.Delete(Row(VPScope.GLOBAL, 0));
            Assert.Null(Env.Manager.GetVariable("total", VPScope.MAIN));
            Assert.Equal(Env.Manager.GetPlaceholderLogic(VPPlaceholders.NUMBER).Text, use.Text);
        }

        [Fact]
        public void ConvertAndTheArrayControlBuildATypedArrayVariable()
        {
            VPComponent row = GlobalArray("3");

            VPComponent array = row.GetRightChild();
            // Elements nest as pairs: the first is Left, and the rest are Right.Left and
            // Right.Right, giving "[ 1 , 2 , 3]".
            Type(array.Children[0].GetLeftChild(), true, "1");
            Type(array.Children[0].GetRightChild().GetLeftChild(), true, "2");
            Type(array.Children[0].GetRightChild().GetRightChild(), true, "3");
            Assert.IsType<VPCompositeVar>(Env.Manager.GetVariable("arr", VPScope.GLOBAL));
            Assert.Contains("\tarr = [ 1 , 2 , 3]\r\n", Env.Translator.Translate());

            VPComponent arg = Menu(Row(VPScope.MAIN, 0), "output").Children[0];
            // Replacing the argument with the String placeholder changes its evaluation type as
            // well as its text.
            Env.Replace(Env.Current = arg, Env.Manager.GetPlaceholderLogic(VPPlaceholders.STRING));
            Assert.Equal(VPEvalType.StringExp, arg.EvalType);
        }

        [Fact]
        public void CopyAndPasteOfABlockWithNestedRowsThatEndsItsPage()
        {
            BuildCounter();
            // Row 4 is the page's trailing block, so after this the while with its nested rows
            // ends the page.
            Env.Delete(Row(VPScope.MAIN, 4));

            Env.Clipboard.Add(Row(VPScope.MAIN, 1));
            Env.Clipboard.Paste(Row(VPScope.MAIN, 1));

            Assert.Equal("0 =|0 while|1 output|1 <<Block>>|0 while|1 output|1 <<Block>>", Rows(VPScope.MAIN));
            // The pasted copy carries its nested output, so the loop appears twice in the
            // translation.
            Assert.Equal(2, Regex.Matches(Env.Translator.Translate(), "\t\twhile \\(i < self.count\\) :\r\n\t\t\toutput\\(i\\)").Count);
        }

        [Fact]
        public void EditCutsPastesRemovesReleasesAndAddsBlocksWhereTheTypeFits()
        {
            BuildCounter();
            VPComponent output = Row(VPScope.MAIN, 2);

            // Adding and then deleting is a cut. The block left at row 2 has a frame type that
            // fits the clipboard.
            Env.Clipboard.Add(output);
            Env.Delete(output);
            Assert.True(Row(VPScope.MAIN, 2).CompareType(Env.Clipboard.GetFrameType()));
            Env.Clipboard.Paste(Row(VPScope.MAIN, 2));
            // The new block row lands before output, which is why output moves to row 3.
            Env.GetTreeView(VPScope.MAIN).InsertNewBlockRow(Row(VPScope.MAIN, 2).ComponentRow);
            Assert.Equal("0 =|0 while|1 <<Block>>|1 output|1 <<Block>>|0 <<Block>>", Rows(VPScope.MAIN));

            VPComponent arg = Row(VPScope.MAIN, 3).Children[0];
            Env.Clipboard.Add(arg);
            // An expression from the clipboard does not fit a statement block, and the primitive
            // constructor refuses it too.
            Assert.False(Row(VPScope.MAIN, 2).CompareType(Env.Clipboard.GetFrameType()));
            Assert.False(VPFactory.PrimPackage.Constructor.ConstraintCheck(arg));
            Env.Delete(arg);
            Assert.Equal(Env.Manager.GetPlaceholderLogic(VPPlaceholders.INTEGER).Text, arg.Text);
            Env.Clipboard.Paste(arg);
            Assert.Equal("i", (Env.Current = Row(VPScope.MAIN, 3).Children[0]).Text);
            Env.Delete(Env.Current);
            // Deleting the argument brings back i's Integer placeholder. Replacing it with its
            // native logic then widens it to the Expression placeholder.
            Env.Replace(Env.Current, Env.Current.GetNativeLogic(true));
            Assert.Equal(Env.Manager.GetPlaceholderLogic(VPPlaceholders.EXPRESSION).Text, Row(VPScope.MAIN, 3).Children[0].Text);

            Env.Clipboard.Add(Row(VPScope.MAIN, 1));
            // Pasting into Receive fails because i is a local of Main. The editor switches to the
            // Debug tab (index 3) and explains the failure in the clip box.
            Env.Clipboard.Paste(Row(VPScope.RECEIVE, 0));
            Assert.Equal(3, Env.TabControl.SelectedIndex);
            Assert.Contains("Variable \"i\" does not exists within scope RECEIVE", Box("clipPanel", "clipBox"));
        }

        [Fact]
        public void NestedRowsAreDisposedOnceAndCollapsingRepaintsToTheBottom()
        {
            int disposed = 0, bottom = 0;
            foreach (VPScope scope in new[] { VPScope.MAIN, VPScope.RECEIVE })
            {
                Menu(Row(scope, 0), "while");
                Menu(Row(scope, 1), "while");
                // Row 2 is the innermost block in each scope. Deleting Main's outer while and
                // closing the environment together are expected to dispose the two rows exactly
                // twice.
                Row(scope, 2).ComponentRow.Disposed += delegate { disposed++; };
            }
            XVPTreeView tree = Env.GetTreeView(VPScope.MAIN);
            // Records the lowest repainted edge. Collapsing row 0 must repaint down to the full
            // tree height.
            tree.Invalidated += (s, e) => bottom = System.Math.Max(bottom, e.InvalidRect.Bottom);

            Row(VPScope.MAIN, 0).ComponentRow.HostNode.Expanded = false;
            Assert.Equal(tree.Height, bottom);
            Env.Delete(Row(VPScope.MAIN, 0));
            Env.Close(false);
            Assert.Equal(2, disposed);
        }

        [Fact]
        public void EncapsulatedBlocksAreClosedOnEachLevelAndAtThePageEnd()
        {
            Menu(Row(VPScope.MAIN, 0), "while");
            Menu(Row(VPScope.MAIN, 1), "while");
            // Row 3 is the outer while's block after the inner one. Without it, the inner loop
            // ends the outer body. Receive's row 2 is its page-ending block.
            Env.Delete(Row(VPScope.MAIN, 3));
            Menu(Row(VPScope.RECEIVE, 0), "while");
            Env.Delete(Row(VPScope.RECEIVE, 2));
            Env.Translator.SetOptions(VPTranslator.TOption.ENCAPSULATE_BLOCKS, false);
            string code;
            // The options are changed only for this translation and restored in finally, so a
            // throwing Translate cannot leave other tests with altered output.
            try { code = Env.Translator.Translate(); }
            finally { Env.Translator.SetOptions(Env.Translator.GetInfos().GetOptions(), true); }

            // Each level closes with a brace after its pass, and the output ends with the braces
            // of Receive's while.
            Assert.Contains("\t\t\t\t\tpass\r\n\t\t\t\t}\r\n\t\t\t}\r\n\t\t\tpass\r\n\t\t}\r\n", code);
            Assert.EndsWith("\t\t\t\tpass\r\n\t\t\t}\r\n\t\t}\r\n", code);
        }

        [Fact]
        public void ADeletedUseOfAnArrayIsNoLongerRenamed()
        {
            GlobalArray("1");
            VPComponent arg = Menu(Row(VPScope.MAIN, 0), "output").Children[0];
            // Binds output's argument to the array. Deleting the output row then detaches that
            // use, so renaming the array to list leaves its text as arr.
            Env.Factory.ReplaceByAssignment((VPDynComponent)arg, Env.Manager.GetVariable("arr", VPScope.GLOBAL));
            Env.Delete(Row(VPScope.MAIN, 0));
            Type(Row(VPScope.GLOBAL, 0).GetLeftChild(), true, "list");
            Assert.Equal("arr", arg.Text);
        }

        [Fact]
        public void TranslationErrorsAreListedOnTheDebugTab()
        {
            Menu(Row(VPScope.MAIN, 0), "while");

            // A while whose condition is still the Bool placeholder fails the check. The tracer
            // names it, its scope and "Incomplete".
            Assert.False(Env.CheckTranslation());
            Assert.Equal(3, Env.TabControl.SelectedIndex);
            Assert.Contains("[while] while <<Bool>> : [@MAIN]:: Incomplete", Box("tracerPanel", "tracerBox"));
        }
    }
}
