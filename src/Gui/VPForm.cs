/*
 * Full-screen window for the module being edited, holding only a menu. Save passes the module name
 * to the kernel through the parent's KGI, and the two window entries hide this form in favour of
 * the module list or the IO window. The parent MainForm creates it through getVPForm and sets
 * MODULENAME whenever it switches modules.
 */
using System;
using System.Windows.Forms;
using PocketCoder;

namespace Gui
{
    class VPForm : Form
    {
        private MainForm parent;
        /// <summary>
        /// Name of the module being edited; MainForm treats an empty value as no module.
        /// </summary>
        private String moduleName;
        public String MODULENAME
        {
            get { return this.moduleName; }
            set { this.moduleName = value; }
        }

        /// <summary>
        /// The title is set from the name only here; MainForm sets Text itself when it switches
        /// modules, because the MODULENAME setter does not.
        /// </summary>
        public VPForm(MainForm parent, String modulName)
            : base()
        {
            this.parent = parent;
            this.moduleName = modulName;
            this.Text = "VP: " + modulName;
            createMainMenu();
            // Full screen from its creation, as on the Pocket PC: the VP is laid out to this size.
            this.Bounds = Screen.PrimaryScreen.WorkingArea;
        }

        /// <summary>
        /// Builds a Module menu with Save, a Window menu with Modules and IO-Window, and a "?"
        /// entry that has no handler.
        /// </summary>
        private void createMainMenu()
        {
            MainMenu menu = new MainMenu();
            MenuItem mmmodule = new MenuItem();
            MenuItem mmwindow = new MenuItem(); // Window
            MenuItem mmhelp = new MenuItem(); // Info
            MenuItem mmsave = new MenuItem();
            MenuItem mmmlist = new MenuItem();
            MenuItem mmiowindow = new MenuItem();

            mmmodule.Text = Resources.getStr("Mmodule"); ;
            mmwindow.Text = Resources.getStr("Window");
            mmhelp.Text = "?";
            mmsave.Text = Resources.getStr("Save");
            mmmlist.Text = Resources.getStr("Modules");
            mmiowindow.Text = Resources.getStr("IO-Window");

            mmsave.Click += new EventHandler(onSave);
            mmmlist.Click += new EventHandler(onViewList);
            mmiowindow.Click += new EventHandler(onIOView);

            mmmodule.MenuItems.Add(mmsave);

            mmwindow.MenuItems.Add(mmmlist);
            mmwindow.MenuItems.Add(mmiowindow);

            menu.MenuItems.Add(mmmodule);
            menu.MenuItems.Add(mmwindow);
            menu.MenuItems.Add(mmhelp);

            this.Menu = menu;
        }

        /// <summary>
        /// Refuses when the parent has no IO window or the IO window has no tabs.
        /// </summary>
        private void onIOView(object obj, EventArgs ea)
        {
            if (parent.IOWINDOW == null || parent.IOWINDOW.TABBER.TabPages.Count == 0)
            {
                MessageBox.Show(Resources.getStr("No active module"));
                return;
            }
            
            // From another thread the IO window is shown through Invoke; either way this window is
            // then hidden.
            if (parent.IOWINDOW.InvokeRequired)
            {
                parent.IOWINDOW.Invoke(new IOForm.showIODelegate(parent.IOWINDOW.showIO));
                this.Hide();
            }
            else
            {
                parent.IOWINDOW.Show();
                this.Hide();
            } 
        }

        /// <summary>
        /// Saves the module named in MODULENAME through the parent's kernel interface; a failure
        /// only shows a message.
        /// </summary>
        private void onSave(object obj, EventArgs ea)
        {
            try
            {
                parent.KGI.saveModule(moduleName);
            }
            catch (KernException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Goes back to the module list by showing the parent and hiding this window.
        /// </summary>
        private void onViewList(object obj, EventArgs ea)
        {
            this.parent.Show();
            this.Hide();
        }

        
    }
}
