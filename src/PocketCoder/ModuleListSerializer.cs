using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

using Entities;
using PocketCoder.LogFile;

namespace PocketCoder
{
    /// <summary>
    /// Serializes and tries to deserialze a List of Module
    /// to save the installed modules to the given Stream
    /// </summary>
    public class ModuleListSerializer
    {
        /// <summary>
        /// struct to give the XmlSerializer basic Types to work with
        /// </summary>
        public struct SaveMod
        {
            public string name;
            public ModuleMode mod;
            public ModuleStatus stat;
            public string path;
        }

        /// <summary>
        /// struct for save list
        /// </summary>
        public struct SaveModList
        {
            public SaveMod[] mods;
        }

        /// <summary>
        /// Serialize the given list and save it in the given Stream.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="to"></param>
        /// <returns>XmlWriter used to write to the Stream</returns>
        public static XmlWriter Serialize(ModuleList list, Stream to)
        {
            // The writer is returned unflushed and unclosed; the caller must flush or close it
            // before the stream holds the full document.
            XmlWriter save = XmlWriter.Create(to);
            XmlSerializer sls = new XmlSerializer(typeof(SaveModList));

            // Reused for every entry; as a struct each assignment to the array copies it, so the
            // entries stay distinct.
            SaveMod saveMod = new SaveMod();
            SaveModList sml = new SaveModList();
            sml.mods = new SaveMod[list.Count];

            for (int a = 0; a < list.Count; ++a)
            {
                saveMod.name = list[a].Name;
                saveMod.mod = list[a].Modus;
                saveMod.stat = list[a].Status;
                saveMod.path = list[a].Path;
                sml.mods[a] = saveMod;
            }
            sls.Serialize(save, sml);

            return save;
        }

        /// <summary>
        /// If the given Stream is empty, null is returned; if it can not be read, the error is logged.
        /// After the deserialization the stream is closed.
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public static ModuleList Deserialize(Stream from)
        {
            ModuleList rtn = null;
            try
            {
                // An empty stream returns null rather than an empty list, and callers must handle
                // that.
                if (from.Length > 0)
                {
                    // Created before parsing, so a failure partway through still returns the
                    // modules read so far.
                    rtn = new ModuleList();

                    XmlReader read = XmlReader.Create(from);
                    XmlSerializer sls = new XmlSerializer(typeof(SaveModList));

                    SaveModList saveList = (SaveModList)sls.Deserialize(read);

                    // A file with no mods element gives a null array here; that error is caught
                    // below and logged.
                    for (int a = 0; a < saveList.mods.Length; ++a)
                    {
                        Module mod = new Module(saveList.mods[a].name, saveList.mods[a].mod, saveList.mods[a].stat);
                        mod.Path = saveList.mods[a].path;
                        rtn.Add(mod);
                    }

                    read.Close();
                }
            }
            catch (Exception)
            {
                LFW_Manager.Instance.logError(Resources.getStr("Unable to read modulelist.txt, the file may be damaged."));
            }
            finally
            {
                // The stream is closed even on success, so the caller cannot reuse it afterwards.
                if (from != null)
                    from.Close();
            }
            return rtn;
        }
    }
}
