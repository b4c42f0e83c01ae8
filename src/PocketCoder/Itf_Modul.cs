/*
 * Connects the application to a separate Python process over TCP. It keeps the module list, starts
 * a server thread for messages from Python and a client for commands to it, and sends each kind of
 * incoming message to a DataReceiver handler registered in InternConfig. Requests to run, stop or
 * feed data to a module go out through a DataSender built on the client. Modules are loaded,
 * created and saved here, and the visual programming editor supplies each module's mode, code
 * validity and generated Python code when it is stored. The constructor wires list, receiver,
 * server, client and sender in a fixed order, and close() marks modules STOPPED, saves the local
 * list, shuts server and client and kills the Python process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace PocketCoder
{
    using ExeCom;
    using Entities;
    using LogFile;
    using VP;
    using VP.VPXML;

    /// <summary>
    /// This class represents the communication unit between the C# and the python application.
    /// c# signals will be interpreted and then sent to the python application via socket.
    /// </summary>
    class Itf_Modul : ModuleInterface
    {
        /// <summary>
        /// Created lazily by Instance; creating it starts the server thread and the client, so the
        /// first access has network side effects.
        /// </summary>
        private static Itf_Modul _instance;
        /// <summary>
        /// One list object is shared with the receiver and the sender, so changes made by any of
        /// the three are seen by the others.
        /// </summary>
        private ModuleListContextProvider myList;
        /// <summary>
        /// Its handlers are bound to the InternConfig operation slots at the end of the
        /// constructor.
        /// </summary>
        private DataReceiver incoming;
        /// <summary>
        /// Built only after myClient exists, because it sends through that client.
        /// </summary>
        private DataSender outgoing;
        /// <summary>
        /// Runs myServerThread; stopServer joins it and sets it back to null.
        /// </summary>
        private Thread server;
        /// <summary>
        /// Created from the InternIP and InternPort options; closed in close().
        /// </summary>
        private TCPClient myClient;
        /// <summary>
        /// Null until startPython succeeds; close() kills it only when it is set.
        /// </summary>
        private Process PYTHON_ENVIRONMENT;
        # region init
        /// <summary>
        /// The first call runs the private constructor, and later calls return that same object.
        /// </summary>
        public static Itf_Modul Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Itf_Modul();
                return _instance;
            }
        }

        /// <summary>
        /// private constructor to make this interface accessable for every component 
        /// of the system.
        /// </summary>
        private Itf_Modul()
        {
            // The list must exist before DataReceiver and DataSender are built, since both take
            // it.
            myList = new ModuleListContextProvider();

            LFW_Manager.Instance.logDebug("KERN_MODITF: " + Resources.getStr("Trying to fill the initial ModuleList. Default Modulefolder is: ") +
                                                                            OptionStorage.Instance.getValue("ModuleFolder"));
        
            //Instance incoming filter component
            incoming = new DataReceiver(this.myList);

            //Start both tcp servers and clients
            startServer();
            // The server thread started just above reads incoming.incomingData, which is why the
            // receiver is created first. The port option is a string, and int.Parse throws if it
            // is not a number.
            startClient((string)OptionStorage.Instance.getValue("InternIP"), int.Parse((string)OptionStorage.Instance.getValue("InternPort")));

            //Then instance Sender component
            outgoing = new DataSender(this.myList, myClient);

            //Instance Interconnection Component
            incoming.setup(outgoing);

            //bind all operations to the InterconnectionComponent
            InternConfig.Instance.DATA = new InternConfig.Operation(incoming.dataFromPython);
            // Each InternConfig slot is set to one receiver method, so a message of that kind is
            // handled by incoming.
            InternConfig.Instance.LOG = new InternConfig.Operation(incoming.LogReq);
            InternConfig.Instance.STDINREQ = new InternConfig.Operation(incoming.StdInReq);
            InternConfig.Instance.STDOUT = new InternConfig.Operation(incoming.StdOut);

            InternConfig.Instance.PICKLE = new InternConfig.Operation(incoming.pickle);
            InternConfig.Instance.UNPICKLE = new InternConfig.Operation(incoming.unpickle);
        }
        # endregion
        # region python_methods
        /// <summary>
        /// Starts the python environment after killing any running one.
        /// </summary>
        public void startPython()
        {
            //Start to kill the existing python environment
            killProcessByName("python");

            // Any Python process already running was killed just above, so only the process
            // started here remains.
            LFW_Manager.Instance.logDebug("KERN_MODITF: " + Resources.getStr("Starting Python..."));

            //start the enviroment
            try
            {
                // No separator is added between the folder and the file name, so PythonFolder must
                // end with one. The arguments are PythonCommand and PythonCore joined by one
                // space.
                PYTHON_ENVIRONMENT = Process.Start((string)OptionStorage.Instance.getValue("PythonFolder") + "python.exe",
                                                    (string)OptionStorage.Instance.getValue("PythonCommand") + " " +
                                                    (string)OptionStorage.Instance.getValue("PythonCore"));
                LFW_Manager.Instance.logDebug("KERN_MODITF: Finished starting python...");
            }

            catch (Exception ex)
            {
                 // The short message is logged as an error and the full exception only at debug
                 // level.
                 LFW_Manager.Instance.logError("KERN_MODITF: " + Resources.getStr("Unable to start Python environment."));
                 LFW_Manager.Instance.logDebug(ex.ToString());

                 // The caught exception is not passed on as an inner exception, so its details
                 // reach only the debug log.
                 throw new KernException("Kern_ModItf: " + Resources.getStr("Unable to start Python environment."));
            }
        }
        # endregion region python_methods

        /// <summary>
        /// helper method to start a server for incoming python calls
        /// </summary>
        private void startServer()
        {
            // The server setup in myServerThread runs on its own thread, not on the caller's.
            server = new Thread(new ThreadStart(myServerThread));
            server.Start();
        }

        
        /// <summary>
        /// start the c# client to send commands to the python application
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        private void startClient(string ip, int port)
        {
            // Commands to Python go through this client, and DataSender is given the same object.
            myClient = new TCPClient(ip, port);
        }

        /// <summary>
        /// helper method to start the server using the specified listening port.
        /// </summary>
        private void myServerThread()
        {
            // Start listening...
            int port = int.Parse((string)OptionStorage.Instance.getValue("PythonPort"));

            // Start the server
            TCPServer.setupInstance(port, new TCPServer.sendDataToBrain(incoming.incomingData));
        }



        /// <summary>
        /// Closes the interfaces and destruct them in a proper way.
        /// </summary>
        public void close()
        {
            // Disable all modules
            myList.changeAllStati(ModuleStatus.STOPPED);

            // Save the modulelist
            try
            {
                {
                    // FileMode.Create overwrites any existing list file at the ModuleList path.
                    FileStream out_file = new FileStream((string)OptionStorage.Instance.getValue("ModuleList"), FileMode.Create);

                    if (out_file.CanWrite == true)
                    {
                        // The stream that Serialize returns is closed here, and out_file is then
                        // closed as well.
                        ModuleListSerializer.Serialize(myList.getLocalModuleList(), out_file).Close();
                    }
                    out_file.Close();
                }
            }
            catch (Exception ex)
            {
                // A failed save is only logged at debug level; close() still goes on to stop the
                // server, the client and Python.
                LFW_Manager.Instance.logDebug(Resources.getStr("Couldn't store ModuleList due to: ") + ex);
            }

            //Close the server
            stopServer();

            //Close the client
            myClient.close();

            //Close the python environment
            if (PYTHON_ENVIRONMENT != null)
            {
                // Process.Kill throws InvalidOperationException when the process has already
                // exited, and the user is then asked to end Python by hand.
                try { PYTHON_ENVIRONMENT.Kill(); }
                catch (System.InvalidOperationException) { LFW_Manager.Instance.logError(Resources.getStr("PocketCoder is unable to shutdown the Python environment, please do so manually. You might need to reset the PDA.")); }
            }
        }

        /// <summary>
        /// close the running server process
        /// </summary>
        private void stopServer()
        {
            // TCPServer must be closed before Join, which waits for myServerThread to return.
            TCPServer.Close();
            server.Join();
            server = null;
        }

        /// <summary>
        /// utility method to check, whether a file exists
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private Boolean fileExists(String name)
        {
            return File.Exists(name);
        }

        /// <summary>
        /// This method kills all running processes of the specified name
        /// </summary>
        /// <param name="name"></param>
        public void killProcessByName(String name)
        {
            Int32 pos;
            String processName;

            //filter all processes with the specified name
            OpenNETCF.ToolHelp.ProcessEntry[] p = OpenNETCF.ToolHelp.ProcessEntry.GetProcesses();

            foreach (OpenNETCF.ToolHelp.ProcessEntry proc in p)
            {
                // The path and extension are stripped from the file name. For example
                // "\Windows\python.exe" becomes "python.exe" and then "python". With no backslash,
                // LastIndexOf gives -1 and pos + 1 keeps the whole name.
                processName = proc.ExeFile;
                pos = processName.LastIndexOf('\\');
                processName = processName.Substring(pos + 1);
                pos = processName.LastIndexOf('.');
                processName = processName.Substring(0, pos);

                // The comparison ignores case, so "Python" matches "python". Every matching
                // process is killed, not just the first.
                if (String.Compare(processName, name, true) == 0) // ignore case
                {
                    proc.Kill();
                }
            }
        }

        /********************* ModuleInterface ********************/
        public void loadModule(string path, string name)
        {
            // Check if files exist
            if (!fileExists(path + "\\" + name + (string)OptionStorage.Instance.getValue("ExtensionVP")))
            {
                // The file checked is path + "\" + name + ExtensionVP. For example, path
                // "\Modules" and name "calc" give "\Modules\calc" followed by the extension.
                throw new KernException("Files not found");
            }
            else
            {
                path += "\\" + name + (string)OptionStorage.Instance.getValue("ExtensionVP");
            }

            // The file check comes before the duplicate check, so a missing file is reported even
            // when the name is already listed.
            if (myList.isLocalModule(name))
            {
                throw new KernException("A module " + name + " already exists");
            }

			// A new module starts as STOPPED and stores the full file path built above.
			Module newModule = new Module(name);
			newModule.Status = ModuleStatus.STOPPED;
			newModule.Path = path;

            VPXMLStorable storable = new VPXMLStorable();
            // The file is read only so that the editor can report the module's mode and whether
            // its code is valid.
            storable.getStorage().read(new FileStream(newModule.Path, FileMode.Open));
            VPModus vpModus = PocketCoder.getVP().GetModuleMode(storable);

            newModule.Modus = vpModus.Modus;

            // A module with invalid code is still added to the list, but with ERROR status.
            if (!vpModus.ValidCode)
            {
                newModule.Status = ModuleStatus.ERROR;
            }

            myList.addLocalModule(newModule);
        }

        public void remoteDataForModule(string receiver, string sender, object daten)
        {
            outgoing.remoteDataForModule(receiver, sender, daten);
        }
        
        public void startVP(String name)
        {
            // A name not in the local list is ignored, and the editor is left as it is.
            if(this.myList.isLocalModule(name))
            {
                PocketCoder.getVP().Close(false);

                // Any failure while reading or loading the file falls back to a default module
                // with this name, so the editor still opens.
                try
                {
                    VPXMLStorable xml = new VPXMLStorable();
                    xml.getStorage().read(new FileStream(this.myList[name].Path, FileMode.Open));
                    // A loaded copy keeps the name in its file; it is edited and saved under the
                    // name it is listed with.
                    if (xml.XMLModule != null) xml.XMLModule.Name = name;

                    PocketCoder.getVP().LoadStorable(xml);
                }
                catch (Exception) { PocketCoder.getVP().CreateDefault(name); }

                PocketCoder.getVP().Open();
            }           
        }
        
        public void clearRemoteList()
        {
            myList.clearRemoteList();
        }

        public ModuleList internModules()
        {
            return myList.getLocalModuleList();
        }

        public void store(string name)
        {
            // No separator is inserted here, unlike in createModul and store(name, path), so the
            // result depends on ModuleFolder ending with one.
            myList[name].Path = (string)OptionStorage.Instance.getValue("ModuleFolder") + name + (string)OptionStorage.Instance.getValue("ExtensionVP");

            store(myList[name]);
        }

        public void store(string name,string path)
        {
            Module gathered = myList[name];

            if (gathered == null)
            {
                throw new KernException("Module not available");
            }

            // The module's path is updated before store(Module) runs, and it keeps the new value
            // even if that method then returns early.
            gathered.Path = path + "\\" + name + (string)OptionStorage.Instance.getValue("ExtensionVP");

            store(gathered);
        }

        public void store(Module mod)
        {
            try
            {                               
                // Only the module currently open in the editor is written; for any other module
                // this method returns without saving anything.
                if (!PocketCoder.getVP().GetCurrentModuleName().Equals(mod.Name)) { return; }

                VPModus vpModus = PocketCoder.getVP().GetModuleMode();

                mod.Modus = vpModus.Modus;
                // The status comes from the editor's validity check: STOPPED for valid code, ERROR
                // otherwise.
                myList.changeStatus(mod.Name, vpModus.ValidCode ? ModuleStatus.STOPPED : ModuleStatus.ERROR);
                // Fire Module Change
                myList.fireModuleListChange();

                // Generate Python Code
                Storage code = PocketCoder.getVP().GetCode();

                Storage container = PocketCoder.getVP().GetStorable().getStorage();
                // FileShare.None locks the file while it is written, and the finally block closes
                // it even when the write fails.
                FileStream output = new FileStream(mod.Path, FileMode.Create, FileAccess.Write, FileShare.None);
                try { container.write(output); }
                finally { output.Close(); }

                // The generated Python code always goes to ModuleFolder, whatever mod.Path is. For
                // example, module "calc" gives ModuleFolder + "py__calc" + ExtensionPY.
                output = new FileStream((string)OptionStorage.Instance.getValue("ModuleFolder") +
                                      "py__" + mod.Name + (string)OptionStorage.Instance.getValue("ExtensionPY")
                                      , FileMode.Create, FileAccess.Write, FileShare.None);
                try { code.write(output); }
                finally { output.Close(); }

                LFW_Manager.Instance.logUser("Saving py__" + mod.Name + " to " + mod.Path + " was succesfull.");
            }
            catch(Exception e)
            {
                // Every failure is logged and thrown again as a KernException, with the cause kept
                // as its inner exception.
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE, "Could not save the Module: " + mod.Name + ": " + e.Message);
                throw new KernException("Could not save Module: " + mod.Name, e);
            }
        }

        public Module createModul(String name, ModuleMode mode)
        {
            // Null and empty names are both rejected before the duplicate check.
            if ((name == null)||(name.Equals("")))
            {
                throw new KernException("Empty name not allowed");
            }

            if (myList.isLocalModule(name))
            {
                throw new KernException("Module already exists");
            }

            Module newMod = new Module(name);

            newMod.Status = ModuleStatus.STOPPED;
            newMod.Modus = mode;
            // The path is ModuleFolder + "\" + name + ExtensionVP.
            newMod.Path = (string)OptionStorage.Instance.getValue("ModuleFolder") + "\\" + name + (string)OptionStorage.Instance.getValue("ExtensionVP");

            // Only MANUAL modules get an empty file now; in other modes there is no file until the
            // module is stored.
            if (mode == ModuleMode.MANUAL)
            {
                // Create the File
                FileStream output = System.IO.File.Create(newMod.Path);

                // Close it
                output.Close();
            }

            myList.addLocalModule(newMod);

            return newMod;
        }

        public void unloadModule(String name)
        {
            // An unknown name gives null, and null is still passed on to removeLocalModule. A
            // ACTIVE module cannot be unloaded.
            Module loadedModule = myList[name];

            if (loadedModule != null)
            {
                if (loadedModule.Status == ModuleStatus.ACTIVE)
                {
                    throw new KernException("Could not unload Module. Stop it first.");
                }
            }

            // Remove from List
            myList.removeLocalModule(loadedModule);
        }
         
        public void stopAllModules()
        {
            // Modules are stopped through the sender, so their status in the list is not changed
            // here.
            if (myList.CountLocalModules() > 0)
            {
                foreach (Module mod in myList)
                {
                    // Only modules currently ACTIVE are sent a stop command.
                    if (mod.Status == ModuleStatus.ACTIVE)
                    {
                        // Sonst soll er den stoppen
                        outgoing.stopModule(mod.Name);
                    }
                }
            }
        }
        
        # region receiving methods
        public void recModuleList(ModuleList list)
        {
            LFW_Manager.Instance.logDebug("Received a new Modulelist.");
            // The merged remote list is handed to the GUI as an enumerator.
            myList.MergeRemoteList(list);
            PocketCoder.getGUI().recRemoteModuleList(myList.GetRemoteEnumerator());          
        }
        
        public void runModule(String name)
        {
            outgoing.runModule(name);
        }

        public void stopModule(String name)
        {
            outgoing.stopModule(name);
        }

        public void stdInForModule(string sender, string receiver, string data)
        {
            outgoing.stdInForModule(sender, receiver, data);
        }
        #endregion

        /// <summary>
        /// The status is read from the shared list, which the receiver and sender also update.
        /// </summary>
        public ModuleStatus status(String name)
        {
            return myList.status(name);
        }

        public void dataInForModule(string sender, string receiver, string data)
        {
            outgoing.dataInForModule(sender, receiver, data);
        }
        /********************* ModuleInterface ********************/
    }
}
