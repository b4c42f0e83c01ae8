/*
 * Passes requests from the graphical interface on to the kernel: module work goes to the module
 * interface from PocketCoder.getMod(), the remote list request goes to the network interface from
 * PocketCoder.getNet(), and shutdown goes to the PocketCoder instance. The module and network
 * methods log a failure at debug level and then throw a KernException with a localized message
 * and, in most cases, the original exception as inner exception. Callers therefore need to catch
 * only KernException for these methods. shutDown and getLFW do not catch anything. All access goes
 * through the lazily created Instance.
 */
using System;

using System.Collections.Generic;
using System.Collections;
using Entities;
using PocketCoder.LogFile;

namespace PocketCoder
{
    internal class Itf_GUI : KernGuiInterface
    {
        /// <summary>
        /// The one object handed out by Instance; it stays null until Instance is first read.
        /// </summary>
        private static Itf_GUI _instance;

        public static Itf_GUI Instance
        {
            get
            {
                // Created on the first read; every later read returns the same object.
                if (_instance == null) { _instance = new Itf_GUI(); }
                return Itf_GUI._instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object of this class.
        /// </summary>
        private Itf_GUI() { }



        /// <summary>
        /// Anstoß zum Abruf einer kompletten Liste fremder Module
        /// </summary>
        public void externModules()
        {
            try
            {
                // The old remote list is emptied before the network is asked again, so entries
                // from an earlier request do not stay mixed with the new ones.
                Itf_Modul.Instance.clearRemoteList();
                LFW_Manager.Instance.logDebug(Resources.getStr("Requesting remote module lists"));
                // Only starts the request and returns no list; Itf_Net.recModuleList hands
                // received lists to the module interface.
                PocketCoder.getNet().getRemoteModuleList();
            }
            catch (NetException e)
            {
                // Network failures get their own catch only to log the bare exception text; the
                // exception thrown is the same as in the general case below.
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + e.ToString());
                throw new KernException("KERN_GUIITF: " + Resources.getStr("Unable to receive remote module lists"), e);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + Resources.getStr("Unable to receive remote module lists") + e.ToString());
                throw new KernException("KERN_GUIITF: " + Resources.getStr("Unable to receive remote module lists"), e);
            }
        }

        /// <summary>
        /// Forderung einer lokalen Modulliste an den Kern
        /// </summary>
        /// <returns>liste der lokalen Module</returns>
        public IEnumerator internModules()
        {
            try
            {
                ModuleList tmp = PocketCoder.getMod().internModules();
                // A null list is treated as a failure. The KernException thrown here is caught by
                // the general catch below, which logs it and throws a new one with the same
                // message but no inner exception.
                if (tmp == null)
                {
                    LFW_Manager.Instance.logDebug("KERN_GUIITF: " + Resources.getStr("Unable to fetch local module list. Module interface returned null."));
                    throw new KernException("KERN_GUIITF: " + Resources.getStr("Unable to fetch local module list"));
                }
                // The GUI gets an enumerator, so it can read the entries but not the ModuleList
                // itself.
                return tmp.GetEnumerator();
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + Resources.getStr("Couldn't fetch local module list due to an exception:") + e);
                throw new KernException("KERN_GUIITF: " + Resources.getStr("Unable to fetch local module list"));
            }
        }

