/*
 * Serializable form of a component row. Convert copies a row's level and its head component into
 * this form, and Create rebuilds a VPComponentRow from it, offsetting the stored level.
 */
using System;
using System.Xml.Serialization;

using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPXML
{
	public class VPXMLCRow
	{
		[XmlElement("Niveau")] public int Niveau;
		[XmlElement("Head")] public VPXMLComponent Head;

		public VPXMLCRow()
		{
		}

		public VPXMLCRow(int niveau, VPXMLComponent head)
		{
			// Pred was left out => pred attribut deleted
			Niveau = niveau;
			Head = head;
		}

		public VPComponentRow Create(VPComponentRow pred, int shift, VPScope scope)
		{
			// The row and its head both get the shifted level. For example, Niveau 2 with shift 1
			// gives level 3 to both.
			VPComponentRow cr = new VPComponentRow(pred, null, null, Niveau + shift, scope);
			cr.AddCompletely(Head.Create(null, Niveau + shift, scope));

			return cr;
		}

		public static VPXMLCRow Convert(VPComponentRow row)
		{
			return new VPXMLCRow(row.Niveau, VPXMLComponent.Convert(row.Head));
		}
	}
}
