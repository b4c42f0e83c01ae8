using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Entities;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPXML
{
	/// <summary>
	/// Die serialisierbare Repräsentation eines Moduls: seine drei Seiten (Main, Receive, Global)
	/// als Zeilen und seine Variablenliste.
	/// </summary>
	public class VPXMLModule
	{
		[XmlElement("Name")] public String Name;
		[XmlElement("ValidCode")] public bool ValidCode;
		[XmlArray("Main"), XmlArrayItem("Row")] public VPXMLCRow[] Main;
		[XmlArray("Receive"), XmlArrayItem("Row")] public VPXMLCRow[] Receive;
		[XmlArray("Global"), XmlArrayItem("Row")] public VPXMLCRow[] Global;
		[XmlElement("Variables")] public VPXMLVariableTable Variables;

		public VPXMLModule()
		{
			// Der parameterlose Konstruktor wird für die Serialisierung benötigt.
		}

		public VPXMLModule(String name)
		{
			Name = name;
		}

		/// <summary>
		/// The stored rows of a page, indexed like the editor's pages.
		/// </summary>
		public VPXMLCRow[] GetPage(VPScope scope)
		{
			switch (scope)
			{
				case VPScope.MAIN: return Main;
				case VPScope.RECEIVE: return Receive;
				default: return Global;
			}
		}

		/// <summary>
		/// Converts the editor's pages and variables; name and validity are those of the current
		/// module.
		/// </summary>
		public static VPXMLModule Convert()
		{
			VPEnvironment env = VPEnvironment.Instance;
			VPXMLModule module = new VPXMLModule(env.Module.Name);
			module.ValidCode = env.Module.ValidCode;
			module.Main = ConvertPage(env.GetStartRow(VPScope.MAIN));
			module.Receive = ConvertPage(env.GetStartRow(VPScope.RECEIVE));
			module.Global = ConvertPage(env.GetStartRow(VPScope.GLOBAL));
			module.Variables = VPXMLVariableTable.Convert();
			return module;
		}

		private static VPXMLCRow[] ConvertPage(VPComponentRow row)
		{
			List<VPXMLCRow> rows = new List<VPXMLCRow>();
			for (; row != null; row = row.Next)
			{
				rows.Add(VPXMLCRow.Convert(row));
			}
			return rows.ToArray();
		}

		/// <summary>
		/// Same rule as VPEnvironment.GetModuleMode, on the stored pages: MANUAL when main and
		/// receive are empty, NOMAIN when only main is empty, else MAIN.
		/// </summary>
		public ModuleMode GetMode()
		{
			if (IsEmpty(Main) && IsEmpty(Receive)) return ModuleMode.MANUAL;
			if (IsEmpty(Main)) return ModuleMode.NOMAIN;
			return ModuleMode.MAIN;
		}

		/// <summary>
		/// A page is empty without rows, or with only a block row.
		/// </summary>
		private static bool IsEmpty(VPXMLCRow[] page)
		{
			if (page == null || page.Length == 0 || page[0].Head == null)
			{
				return true;
			}
			return page.Length == 1 && VPFactoryManagement.Instance.GetLogic(page[0].Head.LogicKey).IsBlock();
		}
	}
}
