using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPExceptions;

namespace PocketCoder.VP.VPXML
{
	/// <summary>
	/// Keeps a module as a .vp file and rebuilds the editor from it.
	/// </summary>
	public class VPXMLStorable : Storable, Storage
	{
		private VPXMLModule module;

		public VPXMLStorable()
		{
		}

		public VPXMLStorable(VPXMLModule module)
		{
			this.module = module;
		}

		public VPXMLModule XMLModule
		{
			get { return module; }
		}

		public Storage getStorage()
		{
			return this;
		}

		public Storable getStoreable()
		{
			return this;
		}

		public void write(Stream to)
		{
			new XmlSerializer(typeof(VPXMLModule)).Serialize(to, module);
		}

		/// <summary>
		/// An empty stream, as a new manual module's file, gives no module. The stream is closed.
		/// </summary>
		public void read(Stream from)
		{
			try
			{
				module = from.Length == 0 ? null : (VPXMLModule)new XmlSerializer(typeof(VPXMLModule)).Deserialize(from);
			}
			finally
			{
				from.Close();
			}
		}

		/// <summary>
		/// Rebuilds the editor: the variables first, so that the rows find theirs, then each page,
		/// the global one first, since a variable's first binding gives its type to the later ones.
		/// </summary>
		public void Create()
		{
			if (module == null)
			{
				throw new VPNullModuleException(Resources.getStr("No module loaded"));
			}

			VPEnvironment env = VPEnvironment.Instance;
			env.ClearAll(false);
			if (module.Variables != null && module.Variables.Variables != null)
			{
				module.Variables.Create();
			}

			foreach (VPScope scope in new VPScope[] { VPScope.GLOBAL, VPScope.MAIN, VPScope.RECEIVE })
			{
				VPXMLCRow[] page = module.GetPage(scope);
				if (page == null || page.Length == 0)
				{
					env.GetTreeView(scope).InsertNewBlockRow(null);
					continue;
				}

				List<VPComponentRow> rows = new List<VPComponentRow>();
				VPComponentRow pred = null;
				foreach (VPXMLCRow row in page)
				{
					rows.Add(pred = row.Create(pred, 0, scope));
				}
				env.SetScopeStart(rows[0]);
				env.GetTreeView(scope).AddToTree(rows, null, true);
			}
		}
	}
}
