using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.WindowsCE.Forms;

using PocketCoder;
using Entities;

namespace Gui
{
	/// <summary>
	/// Tab für Input/Output-Fenster - wird dynamisch hinzugefügt.
	/// </summary>
	class IOTabPage : TabPage
	{
		// lokale Referenzen
		private String modName;
		//Controls
		private TextBox output, input;
		private ComboBox combobox;
		private Label transferLabel, inputLabel, receiverLabel;
		private Button buttonOkSend;
        private ModuleMode modulModus;

        private List<String> receiverList;
        private MainForm parent;

		// temp für Resizen mit InputPanel
		private Size oldSize;
		InputPanel ip;
		bool nextInputStdIn=false;

		public String MODNAME {get {return modName;}}

        /// <summary>
        /// The mode is fixed for the tab's lifetime: it decides whether a receiver combo box, a
        /// Send button and a Restart entry exist, or whether input stays read-only until a stdin
        /// prompt arrives.
        /// </summary>
        public IOTabPage(String moduleName, ModuleMode modulModus, MainForm parent)
		{
            this.parent = parent;
            this.modulModus = modulModus;
			modName = moduleName;
			Text = moduleName;

			ip = new InputPanel();
			ip.EnabledChanged += new EventHandler(onIPEnabledChanged);
			// Seeds the cached size so the first OnPaint with a different visible desktop triggers
			// a layout pass.
			oldSize = Size;
			receiverList = new List<String>();

			createTextBoxes();
			createButton();
			// The combo box is always constructed in createTextBoxes, so reSize can position it
			// even when it is never added to the tab.
			if(modulModus == ModuleMode.MANUAL)
				createComboBox();
			else
				input.ReadOnly = true;
			createContextMenu();
		}


		private void createTextBoxes()
		{
            combobox = new ComboBox();
			
			output = new TextBox();
			output.ReadOnly = true;
			output.Multiline = true;
            output.Font = new Font(FontFamily.GenericMonospace, 7, FontStyle.Regular);
			output.ScrollBars = ScrollBars.Vertical;
			MenuItem output_cm = new MenuItem();
			output_cm.Text = Resources.getStr("clear");
			output_cm.Click  += new EventHandler(onClear);
			output.ContextMenu = new ContextMenu();
			output.ContextMenu.MenuItems.Add(output_cm);

			input = new TextBox();
			input.Multiline = false;
			input.GotFocus += new EventHandler(onInputFocused);
			input.LostFocus += new EventHandler(onInputLostFocus);
			input.KeyPress += new KeyPressEventHandler(onKeyPress);
			
			transferLabel = new Label();
			transferLabel.Text = Resources.getStr("Transfer");
			transferLabel.Size = new Size(200, 35);
			transferLabel.Location = new Point(20, 5);
			
			inputLabel = new Label();
			inputLabel.Text = Resources.getStr("Input");

			receiverLabel = new Label();

            Controls.Add(output);
			Controls.Add(transferLabel);
			Controls.Add(input);
			Controls.Add(inputLabel);
		}
		/// <summary>
		/// Must run after createTextBoxes, which constructs the combo box and receiverLabel this method
		/// fills in.
		/// </summary>
		private void createComboBox()
		{
			receiverLabel.Text = Resources.getStr("Receiver");
			receiverLabel.Size = new Size(130, 35);


			actualizeCombobox();
			// Throws if actualizeCombobox found no receivers, because index 0 does not exist in an
			// empty list.
			combobox.SelectedIndex = 0;
			combobox.KeyPress += new KeyPressEventHandler(onKeyPress);

			Controls.Add(receiverLabel);
			Controls.Add(combobox);
		}
		private void createButton()
		{
			buttonOkSend = new Button();
			buttonOkSend.Size = new Size(150, 40);
            if (modulModus == ModuleMode.MANUAL)
			    buttonOkSend.Text = Resources.getStr("send");
			else
			{
				buttonOkSend.Text = "Ok";
				// Stays disabled until stdInRequest enables it, so a non-manual module only
				// accepts input when it has asked for some.
				buttonOkSend.Enabled = false;
			}
			buttonOkSend.Click += new EventHandler(onButtonOKSendClick);
			Controls.Add(buttonOkSend);
		}

