/*
 * Shows a borderless, centred splash window with the logo, a status label and a progress bar, and
 * also serves as the program's entry point. On its first activation it has PocketCoder load the
 * options, then tries the stored "Language" value. If that value is empty or fails to load, it
 * hides the bar and shows a language combo box with an Ok button. A successful choice hides the
 * picker, shows the bar and hands this form to PocketCoder.Instance.start, which can report
 * progress back through changeText and increaseBar.
 */
using System;


using System.Windows.Forms;
using System.Drawing;
namespace Gui
{
    class PCSplash : Form
    {

        Graphics g;
        ComboBox cb;
        private Bitmap splashPicture;
        Button but;
        ProgressBar pb;
        Label lab;
        private static void Main()
        {
            Application.Run(new PCSplash());
        }
        /// <summary>
        /// OnActivated fires every time the form gains focus; this flag limits option loading and
        /// the language check to the first activation.
        /// </summary>
        bool firstActivated = true;

        public PCSplash()
        {
            this.Text = "";
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;

            //no border for real cool splash
            FormBorderStyle = FormBorderStyle.None;

            createSplash();
        }

        private void createProgressBar()
        {
            pb = new ProgressBar();
            pb.Size = new System.Drawing.Size(this.Width - 20, 35);
            // The label spans picture height + 10 to + 40, so the bar starts 5 px below it;
            // AskForLanguage reuses this spot for the combo box and button.
            pb.Location = new System.Drawing.Point(10, splashPicture.Height + 45);
            pb.Visible = true;
        }

        private Bitmap ResizeBitmap(Bitmap b, int width, int height)
        {
            Bitmap outputImage = new Bitmap(width, height);
            using (Graphics draw = Graphics.FromImage(outputImage))
            {
                draw.DrawImage(b, new Rectangle(0, 0, width, height),
                    new Rectangle(0, 0, b.Width, b.Height),
                    GraphicsUnit.Pixel);
            }
            return outputImage;
        }

        private void createSplash()
        {
            splashPicture = PocketCoder.Properties.Resources.logo;
            //getting screen dimensions
            Rectangle b = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            int width = b.Width, height = b.Height;

            //resizing 
            if (width < (splashPicture.Width + 100))
            {
                // Example: screen 800 wide, logo 1000x400 gives ratio 1000/700 ≈ 1.43, picheight ≈
                // 280, and a 690x280 bitmap, so the window below becomes 790x400.
                float ratio = (splashPicture.Width) / ((float)(width - 100));
                float picheight = splashPicture.Height / ratio;
                splashPicture = ResizeBitmap(splashPicture, width - 110, (int)picheight);
            }

            //dimension des fensters setzen - breite bild + 100 puffer; höhe bild + 120 puffer
            this.Size = new System.Drawing.Size(splashPicture.Width + 100, splashPicture.Height + 120);

            //fenster zentrieren
            int x = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            int y = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            // Centres on the primary screen's working area, then moves the window 30 px down.
            int left = (x / 2) - (this.Width / 2);
            int up = (y / 2) - (this.Height / 2);
            this.Location = new System.Drawing.Point(left, up + 30);

            //kein menu für splash 
            this.Menu = null;

            //noch kein grafics - kommt bei OnPaint
            g = null;

            lab = new Label();
            lab.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            lab.Size = new System.Drawing.Size(this.Width - 20, 30);
            lab.Location = new System.Drawing.Point(10, splashPicture.Height + 10);

            createProgressBar();

            this.Controls.Add(pb);
            this.Controls.Add(lab);
        }
        //false, wenn Sprache aus Datei nicht existiert
        private bool setLanguage(string lang, bool save)
        {
            // On failure the picker stays hidden here and false is returned, so AskForLanguage can
            // show it instead.
            if (PocketCoder.PocketCoder.Instance.initLanguage(lang, save))
            {
                if (but != null)
                    but.Visible = false;
                if (cb != null)
                    cb.Visible = false;
                pb.Visible = true;
                // Repaints after hiding the picker and showing the bar, so the splash looks right
                // before start runs its work.
                Refresh();
                PocketCoder.PocketCoder.Instance.start(this);
                return true;
            }
            return false;
        }

        //für den Fall das keine Sprache in Datei angegeben ist oder diese nicht lädt,
        //muss der Benutzer eine auswählen - danach wird bearbeitung fortgesetzt
        private void AskForLanguage()
        {
            string Lang = (string)PocketCoder.OptionStorage.Instance.getValue("Language");
            // Short-circuits: setLanguage is only tried on a non-empty stored value, with save
            // false because that value is already stored.
            if (Lang == null || Lang.Length == 0 || !setLanguage(Lang, false))
            {
                pb.Visible = false;

                //benutzer auswahl
                cb = new ComboBox();
                cb.Size = new System.Drawing.Size(this.Width / 2 - 15, 25);
                cb.Location = pb.Location;
                cb.Items.Add("Deutsch");
                cb.Items.Add("English");
                cb.SelectedIndex = 0;

                but = new Button();
                but.Text = "Ok";
                // cb sits at the bar's x of 10, so x = cb.Width + 15 puts the button just right of
                // it on the same row.
                but.Location = new System.Drawing.Point(cb.Width + 15, splashPicture.Height + 45);
                but.Size = new System.Drawing.Size(this.Width / 2 - 15, cb.Height);
                but.Click += new EventHandler(this.onBut);
                but.Focus();

                lab.Text = "Please choose a language";

                this.Controls.Add(cb);
                this.Controls.Add(but);
            }
        }

        public void changeText(string to)
        {
            lab.Text = to;
            this.Refresh();
        }

        public void increaseBar(int by)
        {
            // The bar keeps its default 0–100 range; a sum past Maximum makes ProgressBar throw
            // ArgumentOutOfRangeException.
            pb.Value += by;
        }

        //dude, da ham wa was ausgewählt
        private void onBut(object obj, EventArgs ea)
        {
            // save is true here so the user's choice is stored, unlike the attempt with the stored
            // value.
            setLanguage((string)cb.SelectedItem, true);

        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            g = e.Graphics;

            // The logo is drawn at (55, 10); the label and bar positions are measured from its
            // height.
            g.DrawImage(splashPicture, 55, 10);
            // Inset by 2 and shrunk by 5 so the 2 px pen stays inside the form's edges.
            Rectangle border = new Rectangle(2, 2, this.Width-5, this.Height-5);
            using (Pen pen = new Pen(Color.Black, 2))
                g.DrawRectangle(pen, border);

        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (firstActivated)
            {
                // Paints the splash before the blocking option and language work starts.
                Refresh();
                firstActivated = false;
                // Options must load first because AskForLanguage reads "Language" from
                // OptionStorage.
                PocketCoder.PocketCoder.Instance.initOptions(this);
                AskForLanguage();
            }
        }
    }
}
