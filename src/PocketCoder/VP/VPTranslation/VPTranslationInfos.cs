/*
 * Holds the target-language tokens and translator switches of a model as public fields, which
 * XmlSerializer maps to the named XML elements. The GetInfo overloads map translator values
 * (special characters, expression types, booleans) to these strings, and GetOptions folds the five
 * bool switches into a TOption mask. Serialize writes the object as XML and can first fill in
 * default tokens plus the given translator's current options. Deserialize builds a new instance
 * from XML. Both close the caller's stream when they succeed.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using PocketCoder.VP.VPExceptions;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPTranslation
{
    /** Contains informations about the model.
     * */
    public class VPTranslationInfos
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build instances in
        /// Deserialize.
        /// </summary>
        public VPTranslationInfos()
        {
        }

        #region XML-Infos
        /** Infos about the model*/
        [XmlElement("Argument_Seperator")]
        public string AS;

        /// <summary>
        /// The XmlElement string is the name used in the file; renaming the field keeps existing
        /// files readable, but changing this string does not. String elements absent from a file
        /// leave their field null.
        /// </summary>
        [XmlElement("End_Of_Command")]
        public string EOC;

        [XmlElement("Function_Bracket_Open")]
        public string FBO;

        [XmlElement("Function_Bracket_Close")]
        public string FBC;

        [XmlElement("Block_Bracket_Open")]
        public string BBO;

        [XmlElement("Block_Bracket_Close")]
        public string BBC;

        [XmlElement("Comment_Open")]
        public string CO;

        [XmlElement("Comment_Close")]
        public string CC;

        [XmlElement("Comment_Line")]
        public string CL;

        [XmlElement("Self")]
        public string SELF;

        [XmlElement("Pass")]
        public string PASS;

        /// <summary>
        /// The five TO_ switches are combined by GetOptions; an absent element deserializes as
        /// false.
        /// </summary>
        [XmlElement("Translate_Replaceables")]
        public bool TO_TR;

        [XmlElement("Close_Commands")]
        public bool TO_CC;

        [XmlElement("Encapsulate_Blocks")]
        public bool TO_EB;

        [XmlElement("Comment_Output")]
        public bool TO_CO;

        [XmlElement("Produce_Type_Def")]
        public bool TO_PTD;
        
        /// <summary>
        /// Type names returned by GetInfo(VPEvalType) for each expression kind.
        /// </summary>
        [XmlElement("Bool_ID")]
        public string BI; // Boolean_Identifier

        [XmlElement("Int_ID")]
        public string II; // Integer_Identifier

        [XmlElement("Number_ID")]
        public string NI; // Number_Identifier

        [XmlElement("String_ID")]
        public string SI; // String_Identifier

        /// <summary>
        /// May be null after loading; GetInfo(bool) then falls back to "True" or "False".
        /// </summary>
        [XmlElement("True")]
        public string  TRUE;

        [XmlElement("False")]
        public string  FALSE;
        #endregion

        /** Returns Information for special character of the model.
         * */
        public string GetInfo(VPTranslator.SpecialCharacters sc)
        {
            // A value with no case returns an empty string; a matched case returns null if its
            // field was never set.
            switch (sc)
            {
                case VPTranslator.SpecialCharacters.BLOCK_BRACKET_CLOSE: return BBC;
                case VPTranslator.SpecialCharacters.BLOCK_BRACKET_OPEN: return BBO;
                case VPTranslator.SpecialCharacters.ARGUMENT_SEPERATOR: return AS;
                case VPTranslator.SpecialCharacters.COMMENT_CLOSE: return CC;
                case VPTranslator.SpecialCharacters.COMMENT_OPEN: return CO;
                case VPTranslator.SpecialCharacters.END_OF_COMMAND: return EOC;
                case VPTranslator.SpecialCharacters.FUNCTION_BRACKET_CLOSE: return FBC;
                case VPTranslator.SpecialCharacters.FUNCTION_BRACKET_OPEN: return FBO;
                case VPTranslator.SpecialCharacters.COMMENT_LINE: return CL;
                case VPTranslator.SpecialCharacters.SELF: return SELF;
                case VPTranslator.SpecialCharacters.PASS: return PASS;
                default: return "";
            }
        }

        /** Returns Information for VPEvalTypes of the model.
         * */
        public string GetInfo(VPEvalType type)
        {
            switch (type)
            {
                case VPEvalType.BooleanExp: return BI;
                case VPEvalType.IntegerExp: return II;
                case VPEvalType.NumberExp: return NI;
                case VPEvalType.StringExp: return SI;
                default: return "";
            }
        }

        /** Returns information as string for boolean values [true | false] of the model.
         * */
        public string GetInfo(bool b)
        {
            // E.g. with FALSE set to "0" this returns "0" for false, and "True" for true while
            // TRUE is null.
            if (b == false)
                return (this.FALSE != null) ? this.FALSE : "False";
            else
                return (this.TRUE != null) ? this.TRUE : "True";
        }

        /** Returns an bitmask as TOption of options for the VPTranslator. Encoded in the model. 
         * */
        public VPTranslator.TOption GetOptions()
        {
            // E.g. TO_TR and TO_CO true gives TRANSLATE_REPLACEABLES | COMMENT_OUTPUT; all false
            // gives 0.
            VPTranslator.TOption o = 0x00;
            if (TO_TR) o |= VPTranslator.TOption.TRANSLATE_REPLACEABLES;
            if (TO_CC) o |= VPTranslator.TOption.CLOSE_COMMANDS;
            if (TO_CO) o |= VPTranslator.TOption.COMMENT_OUTPUT;
            if (TO_EB) o |= VPTranslator.TOption.ENCAPSULATE_BLOCKS;
            if (TO_PTD) o |= VPTranslator.TOption.PRODUCE_TYPE_DEF;
            return o;
        }

        #region Load / Save
        
        /** Save informations to a stream as XML. If createdefault=true the options from the translator and default values will be used.
         * */
        public VPTranslationInfos Serialize(Stream stream, bool createdefault, VPTranslator translator)
        {
            // Checked even when createdefault is false, so a translator is always required.
            if (translator == null)
                throw new ArgumentNullException(Resources.getStr("Translator is null"));

            if (createdefault)
            {
                // Copies the translator's current option flags, overwriting any values already
                // held in the fields.
                TO_TR = translator.CheckOption(VPTranslator.TOption.TRANSLATE_REPLACEABLES);
                TO_CC = translator.CheckOption(VPTranslator.TOption.CLOSE_COMMANDS);
                TO_CO = translator.CheckOption(VPTranslator.TOption.COMMENT_OUTPUT);
                TO_EB = translator.CheckOption(VPTranslator.TOption.ENCAPSULATE_BLOCKS);

                TO_PTD = translator.CheckOption(VPTranslator.TOption.PRODUCE_TYPE_DEF);
                // Default tokens overwrite every string field, including any loaded earlier.
                AS = ", "; EOC = ";"; FBC = ")"; FBO = "("; BBC = "}"; BBO = "{"; CO = "/*";
                CC = "*/"; CL = "# "; SELF = "self"; PASS = "pass"; II = "int"; NI = "double";
                BI = "bool"; SI = "String"; TRUE = "True"; FALSE = "False";
            }
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                // Indented output without an XML declaration, with each attribute on its own line.
                settings.NewLineOnAttributes = true;
                
                XmlSerializer serializer = new XmlSerializer(typeof(VPTranslationInfos));
                XmlWriter xw = XmlWriter.Create(stream, settings);
                serializer.Serialize(xw, this);
            }
            catch (Exception e)
            {
                // Any write failure is wrapped with its cause, and the stream stays open on this
                // path.
                throw new VPTranslationException(Resources.getStr("Unable to create translator info file"), e);
            }
            stream.Close();
            // Returns the same instance, now holding the values that were written.
            return this;
        }

        /** Loads informations from a stream. The stream contains XML.
         * */
        public static VPTranslationInfos Deserialize(Stream stream)
        {
            // This placeholder is replaced by the deserialized object when parsing succeeds.
            VPTranslationInfos ti = new VPTranslationInfos();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(VPTranslationInfos));
                ti = serializer.Deserialize(stream) as VPTranslationInfos;
            }
            catch
            {
                // Unlike Serialize, the underlying exception is not attached, and the stream stays
                // open.
                throw new VPTranslationException(Resources.getStr("Unable to load translation info- file"));
            }
            // The stream is closed only after a successful load.
            stream.Close();
            return ti;
        }
        #endregion
    }
}
