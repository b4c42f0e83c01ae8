using System;
using System.Xml.Serialization;

using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPXML
{
	/// <summary>
	/// Die serialisierbare Repräsentation der Variablenliste. Die Variablenliste wird als Array von VPXMLVariable im XML-File abgelegt.
	/// </summary>
	public class VPXMLVariableTable
	{
		[XmlArray("Table"), XmlArrayItem("Variable")] public VPXMLVariable[] Variables;

		public VPXMLVariableTable()
		{
			// Der parameterlose Konstruktor wird für die Serialisierung benötigt.
		}

		public VPXMLVariableTable(VPXMLVariable[] variables)
		{
			Variables = variables;
		}

		/// <summary>
		/// Wandelt die Variablenliste in eine serialisierbare Listen-Repräsentation um
		/// </summary>
		/// <returns>Serialisierbare Repräsentation der Variablenliste</returns>
		public static VPXMLVariableTable Convert()
		{
			System.Collections.IDictionaryEnumerator ide = VPFactoryManagement.Instance.VariableTable.GetEnumerator();
			// Sized from Count, so each table entry fills exactly one slot; an empty table gives
			// an empty array.
			VPXMLVariable[] xml_vars = new VPXMLVariable[VPFactoryManagement.Instance.VariableTable.Count];

			int i = 0;
			while (ide.MoveNext())
			{
				// Every value in the table must be a VPVariable.
				xml_vars[i++] = VPXMLVariable.Convert((VPVariable) ide.Value);
			}

			return new VPXMLVariableTable(xml_vars);
		}

		/// <summary>
		/// Erstellt eine Variablenliste, die parallel zum Programmfluss strukturiert ist.
		/// </summary>
		public void Create()
		{
			VPFactoryManagement vfm = VPFactoryManagement.Instance;				// Der Zugriff auf die "singleton" Klasse kann verkürzt werden.

			// Entries are added in their order in the array.
			for (int i = 0; i < Variables.Length; i++)
			{
				vfm.AddVariable(Variables[i].Create());
			}
		}
	}
}
