using System;
using Entities;
using PocketCoder.LogFile;

namespace PocketCoder.ExeCom
{
    /// <summary>
    /// The sender is the outgoing counterpart of the DataReceiver: it encodes the kernel's
    /// commands for the modules and sends them to Python, to the GUI or to the network.
    /// It is the only place where a module becomes active and stopped again.
    /// </summary>
    class DataSender
    {
        private Encoder myEncoder;
        private ModuleListContextProvider modContext;
        private TCPClient myClient;

        public DataSender(ModuleListContextProvider modContext, TCPClient myClient)
        {
            myEncoder = new PythonEncoder();
            this.modContext = modContext;
            this.myClient = myClient;
        }

        private void send(PythonConfig.OPCODE opcode, string daten, params string[] parameter)
        {
            myClient.send(myEncoder.encode(new DataPackage(opcode, daten, parameter)));
        }

        /// <summary>
        /// A module in manual mode has no code and only becomes active; any other module is
        /// loaded from its generated file and run by Python.
        /// </summary>
        public void runModule(string name)
        {
            ModuleMode mode = modContext.getMode(name);
            modContext.changeStatus(name, ModuleStatus.ACTIVE);
            if (mode == ModuleMode.MANUAL)
                return;

            try
            {
                send(PythonConfig.OPCODE.LOAD, (string)OptionStorage.Instance.getValue("ModuleFolder") + "py__" + name + (string)OptionStorage.Instance.getValue("ExtensionPY"), name);
                send(PythonConfig.OPCODE.RUN, "", name);
            }
            catch (KernException)
            {
                modContext.changeStatus(name, ModuleStatus.STOPPED);
                throw;
            }
        }

        public void stopModule(string name)
        {
            try
            {
                if (modContext.getMode(name) != ModuleMode.MANUAL)
                    send(PythonConfig.OPCODE.STOP, "", name);
            }
            finally
            {
                modContext.changeStatus(name, ModuleStatus.STOPPED);
            }
        }

        /// <summary>
        /// The answer to a module's input request goes back to the module that asked.
        /// </summary>
        public void stdInForModule(string sender, string receiver, string data)
        {
            send(PythonConfig.OPCODE.STDIN, data, receiver);
        }

        public void dataInForModule(string sender, string receiver, string data)
        {
            if (modContext.isLocalAndActive(receiver))
            {
                sendToInternModule(receiver, sender, data);
            }

            sendToExternModule(receiver, sender, data);
        }

        /// <summary>
        /// Data from another PocketCoder is only delivered locally, never sent out again.
        /// </summary>
        public void remoteDataForModule(string receiver, string sender, object daten)
        {
            if (modContext.isLocalAndActive(receiver))
            {
                sendToInternModule(receiver, sender, daten.ToString());
            }
        }

        public void sendToInternModule(string receiver, string sender, string daten)
        {
            try
            {
                // a module in manual mode has no python side, its IO tab shows the data
                if (modContext.getMode(receiver) == ModuleMode.MANUAL)
                    PocketCoder.getGUI().stdOut(receiver, daten);
                else
                    send(PythonConfig.OPCODE.DATA, daten, receiver, sender);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logError(String.Format(Resources.getStr("Could not pass data to module {0}: "), receiver) + e.Message);
            }
        }

        public void sendToExternModule(string receiver, string sender, string daten)
        {
            NetData data = new NetData();
            data.type = 0;
            data.data = daten;
            data.modNameReceiver = receiver;
            data.modNameSender = sender;

            try
            {
                PocketCoder.getNet().send(data);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug(Resources.getStr("Could not send data to the network: ") + e.Message);
            }
        }
    }
}
