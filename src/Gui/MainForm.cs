/*
 * Shows the program's modules in one list view and turns menu and context-menu choices into calls
 * on the kernel interface. Internal modules come from kgi.internModules, and external ones come
 * from lists pushed in through recRemoteModuleList. actualize redraws both kinds and refreshes the
 * IO window's tabs. Kernel callbacks are marshalled onto the UI thread through Invoke before they
 * touch a control. Instance has to be followed by setupInstance before any other use, since
 * setupInstance creates the list view, menus, external list and IO window, and membership in
 * moduleListInt, rebuilt on each redraw, decides whether a focused item counts as internal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PocketCoder;
using Entities;
using System.IO;

namespace Gui
{
    /// <summary>
    /// A single form, created on first access, that is also the GuiKernInterface the kernel calls
    /// back into.
    /// </summary>
    class MainForm : Form, GuiKernInterface
    {
        /// <summary>
        /// Large-icon list that holds the internal items first and the external ones after them;
        /// its focused item is the target of every per-module action.
        /// </summary>
        private ListView listView;
        /// <summary>
        /// One shared context menu whose entries onShowContextmenu rebuilds each time it pops up.
        /// </summary>
        private ContextMenu contextmenu;
        private static MainForm _instance;

        /// <summary>
        /// Kernel side, set in setupInstance; every module action below goes through it.
        /// </summary>
        private KernGuiInterface kgi;

        /// <summary>
        /// Items built from kgi.internModules on the latest redraw; Contains on this list is how
        /// handlers tell an internal item from an external one, so it has to hold the same item
        /// objects that were added to the list view.
        /// </summary>
        private List<PCListViewItem> moduleListInt;
        /// <summary>
        /// Latest external list; it starts empty in setupInstance and only recRemoteModuleList
        /// replaces it afterwards.
        /// </summary>
        private List<PCListViewItem> moduleListExt;

        /// <summary>
        /// Created in setupInstance and then kept; standard output and input requests are forwarded
        /// to it.
        /// </summary>
        private IOForm iowindow;
        /// <summary>
        /// Created on demand by getVPForm; an empty MODULENAME means no module is open in it.
        /// </summary>
        private VPForm vpwindow;

        // ---------------------- Methoden ---------------------------- //
        // --------------------------- GET/SET  ----------------------- //
        // --------------------------- PUBLIC   ----------------------- //
        public static MainForm Instance
        {
            // The first access only constructs the form; setupInstance still has to be called on
            // it.
            get
            {
                if (_instance == null)
                    _instance = new MainForm();
                return _instance;
            }
        }

        public KernGuiInterface KGI
        {
            get { return this.kgi; }
        }

        public List<PCListViewItem> MODULELISTINT
        {
            get { return this.moduleListInt; }
        }

        public List<PCListViewItem> MODULELISTEXT
        {
            get { return this.moduleListExt; }
        }

        public IOForm IOWINDOW
        {
            get { return this.iowindow; }
        }

        public VPForm VPWINDOW
        {
            get { return this.vpwindow; }
        }

        // --------------------------- Konstruktoren ------------------ //
        private MainForm() // singleton
        {}

        // --------------------------- Instanzmethoden ---------------- //
        public void setupInstance(KernGuiInterface kgi)
        {
            // Kept hidden while being built; showing it is left to the caller through setVisible.
            this.setVisible(false);
            this.kgi = kgi;
            // The list view has to exist before the image list, actualize and the context menu use
            // it.
            createListView();
            createMainMenu();

            /* Icons laden*/
            this.listView.LargeImageList = Resources.getImages();
            
            // Set before actualize, which iterates this list.
            this.moduleListExt = new List<PCListViewItem>();

            // Runs before the IO window is created, so here only the list view is refreshed.
            this.actualize();
            this.createContextmenus();
            
            
            // An IO window left from an earlier setup is kept instead of being replaced.
            if (this.iowindow == null)
            {
                iowindow = new IOForm(this);     
            }
            kgi.getLFW().logDebug(Resources.getStr("GUI initialized"));
        }

        public GuiKernInterface getInstance()
        {
            return this;
        }

        public void setVisible(Boolean visibility)
        {
            if (!visibility)
                this.Hide();
            else
                this.Show();
        }

        /// <summary>
        /// The first call creates the VP window with no module and later calls return the same
        /// window; handlers that read vpwindow depend on this having run.
        /// </summary>
        public Form getVPForm()
        {
            if (vpwindow == null)
                vpwindow = new VPForm(this, "");
            return vpwindow;
        }

        // -----------------------  EVENTHANDLING  ------------------ // 

        /// <summary>
        /// the delegate method for std input operations
        /// </summary>
        /// <param name="modulName"></param>
        /// <param name="prompt"></param>
        public void stdInReq(String modulName, String prompt)
        {
            // Kernel callbacks may arrive on a worker thread, so calls are marshalled to the UI
            // thread through this form: the IO window has no handle until it is first shown.
            if (this.InvokeRequired)
                this.Invoke(new IOForm.stdOutDelegate(iowindow.stdInRequest), 
                    new object[] { modulName, prompt });
            else
                iowindow.stdInRequest(modulName, prompt);
        }

        /// <summary>
        /// the delegate method for standard output operations
        /// </summary>
        /// <param name="modulName"></param>
        /// <param name="text"></param>
        public void stdOut(String modulName, String text)
        {
            // Same marshalling as stdInReq; Invoke blocks the calling thread until the IO window
            // has taken the text.
            if (this.InvokeRequired)
                this.Invoke(new IOForm.stdOutDelegate(iowindow.stdOut), 
                    new object[] { modulName, text });
            else
                iowindow.stdOut(modulName, text);
        }

        /// <summary>
        /// is invoked by the GuiKernInterface
        /// </summary>
        public void moduleListChange()
        {
            // The redraw always runs on the UI thread; from a worker thread, Invoke waits until it
            // has finished.
            if (this.InvokeRequired)
                this.Invoke(new actualizeDelegate(this.actualize));
            else
                this.actualize();
        }

        /// <summary>
        /// Disposes this form first, then whichever of the IO and VP windows exist; the log entry
        /// is written only if setupInstance set the kernel interface.
        /// </summary>
        public void close()
        {
            this.Dispose();
            if (iowindow != null)
                iowindow.Dispose();
            if (vpwindow != null)
                vpwindow.Dispose();
            if (kgi != null)
                kgi.getLFW().logDebug(Resources.getStr("GUI closed"));
        }

        /// <summary>
        /// Replaces the whole external list; the items are built off the UI thread into a list of
        /// their own, which replaces the shown one only when whole, and only the redraw is marshalled.
        /// </summary>
        public void recRemoteModuleList(IEnumerator modList)
        {
            List<PCListViewItem> list = new List<PCListViewItem>();
            while (modList.MoveNext())
            {
                // Each element has to be a Module; any other type makes the cast throw before the
                // shown list is replaced.
                Module m = (Module)modList.Current;
                PCListViewItem item = new PCListViewItem(this, m.Name, m.Status, m.Modus);
                list.Add(item);
            }
            this.moduleListExt = list;

            if (this.InvokeRequired)
                this.Invoke(new actualizeDelegate(this.actualize));
            else
                this.actualize();
        }


        /// <summary>
        /// Parameterless signature used to marshal actualize through Invoke.
        /// </summary>
        private delegate void actualizeDelegate();
        // -----------------------  GUI-Initialisierung  ------------------ // 
        private void actualizeListView()
        {
            // The view is emptied and refilled completely, so no redraw can duplicate items.
            this.listView.Items.Clear();
            // A new list on each redraw, so items from an earlier redraw stop counting as internal
            // even when the same module is still present.
            this.moduleListInt = new List<PCListViewItem>();
            IEnumerator it = this.kgi.internModules();
            while (it.MoveNext())
            {
                Module m = (Module)it.Current;
                PCListViewItem item = new PCListViewItem(this, m.Name, m.Status, m.Modus);
                // Internal items pick their own icon, while external ones get theirs from their
                // mode below.
                item.selectImageIndex();
                this.moduleListInt.Add(item);
                this.listView.Items.Add(item);
            }

            foreach (PCListViewItem  item in this.moduleListExt)
            {
                // A mode other than MAIN, NOMAIN and MANUAL leaves the item's ImageIndex as it
                // was.
                if (item.MODUS == ModuleMode.MAIN)
                    item.ImageIndex = 9;
                else if (item.MODUS == ModuleMode.NOMAIN)
                    item.ImageIndex = 10;
                else if (item.MODUS == ModuleMode.MANUAL)
                    item.ImageIndex = 11;
                this.listView.Items.Add(item);
            }
        }

        /// <summary>
        /// Switches the VP window to moduleName. When message is set, the user is first asked
        /// whether to discard the module now open, and Cancel is the default button.
        /// </summary>
        private void changeVP(String moduleName, Boolean message)
        {
            // OK by default, so that the switch goes ahead when no question is asked.
            DialogResult res = DialogResult.OK;
            if (message)
                res = MessageBox.Show(Resources.getStr("Discard") + " VP:"+this.vpwindow.MODULENAME+" "+
                    Resources.getStr("without save") + "?", "",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (res.Equals(DialogResult.OK))
            {
                try
                {
                    // The module is started in the kernel first; the window's title, name and
                    // visibility change only if that call returns, because an exception skips
                    // them.
                    this.kgi.startVP(moduleName);
                    this.vpwindow.Text = "VP: "+moduleName;
                    this.vpwindow.MODULENAME = moduleName;
                    this.vpwindow.Show();
                }
                catch (KernException e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
        /// <summary>
        /// No entries are added here; onShowContextmenu fills the menu at each popup.
        /// </summary>
        private void createContextmenus()
        {
            this.contextmenu = new ContextMenu();
            this.listView.ContextMenu = contextmenu;
            this.contextmenu.Popup += new EventHandler(this.onShowContextmenu);
        }
        
        private void createListView()
        {
            this.Text = "PocketCoder";
            this.listView = new ListView();
            this.listView.Dock = DockStyle.Fill;
            this.listView.View = View.LargeIcon;
            this.Controls.Add(listView);
            // Activating an item runs onActivate, the same handler as the Activate menu entry.
            listView.ItemActivate += new EventHandler(onActivate);
        }

        /// <summary>
        /// Builds the three top menus PC, module and window, and wires each entry to one of the on…
        /// handlers.
        /// </summary>
        private void createMainMenu()
        {
            MainMenu menu = new MainMenu();
            MenuItem mmpc_file = new MenuItem();
            MenuItem mmlist = new MenuItem();
            MenuItem mmwindow = new MenuItem();

            MenuItem mmactualize = new MenuItem();
            MenuItem mmoptions = new MenuItem();
            MenuItem mmexit = new MenuItem();

            MenuItem mm_createNew = new MenuItem();
            MenuItem mm_activate = new MenuItem();
            MenuItem mm_load = new MenuItem();
            MenuItem mm_edit = new MenuItem();
            MenuItem mm_remove = new MenuItem();
            
            MenuItem mm_io = new MenuItem();
            MenuItem mm_vp = new MenuItem();

            mmpc_file.Text = "PC";
            mmlist.Text = Resources.getStr("Mmodule");
            mmwindow.Text = Resources.getStr("Window");

            mmactualize.Text = Resources.getStr("Actualize");
            mmoptions.Text = Resources.getStr("Options");
            mmexit.Text = Resources.getStr("Close");

            mm_createNew.Text = Resources.getStr("Create");
            mm_activate.Text = Resources.getStr("Activate");
            mm_load.Text = Resources.getStr("Load");
            mm_edit.Text = Resources.getStr("Edit");
            mm_remove.Text = Resources.getStr("Remove");
            
            mm_io.Text = Resources.getStr("IO-Window");
            mm_vp.Text = Resources.getStr("VP-Window");

            
       
            menu.MenuItems.Add(mmpc_file);
            menu.MenuItems.Add(mmlist);
            menu.MenuItems.Add(mmwindow);
            
            mmpc_file.MenuItems.Add(mmactualize);
            mmpc_file.MenuItems.Add(mmoptions);
            mmpc_file.MenuItems.Add(mmexit);

            mmlist.MenuItems.Add(mm_createNew);
            mmlist.MenuItems.Add(mm_activate);
            mmlist.MenuItems.Add(mm_load);
            mmlist.MenuItems.Add(mm_edit);
            mmlist.MenuItems.Add(mm_remove);

            mmwindow.MenuItems.Add(mm_io);
            mmwindow.MenuItems.Add(mm_vp);

            // The menu's Activate entry and item activation in the list share onActivate.
            EventHandler eh_start = new EventHandler(onActivate);
            EventHandler eh_create = new EventHandler(onCreateModul);
            EventHandler eh_remove = new EventHandler(this.onRemove);
            EventHandler eh_edit = new EventHandler(this.onEditModule);
            // Close asks the kernel to shut down and does not close this form itself.
            EventHandler eh_exit = new EventHandler(this.onRealclose);
            EventHandler eh_actual = new EventHandler(this.onActualize);
            EventHandler eh_options = new EventHandler(this.onOptions);
            EventHandler eh_load = new EventHandler(this.onLoadModul);
            
            EventHandler eh_io = new EventHandler(this.onIOView);
            EventHandler eh_vp = new EventHandler(this.onVPView);

            mmactualize.Click += eh_actual;
            mmoptions.Click += eh_options;
            mmexit.Click += eh_exit;

            mm_createNew.Click += eh_create;
            mm_activate.Click += eh_start;
            mm_load.Click += eh_load;
            mm_edit.Click += eh_edit;
            mm_remove.Click += eh_remove;

            
            mm_io.Click += eh_io;
            mm_vp.Click += eh_vp;

            this.Menu = menu;
        }

        /// <summary>
        /// Redraws the list view and, once the IO window exists, its tabs; it is called directly on
        /// the UI thread and through Invoke from other threads.
        /// </summary>
        public void actualize()
        {
            this.actualizeListView();
            if (iowindow != null)
                iowindow.actualizeTabView();
        }

        /// <summary>
        /// Creates a module in MANUAL mode through the kernel; a failure is shown together with its
        /// inner exception's message.
        /// </summary>
        public void createModule(String moduleName)
        {
            try
            {
                this.kgi.newModule(moduleName, ModuleMode.MANUAL);
            }
            catch (KernException e)
            {
                MessageBox.Show(e.Message + ": " + e.InnerException.Message);
            }
        }

        /// <summary>
        /// Selects the module's tab before showing the IO window.
        /// </summary>
        public void showModuleTab(String name)
        {
            iowindow.showModuleTab(name);
            iowindow.Show();
        }

        /// <summary>
        /// Starts the focused module if it is internal and not marked ERROR; external modules are
        /// refused with a message.
        /// </summary>
        public void onActivate(object obj, EventArgs ea)
        {
            // The selection count guards against there being no selection; the focused item is
            // then taken as the target.
            if (this.listView.SelectedIndices.Count == 0)
            {
                MessageBox.Show(Resources.getStr("Please choose a module"));
                return;
            }
            PCListViewItem item = (PCListViewItem)listView.FocusedItem;
            // Membership in the latest internal list is what separates internal items from
            // external ones.
            if (this.moduleListInt.Contains(item))
            {
                if (item.STATUS != ModuleStatus.ERROR)
                {
                    try
                    {
                        // The IO tab is opened only after startModule returns; an exception skips
                        // it and shows the error together with its inner exception.
                        this.kgi.startModule(item.Text);
                        // Only MAIN modules open their IO tab right away.
                        if (item.MODUS == ModuleMode.MAIN)
                        {
                            this.iowindow.showModuleTab(item.Text);
                            this.iowindow.Show();
                        }
                    }
                    catch (KernException e)
                    {
                        MessageBox.Show(e + "\r\n.....: " + e.InnerException);
                    }
                }
                else
                {
                    MessageBox.Show(item.Text + " " +Resources.getStr("is defective"));
                    return;
                }
            }
            else
            {
                MessageBox.Show(Resources.getStr("The extern module")+" " + item.Text + " "+ Resources.getStr("cannot be activated"));
            }
        }

        /// <summary>
        /// Only triggers the kernel's externModules call; in this class the external list changes
        /// only through recRemoteModuleList.
        /// </summary>
        private void onActualize(object obj, EventArgs ea)
        {
            this.kgi.externModules();
        }

        /// <summary>
        /// Disables this form while the name dialog is open; nothing here enables it again.
        /// </summary>
        private void onCreateModul(object obj, EventArgs ea)
        {
            this.Enabled = false;
            ModNameForm nameform = new ModNameForm(this);
            nameform.Show();
        }

        /// <summary>
        /// Opens the focused internal module in the VP window. If that module is already there, the
        /// window is just shown again; if another module is open, the user is asked before it is
        /// discarded. This relies on the VP window already existing.
        /// </summary>
        public void onEditModule(object obj, EventArgs ea)
        {
            if (this.listView.SelectedIndices.Count == 0)
            {
                MessageBox.Show(Resources.getStr("Please choose a module"));
                return;
            }
            PCListViewItem item = (PCListViewItem)listView.FocusedItem;
            if (item.Text.Equals(this.vpwindow.MODULENAME))
            {
                this.vpwindow.Show();
                return;
            }
            if (this.moduleListInt.Contains(item))
            {
                // An empty MODULENAME means nothing is being edited, so the switch needs no
                // question.
                if (!this.vpwindow.MODULENAME.Equals(""))
                {
                    this.changeVP(item.Text, true);
                }
                else
                {
                    this.changeVP(item.Text, false);
                }
            }
            else
            {
                MessageBox.Show(Resources.getStr("Extern modules cannot be edited"));
            }
        }

        /// <summary>
        /// Shows the text that the focused item builds with Info.
        /// </summary>
        public void onInfo(object obj, EventArgs ea)
        {
            PCListViewItem item = (PCListViewItem)listView.FocusedItem;
            MessageBox.Show(item.Info());
        }

        /// <summary>
        /// Refuses to show the IO window while it does not exist or has no tabs.
        /// </summary>
        private void onIOView(object obj, EventArgs ea)
        {
            if (this.iowindow == null || this.iowindow.TABBER.TabPages.Count == 0)
            {
                MessageBox.Show(Resources.getStr("No active modules"));
                return;
            }
            // When this runs off the IO window's thread, it is shown there through Invoke and
            // showIO.
            if (this.iowindow.InvokeRequired)
            {
                this.iowindow.Invoke(new IOForm.showIODelegate(iowindow.showIO));
            }
            else
            {
                this.iowindow.Show();
            }
        }

        /// <summary>
        /// Asks the kernel to stop the focused module; kernel errors are shown and not rethrown.
        /// </summary>
        public void onListExitModule(object obj, EventArgs ea)
        {
            if (this.listView.SelectedIndices.Count == 0)
            {
                MessageBox.Show(Resources.getStr("Please choose a module"));
                return;
            }
            PCListViewItem item = (PCListViewItem)listView.FocusedItem;
            try
            {
                this.kgi.stopModule(item.Text);
            }
            catch (KernException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Loads a .vp module chosen by the user, but only from the PocketCoder folder under My
        /// Documents; the kernel receives the folder and the file name without its extension.
        /// </summary>
        private void onLoadModul(object obj, EventArgs ea)
        {
            OpenFileDialog lmod_dial = new OpenFileDialog();
            lmod_dial.Filter = "VP Files (*.vp) | *.vp";
            lmod_dial.InitialDirectory = "PocketCoder";
            lmod_dial.ShowDialog();
            String filename = lmod_dial.FileName;
            // FileName stays empty when the dialog is cancelled.
            if (filename.Equals(""))
                return;

            FileInfo finfo = new FileInfo(filename);
            String extension = finfo.Extension;

            if (filename != "")
            {
                // GetFullPath turns the rooted path into a full one that can be compared with
                // FileInfo's directory name; the comparison is exact and case-sensitive.
                if (finfo.DirectoryName == Path.GetFullPath("\\My Documents\\PocketCoder"))
                {
                    try
                    {
                        // Strips the extension: for loop.vp, Name has 7 characters and Extension
                        // ".vp" has 3, so Remove(4, 3) leaves "loop".
                        this.kgi.loadModule(finfo.DirectoryName, finfo.Name.Remove(finfo.Name.Length - extension.Length, extension.Length));
                    }
                    catch (KernException e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
                else
                {
                    MessageBox.Show(Resources.getStr("Module folder is")+": \"My Documents\\Pocket Coder\"");
                }
            }
        }

        private void onOptions(object obj, EventArgs ea)
        {
            OptionPane op = new OptionPane();
            op.Show();
        }

        /// <summary>
        /// Removes the focused internal module: an active module is stopped first and then
        /// unloaded, and if it is the one open in the VP the user confirms first and the VP is
        /// closed and its name cleared.
        /// </summary>
        public void onRemove(object obj, EventArgs ea)
        {
            if (this.listView.SelectedIndices.Count == 0)
            {
                MessageBox.Show(Resources.getStr("Please choose a module"));
                return;
            }
            PCListViewItem item = (PCListViewItem)listView.FocusedItem;
            if (this.moduleListInt.Contains(item))
            {

                // OK by default, so a module that is not open in the VP is removed without a
                // question.
                DialogResult res = DialogResult.OK;
                if (item.Text == this.vpwindow.MODULENAME)
                    res = MessageBox.Show(Resources.getStr("Discard") + 
                        " VP:" + this.vpwindow.MODULENAME + " "+ 
                        Resources.getStr("without save") + "?", "",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (res == DialogResult.OK)
                {
                    try
                    {
                        // Only ACTIVE modules are stopped before unloading; an exception from
                        // either kernel call skips the VP reset below.
                        if (item.STATUS == ModuleStatus.ACTIVE)
                            this.kgi.stopModule(item.Text);
                        this.kgi.unloadModule(item.Text);
                        // The VP's module is discarded, as the question says.
                        if (item.Text == this.vpwindow.MODULENAME)
                        {
                            PocketCoder.PocketCoder.getVP().Close(false);
                            // Cleared so that onEditModule and onVPView treat the VP as empty
                            // afterwards.
                            this.vpwindow.MODULENAME = "";
                        }
                
                    }
                    catch (KernException e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
            }
            else
            {
                MessageBox.Show(Resources.getStr("The extern module")+" " + item.Text + " "+ 
                                Resources.getStr("cannot be removed"));
            }
        }

        /// <summary>
        /// A confirmed close is passed on to the kernel as a shutdown; OK is the default button
        /// here.
        /// </summary>
        private void onRealclose(object obj, EventArgs ea)
        {
            DialogResult res = MessageBox.Show(Resources.getStr("Close without save?"), "", 
                MessageBoxButtons.OKCancel, 
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (res.Equals(DialogResult.OK))
            {
                try
                {
                    this.kgi.shutDown();
                }
                catch (KernException e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Stops and then starts the focused module; if the stop throws, the start is skipped and
        /// the IO window is not shown.
        /// </summary>
        public void onRestart(object obj, EventArgs ea)
        {
            try
            {
                PCListViewItem item = (PCListViewItem)listView.FocusedItem;
                this.kgi.stopModule(item.Text);
                this.kgi.startModule(item.Text);
                if (this.iowindow != null)
                    this.iowindow.Show();
            }
            catch (KernException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Rebuilt on every popup. With a selection, an internal item offers its own entries and an
        /// external item gets an empty menu; with no selection, Create Module and Actualize are
        /// offered.
        /// </summary>
        private void onShowContextmenu(object obj, EventArgs ea)
        {
            this.contextmenu.MenuItems.Clear();
            if (this.listView.SelectedIndices.Count != 0)
            {
                PCListViewItem item = (PCListViewItem)listView.FocusedItem;
                if (this.moduleListInt.Contains(item))
                {
                    foreach (MenuItem menu in item.getContextMenuItems())
                    {
                        this.contextmenu.MenuItems.Add(menu);
                    }
                }
                // Returning here keeps the general entries off the menu of a selected item.
                return;
            }
            // Reached only when nothing is selected.
            MenuItem create = new MenuItem();
            MenuItem actualize = new MenuItem();

            create.Text = Resources.getStr("Create Module");
            actualize.Text = Resources.getStr("Actualize");

            create.Click += new EventHandler(onCreateModul);
            actualize.Click += new EventHandler(onActualize);

            this.contextmenu.MenuItems.Add(create);
            this.contextmenu.MenuItems.Add(actualize);
        }

        /// <summary>
        /// Opens the IO tab of the focused module.
        /// </summary>
        public void onShowTab(object obj, EventArgs ea)
        {
            PCListViewItem item = (PCListViewItem)listView.FocusedItem;
            this.showModuleTab(item.Text);
        }

        /// <summary>
        /// The VP counts as inactive when its window does not exist or its module name is empty or
        /// null.
        /// </summary>
        private void onVPView(object obj, EventArgs ea)
        {
            if (this.vpwindow == null || this.vpwindow.MODULENAME == "" || this.vpwindow.MODULENAME == null)
            {
                MessageBox.Show(Resources.getStr("VP is not avtive"));
                return;
            }
            this.vpwindow.Show();
        }
    }
}
