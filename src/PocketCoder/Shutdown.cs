/*
 * Shows a borderless status window, centred on the screen, with a label and a progress bar.
 * Callers update it through changeText and increaseBar, and OnPaint draws a double frame around
 * its edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace PocketCoder
{
    public class Shutdown : System.Windows.Forms.Form
    {
        private ProgressBar StatusBar;
        private Label statusLabel;

        public Shutdown()
        {
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Init();
        }
        public void changeText(String to)
        {
            statusLabel.Text = to;
            // Refresh repaints at once, so the new text appears even if the caller keeps working
            // before returning to the message loop.
            this.Refresh();
        }

        public void increaseBar(int by)
        {
            // ProgressBar rejects values outside Minimum..Maximum (0..100 unless changed), so all
            // increments together must stay within that range.
            StatusBar.Value += by;
        }
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;

            // The gray frame is inset 5 px and the black one 2 px, both drawn with 2 px pens.
            Rectangle r1 = new Rectangle(5, 5, this.Width - 10, this.Height - 10);
            Rectangle r2 = new Rectangle(2, 2, this.Width - 4, this.Height - 4);

            using (Pen gray = new Pen(Color.Gray, 2), black = new Pen(Color.Black, 2))
            {
                g.DrawRectangle(gray, r1);
                g.DrawRectangle(black, r2);
            }
        }


        private void Init()
        {
            int w;
            int h;
            int x;
            int y;


            // das form wird anch dem progressbalken gerichtet
            Rectangle Bildschirm = Screen.PrimaryScreen.Bounds;

            // The form is 318 px wide to fit the bar, or 200 px wide on screens narrower than
            // that.
            if (Bildschirm.Width < 318)
            {
                this.ClientSize = new Size(200, 100);
            }
            else
            {
                this.ClientSize = new Size(318, 100);
            }

            Rectangle b = Screen.PrimaryScreen.WorkingArea;
            w = b.Width;
            h = Screen.PrimaryScreen.WorkingArea.Height;
            // Centres the form in the working area and then shifts it 30 px down; for a 240x294
            // area and a 200x100 borderless form, x = 120 - 100 = 20 and y = 147 - 50 + 30 = 127.
            x = w / 2 - this.Width / 2;
            y = h / 2 - this.Height / 2;
            this.Location = new Point(x, y + 30);



            // der Progressbar
            StatusBar = new ProgressBar();
            statusLabel = new Label();

            this.SuspendLayout();

            StatusBar.Location = new Point(10, 50);
            StatusBar.Name = "StatusBar";
            // Bar and label keep a 10 px margin on each side within the form width.
            StatusBar.Size = new Size(this.Width - 20, 35);
            statusLabel.Location = new Point(10, 15);
            statusLabel.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);

            statusLabel.Name = "statusLabel";

            statusLabel.Size = new Size(this.Width - 20, 25);

            statusLabel.Text = "Starting...";

            this.Controls.Add(statusLabel);
            this.Controls.Add(StatusBar);
            this.Name = "Shutdown";
            this.Text = "";

            this.ResumeLayout(false);
        }
    }

}
