/*
 * Contract for the visual-programming environment: creating, loading and exporting modules as
 * Storable, querying mode and translation state, and opening, hiding or closing it.
 */
using PocketCoder.VP;
using Entities;

namespace PocketCoder {
	internal interface IVPEnvironment {
		void CreateDefault(string name);
		VP.Storage GetCode();
		Storable GetStorable();
		void LoadStorable(Storable module);
		string GetCurrentModuleName();
		VPModus GetModuleMode();
		VPModus GetModuleMode(Storable storable);
		bool CheckTranslation();
		bool ModuleLoaded();
		void Open();
		void Hide();
		void Close(bool shutdown);
	}
}
