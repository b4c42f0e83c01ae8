/*
 * Represents one module as a list view row: the row text is the module name, and a status and mode
 * fixed at construction drive three outputs. getContextMenuItems builds the module's menu entries
 * wired to handlers on the owning MainForm, Info formats a readable summary, and selectImageIndex
 * picks the row icon. IOForm reads STATUS, MODUS and Text from these items to decide which module
 * tabs to create, drop or refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Entities;
using PocketCoder;

namespace Gui
{
    class PCListViewItem : ListViewItem
    {

        private MainForm parent;

        /// <summary>
        /// Set only by the constructor, so a changed status needs a new item rather than an update
        /// of this one.
        /// </summary>
        private ModuleStatus status;
        /// <summary>
        /// Der Status des Moduls
        /// </summary>
        public ModuleStatus STATUS
        {
            get { return this.status; }
        }

        private ModuleMode modus;
        /// <summary>
        /// Der Modus des Moduls
        /// </summary>
        public ModuleMode MODUS
        {
            get { return this.modus; }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public PCListViewItem(MainForm parent, String name, ModuleStatus status, ModuleMode modus)
        {
            this.parent = parent;
            // The module name is kept as the row text; IOForm uses this text as the key of its tab
            // table.
            this.Text = name;
            this.status = status;
            this.modus = modus;
        }


        /// <summary>
        /// Erstellt Contextmenueitems fuer ein Modul
        /// </summary>
        /// <returns>Die erstellten Items</returns>
        public List<MenuItem> getContextMenuItems()
        {
            // Fresh MenuItem objects are built on each call, so handlers are never attached twice
            // to the same item.
            List<MenuItem> result = new List<MenuItem>();
            // Only a stopped module can be activated; a module in ERROR status gets none of the
            // status-specific entries, only Edit, Remove and Info.
            if (this.status == ModuleStatus.STOPPED)
            {
                MenuItem activateItem = new MenuItem();
                activateItem.Text = Resources.getStr("Activate Module");
                activateItem.Click += new EventHandler(this.parent.onActivate);
                result.Add(activateItem);            
            }
            if (this.status == ModuleStatus.ACTIVE)
            {
                MenuItem stopItem = new MenuItem();
                stopItem.Text = Resources.getStr("Stop Module");
                stopItem.Click += new EventHandler(this.parent.onListExitModule);
                result.Add(stopItem);


                MenuItem showTabItem = new MenuItem();
                showTabItem.Text = Resources.getStr("Show Tab");
                showTabItem.Click += new EventHandler(this.parent.onShowTab);
                result.Add(showTabItem);

                // Restart is offered only for MAIN modules; an active NOMAIN or MANUAL module gets
                // Stop and Show Tab alone.
                if (this.modus == ModuleMode.MAIN)
                {
                    MenuItem restartItem = new MenuItem();
                    restartItem.Text = Resources.getStr("Restart");
                    restartItem.Click += new EventHandler(this.parent.onRestart);
                    result.Add(restartItem);
                }
            }

            // Edit, Remove and Info are appended for every status, always after the
            // status-specific entries.
            MenuItem editItem = new MenuItem();
            editItem.Text = Resources.getStr("Edit Module");
            editItem.Click += new EventHandler(this.parent.onEditModule);
            result.Add(editItem);


            MenuItem removeItem = new MenuItem();
            removeItem.Text = Resources.getStr("Remove Module");
            removeItem.Click += new EventHandler(this.parent.onRemove);
            result.Add(removeItem);

            MenuItem infoItem = new MenuItem();
            infoItem.Text = Resources.getStr("Info");
            infoItem.Click += new EventHandler(this.parent.onInfo);
            result.Add(infoItem);

            return result;
        }
        /// <summary>
        /// Gibt alle Informationen eines Modules in Listenform aus
        /// </summary>
        public String Info()
        {
            // Status is written through the enum's ToString, so its raw value name appears
            // untranslated; only the captions and the mode label are localized.
            String info = (Resources.getStr("Mmodule")) + ": " + Text + "\r\n" + (Resources.getStr("Status")) + ": " + status + "\r\n" + (Resources.getStr("Mode")) + ": ";
            // Each known mode appends one label; a mode outside these three leaves the text ending
            // right after the mode caption.
            if (this.modus == ModuleMode.MAIN)
                info += (Resources.getStr("Start-module"));
            if (this.modus == ModuleMode.MANUAL)
                info += (Resources.getStr("Basic-module"));
            if (this.modus == ModuleMode.NOMAIN)
                info += (Resources.getStr("Receive-module"));
            
            return info;
        }
        /// <summary>
        /// Aktualisiert das ImageIndex der List Items
        /// </summary>
        public void selectImageIndex()
        {

            // Icons are laid out in groups of three per mode, MAIN at 0, NOMAIN at 3 and MANUAL at
            // 6, with ACTIVE, ERROR and STOPPED as offsets 0, 1 and 2; for example NOMAIN with
            // ERROR yields 3 + 1 = 4.
            switch (this.modus)
            {
                case ModuleMode.MAIN:
                    if (this.status == ModuleStatus.ACTIVE)
                        this.ImageIndex = 0;
                    else if (this.status == ModuleStatus.ERROR)
                        this.ImageIndex = 1;
                    else if (this.status == ModuleStatus.STOPPED)
                        this.ImageIndex = 2;
                    break;
                case ModuleMode.NOMAIN:
                    if (this.status == ModuleStatus.ACTIVE)
                        this.ImageIndex = 3;
                    else if (this.status == ModuleStatus.ERROR)
                        this.ImageIndex = 4;
                    else if (this.status == ModuleStatus.STOPPED)
                        this.ImageIndex = 5;
                    break;
                case ModuleMode.MANUAL:
                    if (this.status == ModuleStatus.ACTIVE)
                        this.ImageIndex = 6;
                    else if (this.status == ModuleStatus.ERROR)
                        this.ImageIndex = 7;
                    else if (this.status == ModuleStatus.STOPPED)
                        this.ImageIndex = 8;
                    break;
                // An unknown mode, or a status other than the three handled, leaves ImageIndex as
                // it was.
                default:
                    break;
            }
        }

    }
}
