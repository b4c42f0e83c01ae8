using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

using PocketCoder.LogFile;
using PocketCoder.VP;
using Gui;


namespace PocketCoder
{
	/// <summary>
	/// The PocketCoder is the main application.
	///	<para>It creates the GUI, the Logfilewriters and instances of the other classes.</para>
	/// </summary>
	internal class PocketCoder : PocketCoderBase
	{
		#region variables
		// CONSTANTS
		private const string DEFAULT_optionspath = "\\My Documents\\PocketCoder\\options.txt";

		// OWN VARIABLES
		///<summary>VP component of Pocketcoder</summary>
		static IVPEnvironment myVP;
		///<summary>Net component of Pocketcoder</summary>
		static NetKernInterface myNet;
		///<summary>Gui component of Pocketcoder</summary>
		static GuiKernInterface myGui;

		///<summary>Interface for the GUI</summary>
		static Itf_GUI KernGuiItf;

		///<summary>Interface for the Net</summary>
		static Itf_Net KernNetItf;

		///<summary>Interface for the Modules</summary>
		static Itf_Modul ModItf;
		#endregion
		
		/// <summary>
		/// Set by initOptions and start; stop closes it at the end, so one of those must have run
		/// before stop.
		/// </summary>
		PCSplash caller;
		private static PocketCoder _instance;

		// disabling default ctor public availability
		private PocketCoder()
		{
			// no-op
		}

