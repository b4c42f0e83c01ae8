/*
 * Turns one text message from Python into a DataPackage. The first character selects the internal
 * operation and how many length-prefixed parameters follow, and whatever remains becomes the
 * package's data. Any exception while parsing is rethrown as a KernException, while an unknown
 * first character is logged and yields null. The package lives in a field between decode and
 * parse, so a single decoder instance handles one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PocketCoder.ExeCom
{
    class PythonDecoder : Decoder
    {
        /// <summary>
        /// Set by decode before parse runs; parse fills this same object.
        /// </summary>
        private DataPackage package;
       
        public DataPackage decode(String args)
        {
            // Null or empty input returns null without logging anything.
            if (args == null || args.Length == 0)
                return null;
            
            char[] data = args.ToCharArray();

            try
            {
                switch (data[0])
                {
                    case (char)PythonConfig.OPCODE.DATA:
                        // DATA, PICKLE and UNPICKLE carry two parameters, and the other known
                        // opcodes carry one.
                        this.package = new DataPackage(InternConfig.Instance.DATA);
                        parse(data, 2);
                        break;
                    case (char)PythonConfig.OPCODE.STDINREQ:
                        this.package = new DataPackage(InternConfig.Instance.STDINREQ);
                        parse(data, 1);
                        break;
                    case (char)PythonConfig.OPCODE.LOG:
                        this.package = new DataPackage(InternConfig.Instance.LOG);
                        parse(data, 1);
                        break;
                    case (char)PythonConfig.OPCODE.STDOUT:
                        this.package = new DataPackage(InternConfig.Instance.STDOUT);
                        parse(data, 1);
                        break;
                    case (char)PythonConfig.OPCODE.PICKLE:
                        this.package = new DataPackage(InternConfig.Instance.PICKLE);
                        parse(data, 2);
                        break;
                    case (char)PythonConfig.OPCODE.UNPICKLE:
                        this.package = new DataPackage(InternConfig.Instance.UNPICKLE);
                        parse(data, 2);
                        break;
                    // An unknown opcode is only logged, and no package is returned.
                    default:
                        LogFile.LFW_Manager.Instance.log(LogFile.LFW_Manager.LogLevel.DEBUG_MESSAGE,
                            String.Format(Resources.getStr("Received unknown OPCODE from Python: {0} - Discarding message."), data[0])); 
                        this.package = null;
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from parse, such as a missing separator or data that is too short,
                // reach the caller wrapped with their cause.
                throw new KernException(Resources.getStr("Parsing failed"), e);
            }
            return this.package;
        }

        /// <summary>
        /// Reads param fields of the form length, ".", text after the opcode character. Example:
        /// "85.helloworld" with param 1 gives Parameter ["hello"] and Daten "world".
        /// </summary>
        private void parse(char[] data, int param)
        {
            if (data.Length < 1 || param < 1 || package == null)
                return;

            // Replaces any earlier parameters; the loop below fills the slots in order.
            this.package.Parameter = new String[param];
            
            String daten = new String(data);
            daten = daten.Remove(0, 1);
            
            for (int i = 0; i < param; i++)
            {
                if (daten == null)
                    throw new ArgumentException(Resources.getStr("OPCODEs only"));


                int trenn = daten.IndexOf(".");
                if (trenn == -1)
                    throw new ArgumentException(Resources.getStr("No separators"));


                int pacsize = 0;
                try
                {
                    // The text before the first dot has to parse as a number, or the message is
                    // rejected.
                    pacsize = int.Parse(daten.Substring(0, trenn));
                }
                catch (Exception e)
                {
                    throw new ArgumentException(Resources.getStr("No bytes specified:") + e.ToString());
                }
                // Needs room for the digits, the dot and pacsize characters: for "5.hi", the
                // length 4 is below 5 + 1 + 1 = 7, so it fails.
                if (daten.Length < pacsize + 1 + trenn)
                    throw new ArgumentException(Resources.getStr("Data incomplete"));

                this.package.Parameter[i] = daten.Substring(trenn + 1, pacsize);
                // Consumes the whole field, so the next pass starts at the next length prefix.
                daten = daten.Remove(0, trenn + 1 + pacsize);                
            }
            // Whatever follows the last parameter becomes the data, which may be empty.
            this.package.Daten = daten;
        }
    }
}
