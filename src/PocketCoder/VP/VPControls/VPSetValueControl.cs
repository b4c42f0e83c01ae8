/*
 * Inline text editor that names or renames a dynamic component. Show fills the box with the
 * current name or a generated default and turns off the context handler. Enter or OK runs the
 * caller's constraints in order. The first failure shows the message at the same index; if all
 * pass, the component's text is set or changed. Hide clears the box and turns the context handler
 * back on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPControls {
	public class VPSetValueControl : UserControl {

		private TextBox textBox;

		private VPInputConstraint[] constraint;
		private VPDynComponent comp;
		private string[] message;
		private string oldtext;

		private Button xbutton;
		private Button okbutton;

		private bool rename;

		/// <summary>
		/// Static counters, shared by every instance, so default names keep numbering across
		/// dialogs.
		/// </summary>
		private static int numbercounter;
		private static int intcounter;
		private static int boolcounter;
		private static int stringcounter;
		private static int arraycounter;
		private static int expcounter;

		private void CheckClick(object sender,EventArgs e){
			if(sender is Button){
				Button clickButton=(Button)sender;
				if(clickButton.Text.Equals("x")){
					Hide();
				}
				if(clickButton.Text.Equals( Resources.getStr("Ok")) ){
					CheckInput();
				}
			}
		}

		void ResizeComponents(object sender,EventArgs args){
			Size=new Size(VPEnvironment.Instance.MainForm.ClientSize.Width,50);
			textBox.Location=new Point(3,3);
			// The text box takes the width not used by the two 35-pixel buttons and their gaps,
			// e.g. width 240: box 153 wide, OK at 159, x at 197, ending at 232.
			textBox.Size=new Size(Width-87,40);
			okbutton.Location=new Point(textBox.Location.X+textBox.Width+3,textBox.Location.Y);
			okbutton.Size=new Size(35,textBox.Height);
			xbutton.Location=new Point(okbutton.Location.X+okbutton.Width+3,textBox.Location.Y);
			xbutton.Size=new Size(35,textBox.Height);
		}

		private void InitializeComponent(){
			textBox=new TextBox();
			
			AutoScaleDimensions=new System.Drawing.SizeF(96F,96F);
			AutoScaleMode=AutoScaleMode.Dpi;
			BorderStyle=BorderStyle.FixedSingle;
			Name="VPTextDialog";
			Dock=DockStyle.Top;

			textBox.Name="textBox";
			textBox.TabIndex=0;
			textBox.KeyPress+=new KeyPressEventHandler(KeyPressed);

			xbutton=new Button();
			xbutton.Text="x";
			xbutton.Click += new EventHandler(CheckClick);
			
			okbutton=new Button();
			okbutton.Text=Resources.getStr("Ok");
			okbutton.Click += new EventHandler(CheckClick);
			
			Resize+=new System.EventHandler(ResizeComponents);

			this.Controls.Add(textBox);
			this.Controls.Add(okbutton);
			this.Controls.Add(xbutton);
		}
		
		public VPSetValueControl(){
			InitializeComponent();
		}

		private void SetDefaultText(VPEvalType type){
			string prefix="";
			// Types not listed use expcounter with no prefix, so they give "var0", "var1" and so
			// on.
			string varix=expcounter.ToString();
			switch(type){
			// Each typed counter is read before it is incremented, e.g. the first BooleanExp gives
			// "b_var0" and the next gives "b_var1".
			case VPEvalType.ArrayExp: prefix="a_"; varix=arraycounter.ToString(); arraycounter++; break;
			case VPEvalType.BooleanExp: prefix="b_"; varix=boolcounter.ToString(); boolcounter++; break;
			case VPEvalType.NumberExp: prefix="n_"; varix=numbercounter.ToString(); numbercounter++; break;
			case VPEvalType.StringExp: prefix="s_"; varix=stringcounter.ToString(); stringcounter++; break;
			case VPEvalType.IntegerExp: prefix="i_"; varix=intcounter.ToString(); intcounter++; break;
			default: expcounter++; break;
			}
			TextField.Text=prefix+"var"+varix;
		}

		public void Show(VPDynComponent comp,VPInputConstraint[] constraint,string[] message,bool rename){
			if(constraint==null) throw new ArgumentNullException();
			oldtext=null;
			
			VPEnvironment.Instance.ContextHandler.Enable = false;
			base.Show();
			this.comp=comp;
			this.constraint=constraint;
			this.message=message;
			this.rename=rename;
			
			// The existing name is offered for editing only when renaming and when the text is not
			// a "<<" placeholder; oldtext then records it for ChangeText.
			if(!comp.Text.StartsWith("<<")&&rename!=false){
				oldtext=comp.Text;
				TextField.Text=comp.Text;
				
				TextField.SelectionStart=0;
				TextField.SelectionLength=TextField.Text.Length;
			}
			else{
				// Otherwise a default name is suggested only for adoptable components, typed by
				// the right child of the parent; without that the box keeps its current text.
				if(comp.IsAdoptable()) SetDefaultText(comp.Super.GetRightChild().EvalType);
				
				// The whole text is selected so that typing replaces it.
				TextField.SelectionStart=0;
				TextField.SelectionLength=TextField.Text.Length;
			}

			TextField.Focus();
		}

		public new void Hide(){
			// The text is cleared so the next Show does not start from stale input.
			TextField.Text="";
			VPEnvironment.Instance.ContextHandler.Enable=true;
			base.Hide();
		}

		private void KeyPressed(object sender,KeyPressEventArgs e){
			if(!Visible) return;
			
			// Enter validates like OK, and Escape cancels like x.
			if(e.KeyChar.Equals('\r')) CheckInput();
			if(e.KeyChar.Equals('\x1B')) Hide();
		}

		private void CheckInput(string str){
			// Offers the exact casing of str when the input matches it only when case is ignored.
			if(TextField.Text.ToLower().Equals(str.ToLower()) && !TextField.Text.Equals(str) ){
				DialogResult result=MessageBox.Show(string.Format("Did you mean \"{0}\"",str),"",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
				if(result.Equals(DialogResult.Yes)) TextField.Text=str;
			}
		}

		private void CheckInput(){
			bool valid=true;
			int index=0;

			for(int i=0; i<constraint.Length;i++) {
				// Constraints run in array order and stop at the first failure; message must have
				// an entry at each index that can fail.
				if(!constraint[i](TextField.Text)) {
					valid=false;
					index=i;
					break;
				}
			}
			
			if(valid) {
				// New text is set when there is no recorded old name or when not renaming; a
				// rename calls ChangeText only when the text actually differs.
				if(oldtext==null || !rename) Component.InitText(TextField.Text); else if(!oldtext.Equals(TextField.Text)) Component.ChangeText(oldtext,TextField.Text);
				Hide();
				return;
			}
			
			MessageBox.Show(message[index],Resources.getStr("Error"));
			// After an error the box reverts to the old name, or is emptied when there is none.
			if(oldtext!=null) TextField.Text=oldtext; else TextField.Text="";
			TextField.Focus();
		}
		
		public void Close(){
			// Parent must be set, which means the control has been added to a container.
			Parent.Controls.Remove(this);
			Dispose();
		}

		public TextBox TextField{
			get{
				return textBox;
			}
		}

		public VPDynComponent Component{
			get{
				return comp;
			}
		}
	}
}