		public static PocketCoder Instance
		{
			get
			{
				// Created lazily on first access; later calls return the same object.
				if (_instance == null)
				{
					_instance = new PocketCoder();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Expands the OptionStorage with all options used by Pocketcoder and read them from the optionsfile 
		///	<para>Code Tidbits: OptionStorage Singleton</para>
		/// </summary>
		public void initOptions(PCSplash caller)
		{
			try
			{
				this.caller = caller;
				this.caller.changeText("Loading options...");

				// Expand the OptionStorage and define all defaults for options that are not changable via GUI
				// Code Tidbits: OptionStorage Singleton
				OptionStorage.Instance.Add("ModuleFolder", "\\My Documents\\PocketCoder\\", "Folder containing the Modules");
				// Stored as ints because setupLogfile unboxes these values directly to
				// LFW_Manager.LogLevel; a value of another type makes that cast throw.
				OptionStorage.Instance.Add("LFLevel", (int) LFW_Manager.LogLevel.DEBUG_MESSAGE, "Level for the Logfilewriter");
				OptionStorage.Instance.Add("MBLevel", (int) (LFW_Manager.LogLevel.USER_MESSAGE | LFW_Manager.LogLevel.ERROR_MESSAGE), "Level for the MessageBox");
				// getExecutingPath ends with a backslash, so the folder name can be appended
				// directly.
				OptionStorage.Instance.Add("PythonFolder", getExecutingPath() + "Python24\\", "Folder of the Python Executable");
				OptionStorage.Instance.Add("PythonCommand", "/nopcceshell /new", "Commandlineoptions for the python.exe");
				OptionStorage.Instance.Add("LFPath", "\\My Documents\\PocketCoder\\log.txt", "Path of the logfile");
				// Ports are kept as strings; start parses ExternPort with Int32.Parse.
				OptionStorage.Instance.Add("InternPort", "60001", "Port TCP Server sends to Python");
				OptionStorage.Instance.Add("ExternPort", "50001", "Port of the Multicast Network");
				OptionStorage.Instance.Add("PythonPort", "49999", "Port to listen for Python commands");
				OptionStorage.Instance.Add("Multicastgroup", "224.5.6.7", "Multicastgroup to join");
				OptionStorage.Instance.Add("InternIP", "localhost", "Intern IP");
				OptionStorage.Instance.Add("ModuleList", "\\My Documents\\PocketCoder\\modulelist.txt", "File containing List of Modules");
				OptionStorage.Instance.Add("ExtensionVP", ".vp", "Extension of the files for the VP");
				OptionStorage.Instance.Add("ExtensionPY", ".py", "Extension of the files for Python");
				// Empty until initLanguage saves a choice.
				OptionStorage.Instance.Add("Language", "", "Language chosen by user");
				OptionStorage.Instance.Add("PythonCore", "", "Path of the PC Python-Core");

				// try to set options
				loadOptions();
			}
			catch (Exception)
			{
				MessageBox.Show(Resources.getStr("Could not init optionfile. Shutting down."));

				// On failure the splash is closed.
				if (caller != null)
				{
					caller.Close();
				}
			}
		}
		
		/// <summary>
		/// Sets the Language for the Application.
		/// </summary>
		/// <param name="lang">Language to set.</param>
		/// <param name="save">Save option</param>
		/// <returns>True if it could be set, false if not</returns>
		public bool initLanguage(string lang, bool save)
		{
			try
			{
				// The setter throws PCLanguageException for a language it cannot set; then nothing
				// is saved and false is returned.
				Resources.HumanLanguage = lang;
			}
			catch (Resources.PCLanguageException)
			{
				return false;
			}
			if (save)
			{
				OptionStorage.Instance.setValue("Language", lang);
				// save python language core as well
				if (lang == "Deutsch")
				{
					OptionStorage.Instance.setValue("PythonCore", getExecutingPath() + "Python24\\PC_core_de.py");
				}
				else
				{
					OptionStorage.Instance.setValue("PythonCore", getExecutingPath() + "Python24\\PC_core_en.py");
				}
			}
			return true;
		}
		
		public static string getExecutingPath()
		{
			// Module 0 of the executing assembly gives the folder the program runs from.
			string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			// Callers append file and folder names straight onto this result, e.g. "\Program
			// Files\PocketCoder" becomes "\Program Files\PocketCoder\".
			if (!executingPath.EndsWith("\\"))
			{
				executingPath = executingPath + "\\";
			}
			return executingPath;
		}

		
		/// <summary>
		/// Starts Pocketcoder completly.
		///<para>Completly means: The VP will be created and loaded with a textual language file.</para>
		///	<para>Python gets started and a first module is loaded.</para>
		///	<para>The network is started and Pocketcoder is running.</para>
		///	<para>Code Tidbits: OptionStorage Singleton</para>
		///	</summary>
		public void start(PCSplash caller)
		{
			// setup LogFile
			try
			{
				this.caller = caller;
				this.caller.changeText("Loading language...");
				// Code Tidbits: Loading language settings
				// load pictures before gui!
				Resources.loadPictures();
				setupLogfile();
				Resources.loadLanguages(Resources.Language);
				// The progress steps in start add up to 100: 10 here, then 10, 20, 10, 10, 20, 10
				// and 10 below.
				caller.increaseBar(10);
				caller.changeText(Resources.getStr("Starting: GUI"));
			}
			catch (Exception)
			{
				MessageBox.Show(Resources.getStr("Could not init logfile. Shutting down."));

				if (caller != null)
				{
					caller.Close();
				}
				return;
			}

			// start components
			try
			{
				// Code Tidbits: GUI Singleton, factory method + instance explained
				// Create GUI
				myGui = MainForm.Instance;

				caller.increaseBar(10);
				caller.changeText(Resources.getStr("Starting: VP"));

				// Create Visualprogramming
				string vpDataPath = getExecutingPath();
				vpDataPath += "vpdata\\";
				// The VP is built on the GUI's form, so the GUI must exist first.
				myVP = VPEnvironment.CreateInstance(myGui.getVPForm(), vpDataPath);

				caller.increaseBar(20);
				caller.changeText(Resources.getStr("Starting: Network"));
				// Create Network
				myNet = NetzwerkIO.Instance;

				caller.increaseBar(10);
				caller.changeText(Resources.getStr("Starting: Interfaces"));
				// Create Interfaces
				KernGuiItf = Itf_GUI.Instance;
				KernNetItf = Itf_Net.Instance;

				caller.increaseBar(10);
				caller.changeText(Resources.getStr("Starting: Modules, Python"));
				// Create Module Interface and start python 
				ModItf = Itf_Modul.Instance;
				try
				{
					// A Python start failure is not fatal; start-up goes on.
					ModItf.startPython();
				}
				catch (KernException e)
				{
					LFW_Manager.Instance.logDebug(e);
					LFW_Manager.Instance.logUser(Resources.getStr("Unable to start the Python environment. Only modules in manual mode will work on this PDA."));
				}

				caller.increaseBar(20);
				caller.changeText(Resources.getStr("Starting: Network"));
				// Register NetworkIO in Interface
				try
				{
					// If the port does not parse or the network cannot start, myNet is replaced by
					// an offline object, so stop still has something to call netKill on.
					NetzwerkIO.Instance.netInit(Int32.Parse((string) OptionStorage.Instance.getValue("ExternPort")), (string) OptionStorage.Instance.getValue("Multicastgroup"), Itf_Net.Instance);
				}
				catch (Exception)
				{
					LFW_Manager.Instance.logError(Resources.getStr("Unable to initialize network. Starting in offline mode."));
					myNet = new OfflineNetItf();
				}

				caller.increaseBar(10);
				caller.changeText(Resources.getStr("Starting: GUI"));
				// Setup GUI with Gui-Interface
				MainForm.Instance.setupInstance(KernGuiItf);

				caller.increaseBar(10);
				caller.changeText(Resources.getStr("Let's go!"));
				// Set GUI visible
				this.caller.Visible = false;
				myGui.setVisible(true);
			}
			catch (Exception e)
			{
				LFW_Manager.Instance.logError(Resources.getStr("Could not initialize PocketCoder due to:") + e.ToString() + Resources.getStr("Shutting down"));
				// Any other start-up failure shuts down every component created so far.
				stop();
			}
		}
		#region Options
		/// <summary>
		/// Loads the options from the optionsfile, if it exists.
		/// </summary>
		/// <returns>True, if the options could be loaded, false if not.</returns>
		private bool loadOptions()
		{
			try
			{
				// FileMode.Open throws when the file does not exist; the caller then keeps the
				// defaults.
				FileStream fs = new FileStream(DEFAULT_optionspath, FileMode.Open, FileAccess.Read);
				try { OptionStorage.Instance.read(fs); }
				finally { fs.Close(); }
				return true;
			}
			catch (Exception)
			{
				// the defaults have already been set
				return false;
			}
		}

		/// <summary>
		/// Stores the options into the optionsfile.
		/// </summary>
		private void storeOptions()
		{
			try
			{
				// FileMode.Create overwrites an existing options file completely.
				FileStream fs = new FileStream(DEFAULT_optionspath, FileMode.Create, FileAccess.Write);
				try { OptionStorage.Instance.write(fs); }
				finally { fs.Close(); }
			}
			catch (Exception e)
			{
				LFW_Manager.Instance.logError(Resources.getStr("Unable to store settings.") + e);
			}
		}
		#endregion
		
		#region startup and shutdown
		/// <summary>
		///Setups the Singleton of LogFileWriter and creates the Logfile- and MessageboxLogFileWriter.
		///	<para>Code Tidbits: LogFile Singleton</para>
		/// </summary>
		private void setupLogfile()
		{
			// declare flw to be existant from here on (if a FLW exists already it is overwritten from now on)
			LFW_Manager.createInstance();
			
			FileLogFileWriter flw = null;
			MessageBoxLogFileWriter mbw = null;

			// Code Tidbits: Cast object to LogLevel
			// at least the messagebox has to start
			mbw = new MessageBoxLogFileWriter();
			mbw.Level = (LFW_Manager.LogLevel) OptionStorage.Instance.getValue("MBLevel");
				
			try
			{
				flw = new FileLogFileWriter((string) OptionStorage.Instance.getValue("LFPath"));
				flw.Level = (LFW_Manager.LogLevel) OptionStorage.Instance.getValue("LFLevel");
			}
			catch (Exception e)
			{
				// A logfile that cannot be opened does not stop start-up; only the MessageBox
				// writer is then set up.
				LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE, Resources.getStr("Failed to open logfile") + "(" + (string) OptionStorage.Instance.getValue("LFPath") + ")." + e.ToString());
			}
		}

		/// <summary>
		/// Stops all components of Pocketcoder. Stores the options and closes down everything.
		/// </summary>
		public void stop()
		{
			Shutdown sd = new Shutdown();
			sd.Visible = true;
			sd.Refresh();

			// Kill the GUI
			// We can safely suppose that the GUI instance is pointing to a GUI object
			if (myGui != null)
			{
				myGui.setVisible(false);
			}

			// Kill Python
			sd.changeText(Resources.getStr("Killing Python"));
			// Python is closed before the VP and the network, and the GUI is closed last.
			if (ModItf != null)
			{
				ModItf.close();
			}
			// Five steps of 20 fill the shutdown bar to 100.
			sd.increaseBar(20);

			// Kill VP
			sd.changeText(Resources.getStr("Killing VP"));
			if (myVP != null)
			{
				myVP.Close(true);
			}
			sd.increaseBar(20);

			// Kill Network
			sd.changeText(Resources.getStr("Killing Network"));
			if (myNet != null)
			{
				myNet.netKill();
			}
			sd.increaseBar(20);

			// Close the Gui
			sd.changeText(Resources.getStr("Killing GUI"));
			if (myGui != null)
			{
				myGui.close();
			}
			sd.increaseBar(20);

			// Write options and close logfile
			sd.changeText(Resources.getStr("Writing options - Closing logfiles"));
			// Options are stored before the logfile closes, so a store error can still be logged.
			storeOptions();
			LFW_Manager.Instance.close();
			sd.increaseBar(20);

			// Set them all to null
			myGui = null;
			myNet = null;
			myVP = null;
			ModItf = null;
			KernNetItf = null;
			KernGuiItf = null;

			sd.changeText(Resources.getStr("Done."));
			sd.Visible = false;
			caller.Close();
		}
		#endregion
		#region Interfaces
		/// <summary>
		/// Get the interface to GUI.
		/// </summary>
		/// <returns>A GUI-Interface</returns>
		public static GuiKernInterface getGUI()
		{
			return myGui;
		}

		/// <summary>
		/// Get the visual interface.
		/// </summary>
		/// <returns>A VP-Interface</returns>
		public static IVPEnvironment getVP()
		{
			return myVP;
		}

		/// <summary>
		/// Get the interface to Network.
		/// </summary>
		/// <returns>A Net-Interface</returns>
		public static NetKernInterface getNet()
		{
			return myNet;
		}

		/// <summary>
		/// Get the interface to the module system.
		/// </summary>
		/// <returns>A ModuleInterface</returns>
		public static ModuleInterface getMod()
		{
			return ModItf;
		}

		/// <summary>
		/// Get the interface for the kern.
		/// </summary>
		/// <returns>A KernGuiInterface</returns>
		public static KernGuiInterface getKern_Gui()
		{
			return KernGuiItf;
		}

		#endregion

	}
}