		private void createContextMenu()
		{
		    ContextMenu cm = new ContextMenu();

			MenuItem actualize = new MenuItem();
			actualize.Text = Resources.getStr("Actualize");
			actualize.Click += new EventHandler(onActualizeComboBox);
			cm.MenuItems.Add(actualize);
			
			MenuItem stop = new MenuItem();
			stop.Text = Resources.getStr("Stop");
			stop.Click += new EventHandler(onStop);
			cm.MenuItems.Add(stop);
            
            if (modulModus == ModuleMode.MANUAL)
            {
                MenuItem restart = new MenuItem();
                restart.Text = Resources.getStr("Restart");
                restart.Click += new EventHandler(onRestart);
                cm.MenuItems.Add(restart);
            }

			ContextMenu = cm;
		}

		/// <summary>
		/// Sendet Daten an das KDI
		/// </summary>
		private void ret()
		{
			// Hides the soft keyboard first so the layout returns to full size before the send.
			ip.Enabled = false;
            if (modulModus == ModuleMode.MANUAL)
            {
                String dataToSend = input.Text;
                // Clears the field after copying its text, so the copied value is what gets sent.
                input.Text = input.Text.Remove(0, input.Text.Length);
                int recIndex = combobox.SelectedIndex;
                // Relies on receiverList and the combo box items being filled in the same order; a
                // selection index of -1 would throw here.
                String receiver = receiverList[recIndex];
                
                String txt = modName + " " + Resources.getStr("sends") + " " + dataToSend + " " + Resources.getStr("to") + " " + receiver;
                sendToKDI(modName, receiver, dataToSend);
                writeOutputLine(txt);
            }
            else if (modulModus != ModuleMode.MANUAL)
            {
                String dataToSend = input.Text;
                input.Text = "";
                input.ReadOnly = true;
                inputLabel.Text = Resources.getStr("Output");
                buttonOkSend.Enabled = false;
                // Non-manual modules only answer their own prompt, so sender and receiver are both
                // this module.
                sendToKDI(modName, modName, dataToSend);
            }
		}

        private void sendToKDI(String sender, String receiver, String daten)
        {
            try
            {
                // A pending prompt from stdInRequest routes exactly one send to stdIn; the flag is
                // cleared only after the call succeeds, so a failed send leaves it set.
                if (nextInputStdIn)
                {
                    parent.KGI.stdIn(sender, receiver, daten);
                    nextInputStdIn = false;
                }
                else
                {
                    parent.KGI.dataIn(sender, receiver, daten);
                }
            }
            catch (KernException ke)
            {
                MessageBox.Show(ke.Message);
            }
        }
		/// <summary>
		/// Positioniert die Controls in dem Tab.
		/// -Berechnet Größe und Position neu
		/// </summary>
		/// <param name="s"></param>
		private void reSize(Size s)
		{
			// Layout is built bottom-up from the button. For example, with a height of 300 and the
			// button's 40, the button sits at y 250 and the receiver row at 300-40-35-20 = 205.
			int border = 20;
			int width = s.Width-2*border;

			buttonOkSend.Location = new Point(s.Width-border-buttonOkSend.Width, s.Height-buttonOkSend.Height-10);
			receiverLabel.Location = new Point(border, s.Height-buttonOkSend.Height-receiverLabel.Height-20);
			combobox.Bounds = new Rectangle(border+receiverLabel.Width+10, s.Height-buttonOkSend.Height-receiverLabel.Height-20, width-receiverLabel.Width-10, 35);

			input.Bounds = new Rectangle(border, s.Height-buttonOkSend.Height-receiverLabel.Height-40-30, width, 40);
			inputLabel.Location = new Point(border, input.Top-35);
			inputLabel.Size = new Size(width, 35);
			// The output box takes the height between its 40 pixel top offset and the prompt
			// label; a small visible area can make this negative.
			output.Bounds = new Rectangle(border, 40, width, inputLabel.Top-45);
		}

		/// <summary>
		/// Schreibt text in die output-Textbox
		/// </summary>
		/// <param name="text"></param>
		private void writeOutputLine(String text)
		{
			output.Text = output.Text + text + "\r\n";
			// Moving the caret to the end and scrolling keeps the newest line visible.
			output.SelectionStart = output.TextLength;
			output.SelectionLength = 0;
			output.ScrollToCaret();
		}

