/*
 * Builds modules in the shared program's VP editor, saves them through the module interface, and
 * checks the saved .vp and py__ files, the mode and status the kernel records, and reloading. Save
 * returns the kernel's Module entry after storing, and AssertCompiles runs python3 on the
 * generated file.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Entities;
using PocketCoder.VP;
using PocketCoder.VP.VPExceptions;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPXML;
using Xunit;
using static PocketCoder.Tests.Drive;

namespace PocketCoder.Tests
{
    /// <summary>
    /// Modules are built in the VP as its context menus build them (Env.Replace with the chosen
    /// logic, Convert to a placeholder, Set through InitText, Variables through
    /// ReplaceByAssignment), then saved, edited and loaded through the module interface.
    /// </summary>
    [Collection("Program")]
    public class ModuleFileTests
    {
        static VPEnvironment Env { get { return VPEnvironment.Instance; } }
        static VPFactoryManagement Manager { get { return VPFactoryManagement.Instance; } }
        static ModuleInterface Mod { get { return PocketCoder.getMod(); } }
        /// <summary>
        /// Backslashes become slashes so the option's path opens with File and python3 here.
        /// </summary>
        static string Folder { get { return ((string)OptionStorage.Instance.getValue("ModuleFolder")).Replace('\\', '/'); } }

        static void NewModule(string name)
        {
            // The module starts manual and is opened in the VP, with block rows to fill, as the
            // first test checks for main and global.
            Mod.createModul(name, ModuleMode.MANUAL);
            Mod.startVP(name);
        }

        static Module Save(string name)
        {
            // Looked up after store, so Modus and Status are the kernel's values for the saved
            // module.
            Mod.store(name);
            ModuleList list = Mod.internModules();
            return list[list.IndexOf(name)];
        }

        static void Assign(VPComponent comp, string key)
        {
            VPFactory.Instance.ReplaceByAssignment((VPDynComponent)comp, Manager.GetVariable(key));
        }

        /// <summary>name = value, the value converted to the given type.</summary>
        static void Assignment(VPScope scope, int row, string name, VPPlaceholders type, string value)
        {
            // The constructor goes on the row's block; its left child takes the name, and its
            // right child becomes a placeholder of the type and takes the value.
            VPComponent a = Put(Row(scope, row), VPFactory.PrimPackage.Constructor);
            a.GetLeftChild().InitText(name);
            Put(a.GetRightChild(), Manager.GetPlaceholderLogic(type));
            a.GetRightChild().InitText(value);
        }

        static void Output(VPScope scope, int row, VPPlaceholders type, string key)
        {
            VPComponent o = Put(Row(scope, row), Manager.GetLogic("output"));
            // EXPRESSION keeps the output's child as it is and assigns the variable to it
            // directly.
            if (type != VPPlaceholders.EXPRESSION) Put(o.Children[0], Manager.GetPlaceholderLogic(type));
            Assign(o.Children[0], key);
        }

        static void AssertCompiles(string name)
        {
            string file = Folder + "py__" + name + ".py";
            // compile only parses the file and runs nothing in it; stderr becomes the assertion's
            // message.
            Process p = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-c \"import sys; f = sys.argv[1]; compile(open(f).read(), f, 'exec')\" \"" + file + "\"")
                { UseShellExecute = false, RedirectStandardError = true });
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, error);
        }

        static string Text(Control control)
        {
            // Collects the text of every TextBox under the control, depth first.
            string text = control is TextBox ? control.Text : "";
            foreach (Control child in control.Controls) text += Text(child);
            return text;
        }

        [Fact]
        public void SavedModuleComesBackUnchangedOnEdit()
        {
            NewModule("roundtrip");
            Assert.True(Row(VPScope.MAIN, 0).Logic.IsBlock() && Row(VPScope.GLOBAL, 0).Logic.IsBlock());
            Assignment(VPScope.GLOBAL, 0, "g", VPPlaceholders.STRING, "hi");
            Assignment(VPScope.MAIN, 0, "x", VPPlaceholders.NUMBER, "5");
            // Builds if ((x - 1) > 3) on main's second row, the line looked for in the Python
            // below.
            VPComponent test = Put(Put(Row(VPScope.MAIN, 1), Manager.GetLogic("if")).Children[0], Manager.GetLogic(">"));
            VPComponent minus = Put(test.Children[0], Manager.GetLogic("minus"));
            Assign(minus.Children[0], "x[@MAIN]");
            ((VPDynComponent)minus.Children[1]).InitText("1");
            ((VPDynComponent)test.Children[1]).InitText("3");
            Output(VPScope.MAIN, 2, VPPlaceholders.NUMBER, "x[@MAIN]");
            Output(VPScope.MAIN, 4, VPPlaceholders.STRING, "g[@GLOBAL]");

            Module saved = Save("roundtrip");
            // Main holds rows, so the mode is MAIN, and a save leaves the module stopped.
            Assert.Equal(ModuleMode.MAIN, saved.Modus);
            Assert.Equal(ModuleStatus.STOPPED, saved.Status);
            AssertCompiles("roundtrip");
            string vp = File.ReadAllText(Folder + "roundtrip.vp"), py = File.ReadAllText(Folder + "py__roundtrip.py");
            Assert.Contains("output(self.g)", py);
            Assert.Contains("if ((x - 1) > 3) :", py);

            // Reopening and saving again without edits must give both files back unchanged.
            Mod.startVP("roundtrip");
            Save("roundtrip");
            Assert.Equal(vp, File.ReadAllText(Folder + "roundtrip.vp"));
            Assert.Equal(py, File.ReadAllText(Folder + "py__roundtrip.py"));
        }

        [Fact]
        public void ModeFollowsThePagesAndTheModuleCompiles()
        {
            NewModule("receiver");
            Output(VPScope.RECEIVE, 0, VPPlaceholders.EXPRESSION, "_incoming[@RECEIVE]");
            // Only the receive page is filled, so the mode is NOMAIN.
            Assert.Equal(ModuleMode.NOMAIN, Save("receiver").Modus);
            AssertCompiles("receiver");

            NewModule("manual");
            Assignment(VPScope.GLOBAL, 0, "n", VPPlaceholders.NUMBER, "1");
            // Only the global page is filled, so with main and receive empty the mode is MANUAL,
            // yet a Python file is still written and compiles.
            Assert.Equal(ModuleMode.MANUAL, Save("manual").Modus);
            AssertCompiles("manual");
        }

        [Fact]
        public void UnfilledPlaceholderMarksTheModuleErrorOnTheDebugTab()
        {
            NewModule("unfilled");
            // An if whose condition is left as a placeholder.
            Put(Row(VPScope.MAIN, 0), Manager.GetLogic("if"));

            Assert.Equal(ModuleStatus.ERROR, Save("unfilled").Status);
            // Index 3 is the debug tab that the test's name refers to, and its info panel names
            // the incomplete code.
            Assert.Equal(3, Env.TabControl.SelectedIndex);
            Assert.Contains("Incomplete", Text(Env.InfoPanel));
        }

        [Fact]
        public void ARowSteppingBackTwoLevelsIsLoadedUnderItsOwnParent()
        {
            NewModule("nested");
            Put(Row(VPScope.MAIN, 0), Manager.GetLogic("while"));
            Put(Row(VPScope.MAIN, 1), Manager.GetLogic("while"));
            // After this delete, the row at index 3 steps back two levels; reloaded, it must have
            // no parent node.
            Env.Delete(Row(VPScope.MAIN, 3));
            Save("nested");

            Mod.startVP("nested");
            Assert.Null(Row(VPScope.MAIN, 3).ComponentRow.ParentNode);
        }

        [Fact]
        public void LoadedCopyTakesModeAndValidityFromItsFileAndSavesUnderItsName()
        {
            NewModule("broken");
            Put(Row(VPScope.MAIN, 0), Manager.GetLogic("if"));
            Save("broken");
            NewModule("valid");
            Save("valid");
            // Only the .vp file is copied, so loading must read mode and validity from it.
            File.Copy(Folder + "broken.vp", Folder + "copied.vp");

            Mod.loadModule("\\My Documents\\PocketCoder", "copied");
            ModuleList list = Mod.internModules();
            Module copied = list[list.IndexOf("copied")];
            Assert.Equal(ModuleMode.MAIN, copied.Modus);
            Assert.Equal(ModuleStatus.ERROR, copied.Status);

            Mod.startVP("copied");
            // Saving the copy writes its Python file under the copy's own name.
            Save("copied");
            Assert.True(File.Exists(Folder + "py__copied.py"));
        }

        [Fact]
        public void LibraryLoaderRejectsATakenNameAndAnUnknownType()
        {
            string function = "<Library><Function><Name>{0}</Name><Rep>f</Rep><Code>f</Code><Argument>{1}</Argument><Return>Void</Return></Function></Library>";
            VPXMLLoader loader = new VPXMLFunctionLoader();

            // "output" already names a logic, so the factory refuses it.
            Assert.Throws<VPFactoryException>(() => loader.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(string.Format(function, "output", "String")))));
            // "Text" is not an XML name of VPEvalType, so the loader throws before registering,
            // and "fresh" stays unknown.
            Assert.Throws<VPXMLException>(() => loader.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(string.Format(function, "fresh", "Text")))));
            Assert.False(Manager.HandlesLogic("fresh"));
        }
    }
}
