/*
 * Panel with a read-only tracer text box above a read-only clipboard text box. Between them sit a
 * scope selector and Check and Translate buttons. A button click runs the shared translator over
 * the chosen scope and writes the result or the error check back through Report.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPTranslation;

namespace PocketCoder.VP.VPControls {
	public class VPInfoPanel : UserControl {
		private Label tracerLabel;
		private Panel tracerPanel;
		private TextBox tracerBox;
		
		private Label clipLabel;
		private Panel clipPanel;
		private TextBox clipBox;

		private ComboBox comboBox;
		private Button checkButton;
		private Button translateButton;

		public VPInfoPanel(Size size) {
			this.Size=size;
			InitializeComponent();

			// The handler is attached only after InitializeComponent, because ResizeComponents
			// touches child controls that do not exist before then.
			Resize += new EventHandler(ResizeComponents);
			checkButton.Click += new EventHandler(HandleClick);
			translateButton.Click += new EventHandler(HandleClick);
		}

		private void ResizeComponents(object sender,EventArgs e) {
			int fullwidth=Size.Width-6;
			// Example: height 300 gives midheight 294, a tracer panel of 147-50=97 pixels and a
			// clipboard panel of 300-147-87=66 pixels.
			int midheight=Size.Height-6;
			
			tracerLabel.Size=new Size(fullwidth,20);
			tracerPanel.Size=new Size(fullwidth,midheight/2-50);
			tracerBox.Size=tracerPanel.Size;
			
			clipLabel.Size=new Size(fullwidth,20);
			clipPanel.Size=new Size(fullwidth,Size.Height-midheight/2-87);
			clipBox.Size=clipPanel.Size;
			
			comboBox.Size=new Size(130,40);
			checkButton.Size=new Size(90,40);
			translateButton.Size=new Size(120,40);
		}

		private void InitializeComponent() {
			int midheight=Size.Height-6;
			Font font=new Font("Arial",6,FontStyle.Regular);
			
			tracerLabel=new Label();
			tracerPanel=new Panel();
			tracerBox=new TextBox();
			
			clipLabel=new Label();
			clipPanel=new Panel();
			clipBox=new TextBox();
			
			comboBox=new ComboBox();
			checkButton=new Button();
			translateButton=new Button();

			tracerPanel.SuspendLayout();
			SuspendLayout();
			
			ResizeComponents(this,null);
			
			tracerLabel.Location=new Point(3,0);
			tracerLabel.Name="tracerLabel";
			tracerLabel.Text="Tracer:";
			tracerLabel.Font=font;
			
			tracerPanel.AutoScroll=true;
			tracerPanel.Controls.Add(tracerBox);
			tracerPanel.Location=new Point(3,23);
			tracerPanel.Name="tracerPanel";

			tracerBox.ScrollBars=ScrollBars.Both;
			tracerBox.Dock=DockStyle.Fill;
			tracerBox.Location=new Point(0,0);
			tracerBox.ReadOnly=true;
			tracerBox.Multiline=true;
			tracerBox.Name="tracerBox";
			tracerBox.Font=font;

			comboBox.Location=new Point(3,midheight/2-18);
			comboBox.Name="comboBox";
			comboBox.Items.Add("All");
			comboBox.Items.Add("Main");
			comboBox.Items.Add("Receive");
			comboBox.Items.Add("Global");
			comboBox.SelectedIndex=0;
			
			checkButton.Location=new Point(140,midheight/2-18);
			checkButton.Name="checkButton";
			checkButton.Text="Check";
			
			translateButton.Location=new Point(240,midheight/2-18);
			translateButton.Name="translateButton";
			translateButton.Text="Translate";
			
			clipLabel.Location=new Point(3,midheight/2+25);
			clipLabel.Name="clipLabel";
			clipLabel.Text="Clipboard:";
			clipLabel.Font=font;
			
			clipPanel.AutoScroll=true;
			clipPanel.Controls.Add(clipBox);
			clipPanel.Location=new Point(3,midheight/2+45);
			clipPanel.Name="clipPanel";

			clipBox.ScrollBars=ScrollBars.Both;
			clipBox.Dock=DockStyle.Fill;
			clipBox.Location=new Point(0,0);
			clipBox.ReadOnly=true;
			clipBox.Multiline=true;
			clipBox.Name="clipBox";
			clipBox.Font=font;
			
			Controls.Add(tracerPanel);
			Controls.Add(tracerLabel);
			Controls.Add(clipPanel);
			Controls.Add(clipLabel);
			Controls.Add(comboBox);
			Controls.Add(checkButton);
			Controls.Add(translateButton);
			
			Name="VPInfoPanel";
			BackColor=Color.White;
			
			tracerPanel.ResumeLayout(false);
			ResumeLayout(false);
		}
		
		private VPScope ConvertScope() {
			if(comboBox.SelectedItem.ToString().Equals("Main")) return VPScope.MAIN;
			if(comboBox.SelectedItem.ToString().Equals("Receive")) return VPScope.RECEIVE;
			if(comboBox.SelectedItem.ToString().Equals("Global")) return VPScope.GLOBAL;
			// Any caption other than the three listed, including "All", falls back to ALL.
			return VPScope.ALL;
		}

		private void HandleClick(object sender,EventArgs args) {
			if(sender is Button) {
				string name=((Button)sender).Text;
				VPTranslator translator=VPEnvironment.Instance.Translator;
				VPScope scope=ConvertScope();
				// Each click brackets its work between Start and Close on the translator.
				translator.Start();
				if(name.Equals("Check")) {
					switch(scope) {
					// With ALL a full translation runs with a null stream before the error check.
					case VPScope.ALL: translator.Translate((System.IO.Stream)null); break;
					default: translator.TranslatePage(scope); break;
					}
					translator.Tracer.CheckErrors(this);
				}
				if(name.Equals("Translate")) {
					// The tracer box is cleared and then filled with the translation text.
					if(scope==VPScope.ALL) Report(VPInfoMode.TRACER,translator.Translate(),true);
					else {
						translator.TranslatePage(scope);
						Report(VPInfoMode.TRACER,translator.GetTranslation(),true);
					}
				}
				translator.Close();
			}
		}

		public void Report(VPInfoMode mode,string message,bool clear){
			switch(mode){
			// With clear set the box is emptied first; otherwise the message is appended to the
			// existing text.
			case VPInfoMode.TRACER: if(clear) tracerBox.Text=""; tracerBox.Text+=message; break;
			case VPInfoMode.CLIPBOARD: if(clear) clipBox.Text=""; clipBox.Text+=message; break;
			}
		}
		
		public void Clear(){
			tracerBox.Text="";
			clipBox.Text="";
		}
	}
}