		/// <summary>
		/// Actualisiert die Receiver (maschin gemanagte module - extern einzuladende moduel durch ein art Event)
		/// von InternProg und ExternProg
		/// </summary>
		public void actualizeCombobox()
		{
			// Both lists are cleared and filled together so that indices keep matching.
			combobox.Items.Clear();
			receiverList.Clear();

			//internProg
			foreach(PCListViewItem o in parent.MODULELISTINT)
			{
                // Only running internal modules are offered, while every external module is listed
                // regardless of state.
                if (o.STATUS == ModuleStatus.ACTIVE)
				{
					receiverList.Add(o.Text);
					combobox.Items.Add(o.Text);
				}
			}
			//externProg
			foreach(PCListViewItem o in parent.MODULELISTEXT)
			{
				receiverList.Add(o.Text);
				combobox.Items.Add(o.Text);
			}
			// Throws when no receiver is found, since index 0 does not exist in an empty list.
			combobox.SelectedIndex = 0;
		}

		/// <summary>
		/// Methode, die dem Pocketcoder eingebettete Komponenten deren Anfrage mitteilt.
		/// </summary>
		public void stdInRequest(String prompt)
		{
			inputLabel.Text = prompt;
			input.ReadOnly = false;
			buttonOkSend.Enabled = true;
			// Marks the next send as a stdin answer instead of a data transfer.
			nextInputStdIn = true;
		}

		/// <summary>
		/// Methode, die dem Pocketcoder eingebettete Komponenten deren Daten mitteilt.
		/// Sollen die Daten im Output-Fenster angezeigt werden, wird dies hier realisiert.
		/// </summary>
		public void stdOut(String text)
		{
			writeOutputLine(text);
		}
		#region overrides
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// The layout is recalculated only when the visible desktop size changes, which avoids
			// a layout pass on every repaint.
			Size s = new Size(ip.VisibleDesktop.Width, ip.VisibleDesktop.Height);
			if(oldSize != s)
			{
				oldSize = s;
				if(ip.Enabled)
					reSize(s);
				else
					reSize(Size);
			}
		}
		#endregion overrides

		#region eventhandlers

		private void onActualizeComboBox(Object obj, EventArgs ea)
		{
            // Only asks the kernel for external modules; the list is refilled later through
            // actualizeCombobox.
            parent.KGI.externModules();
		}

		private void onClear(Object obj, EventArgs ea)
		{
			output.Text = "";
		}

		/// <summary>
		/// EventHandler für das InputPanel
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="ea"></param>
		private void onIPEnabledChanged(Object obj, EventArgs ea)
		{
			if(ip.Enabled == true)
			{
				// Updating oldSize here stops the next OnPaint from laying out the same size
				// again.
				oldSize = new Size(ip.VisibleDesktop.Width, ip.VisibleDesktop.Height);
				reSize(oldSize);
			}
		}
		
		/// <summary>
		/// EventHandler für Button
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="ea"></param>
		private void onButtonOKSendClick(Object obj, EventArgs ea)
		{
			ret();
		}

		/// <summary>
		/// EventHandler für das Input-Feld
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="ea"></param>
		private void onInputFocused(Object obj, EventArgs ea)
		{
			if(input.ReadOnly == false)
				ip.Enabled = true;
		}
		/// <summary>
		/// EventHandler für das Input-Feld
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="ea"></param>
		private void onInputLostFocus(Object obj, EventArgs ea)
		{
			// Keeps the keyboard open while focus moves to the Send button or the combo box, so
			// the send can complete.
			if(buttonOkSend.Focused == false && combobox.Focused == false)
				ip.Enabled = false;
		}

		/// <summary>
		/// Stoppt das Modul
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="ea"></param>
		private void onStop(Object obj, EventArgs ea)
		{
			try
			{
				parent.KGI.stopModule(modName);
                // Skipped when stopModule throws, so the window is hidden only after a successful
                // stop.
                parent.IOWINDOW.hideIfLast();
			}
			catch(KernException exception)
			{
				MessageBox.Show(exception.Message);
			}
		}

        /// <summary>
        /// Stoppt und startet das Modul.
        /// </summary>
        private void onRestart(Object obj, EventArgs ea)
        {
            try
            {
                parent.KGI.stopModule(modName);
                // Runs only if the stop succeeded; a failure in either call is reported with a
                // message box.
                parent.KGI.startModule(modName);
            }
            catch (KernException exception)
            {
                MessageBox.Show(exception.Message);
            }            
        }

		/// <summary>
		/// Sendet Daten bei Enter an das SVM
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="kpea"></param>
		private void onKeyPress(Object obj, KeyPressEventArgs kpea)
		{
			// Character code 13 is carriage return; both the input field and the combo box send on
			// Enter, but only while the button is enabled, so a non-manual module gets input only
			// after its prompt.
			if(kpea.KeyChar == 13 && buttonOkSend.Enabled) //enter
			{
				ret();
			}
		}
		#endregion eventhandlers
	}
 }
