/*
 * XML-serializable form of a VPVariable that stores enums as ints. `Convert` flattens a live
 * variable into these fields and `Create` builds a VPVariable or VPCompositeVar back from them.
 * Field names map one-to-one to XML element names, and the parameterless constructor lets
 * XmlSerializer instantiate it.
 */
using System;
using System.Xml.Serialization;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPXML
{
    public class VPXMLVariable
    {
        [XmlElement("Name")]
        public String Name;

        [XmlElement("Scope")]
        public int Scope;

        [XmlElement("Niveau")]
        public int Niveau;

        /// <summary>
        /// For composites this holds the overall EvalType, and for plain variables the prime type;
        /// `Create` reads it only for composites.
        /// </summary>
        [XmlElement("Type")]
        public int Type;

        [XmlElement("StaticType")]
        public int StaticType;

        /// <summary>
        /// Null for non-composite variables, which makes XmlSerializer leave out the TypeValues
        /// element.
        /// </summary>
        [XmlArray("TypeValues"), XmlArrayItem("TypeValue")]
        public int[] TypeValues;
        
        [XmlElement("Homogenous")]
        public bool Homogenous;

        [XmlElement("Composite")]
        public bool Composite;

        [XmlElement("State")]
        public int State;

        public VPXMLVariable()
        {
        }

        public VPXMLVariable(String name, int scope, int niveau, int type, int statictype, int[] typevalues, bool homogenous, 
                            bool composite, int state)
        {
            this.Name = name;
            this.Scope = scope;
            this.Niveau = niveau;
            this.Type = type;
            this.StaticType = statictype;
            this.TypeValues = typevalues;
            this.Homogenous = homogenous;
            this.Composite = composite;
            this.State = state;


        }

        /// <summary>
        /// Composites store their EvalType plus one int per entry of EvalTypes, read through the
        /// indexer. Plain variables store the prime type, null values, and homogenous set to true.
        /// </summary>
        public static VPXMLVariable Convert(VPVariable var)
        {
            int type;
            int[] values;
            bool homogenous;

            if (var is VPCompositeVar)
            {
                VPCompositeVar cvar = (VPCompositeVar) var;
                type = (int) cvar.EvalType;
                
                // The array is sized from EvalTypes, and each slot is filled from `cvar[i]`, so
                // both must cover the same indices.
                values = new int[cvar.EvalTypes.Length];
                for (int i = 0; i < cvar.EvalTypes.Length; i++)
                {
                    values[i] = (int)cvar[i];
                }
               
                homogenous = cvar.Homogenous;
            }
            else
            {
                type = (int)var.GetPrimeType();
                values = null;
                homogenous = true;
            }

            return new VPXMLVariable(
                                      var.Name,
                                      (int) var.Scope,
                                      var.Niveau,
                                      type,
                                      (int) var.StaticType,
                                      values,
                                      homogenous,
                                      var is VPCompositeVar,
                                      (int) var.State
                                    );
        
        }


        /// <summary>
        /// Casts each int back to its enum; values with no matching enum member are cast without
        /// complaint.
        /// </summary>
        public VPVariable Create()
        {

            VPVariable ret;

            // With Composite true, TypeValues must be present, since its Length is read directly.
            if (Composite)
            {
                VPEvalType[] values = new VPEvalType[this.TypeValues.Length];
                for (int i = 0; i < TypeValues.Length; i++)
                    values[i] = (VPEvalType) TypeValues[i];

                ret = new VPCompositeVar(this.Name, (VPScope) Scope, this.Niveau, (VPEvalType) Type, values, Homogenous, (VPVariable.VarState) State);
            }
            else
            {
                // Plain variables are rebuilt from StaticType; the Type and TypeValues fields are
                // not used on this path.
                ret = new VPVariable(Name, (VPScope) Scope, Niveau, (VPEvalType) StaticType, (VPVariable.VarState) State);
            }

            return ret;
        }

    }
}