        /// <summary>
        /// Anstoß zum Starten eines Moduls
        /// </summary>
        /// <param name="name">Name des zu startenden Moduls</param>
        public void startModule(String name)
        {
            try
            {
                // A failure for any module name, including an unknown one, is logged with that
                // name and wrapped with the name in the message.
                PocketCoder.getMod().runModule(name);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + Resources.getStr("Unable to start module:") + " " + name + " " + Resources.getStr("due to an exception:") + " " + e);
                throw new KernException(Resources.getStr("Unable to start module:") + " " + name, e);
            }
        }

        /// <summary>
        /// Der Kern erhält den Auftrag zum Laden eines Moduls;
        /// </summary>
        /// <param name="path">Pfad des Moduls</param>
        /// <param name="name">Name des Moduls (zum Eintragen in die Listen)</param>
        public void loadModule(String path, String name)
        {

            try
            {
                // A KernException from the module interface passes through unchanged, so its own
                // message reaches the GUI. Any other exception is logged with name and path and
                // then wrapped.
                PocketCoder.getMod().loadModule(path, name);
            }
            catch (KernException ke)
            {
                throw ke;
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + Resources.getStr("Unable to load Module.") + "Name: " + name + " Path: " + path + " " + Resources.getStr("due to an exception:") + " " + e);
                throw new KernException(Resources.getStr("Unable to load Module.") + " Name: " + name + " Path: " + path, e);
            }

        }
        /// <summary>
        /// Anstoß zum Entladen von speicher
        /// </summary>
        public void unloadModule(string name)
        {
            try
            {
                // Same pattern as stopModule: log with the module name, then wrap in a
                // KernException.
                PocketCoder.getMod().unloadModule(name);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to unload module: \"{0}\" due to the exception: "), name) + e);
                throw new KernException(Resources.getStr("Unable to unload module:") + name, e);
            }
        }

        /// <summary>
        /// Anstoß zum Anhalten eines Moduls
        /// </summary>
        /// <param name="name">Name des anzuhaltenden Moduls</param>
        public void stopModule(String name)
        {
            try
            {
                // Failures are logged and wrapped with the module name quoted in the message.
                PocketCoder.getMod().stopModule(name);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to stop module: \"{0}\" due to the exception: "), name) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to stop module: \"{0}\""), name), e);
            }
        }

        /// <summary>
        /// Anstoß zur Speicherung eines Moduls
        /// </summary>
        /// <param name="name">Name des zu Speichernden Moduls</param>
        public void saveModule(String name)
        {
            try
            {
                // This overload passes only the name to store, while the overload below also
                // passes a target path.
                PocketCoder.getMod().store(name);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to save module \"{0}\" due to the exception:"), name) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to save module \"{0}\""), name), e);
            }
        }
        /// <summary>
        /// Anstoß zum speichern von Modulen auf dem Speicherkärtchen
        /// </summary>
        /// <param name="name">App Name</param>
        /// <param name="path">Speicherpfad</param>
        public void saveModule(String name, String path)
        {
            try
            {
                // Forwards the name and the target path unchanged to the module interface's store
                // overload that takes a path.
                PocketCoder.getMod().store(name, path);
            }
            catch (System.Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to save module \"{0}\" due to the exception:"), name) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to save module \"{0}\""), name), e);
            }
        }


        /// <summary>
        /// Anstoß zum starten des VPs
        /// </summary>
        /// <param name="name">Name des Kernelmoduls</param>
        public void startVP(String name)
        {
            try
            {
                // The VP is started through the module interface for the named kernel module; the
                // error message names that module.
                PocketCoder.getMod().startVP(name);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to start VP with module \"{0}\" due to the exception:"), name) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to start VP with module \"{0}\"."), name), e);
            }
        }

        /// <summary>
        /// Die Nachricht eines app für einen anderen App wird an den Kern gegeben
        /// </summary>
        /// <param name="daten">Daten die an den EMpfänger gehen sollen</param>
        /// <param name="sender">Sender des Datensatzes</param>        
        public void stdIn(String sender, String receiver, String daten)
        {
            try
            {
                // The error message names the receiver, not the sender.
                PocketCoder.getMod().stdInForModule(sender, receiver, daten);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to send data to module \"{0}\" due to the exception:"), receiver) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to send data to module \"{0}\""), receiver), e);
            }
        }

        /// <summary>
        /// Anstöß zum herunterfahren des PocketCoders 
        /// </summary>
        public void shutDown()
        {
            // No try block, so any exception from stop reaches the caller without being wrapped.
            PocketCoder.Instance.stop();
        }

        /// <summary>
        /// Anstoß zum Anlegen eines neuen Modul im lokalen Speicher
        /// </summary>
        /// <param name="name">Name des neuen Moduls</param>
        /// <param name="mode">Modus des neuen Moduls</param>
        public void newModule(String name, ModuleMode mode)
        {
            try
            {
                PocketCoder.getMod().createModul(name, mode);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to create module \"{0}\" due to the exception:"), name) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to create module \"{0}\""), name), e);
            }
        }

        public LFW_Manager getLFW()
        {
            // Returns the shared log manager, so the GUI writes to the same log as the kernel.
            return LFW_Manager.Instance;
        }

        public void stopAllModules()
        {
            try
            {
                PocketCoder.getMod().stopAllModules();
            }
            catch (Exception e)
            {
                // With an empty argument array, String.Format returns the localized text unchanged
                // as long as that text has no format item.
                LFW_Manager.Instance.logDebug("KERN_GUIITF: " + String.Format(Resources.getStr("Unable to stop modules due to the exception:"), new Object[] { }) + " " + e);
                throw new KernException(String.Format(Resources.getStr("Unable to stop modules"), new Object[] { }), e);
            }
        }

        /// <summary>
        /// Sendet Daten vom App zum App
        /// </summary>
        public void dataIn(String sender, String receiver, String daten)
        {
            try
            {
                // Works like stdIn but calls dataInForModule instead of stdInForModule; failures
                // produce the same receiver-based messages.
                PocketCoder.getMod().dataInForModule(sender, receiver, daten);
            }
            catch (Exception e)
            {
                LFW_Manager.Instance.logDebug("KERN_GUIITF: "+ String.Format(Resources.getStr("Unable to send data to module \"{0}\" due to the exception:"), receiver) + e);
                throw new KernException(String.Format(Resources.getStr("Unable to send data to module \"{0}\""), receiver), e);
            }
        }
    }
}
