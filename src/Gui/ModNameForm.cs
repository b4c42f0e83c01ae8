/*
 * Collects a name for a new module and passes it to the main form's createModule on OK. The opener
 * disables the main form, and OnClosed enables it again whether the dialog ends through OK, Cancel
 * or the window's own close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PocketCoder;

namespace Gui
{
    /// <summary>
    /// Asks for the name of a new module; OK lets the main form create it. The main form is
    /// enabled again however the dialog ends.
    /// </summary>
    class ModNameForm : Form
    {
        /// <summary>
        /// The main form that opened the dialog; it receives the typed name and is enabled again
        /// when the dialog closes.
        /// </summary>
        private MainForm parent;
        private TextBox name;

        public ModNameForm(MainForm parent)
        {
            this.parent = parent;
            this.Text = Resources.getStr("Create Module");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(220, 90);

            Label label = new Label();
            label.Text = Resources.getStr("Name of the module:");
            label.Location = new Point(5, 5);
            label.Size = new Size(210, 20);

            name = new TextBox();
            name.Location = new Point(5, 28);
            name.Size = new Size(210, 22);

            Button ok = new Button();
            ok.Text = Resources.getStr("Ok");
            ok.Location = new Point(5, 58);
            ok.Click += new EventHandler(onOK);

            Button cancel = new Button();
            cancel.Text = Resources.getStr("Cancel");
            cancel.Location = new Point(115, 58);
            cancel.Click += new EventHandler(onCancel);

            this.Controls.Add(label);
            this.Controls.Add(name);
            this.Controls.Add(ok);
            this.Controls.Add(cancel);
            // Enter and Escape click OK and Cancel, and the tests reach both buttons through these
            // two properties.
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        private void onOK(object obj, EventArgs ea)
        {
            // The text is passed exactly as typed, with no check in this form.
            parent.createModule(name.Text);
            this.Close();
        }

        private void onCancel(object obj, EventArgs ea)
        {
            this.Close();
        }

        /// <summary>
        /// Every way of ending the dialog runs through Close, so this is the one place that enables
        /// the main form again.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            parent.Enabled = true;
        }
    }
}
