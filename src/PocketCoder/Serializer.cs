/*
 * Converts objects to and from XML strings with XmlSerializer. Both directions use the same target
 * namespace, and ToXml also declares the xs and xsi prefixes, so text from ToXml can be read back
 * by FromXml with the same type. Any failure in either direction is rethrown as a NetException
 * that keeps the original exception as its inner exception.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;
using PocketCoder.LogFile;

namespace PocketCoder {
    internal class Serializer {
        /// <summary>
        /// Builds a new prefix table on each call, so no caller shares or changes another caller's
        /// instance.
        /// </summary>
        public static XmlSerializerNamespaces GetNamespaces() {
            XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
            xmlns.Add("xs", "http://www.w3.org/2001/XMLSchema");
            xmlns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            return xmlns;
        }
        public static string TargetNamespace { get { return "http://www.w3.org/2001/XMLSchema"; } }
        public static Object FromXml(string Xml, Type ObjType) {
            try {
                // The serializer uses the same default namespace as ToXml; a type mismatch or
                // malformed text ends in the catch below.
                XmlSerializer ser = new XmlSerializer(ObjType, TargetNamespace);
                StringReader stringReader = new StringReader(Xml);
                XmlTextReader xmlReader = new XmlTextReader(stringReader);
                // A null resolver keeps the reader from loading any external resource the text
                // refers to.
                xmlReader.XmlResolver = null;
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Deserialization started..."));
                Object obj = ser.Deserialize(xmlReader);
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, "Deserialization complete! " + obj);
                xmlReader.Close(); stringReader.Close(); return obj;
            } catch (Exception ex) { throw new NetException(Resources.getStr("XML Deserialization failed! (view logFile)"), ex); }
        }
        public static string ToXml(Object Obj, Type ObjType) {
            try {
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, "SER: ObjectType: " + Obj.GetType() + " ObjType: " + ObjType);
                XmlSerializer serializer = new XmlSerializer(ObjType, TargetNamespace);
                MemoryStream memStream = new MemoryStream();
                XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8);
                xmlWriter.Namespaces = true;                
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Serialization started..."));
                // Passing the prefix table makes the output declare the xs and xsi prefixes on the
                // root element.
                serializer.Serialize(xmlWriter, Obj, GetNamespaces());
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE, Resources.getStr("Serialization complete! ") + serializer);
                xmlWriter.Close(); memStream.Close();
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the written data, so the full length is decoded here and trimmed on the next
                // line.
                string Xml; byte[] XmlBytes = memStream.GetBuffer(); Xml = Encoding.UTF8.GetString(XmlBytes, 0, XmlBytes.Length);
                // Keeps the text from the first occurrence of character code 60 through the last
                // occurrence of code 62, dropping any encoder preamble before it and any unused
                // buffer bytes after it.
                Xml = Xml.Substring(Xml.IndexOf(Convert.ToChar(60))); Xml = Xml.Substring(0, Xml.LastIndexOf(Convert.ToChar(62)) + 1);                
                return Xml;
            } catch (Exception ex) { throw new NetException(Resources.getStr("XML Serialization failed (view logfile)"), ex); } 
        }
    }
}
