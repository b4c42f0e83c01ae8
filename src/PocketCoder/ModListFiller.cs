/*
 * Reads a serialized module list from the path given at construction, returning null when the file
 * does not exist or its stream cannot be read.
 */
using Entities;
using System.IO;

namespace PocketCoder
{
	class ModListFiller
	{
		private string path;
		
		private ModListFiller()
		{
			
		}
		
		public ModListFiller(string path)
		{
			this.path = path;
		}
		
		public ModuleList fillModuleList()
		{
			if (File.Exists(path)) {
				FileStream file = new FileStream(path, FileMode.Open);
				if (file.CanRead) {
					return ModuleListSerializer.Deserialize(file);
				}
			}
			return null;
		}
	}
}
