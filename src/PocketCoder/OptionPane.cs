/*
 * Shows a settings dialog: the constructor reads the current values from OptionStorage.Instance
 * into the controls, and the Closing handler writes them all back. The constructor must call
 * InitializeComponent before it touches any control. The two logging levels are stored as LogLevel
 * bit masks: the constructor splits each into checkboxes and the Closing handler rebuilds them.
 * The port and multicast boxes are checked on Validating; both checks write their messages to
 * ports_Label and keep focus while the input is invalid. A language change is applied on close
 * only if comboLangModified shows that the user changed the selection.
 */
using System;
using System.Windows.Forms;
using System.Net;
using PocketCoder.LogFile;
using PocketCoder.VP.VPTranslation;

namespace PocketCoder
{
    /** Class: OptionPane
     * The optionpane-form, where the user can change a few propertys.
     * */
    class OptionPane : System.Windows.Forms.Form
    {
        /// <summary>
        /// Dispose releases this container only when it is non-null; InitializeComponent as shown
        /// never assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private MainMenu mainMenu1;
        private TabControl tabControl1;
        private TabPage networkpage;
        private TabPage debugpage;
        private TextBox t_netport;
        private Label l_netPort;
        private TextBox t_multicast;
        private Label l_multicastgroup;
        private TextBox t_pathforlogfile;
        private Button b_logfilepath;
        private Label l_logfilepath;
        private CheckBox cb_MB_user;
        private CheckBox cb_MB_debug;
        private CheckBox cb_MB_error;
        private Label l_showMB;
        private CheckBox cb_LF_user;
        private CheckBox cb_LF_debug;
        private CheckBox cb_LF_error;
        private Label l_writelogfile;
        private CheckBox cb_LF_verbosedebug;
        private OpenFileDialog openFileDialog1;
        private Label ports_Label;
        private TabPage generalPage;
        private Label l_selectLang;
        private ComboBox comboLang;
        private Label l_recommend;
        /// <summary>
        /// Set by the first SelectedIndexChanged, then reset to false at the end of the
        /// constructor's own selection, so only a later change by the user counts.
        /// </summary>
        private bool comboLangModified;

