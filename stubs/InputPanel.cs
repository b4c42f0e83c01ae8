// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Pocket PC's soft keyboard,
// which no registry serves. No keyboard is drawn: Enabled records the state and raises
// EnabledChanged, and as on the device the visible desktop loses the keyboard's share of
// the screen's working area (its lower quarter, as 80 of 320 pixels) while it is up; when it
// goes, the open forms are repainted, as the area it covered is on the device.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        private bool enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
                if (!enabled)
                    foreach (Form form in Application.OpenForms)
                        Repaint(form);
            }
        }

        private static void Repaint(Control control)
        {
            control.Invalidate();
            foreach (Control child in control.Controls)
                Repaint(child);
        }

        public Rectangle VisibleDesktop
        {
            get
            {
                Rectangle desktop = Screen.PrimaryScreen.WorkingArea;
                if (enabled)
                    desktop.Height -= desktop.Height / 4;
                return desktop;
            }
        }
    }
}
