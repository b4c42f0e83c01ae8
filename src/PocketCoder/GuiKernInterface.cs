using System.Collections;
using PocketCoder.LogFile;
using System.Windows.Forms;

namespace PocketCoder
{
	/// <summary>
	/// Das Interface zwischen Gui und Kern.
	/// Es werden die Interface methoden von Gui_Main und Kern_Main genutzt
	/// </summary>
	internal interface GuiKernInterface
	{
		void setVisible(bool visibility);
		/// <summary>
		/// Asks the GUI to prompt for input on behalf of the named module.
		/// </summary>
		void stdInReq(string name, string prompt);
		void stdOut(string name, string daten);
		/// <summary>
		/// Module list received from a remote node, given as an enumerator.
		/// </summary>
		void recRemoteModuleList(IEnumerator modList);
		void close();
		void moduleListChange();
		/// <summary>
		/// Lets the core reach the visual programming window.
		/// </summary>
		Form getVPForm();
	}
}