        /** Dispose event. user cannot see it ...*/
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /** Inits all components. */
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.generalPage = new System.Windows.Forms.TabPage();
            this.l_recommend = new System.Windows.Forms.Label();
            this.l_selectLang = new System.Windows.Forms.Label();
            this.comboLang = new System.Windows.Forms.ComboBox();
            this.networkpage = new System.Windows.Forms.TabPage();
            this.ports_Label = new System.Windows.Forms.Label();
            this.t_multicast = new System.Windows.Forms.TextBox();
            this.l_multicastgroup = new System.Windows.Forms.Label();
            this.t_netport = new System.Windows.Forms.TextBox();
            this.l_netPort = new System.Windows.Forms.Label();
            this.debugpage = new System.Windows.Forms.TabPage();
            this.cb_LF_verbosedebug = new System.Windows.Forms.CheckBox();
            this.cb_LF_user = new System.Windows.Forms.CheckBox();
            this.cb_LF_debug = new System.Windows.Forms.CheckBox();
            this.cb_LF_error = new System.Windows.Forms.CheckBox();
            this.l_writelogfile = new System.Windows.Forms.Label();
            this.cb_MB_user = new System.Windows.Forms.CheckBox();
            this.cb_MB_debug = new System.Windows.Forms.CheckBox();
            this.cb_MB_error = new System.Windows.Forms.CheckBox();
            this.l_showMB = new System.Windows.Forms.Label();
            this.t_pathforlogfile = new System.Windows.Forms.TextBox();
            this.b_logfilepath = new System.Windows.Forms.Button();
            this.l_logfilepath = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.tabControl1.SuspendLayout();
            this.generalPage.SuspendLayout();
            this.networkpage.SuspendLayout();
            this.debugpage.SuspendLayout();
            this.SuspendLayout();
            //
            // tabControl1
            //
            this.tabControl1.Controls.Add(this.generalPage);
            this.tabControl1.Controls.Add(this.networkpage);
            this.tabControl1.Controls.Add(this.debugpage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 268);
            this.tabControl1.TabIndex = 0;
            //
            // generalPage
            //
            this.generalPage.Controls.Add(this.l_recommend);
            this.generalPage.Controls.Add(this.l_selectLang);
            this.generalPage.Controls.Add(this.comboLang);
            this.generalPage.Location = new System.Drawing.Point(0, 0);
            this.generalPage.Name = "generalPage";
            this.generalPage.Size = new System.Drawing.Size(240, 245);
            this.generalPage.Text = "General";
            //
            // l_recommend
            //
            this.l_recommend.Location = new System.Drawing.Point(8, 107);
            this.l_recommend.Name = "l_recommend";
            this.l_recommend.Size = new System.Drawing.Size(225, 51);
            this.l_recommend.Text = "It is recommended to restart PocketCoder, if the language has been changed.";
            //
            // l_selectLang
            //
            this.l_selectLang.Location = new System.Drawing.Point(7, 55);
            this.l_selectLang.Name = "l_selectLang";
            this.l_selectLang.Size = new System.Drawing.Size(226, 20);
            this.l_selectLang.Text = "Select language:";
            //
            // comboLang
            //
            this.comboLang.Location = new System.Drawing.Point(7, 78);
            this.comboLang.Name = "comboLang";
            this.comboLang.Size = new System.Drawing.Size(226, 22);
            this.comboLang.TabIndex = 0;
            this.comboLang.SelectedIndexChanged += new System.EventHandler(this.comboLang_SelectedIndexChanged);
            //
            // networkpage
            //
            this.networkpage.Controls.Add(this.ports_Label);
            this.networkpage.Controls.Add(this.t_multicast);
            this.networkpage.Controls.Add(this.l_multicastgroup);
            this.networkpage.Controls.Add(this.t_netport);
            this.networkpage.Controls.Add(this.l_netPort);
            this.networkpage.Location = new System.Drawing.Point(0, 0);
            this.networkpage.Name = "networkpage";
            this.networkpage.Size = new System.Drawing.Size(240, 245);
            this.networkpage.Text = "Network";
            //
            // ports_Label
            //
            this.ports_Label.Location = new System.Drawing.Point(7, 4);
            this.ports_Label.Name = "ports_Label";
            this.ports_Label.Size = new System.Drawing.Size(222, 33);

