/*
 * Parses a function library from a stream and registers one function logic per Function element.
 * Each Argument becomes a placeholder logic and the Return text becomes a VPEvalType, both matched
 * through the enum's XmlEnum names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPExceptions;

namespace PocketCoder.VP.VPXML
{
	/// <summary>
	/// Registers the functions of a library file:
	/// &lt;Library&gt;&lt;Function&gt;&lt;Name/&gt;&lt;Rep/&gt;&lt;Code/&gt;&lt;Infix/&gt;&lt;Argument/&gt;...&lt;Return/&gt;&lt;/Function&gt;&lt;/Library&gt;.
	/// Argument and Return hold the XML names of VPEvalType ("Number", "String", ...).
	/// </summary>
	public class VPXMLFunctionLoader : VPXMLLoader
	{
		public override void Load(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);

			// GetElementsByTagName searches all descendants in document order, so functions
			// registered before a failing one stay registered.
			foreach (XmlElement function in doc.DocumentElement.GetElementsByTagName("Function"))
			{
				XmlNodeList args = function.GetElementsByTagName("Argument");
				VPLogic[] argLogic = new VPLogic[args.Count];
				for (int i = 0; i < args.Count; i++)
				{
					// An unknown type name throws here, before CreateFunctionLogic, so that
					// function is not registered.
					argLogic[i] = VPFactoryManagement.Instance.GetPlaceholderLogic(ToEvalType(args[i].InnerText));
				}

				// Infix is set only by the exact text "true"; any other text, or a missing
				// element, leaves it off.
				VPFactory.Instance.CreateFunctionLogic(
					Text(function, "Name"),
					Text(function, "Rep"),
					Text(function, "Code"),
					Text(function, "Infix") == "true",
					argLogic,
					ToEvalType(Text(function, "Return")));
			}
		}

		private static string Text(XmlElement function, string name)
		{
			XmlElement element = function[name];
			return element == null ? "" : element.InnerText;
		}

		private static VPEvalType ToEvalType(string name)
		{
			// Walks the enum's members as its public static fields and returns the first whose
			// XmlEnum name equals the text, case-sensitively; members without the attribute never
			// match.
			foreach (FieldInfo field in typeof(VPEvalType).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				XmlEnumAttribute[] xmlEnum = (XmlEnumAttribute[])field.GetCustomAttributes(typeof(XmlEnumAttribute), false);
				if (xmlEnum.Length > 0 && xmlEnum[0].Name == name)
				{
					return (VPEvalType)field.GetValue(null);
				}
			}
			throw new VPXMLException(String.Format(Resources.getStr("Unknown type [ {0} ]"), name));
		}
	}
}
