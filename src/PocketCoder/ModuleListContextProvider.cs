#region Using Directives

using System;
using System.Collections.Generic;

using Entities;
using PocketCoder.LogFile;

#endregion

namespace PocketCoder
{
    class ModuleListContextProvider
    {
        private ModuleList moduleList;
        private ModuleList knownRemoteModules;

        public ModuleListContextProvider()
        {
            knownRemoteModules = new ModuleList();
            //get list from file
            ModListFiller moduleFiller = new ModListFiller((string)OptionStorage.Instance.getValue("ModuleList"));
            this.moduleList = moduleFiller.fillModuleList();
            //was the file right?
            if (this.moduleList == null)
                this.moduleList = new ModuleList();
            //validate the list
            this.moduleList.Validate();

            moduleFiller = null;
        }

        public void clearRemoteList()
        {
            this.knownRemoteModules = new ModuleList();
        }
        
        private void markActive(String name)
        {
            int result = moduleList.IndexOf(name);
            if(result < 0)
            {
                //nothin to do here
                return;
            }
            // Unknown names are ignored rather than reported.
            moduleList[result].Status = ModuleStatus.ACTIVE;
        }

        public void addRemoteModule(Module mod)
        {
            // Names are unique only within each list; the same name may exist both locally and
            // remotely.
            if (isRemoteModule(mod.Name))
                throw new KernException(string.Format(Resources.getStr("Module name \"{0}\" already in use. Module not loaded."), mod.Name));

            this.knownRemoteModules.Add(mod);

            fireModuleListChange();
        }

        /// <summary>
        /// search for the list entry in our list, if found return old status
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ModuleStatus status(String name)
        {
            int result = moduleList.IndexOf(name);
            //return if it was found
            if (result >= 0)
            {
                return moduleList[result].Status;
            }
            //throw KernException
            throw new KernException(Resources.getStr("Module not available"));
        }

        public ModuleStatus RemoteStatus(String name)
        {
            int result = knownRemoteModules.IndexOf(name);
            if (result >= 0)
            {
                return knownRemoteModules[result].Status;
            }
            throw new KernException(Resources.getStr("Module not available"));
        }

        /// <summary>
        /// search for the list entry in our list, if found return old status
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ModuleMode getMode(String name)
        {
            int result = moduleList.IndexOf(name);
            //return if it was found
            if (result >= 0)
            {
                return moduleList[result].Modus;
            }
            //throw KernException
            throw new KernException(Resources.getStr("Module not available"));
        }

        public ModuleMode RemoteMode(String name)
        {
            int result = knownRemoteModules.IndexOf(name);
            if (result >= 0)
            {
                return knownRemoteModules[result].Modus;
            }
            throw new KernException(Resources.getStr("Module not available"));
        }

        public bool isLocalModule(String name)
        {
            return moduleList.Contains(name);
        }

        public bool isRemoteModule(string name)
        {
            return knownRemoteModules.Contains(name);
        }

        public bool isLocalAndActive(String name)
        {
            int result = moduleList.IndexOf(name);
            return (result >= 0 && moduleList[result].Status == ModuleStatus.ACTIVE);
        }

        public bool isRemoteAndActive(string name)
        {
            int result = knownRemoteModules.IndexOf(name);
            return (result >= 0 && knownRemoteModules[result].Status == ModuleStatus.ACTIVE);
        }

        public void addLocalModule(Module mod)
        {
            if (isLocalModule(mod.Name))
                throw new KernException(string.Format(Resources.getStr("Module name \"{0}\" already in use. Module not loaded."), mod.Name));

            moduleList.Add(mod); 

            fireModuleListChange();
        }

        public void removeLocalModule(Module mod)
        {
            moduleList.Remove(mod);
            fireModuleListChange();
        }

        public ModuleList MergeLocalList(ModuleList newModules)
        {
            return moduleList.Merge(newModules);
        }

        public ModuleList MergeRemoteList(ModuleList newModules)
        {
            // knownRemoteModules is never null inside this class, so this branch runs only if that
            // changes; it then returns null instead of a merge result.
            if (knownRemoteModules == null)
            {
                knownRemoteModules = newModules;
                return null;
            }

            return knownRemoteModules.Merge(newModules);
        }

        public Module getLocalModule(String name)
        {
            int index = moduleList.IndexOf(name);
            if (index < 0)
                return null;

            return moduleList[index];
        }
        /// <summary>
        /// wrapped indexer to make it cleaner to use
        /// </summary>
        public Module this[String name]
        {
            get
            {
                return getLocalModule(name);
            }
        }

        /// <summary>
        /// returns a copy of the internal list
        /// note: it is save to user lists here because they will not be serialized!
        /// </summary>
        /// <returns></returns>
        public ModuleList getLocalModuleList()
        {
            // The list is new but shares the Module objects, so status changes made through it
            // reach the stored modules.
            return activeCopy(moduleList);
        }

        private ModuleList activeCopy(ModuleList copyMe)
        {
            if (copyMe == null)  return null;
            // An empty source gives a fresh empty list rather than null.
            if (copyMe.Count == 0) return new ModuleList();
            ModuleList rtn = new ModuleList();
            foreach (Module m in copyMe)
            {
                rtn.Add(m);
            }
            return rtn;
        }

        /// <summary>
        /// Changes the status of the modu with the given name to the given status and sets the activated property accordingly.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="newStat"></param>
        public void changeStatus(String name, ModuleStatus newStat)
        {
            int ind = moduleList.IndexOf(name);
            if (ind >= 0)
            {
                // The GUI is notified even when the name is not found.
                moduleList[ind].Status = newStat;
            }
            //damit das neue status auch im gui ankommt
            fireModuleListChange();
        }

        /// <summary>
        /// set all status entries to the given value
        /// </summary>
        /// <param name="newStat"></param>
        public void changeAllStati(ModuleStatus newStat)
        {
            for (int i = 0; i < moduleList.Count; i++)
            {
                // Fires one GUI change per module, so the GUI is refreshed once for each entry.
                changeStatus(moduleList[i].Name, newStat);
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.moduleList.GetEnumerator();
        }

        public int CountLocalModules()
        {
            return moduleList.Count;
        }

        public System.Collections.IEnumerator GetRemoteEnumerator()
        {
            return knownRemoteModules.GetEnumerator();
        }

        public void fireModuleListChange()
        {
            // Assumes the main GUI already exists; calling this before it is created fails.
            PocketCoder.getGUI().moduleListChange();
        }
    }
}