            //
            // t_multicast
            //
            this.t_multicast.Location = new System.Drawing.Point(144, 88);
            this.t_multicast.Name = "t_multicast";
            this.t_multicast.Size = new System.Drawing.Size(90, 21);
            this.t_multicast.TabIndex = 5;
            this.t_multicast.Text = "224.100.0.1";
            this.t_multicast.Validating += new System.ComponentModel.CancelEventHandler(this.t_multicast_Validating);
            //
            // l_multicastgroup
            //
            this.l_multicastgroup.Location = new System.Drawing.Point(7, 89);
            this.l_multicastgroup.Name = "l_multicastgroup";
            this.l_multicastgroup.Size = new System.Drawing.Size(131, 20);
            this.l_multicastgroup.Text = "Multicastgroup to join:";
            this.l_multicastgroup.ParentChanged += new System.EventHandler(this.l_multicastgroup_ParentChanged);
            //
            // t_netport
            //
            this.t_netport.Location = new System.Drawing.Point(179, 54);
            this.t_netport.MaxLength = 5;
            this.t_netport.Name = "t_netport";
            this.t_netport.Size = new System.Drawing.Size(55, 21);
            this.t_netport.TabIndex = 2;
            this.t_netport.Text = "10000";
            this.t_netport.Validating += new System.ComponentModel.CancelEventHandler(this.t_netport_Validating);
            //
            // l_netPort
            //
            this.l_netPort.Location = new System.Drawing.Point(7, 55);
            this.l_netPort.Name = "l_netPort";
            this.l_netPort.Size = new System.Drawing.Size(165, 20);
            this.l_netPort.Text = "Port for Network to PDAs:";
            this.l_netPort.ParentChanged += new System.EventHandler(this.l_netPort_ParentChanged);
            //
            // debugpage
            //
            this.debugpage.AutoScroll = true;
            this.debugpage.Controls.Add(this.cb_LF_verbosedebug);
            this.debugpage.Controls.Add(this.cb_LF_user);
            this.debugpage.Controls.Add(this.cb_LF_debug);
            this.debugpage.Controls.Add(this.cb_LF_error);
            this.debugpage.Controls.Add(this.l_writelogfile);
            this.debugpage.Controls.Add(this.cb_MB_user);
            this.debugpage.Controls.Add(this.cb_MB_debug);
            this.debugpage.Controls.Add(this.cb_MB_error);
            this.debugpage.Controls.Add(this.l_showMB);
            this.debugpage.Controls.Add(this.t_pathforlogfile);
            this.debugpage.Controls.Add(this.b_logfilepath);
            this.debugpage.Controls.Add(this.l_logfilepath);
            this.debugpage.Location = new System.Drawing.Point(0, 0);
            this.debugpage.Name = "debugpage";
            this.debugpage.Size = new System.Drawing.Size(240, 245);
            this.debugpage.Text = "Debug";
            //
            // cb_LF_verbosedebug
            //
            this.cb_LF_verbosedebug.Location = new System.Drawing.Point(86, 176);
            this.cb_LF_verbosedebug.Name = "cb_LF_verbosedebug";
            this.cb_LF_verbosedebug.Size = new System.Drawing.Size(117, 20);
            this.cb_LF_verbosedebug.TabIndex = 12;
            this.cb_LF_verbosedebug.Text = "Verbose Debug";
            //
            // cb_LF_user
            //
            this.cb_LF_user.Location = new System.Drawing.Point(86, 150);
            this.cb_LF_user.Name = "cb_LF_user";
            this.cb_LF_user.Size = new System.Drawing.Size(59, 20);
            this.cb_LF_user.TabIndex = 10;
            this.cb_LF_user.Text = "User";
            //
            // cb_LF_debug
            //
            this.cb_LF_debug.Location = new System.Drawing.Point(7, 176);
            this.cb_LF_debug.Name = "cb_LF_debug";
            this.cb_LF_debug.Size = new System.Drawing.Size(73, 20);
            this.cb_LF_debug.TabIndex = 9;
            this.cb_LF_debug.Text = "Debug";
            //
            // cb_LF_error
            //
            this.cb_LF_error.Location = new System.Drawing.Point(7, 150);
            this.cb_LF_error.Name = "cb_LF_error";
            this.cb_LF_error.Size = new System.Drawing.Size(100, 20);
            this.cb_LF_error.TabIndex = 8;
            this.cb_LF_error.Text = "Error";
            //
            // l_writelogfile
            //
            this.l_writelogfile.Location = new System.Drawing.Point(7, 127);
            this.l_writelogfile.Name = "l_writelogfile";
            this.l_writelogfile.Size = new System.Drawing.Size(226, 20);
            this.l_writelogfile.Text = "Write to Logfile:";
            //
            // cb_MB_user
            //
            this.cb_MB_user.Location = new System.Drawing.Point(154, 87);
            this.cb_MB_user.Name = "cb_MB_user";
            this.cb_MB_user.Size = new System.Drawing.Size(59, 20);
            this.cb_MB_user.TabIndex = 6;
            this.cb_MB_user.Text = "User";
            //
            // cb_MB_debug
            //
            this.cb_MB_debug.Location = new System.Drawing.Point(75, 87);
            this.cb_MB_debug.Name = "cb_MB_debug";
            this.cb_MB_debug.Size = new System.Drawing.Size(73, 20);
            this.cb_MB_debug.TabIndex = 5;
            this.cb_MB_debug.Text = "Debug";
            //
            // cb_MB_error
            //
            this.cb_MB_error.Location = new System.Drawing.Point(7, 87);
            this.cb_MB_error.Name = "cb_MB_error";
            this.cb_MB_error.Size = new System.Drawing.Size(62, 20);
            this.cb_MB_error.TabIndex = 4;
            this.cb_MB_error.Text = "Error";
            //
            // l_showMB
            //
            this.l_showMB.Location = new System.Drawing.Point(7, 64);
            this.l_showMB.Name = "l_showMB";
            this.l_showMB.Size = new System.Drawing.Size(206, 20);
            this.l_showMB.Text = "Show MessageBox:";
            //
            // t_pathforlogfile
            //
            this.t_pathforlogfile.Location = new System.Drawing.Point(7, 30);
            this.t_pathforlogfile.Name = "t_pathforlogfile";
            this.t_pathforlogfile.Size = new System.Drawing.Size(226, 21);
            this.t_pathforlogfile.TabIndex = 2;
            this.t_pathforlogfile.Text = "logfile.txt";
            //
            // b_logfilepath
            //
            this.b_logfilepath.Location = new System.Drawing.Point(133, 3);
            this.b_logfilepath.Name = "b_logfilepath";
            this.b_logfilepath.Size = new System.Drawing.Size(100, 21);
            this.b_logfilepath.TabIndex = 1;
            this.b_logfilepath.Text = "Change...";
            this.b_logfilepath.Click += new System.EventHandler(this.b_logfilepath_Click);
            //
            // l_logfilepath
            //
            this.l_logfilepath.Location = new System.Drawing.Point(7, 4);
            this.l_logfilepath.Name = "l_logfilepath";
            this.l_logfilepath.Size = new System.Drawing.Size(120, 14);
            this.l_logfilepath.Text = "Path for the logfile:";
            //
            // OptionPane
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl1);
            this.Menu = this.mainMenu1;
            this.Name = "OptionPane";
            this.Text = "PocketCoder Settings";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OptionPane_Closing);
            this.tabControl1.ResumeLayout(false);
            this.generalPage.ResumeLayout(false);
            this.networkpage.ResumeLayout(false);
            this.debugpage.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /** Constructor. This sets the defautl-options.
         * */
        public OptionPane()
        {
            // minizeBox-Attribut soll nicht vorhanden sein
            this.MinimizeBox = false;

            // Must come first: the assignments below would throw on null controls before the
            // designer code creates them.
            InitializeComponent();
            // Each cast assumes OptionStorage holds a string for the key; any other type throws
            // InvalidCastException here.
            t_netport.Text = ((String)OptionStorage.Instance.getValue("ExternPort"));
            t_pathforlogfile.Text = (String)OptionStorage.Instance.getValue("LFPath");
            t_multicast.Text = (String)OptionStorage.Instance.getValue("Multicastgroup");
            // LFLevel drives the logfile boxes and MBLevel the message-box boxes.
            LFW_Manager.LogLevel LFLL = (LFW_Manager.LogLevel)OptionStorage.Instance.getValue("LFLevel");
            // Each checkbox mirrors one bit, e.g. a mask of USER_MESSAGE | ERROR_MESSAGE checks
            // only cb_LF_user and cb_LF_error.
            cb_LF_user.Checked = (LFLL & LFW_Manager.LogLevel.USER_MESSAGE) != 0;
            cb_LF_error.Checked = (LFLL & LFW_Manager.LogLevel.ERROR_MESSAGE) != 0;
            cb_LF_debug.Checked = (LFLL & LFW_Manager.LogLevel.DEBUG_MESSAGE) != 0;
            cb_LF_verbosedebug.Checked = (LFLL & LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE) != 0;

            // The message-box mask has no verbose-debug box, so that bit is neither shown nor
            // written back to MBLevel on close.
            LFW_Manager.LogLevel MBLL = (LFW_Manager.LogLevel)OptionStorage.Instance.getValue("MBLevel");
            cb_MB_user.Checked = (MBLL & LFW_Manager.LogLevel.USER_MESSAGE) != 0;
            cb_MB_error.Checked = (MBLL & LFW_Manager.LogLevel.ERROR_MESSAGE) != 0;
            cb_MB_debug.Checked = (MBLL & LFW_Manager.LogLevel.DEBUG_MESSAGE) != 0;

            // These item strings are passed as-is to initLanguage on close.
            this.comboLang.Items.Add("Deutsch");
            this.comboLang.Items.Add("English");

            // Setting the selection can raise SelectedIndexChanged, which sets comboLangModified;
            // the next line clears it so this programmatic choice is not treated as a user change.
            this.comboLang.SelectedItem = Resources.HumanLanguage;
            this.comboLangModified = false;

            // Replaces the designer's English captions with strings looked up through Resources.
            this.generalPage.Text = Resources.getStr("General");
            this.l_selectLang.Text = Resources.getStr("Select language:");
            this.l_recommend.Text = Resources.getStr("It is recommended to restart PocketCoder, if the language has been changed.");
            this.networkpage.Text = Resources.getStr("Network");
            this.debugpage.Text = Resources.getStr("Debug");

            this.l_netPort.Text = Resources.getStr("The PocketCoder's network port:");
            this.l_multicastgroup.Text = Resources.getStr("Multicastgroup IP:");
            this.l_logfilepath.Text = Resources.getStr("Path for logfile:");
            this.b_logfilepath.Text = Resources.getStr("Change...");
            this.l_showMB.Text = Resources.getStr("Show MessageBox on:");
            this.cb_MB_error.Text = Resources.getStr("Error");
            this.cb_MB_debug.Text = "Debug";
            this.cb_MB_user.Text = "User";
            this.l_writelogfile.Text = Resources.getStr("Write to Logfile:");
            this.cb_LF_error.Text = Resources.getStr("Error");
            this.cb_LF_debug.Text = "Debug";
            this.cb_LF_user.Text = "User";
            this.cb_LF_verbosedebug.Text = "Verbose Debug";
        }

        /** Open the openFileDialog
         * */
        private void b_logfilepath_Click(object sender, EventArgs e)
        {
            // A cancelled dialog or an empty file name leaves the current path unchanged.
            if (openFileDialog1.ShowDialog() != DialogResult.OK || String.IsNullOrEmpty(openFileDialog1.FileName))
                return;
            // FileInfo turns the chosen name into an absolute path.
            System.IO.FileInfo fi = new System.IO.FileInfo(openFileDialog1.FileName);
            t_pathforlogfile.Text = fi.FullName;
        }

        /** Write the changed settings into the optionstorage.
         * */
        private void OptionPane_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //saving options into storage
            OptionStorage.Instance.setValue("ExternPort", t_netport.Text);
            // Stored exactly as typed, as strings; the port is not converted to a number here.
            OptionStorage.Instance.setValue("LFPath", t_pathforlogfile.Text);
            OptionStorage.Instance.setValue("Multicastgroup", t_multicast.Text);

            // Starts with the user bit and clears the whole mask to 0 when that box is unchecked,
            // then ORs in the others. E.g. user off, error on, debug on gives ERROR_MESSAGE |
            // DEBUG_MESSAGE.
            LFW_Manager.LogLevel LFW_mode = LFW_Manager.LogLevel.USER_MESSAGE;
            if (!cb_LF_user.Checked)
            {
                LFW_mode = 0;
            }
            if (cb_LF_error.Checked)
            {
                LFW_mode = LFW_mode | LFW_Manager.LogLevel.ERROR_MESSAGE;//gewählt
            }
            if (cb_LF_debug.Checked)
            {
                LFW_mode = LFW_mode | LFW_Manager.LogLevel.DEBUG_MESSAGE;//gewählt
            }
            if (cb_LF_verbosedebug.Checked)
            {
                LFW_mode = LFW_mode | LFW_Manager.LogLevel.VERBOSE_DEBUG_MESSAGE;//gewählt
            }
            // Saved as an int, which the constructor casts back to LogLevel on the next open.
            OptionStorage.Instance.setValue("LFLevel", (int)LFW_mode);

            // Built the same way as the logfile mask, but with only three possible bits.
            LFW_Manager.LogLevel MB_mode = LFW_Manager.LogLevel.USER_MESSAGE;
            if (!cb_MB_user.Checked)
            {
                MB_mode = 0;
            }
            if (cb_MB_error.Checked)
            {
                MB_mode = MB_mode | LFW_Manager.LogLevel.ERROR_MESSAGE;//gewählt
            }
            if (cb_MB_debug.Checked)
            {
                MB_mode = MB_mode | LFW_Manager.LogLevel.DEBUG_MESSAGE;//gewählt
            }
            OptionStorage.Instance.setValue("MBLevel", (int)MB_mode);

            //***Language***
            if (this.comboLangModified)
            {
                // SelectedItem is one of the two strings added in the constructor.
                string selectedlanguage = (string)this.comboLang.SelectedItem;
                // Resources are reloaded for Resources.Language only when initLanguage reports
                // success.
                if (PocketCoder.Instance.initLanguage(selectedlanguage, true))
                {
                    Resources.loadLanguages(Resources.Language);
                }
            }
        }

        /** Validating events to check the inputs to the netport - and multicastgroup-houses
         * */
        private void t_netport_Validating(object sender, System.ComponentModel.CancelEventArgs cea)
        {
            try
            {
                // Empty, non-numeric or too-large text throws here and is handled in the catch
                // exactly like an out-of-range number.
                int port = int.Parse(t_netport.Text);
                // Accepts 50000 through 60000 inclusive, so the designer default of 10000 is
                // rejected, while 55000 passes.
                if (port > 60000 || port < 50000)
                {
                    // nummer lag außerhalb des gültigen Wertebereichs
                    // error-handling
                    ports_Label.Text = Resources.getStr("Valid Portnumber Range: 50.000 - 60.000. Default: ") + ((String)OptionStorage.Instance.getValue("ExternPort"));
                    ports_Label.ForeColor = System.Drawing.Color.Red;
                    ports_Label.Invalidate();
                    // Cancelling Validating keeps focus in the box until the user enters a valid
                    // value.
                    cea.Cancel = true;
                }
                else
                {
                    // Clears any earlier port message once the value is valid.
                    ports_Label.Text = "";
                    ports_Label.ForeColor = System.Drawing.Color.Black;
                }
            }
            catch (Exception)
            {
                // kein integer in der textbox                
                ports_Label.Text = Resources.getStr("Valid Portnumber Range: 50.000 - 60.000. Default: ") + ((String)OptionStorage.Instance.getValue("ExternPort"));
                ports_Label.ForeColor = System.Drawing.Color.Red;
                ports_Label.Invalidate();
                cea.Cancel = true;
            }
        }

        private void t_multicast_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                IPAddress.Parse(t_multicast.Text);
                // ports_Label is shared with the port check, so a valid multicast entry also
                // clears a port message.
                ports_Label.Text = "";
                ports_Label.ForeColor = System.Drawing.Color.Black;
            }
            catch (Exception)
            {
                // keine gültige IP-Adresse
                ports_Label.ForeColor = System.Drawing.Color.Red;
                ports_Label.Text = Resources.getStr("Valid Multicast IP Range: 224.0.0.0 - 239.255.255.254. Default: ") + ((String)OptionStorage.Instance.getValue("Multicastgroup"));
                ports_Label.Invalidate();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The first change only sets the flag; later changes leave it true.
        /// </summary>
        private void comboLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.comboLangModified)
            {
                this.comboLangModified = true;
                return;
            }
        }

        private void l_netPort_ParentChanged(object sender, EventArgs e)
        {
            
        }

        private void l_multicastgroup_ParentChanged(object sender, EventArgs e)
        {
            
        }
    }
}
