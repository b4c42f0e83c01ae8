/*
 * Drives the shared program's main form. Reflection helpers reach its private handlers and
 * controls, and Select marks a list item for the handlers that act on the selection. Each test
 * undoes what it adds, so later tests start from the same module list and options.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Entities;
using Gui;
using Xunit;
using static PocketCoder.Tests.Drive;

namespace PocketCoder.Tests
{
    /// <summary>
    /// The main window's jobs, driven through the handlers its menus call. Remove's question is
    /// answered as its user answers it; paths that only end in a message box (taken names, Info's
    /// box) are left out.
    /// </summary>
    [Collection("Program")]
    public class MainWindowTests
    {
        /// <summary>
        /// Looks up an instance method by name, public or not, and invokes it; a static method is
        /// not found, and an overloaded name makes GetMethod ambiguous.
        /// </summary>
        internal static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Reads a private instance field, used here to reach the option pane's controls.
        /// </summary>
        private static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Single fails unless exactly one listed item has the name; onRemove and onActivate take
        /// no name and act on the item selected here.
        /// </summary>
        internal static PCListViewItem Select(string name)
        {
            PCListViewItem item = MainForm.Instance.MODULELISTINT.Single(i => i.Text == name);
            item.Selected = true;
            item.Focused = true;
            return item;
        }

        /// <summary>
        /// Opens the name dialog as its menu does: the main form must be disabled while the one
        /// ModNameForm is open and enabled again after OK or Cancel.
        /// </summary>
        private static void CreateThroughNameForm(string name, bool ok)
        {
            Call(MainForm.Instance, "onCreateModul", null, EventArgs.Empty);
            Assert.False(MainForm.Instance.Enabled);
            ModNameForm form = Application.OpenForms.OfType<ModNameForm>().Single();
            form.Controls.OfType<TextBox>().Single().Text = name;
            (ok ? form.AcceptButton : form.CancelButton).PerformClick();
            Assert.True(MainForm.Instance.Enabled);
        }

        [Fact]
        public void ModuleCreatedThroughTheNameFormIsListedGivesItsInfoAndIsRemovedStoppedFirst()
        {
            // Cancelled first, so this name must never reach the list.
            CreateThroughNameForm("cancelled", false);
            CreateThroughNameForm("listed", true);

            Assert.DoesNotContain(MainForm.Instance.MODULELISTINT, i => i.Text == "cancelled");
            Assert.Equal("Module: listed\r\nStatus: STOPPED\r\nMode: Basic-module", Select("listed").Info());

            // Acts on "listed", still selected by the Select above, so the removal below meets an
            // active module.
            MainForm.Instance.onActivate(null, EventArgs.Empty);
            Assert.Equal(ModuleStatus.ACTIVE, Select("listed").STATUS);
            MainForm.Instance.onRemove(null, EventArgs.Empty);

            Assert.DoesNotContain(MainForm.Instance.MODULELISTINT, i => i.Text == "listed");
        }

        [Fact]
        public void RemovingTheModuleOpenInTheVPAsksAndThenDiscardsItThere()
        {
            MainForm.Instance.createModule("open");
            // Opens the module in the VP, which makes Remove ask before discarding it.
            Call(MainForm.Instance, "changeVP", "open", false);

            Select("open");
            // Cancel leaves the module both listed and open in the VP.
            Answering(DialogResult.Cancel, () => MainForm.Instance.onRemove(null, EventArgs.Empty));
            Assert.Contains(MainForm.Instance.MODULELISTINT, i => i.Text == "open");
            Assert.Equal("open", PocketCoder.getVP().GetCurrentModuleName());

            Select("open");
            Answering(DialogResult.OK, () => MainForm.Instance.onRemove(null, EventArgs.Empty));
            Assert.DoesNotContain(MainForm.Instance.MODULELISTINT, i => i.Text == "open");
            Assert.Equal("", MainForm.Instance.VPWINDOW.MODULENAME);
            // With no module open, the VP has no current name to give and throws.
            Assert.Throws<InvalidOperationException>(() => PocketCoder.getVP().GetCurrentModuleName());
        }

        [Fact]
        public void KernelRefusesAnEmptyOrTakenName()
        {
            KernGuiInterface kgi = MainForm.Instance.KGI;
            kgi.newModule("taken", ModuleMode.MANUAL);
            try
            {
                // The kernel wraps the reason as the KernException's inner exception.
                Assert.Equal("Empty name not allowed", Assert.Throws<KernException>(() => kgi.newModule("", ModuleMode.MANUAL)).InnerException.Message);
                Assert.Equal("Module already exists", Assert.Throws<KernException>(() => kgi.newModule("taken", ModuleMode.MANUAL)).InnerException.Message);
            }
            finally
            {
                // Unloaded in finally so the shared program does not keep "taken" when an
                // assertion fails.
                kgi.unloadModule("taken");
            }
        }

        [Fact]
        public void OptionPaneShowsTheOptionsKeepsTheChangesAndSwitchesToDeutsch()
        {
            OptionPane pane = new OptionPane();
            pane.Show();
            Assert.Equal(OptionStorage.Instance.getValue("ExternPort"), Field<TextBox>(pane, "t_netport").Text);
            Assert.Equal("English", Field<ComboBox>(pane, "comboLang").SelectedItem);
            try
            {
                Field<TextBox>(pane, "t_netport").Text = "50123";
                Field<CheckBox>(pane, "cb_LF_verbosedebug").Checked = true;
                Field<ComboBox>(pane, "comboLang").SelectedItem = "Deutsch";
                // Closing the pane is what writes its fields into OptionStorage and switches the
                // language.
                pane.Close();

                Assert.Equal("50123", OptionStorage.Instance.getValue("ExternPort"));
                // 4 | 8 is 12, the level expected after ticking verbose debug; finally puts it
                // back to 4.
                Assert.Equal(4 | 8, OptionStorage.Instance.getValue("LFLevel"));
                Assert.Equal("Deutsch", OptionStorage.Instance.getValue("Language"));
                Assert.Equal("Modul", Resources.getStr("Mmodule"));
                Assert.Equal("Modul \"x\" kann nicht erstellt werden", String.Format(Resources.getStr("Unable to create module \"{0}\""), "x"));
            }
            finally
            {
                // Restores the port, the level and English, so the tests that follow see the same
                // options and texts.
                OptionStorage.Instance.setValue("ExternPort", "50001");
                OptionStorage.Instance.setValue("LFLevel", 4);
                PocketCoder.Instance.initLanguage("English", true);
                Resources.loadLanguages(Resources.Language);
            }
            Assert.Equal("Module", Resources.getStr("Mmodule"));
            // An unknown key comes back as itself.
            Assert.Equal("no such key", Resources.getStr("no such key"));
        }

        [Fact]
        public void OptionsAndModuleListWrittenAtCloseAreWhatTheNextStartReads()
        {
            // Close (PocketCoder.stop) would end the program the other tests share, so its two
            // writers run here on their own: PocketCoder.storeOptions and, as Itf_Modul.close
            // writes it, the module list; the next start reads them with PocketCoder.loadOptions
            // and the module list's own constructor.
            MainForm.Instance.createModule("kept");
            // 2 is stored, then reset to 0 before loading, so the check for 2 only holds if
            // loadOptions read it from the file.
            OptionStorage.Instance.setValue("MBLevel", 2);
            try
            {
                Call(PocketCoder.Instance, "storeOptions");
                using (FileStream file = new FileStream((string)OptionStorage.Instance.getValue("ModuleList"), FileMode.Create))
                {
                    ModuleListSerializer.Serialize(PocketCoder.getMod().internModules(), file).Close();
                }
                OptionStorage.Instance.setValue("MBLevel", 0);

                Assert.True((bool)Call(PocketCoder.Instance, "loadOptions"));
                ModuleListContextProvider next = new ModuleListContextProvider();

                Assert.Equal(2, OptionStorage.Instance.getValue("MBLevel"));
                Assert.IsType<int>(OptionStorage.Instance.getValue("LFLevel"));
                Assert.Equal("English", OptionStorage.Instance.getValue("Language"));
                // createModule made "kept" a manual module, and the reread list keeps that mode.
                Assert.Equal(ModuleMode.MANUAL, next.getLocalModule("kept").Modus);
            }
            finally
            {
                OptionStorage.Instance.setValue("MBLevel", 0);
                // Also drops "kept" from the shared program.
                PocketCoder.getMod().unloadModule("kept");
            }
        }
    }
}
