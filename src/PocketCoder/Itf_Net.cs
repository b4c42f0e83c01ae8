/*
 * Serves the network layer: it returns the local module list with inactive entries removed, passes
 * incoming data to a local module, and passes incoming remote module lists on to the module
 * interface. Access goes through the lazily created Instance.
 */
using System;

using Entities;

namespace PocketCoder
{
    internal class Itf_Net : KernNetInterface
    {
        private static Itf_Net _instance;

        public static Itf_Net Instance
        {
            get
            {
                if (_instance == null) { _instance = new Itf_Net(); }
                return Itf_Net._instance;
            }
        }

        private Itf_Net() { }

        /// <summary>
        /// Anstoß zur lokalen Liste der module
        /// </summary>
        public ModuleList getLocalModuleList()
        {
            try
            {
                LogFile.LFW_Manager.Instance.logDebug(Resources.getStr("Received a request for the local ModuleList"));

                ModuleList mlTMP = PocketCoder.getMod().internModules();
                // Only active modules are reported to the network side.
                mlTMP.RemoveNonActive();
                return mlTMP;
            }
            catch (Exception e)
            {

                // Any failure here, including a null list, reaches the caller as a KernException
                // that wraps the cause.
                throw new KernException(Resources.getStr("Unable to pass data to module"), e);
            }          
        }

        /// <summary>
        /// Anstoß zum Übergeben von Daten an einem lokales Modul
        /// </summary>
        /// <param name="data">Datensatz</param>
        public void recData(NetData data)
        {
            // The receiver name comes first in this call, and the payload is turned into a string
            // with ToString before it is passed on.
            PocketCoder.getMod().remoteDataForModule(data.modNameReceiver, data.modNameSender, data.data.ToString());
        }

        /// <summary>
        /// Neue Liste fremder Module
        /// </summary>
        public void recModuleList(ModuleList list)
        {
            PocketCoder.getMod().recModuleList(list);
        }
    }
}
