using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using Entities;
using PocketCoder;

namespace Gui
{
    /// <summary>
    /// Shows one tab per active module. activeModules maps the module name to its IOTabPage and is
    /// the source the tab control is rebuilt from; after a rebuild the control holds exactly the
    /// pages in that table.
    /// </summary>
    class IOForm : Form
    {
        //Variablen
        private MainForm parent;

        //Guiobjekte
        private TabControl tabber;

        //Datenstrukturen
        private Hashtable activeModules = new Hashtable();
        /// <summary>
        /// Referenz auf den Tabber (TabControl)
        /// </summary>
        public TabControl TABBER
        {
            get { return this.tabber; }
        }



        //Konstruktor
        public IOForm(MainForm parent)
        {
            this.parent = parent;
            this.Text = Resources.getStr("In- and Output");

            this.createMainmenu();
            // The tab control has to exist before actualizeTabView runs, since that method focuses
            // it and fills its pages.
            this.createTabControl();

            actualizeTabView();
        }

        /// <summary>
        /// Erstellt das Mainmenu.
        /// </summary>
        private void createMainmenu()
        {
            MainMenu menu = new MainMenu();

            MenuItem menuModule = new MenuItem();
            MenuItem menuView = new MenuItem();
            MenuItem buttonExitModule = new MenuItem();
            MenuItem buttonExitAll = new MenuItem();
            MenuItem buttonListView = new MenuItem();
            MenuItem buttonVPView = new MenuItem();

            menuModule.Text = Resources.getStr("Mmodule");
            menuView.Text = Resources.getStr("Window");
            buttonExitModule.Text = Resources.getStr("Stop");
            buttonExitAll.Text = Resources.getStr("Stop All");
            buttonListView.Text = Resources.getStr("Modules");
            buttonVPView.Text = Resources.getStr("VP-Window");

            buttonExitModule.Click += new EventHandler(this.onExitModul);
            buttonExitAll.Click += new EventHandler(this.onExitAll);
            buttonListView.Click += new EventHandler(this.onListView);
            buttonVPView.Click += new EventHandler(this.onVPView);

            menuModule.MenuItems.Add(buttonExitModule);
            menuModule.MenuItems.Add(buttonExitAll);
            menuView.MenuItems.Add(buttonListView);
            menuView.MenuItems.Add(buttonVPView);
            menu.MenuItems.Add(menuModule);
            menu.MenuItems.Add(menuView);

            this.Menu = menu;
        }
        /// <summary>
        /// Erstellt den Tab-bereich.
        /// </summary>
        private void createTabControl()
        {
            this.tabber = new TabControl();
            this.tabber.Dock = DockStyle.Fill;
            // Focus on the control clears the unread marker of the selected tab, see onFoc.
            this.tabber.GotFocus += new EventHandler(this.onFoc);
            this.Controls.Add(this.tabber);
        }

        /// <summary>
        /// Hängt einen neuen Tab an.
        /// </summary>
        /// <param name="modulName">Name des Modules</param>
        /// <param name="modulModus">Modus den das Modul hat</param>
        private void createTab(String modulName, ModuleMode modulModus)
        {

            IOTabPage newTab = new IOTabPage(modulName, modulModus, this.parent);
            // Hashtable.Add throws on a name that is already a key; actualizeTabView only calls
            // this for names not yet in the table.
            activeModules.Add(modulName, newTab);
        }
        /// <summary>
        /// Fügt alle Tabs aus der ActveModules Datenstruktur dem Tabbereich hinzu.
        /// </summary>
        private void showTabs()
        {
            // Hashtable enumeration order is unspecified, so the tab order after a rebuild need
            // not follow the module list.
            System.Collections.IEnumerator tmpenum = activeModules.Values.GetEnumerator();
            while (tmpenum.MoveNext())
            {
                tabber.TabPages.Add((TabPage)tmpenum.Current);
            }
        }

        public void actualizeTabView()
        {
            // Focus leaves the pages before any is removed: losing the page that holds it would
            // hand it to the tab control while that still selects the removed page, which throws.
            tabber.Focus();
            foreach (PCListViewItem modul in this.parent.MODULELISTINT)
            {
                if ((modul.STATUS == ModuleStatus.ACTIVE) && (!activeModules.Contains(modul.Text)))//wenn modul ACTIVE und nicht in den aktiven Modulen
                {
                    createTab(modul.Text, modul.MODUS);

                }
                else if ((modul.STATUS != ModuleStatus.ACTIVE) && (activeModules.Contains(modul.Text)))//wenn nicht, dann ausblenden
                {
                    (activeModules[modul.Text] as IOTabPage).Dispose();
                    // The page is disposed before its entry is dropped, so starting the module
                    // again builds a new page rather than reusing this one.
                    activeModules.Remove(modul.Text);
                }
                else if ((modul.MODUS == ModuleMode.MANUAL) && (activeModules.Contains(modul.Text)))
                {
                    (activeModules[modul.Text] as IOTabPage).actualizeCombobox();
                }


            }
            //TABS neu aufbauen
            tabber.TabPages.Clear();
            // Clear and re-add on every call: pages created above only become visible here, and
            // disposed ones are no longer in the table.
            showTabs();
        }

