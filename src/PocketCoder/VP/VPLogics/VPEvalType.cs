/*
 * Declares a delegate that builds a string for a composite variable through a translator, and the
 * evaluation types an expression can have.
 */
using System;

using PocketCoder.VP.VPTranslation;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics
{
	public delegate string VPPackageTranslation(IVPTranslator translator, VPCompositeVar var);
	public enum VPEvalType
	{ 
		[System.Xml.Serialization.XmlEnumAttribute("Expression")] Expression,
		/// <summary>
		/// XmlEnumAttribute makes XmlSerializer write the short name, so BooleanExp is stored as
		/// "Boolean"; changing an attribute string stops existing files from reading back.
		/// </summary>
		[System.Xml.Serialization.XmlEnumAttribute("Boolean")] BooleanExp,
		[System.Xml.Serialization.XmlEnumAttribute("Number")] NumberExp,
		[System.Xml.Serialization.XmlEnumAttribute("Integer")] IntegerExp,
		[System.Xml.Serialization.XmlEnumAttribute("String")] StringExp,
		[System.Xml.Serialization.XmlEnumAttribute("Array")] ArrayExp,
		[System.Xml.Serialization.XmlEnumAttribute("Void")] VoidExp,
		[System.Xml.Serialization.XmlEnumAttribute("Void_SF")] Void_SF_Exp,
		[System.Xml.Serialization.XmlEnumAttribute("Abstract")] AbstractExp,
	};	
}
