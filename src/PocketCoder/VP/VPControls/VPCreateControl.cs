/*
 * Base for create dialogs that dock at the top of the main form with an OK and an x button.
 * Subclasses build their own fields in InitComponents and check them in CheckInput. Show blocks
 * either the tab control or the context handler, adds the control to the main form and registers
 * an input listener. Both buttons report to that listener, tagged EXIT or OK. Close undoes each of
 * these steps in turn and disposes the control when onCloseDispose is set.
 */
using System.Drawing;
using System.Windows.Forms;

using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPControls {
	public abstract class VPCreateControl : UserControl {
		protected VPEnvironment Env=VPEnvironment.Instance;

		protected Button okButton=null;
		protected Button xButton=null;
		protected bool onCloseDispose;
		protected bool onShowDisableTab;
		protected bool anonymous;
		/// <summary>
		/// Next free tab index; CreateButtons uses 0 and 1 and then advances it to 2, so controls
		/// added in InitComponents start after the buttons.
		/// </summary>
		protected int tabIndex=0;
		protected VPEvalType evalType;
		
		private VPInputListener inputListener;
		
		public abstract void InitComponents();
		public abstract void ReplaceComponent(VPComponent runtimeComp);
		public abstract bool CheckInput();
		public abstract VPCompositeVar CreateVariable(VPComponent firstBinding);

		public VPCreateControl(bool onCloseDispose,bool onShowDisableTab,bool anonymous,VPEvalType evalType) {
			CreateButtons();
			// InitComponents runs before the four flags below are stored, so an override sees them
			// at their default values.
			InitComponents();
			
			Dock=DockStyle.Top;
			Resize+=new System.EventHandler(ResizeButtons);
			xButton.Click += new System.EventHandler(CheckButtons);
			okButton.Click += new System.EventHandler(CheckButtons);
			
			this.onCloseDispose=onCloseDispose;
			this.onShowDisableTab=onShowDisableTab;
			this.anonymous=anonymous;
			this.evalType=evalType;
		}
		
		public virtual void Show(){
			// The flag chooses which input source is blocked while the dialog is up, and Close
			// re-enables that same one.
			if(onShowDisableTab) Env.TabControl.Enabled=false; else Env.ContextHandler.Enable = false;
			Env.MainForm.Controls.Add(this);
			// The listener is kept so that Close can unsubscribe the same delegate from OnInput.
			inputListener=Env.ContextHandler.AddListener();
			base.Show();
		}
		
		public virtual new void Close(){
			if(onShowDisableTab) Env.TabControl.Enabled=true; else Env.ContextHandler.Enable = true;
			Env.MainForm.Controls.Remove(this);
			
			Env.ContextHandler.OnInput-=inputListener;
			inputListener=null;
			// When the flag is false the control survives the close and can be shown again.
			if(onCloseDispose) Dispose();
		}
		
		public virtual void Shutdown(){
			// Forces disposal whatever was passed to the constructor.
			onCloseDispose=true;
			Close();
		}
		
		private void CreateButtons(){
			this.okButton = new System.Windows.Forms.Button();
			this.xButton = new System.Windows.Forms.Button();
			
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(25, 20);
			this.okButton.TabIndex = tabIndex;
			this.okButton.Text = Resources.getStr("Ok");
			
			this.xButton.Name = "xButton";
			this.xButton.Size = new System.Drawing.Size(17, 20);
			this.xButton.TabIndex = tabIndex+1;
			this.xButton.Text = "x";
			
			Controls.Add(xButton);
			Controls.Add(okButton);
			
			tabIndex+=2;
		}
		
		private void ResizeButtons(object sender,System.EventArgs args){
			// Right-aligns both buttons, e.g. width 240: x at 240-17-6=217, OK at 217-25-7=185.
			xButton.Location=new Point(Width-xButton.Width-6,3);
			okButton.Location=new Point(xButton.Location.X-okButton.Width-7,3);			
		}
		
		private void CheckButtons(object sender,System.EventArgs args){
			if(sender is Button) {
				Button clickButton=(Button)sender;
				// The button is identified by its caption, so only the one labelled "x" reports
				// EXIT; any other reports OK.
				inputListener(this,clickButton.Text.Equals("x") ? VPButtonTag.EXIT : VPButtonTag.OK);
			}
		}
		
		public bool AnonymousCreation{
			get{
				return anonymous;
			}
		}
	}
}
