/*
 * Keeps named options, each a value with a description, in one shared store sorted by name, and
 * saves or loads them as an XML array of Option. Callers reach the store through Instance; lookups
 * and setters quietly return null or do nothing for names not present, while adding a name that
 * already exists throws. read merges a stream into the current options rather than replacing the
 * whole set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Collections;

using PocketCoder.ExeCom;
using PocketCoder.LogFile;
using PocketCoder.VP;

namespace PocketCoder
{
    class OptionStorage : Storable, Storage
    {
        /// <summary>
        /// Keyed by each option's name when it was added; SortedList keeps the keys ordered, which
        /// is also the order write saves them in.
        /// </summary>
        SortedList<String, Option> myOptions;

        //Singleton: Instanz des Optionsspeichers
        private static OptionStorage _instance;
        //Singleton-Service
        public static OptionStorage Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OptionStorage();
                }
                return _instance;
            }
        }
        private OptionStorage()
        {
            myOptions = new SortedList<String, Option>();
        }
        public void Add(Option newOption)
        {
            if (myOptions == null || newOption == null)
            {
                return;
            }
            // SortedList.Add throws when the name is already present, so replacing an option needs
            // RemoveKey first, as read does.
            myOptions.Add(newOption.name, newOption);
        }
        public void Add(string key, object value, string description)
        {
            Add(new Option(key, value, description));
        }
        /// <summary>
        /// Removing a name that is absent is a silent no-op.
        /// </summary>
        public void RemoveKey(String name)
        {
            if (myOptions == null || name == null)
            {
                return;
            }

            if (myOptions.ContainsKey(name))
            {
                myOptions.Remove(name);
            }

        }
        public void setValue(String name, object newValue)
        {
            if (myOptions == null || name == null)
            {
                return;
            }
            // Unknown names are ignored rather than added, so setValue can only change options
            // that already exist.
            if (!myOptions.ContainsKey(name))
            {
                return;
            }
            if (myOptions[name] != null)
            {
                if (myOptions[name] != null)
                {
                    myOptions[name].value = newValue;
                }
            }

        }
        /// <summary>
        /// Like setValue, changes only an existing option and ignores unknown names.
        /// </summary>
        public void setDescription(String name, String description)
        {
            if (myOptions == null)
            {
                return;
            }

            if (!myOptions.ContainsKey(name))
            {
                return;
            }

            if (myOptions[name] != null)
            {
                myOptions[name].description = description;
            }
        }

        /// <summary>
        /// Returns the stored Option itself, so changes to its fields go straight into the store.
        /// </summary>
        public Option getOption(String key)
        {
            if (myOptions == null || !myOptions.ContainsKey(key))
            {
                return null;
            }
            return myOptions[key];
        }



        /// <summary>
        /// Returns null both for a missing name and for an option whose value is null; getOption
        /// tells the two apart.
        /// </summary>
        public object getValue(String key)
        {

            try
            {
                if (myOptions == null || myOptions[key] == null)
                {
                    return null;
                }

                return myOptions[key].value;
            }
            catch (KeyNotFoundException)
            {
                return null;
            }

        }

        public String getDescription(String key)
        {
            if (myOptions == null || !myOptions.ContainsKey(key) || myOptions[key] == null)
            {
                return null;
            }
            return myOptions[key].description;
        }

        public void write(Stream to)
        {
            if (myOptions == null || to == null || !to.CanWrite)
            {
                return;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Option[]));
                // Values are copied into an array in name order, since the serializer is built for
                // Option[] and the sorted list itself is not written.
                Option[] options = new Option[myOptions.Count];
                myOptions.Values.CopyTo(options, 0);
                using (XmlWriter writer = XmlWriter.Create(to))
                {

                    serializer.Serialize(writer, options);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void read(Stream from)
        {
            if (myOptions == null || from == null || !from.CanRead)
            {
                return;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Option[]));
                using (XmlReader reader = XmlReader.Create(from))
                {

                    Option[] newOptions = (Option[])serializer.Deserialize(reader);
                    // An empty or missing array leaves the store untouched instead of clearing it.
                    if (newOptions == null || newOptions.Length == 0)
                    {
                        return;
                    }
                    if (myOptions == null)
                    {
                        myOptions = new SortedList<string, Option>();
                    }
                    // Each loaded option replaces any stored one with the same name, and options
                    // absent from the stream are kept; if the stream holds a name twice, the later
                    // entry wins.
                    foreach (Option o in newOptions)
                    {
                        if (myOptions.ContainsKey(o.name))
                        {
                            myOptions.Remove(o.name);
                        }
                        Add(o);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public Storable getStoreable()
        {
            return this;
        }

        public Storage getStorage()
        {
            return this;
        }
    }
    /// <summary>
    /// Plain data holder; its public fields and parameterless constructor are what XmlSerializer
    /// uses to write and read each option.
    /// </summary>
    public class Option
    {
        /// <summary>
        /// Declared as object, so any type can be stored and callers of getValue must cast it back.
        /// </summary>
        public object value;
        public String name = "";
        public string description = "";

        public Option()
        {

        }

        public Option(String name, object value, string description)
        {
            this.name = name;
            this.value = value;
            this.description = description;
        }
    }
}
