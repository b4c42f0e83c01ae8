using PocketCoder.LogFile;
using System;
using System.Text;

namespace PocketCoder.ExeCom
{
    /// <summary>
    /// The receiver is in charge of handling the modules' output buffer messages.
    /// </summary>
    class DataReceiver
    {
        private Decoder myDecoder;
        private DataSender outlet;
        private ModuleListContextProvider modContext;

        private DataReceiver()
        {
            myDecoder = new PythonDecoder();
        }

        public DataReceiver(ModuleListContextProvider modContext)
            : this()
        {
            this.modContext = modContext;
        }

        public void setup(DataSender outlet)
        {
            this.outlet = outlet;
        }

        /// <summary>
        /// Only the first size bytes are decoded. Text that fails to decode is logged and dropped,
        /// and so is a package without parameters.
        /// </summary>
        public void incomingData(byte[] bytes, int size)
        {
            String data = "";
            DataPackage daten = null;

            try
            {
                //decode bytearray to ASCII string
                data = Encoding.ASCII.GetString(bytes, 0, size);
                //convert data to datapackage-object
                daten = myDecoder.decode(data);

            }
            catch (Exception e)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE, "Received corrupted Data. Log Debug Messages for Details." + e);
                return;
            }

            if (daten == null || daten.Parameter == null || daten.Parameter.Length == 0)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE, "Received corrupted Data.");
                return;
            }

            //create array from function-parameters to append string-data as the last param.
            string[] daten_array = new string[daten.Parameter.Length + 1];
            daten.Parameter.CopyTo(daten_array, 0);
            daten_array[daten_array.Length - 1] = daten.Daten;

            daten.Funktion(daten_array);
        }

        public void pickle(params String[] RecSenDat)
        {
            // The array must be exactly receiver, sender and payload, all non-null. Anything else
            // is logged and discarded.
            if (RecSenDat.Length != 3 || RecSenDat[0] == null || RecSenDat[1] == null || RecSenDat[2] == null)
            {
                LFW_Manager.Instance.logError(Resources.getStr("Received data has the wrong format and is discarded."));
                return;
            }

            String receiver = RecSenDat[0];
            String sender = RecSenDat[1];
            String daten = RecSenDat[2];

            // A local active receiver gets the data internally, and the data is also always
            // forwarded externally.
            if (modContext.isLocalAndActive(receiver))
            {
                outlet.sendToInternModule(receiver, sender, daten);
            }

            outlet.sendToExternModule(receiver, sender, daten);
        }

        /// <summary>
        /// Reads in the 2 given parameters and sends it to the StdOut method of the executing program
        /// Executing Module sends it to every module, but only a local target will print 
        /// all other ones simply discard it
        /// </summary>
        /// <param name="NameAndPrint">String Array with the identifier in the first and data in the second position</param>
        public void StdOut(params String[] NameAndPrint)
        {
            if (NameAndPrint.Length != 2 || NameAndPrint[0] == null || NameAndPrint[1] == null)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, String.Format(Resources.getStr("Reveiced a wrong number of parameters for the {0} method."), "StdOut"));
                return;
            }

            if (modContext.isLocalAndActive(NameAndPrint[0]))
            {
                PocketCoder.getGUI().stdOut(NameAndPrint[0], NameAndPrint[1]);
            }

        }

        //Sends what to the Log-method of the executing program
        //Executing Module sends it to every module
        public void LogReq(params String[] LevelAndData)
        {
            if (LevelAndData.Length != 2 || LevelAndData[0] == null || LevelAndData[1] == null)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, String.Format(Resources.getStr("Reveiced a wrong number of parameters for the {0} method."), "Log"));
                return;
            }

            // The level text is parsed as a LogLevel integer. Non-numeric text throws here and is
            // not caught.
            LFW_Manager.Instance.log((LFW_Manager.LogLevel)Int32.Parse(LevelAndData[0]), LevelAndData[1]);
        }

        //Sends who and prompt to the StdInReq method of the executing program
        //Executing Module sends it to every module, but only a local target will handle it 
        //all other ones simply discard it
        public void StdInReq(params String[] NameAndPrompt)
        {
            if (NameAndPrompt.Length != 2 || NameAndPrompt[0] == null || NameAndPrompt[1] == null)
            {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, String.Format(Resources.getStr("Reveiced a wrong number of parameters for the {0} method."), "StdinReq"));
                return;
            }

            if (modContext.isLocalAndActive(NameAndPrompt[0]))
            {
                PocketCoder.getGUI().stdInReq(NameAndPrompt[0], NameAndPrompt[1]);
            }
        }

        public void dataFromPython(params String[] RecSenDat)
        {
            if (RecSenDat.Length != 3 || RecSenDat[0] == null || RecSenDat[1] == null || RecSenDat[2] == null)
            {
                LFW_Manager.Instance.logError(Resources.getStr("Received data has the wrong format and is discarded."));
                return;
            }

            dataForModule(RecSenDat[0], RecSenDat[1], RecSenDat[2]);
        }

        public void dataForModule(string receiver, string sender, string daten)
        {
            if (modContext.isLocalAndActive(receiver))
            {
                outlet.sendToInternModule(receiver, sender, daten);
            }

            outlet.sendToExternModule(receiver, sender, daten);
        }


        public void unpickle(params String[] RecSenDat)
        {
            if (RecSenDat.Length != 3 || RecSenDat[0] == null || RecSenDat[1] == null || RecSenDat[2] == null)
            {
                LFW_Manager.Instance.logError(Resources.getStr("Received data has the wrong format and is discarded."));
                return;
            }

            String receiver = RecSenDat[0];
            String daten = RecSenDat[2];

            // Only the receiver and payload are used. The sender is ignored and the payload is
            // printed to that receiver's output.
            PocketCoder.getGUI().stdOut(receiver, daten);
        }
    }
}