        /// <summary>
        /// Zeigt dieses Form erst an, wenn es nicht das letzte ist.
        /// </summary>
        public void hideIfLast()
        {
            // Control goes back to the module list only when no tab is left; with tabs remaining
            // nothing changes.
            if (tabber.TabPages.Count == 0)
            {
                this.parent.Show();
                this.Hide();
            }
        }

        /// <summary>
        /// Zeigt dieses Form an.
        /// </summary>
        public void showIO()
        {
            base.Show();
        }

        /// <summary>
        /// Ausgabe an die jeweiligen Fenster verteilen
        /// </summary>
        /// <param name="moduleName">Name des Modules</param>
        /// <param name="text">Ausgab</param>
        public void stdOut(String moduleName, String text)
        {
            if (activeModules.ContainsKey(moduleName))
            {
                IOTabPage myPage = activeModules[moduleName] as IOTabPage;

                // Output for a tab that is not selected appends one "*" to its title as an unread
                // marker. The EndsWith check keeps it from growing, and onFoc strips it again.
                if (tabber.SelectedIndex != tabber.TabPages.IndexOf(myPage))
                {
                    if (!myPage.Text.EndsWith("*"))
                        myPage.Text += "*";
                }

                myPage.stdOut(text);
            }
            else
            {
                // Output for a name without a tab is only written to the debug log, not shown.
                this.parent.KGI.getLFW().logDebug("Received input from a stoped Module: " + text);
            }
        }
        /// <summary>
        /// Zeigt den Tab des Modules.
        /// </summary>
        /// <param name="moduleName">Name des Modules</param>
        public void showModuleTab(String moduleName)
        {
            if (activeModules.ContainsKey(moduleName))
            {
                IOTabPage page = this.activeModules[moduleName] as IOTabPage;
                int index = this.tabber.TabPages.IndexOf(page);
                this.tabber.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Input anfordern
        /// </summary>
        /// <param name="modulName">Name des Modules</param>
        /// <param name="prompt">Optionautsgabe als Frage</param>
        public void stdInRequest(String modulName, String prompt)
        {

            if (activeModules.ContainsKey(modulName))
            {
                IOTabPage myPage = activeModules[modulName] as IOTabPage;

                if (tabber.SelectedIndex != tabber.TabPages.IndexOf(myPage))
                {
                    if (!myPage.Text.EndsWith("*"))
                        myPage.Text += "*";
                }

                myPage.stdInRequest(prompt);
            }
            else
            {//Module ist schon wieder weg :( ignorieren... 
                this.parent.KGI.getLFW().logDebug(Resources.getStr("Received StdInReq for a stopped module: ") + modulName);
            }
        }

        /// <summary>
        /// Beendet ein Modul
        /// </summary>
        private void onExitModul(Object obj, EventArgs ea)
        {
            int index = tabber.SelectedIndex;
            if (index < 0)
                return;
            String moduleName = ((IOTabPage)(tabber.TabPages[index])).MODNAME;
            try
            {
                this.parent.KGI.stopModule(moduleName);
                // After a stop the selection moves one tab to the left; when the first tab is
                // stopped it stays at index 0. On a KernException, selection and visibility stay
                // as they were and the message is shown.
                if (index > 0)
                {
                    tabber.SelectedIndex = --index;
                }
                hideIfLast();
            }
            catch (PocketCoder.KernException ke)
            {
                MessageBox.Show(ke.Message);
            }
        }

        /// <summary>
        /// Beendet alle laufenden Module
        /// </summary>
        private void onExitAll(Object obj, EventArgs ea)
        {
            try
            {
                // The module list is shown only if stopAllModules returns without a KernException.
                this.parent.KGI.stopAllModules();
                this.parent.Show();
                this.Hide();
            }
            catch (PocketCoder.KernException ke)
            {
                MessageBox.Show(ke.Message);
            }
        }
        /// <summary>
        /// erstellt einen Fokus für einen gestarteten Tab
        /// </summary>
        private void onFoc(Object obj, EventArgs ea)
        {
            int index = tabber.SelectedIndex;
            // Mono focuses the tab control while it adds a first tab, before selecting it
            if (index < 0)
                return;
            // Every page in the control comes from activeModules, so the cast to IOTabPage holds.
            IOTabPage curPage = (IOTabPage)(tabber.TabPages[index]);
            if (curPage.Text.EndsWith("*"))
            {
                // Resetting the title to the module name removes the unread marker.
                curPage.Text = curPage.MODNAME;
            }
        }


        private void onListView(Object obj, EventArgs ea)
        {
            this.parent.Show();
            this.Hide();
        }

        private void onVPView(Object obj, EventArgs ea)
        {
            // The VP window counts as inactive when it is missing or its module name is null or
            // empty; this form then stays visible.
            if (this.parent.VPWINDOW == null || this.parent.VPWINDOW.MODULENAME == "" || this.parent.VPWINDOW.MODULENAME == null)
            {
                MessageBox.Show(Resources.getStr("VP is not avtive"));
                return;
            }
            this.parent.VPWINDOW.Show();
            this.Hide();
        }

        private void onActualizeComboBoxes(Object obj, EventArgs ea)
        {
            this.parent.actualize();
        }

        /// <summary>
        /// Delegate daen showIO() ausfuehrt
        /// </summary>
        public delegate void showIODelegate();

        /// <summary>
        /// Delegate um stdOut() anzusprechen
        /// </summary>
        public delegate void stdOutDelegate(String modulName, String text);
    }
}
