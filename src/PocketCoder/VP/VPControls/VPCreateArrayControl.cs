/*
 * Provides the input panel for creating an array: a name, a length, an element type, a "Dynamic"
 * check box and an optional cast variable. CheckInput validates the entries and stores them in
 * length, varname and type, then sets inputChecked. ReplaceComponent and CreateVariable throw
 * until that has happened, and then rebuild the component tree and create the variable from the
 * stored values. The check box and the cast combo box depend on each other: picking a cast
 * variable forces dynamic mode on and locks the check box until "-" is chosen again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;


namespace PocketCoder.VP.VPControls
{   
    public class VPCreateArrayControl : VPCreateControl
    {   
        /// <summary>
        /// The fallback length. It is shown for a fixed array, restored when leaving dynamic mode
        /// with no remembered length, and stored as the length whenever dynamic mode is on at
        /// CheckInput time.
        /// </summary>
        private int default_length = 2;
        
        private TextBox nameInput;
        private ComboBox typeComboBox;
        private TextBox lengthInput;
        private Label nameLabel;
        private Label lengthLabel;
        private Label typeLabel;
        
        private CheckBox checkBox;
        
        private Label varLabel;
        private ComboBox varComboBox;
        
        /// <summary>
        /// Holds the last length parsed from lengthInput, so the typed value survives while dynamic
        /// mode shows "-". It is 0 until something parses.
        /// </summary>
        private int length;
        private String varname = "";
        private VPEvalType type;
        
        /// <summary>
        /// Set only by a successful CheckInput and never cleared again. It guards ReplaceComponent
        /// and CreateVariable.
        /// </summary>
        private Boolean inputChecked = false;
        private Boolean dynamic = true;

        public VPCreateArrayControl(bool onCloseDispose, bool onShowDisableTab,
                                   bool anonymous, bool dynamic)
            : base(onCloseDispose, onShowDisableTab, anonymous, VPEvalType.ArrayExp)
        {
            // The controls are used here before this body creates any of them, so they must
            // already exist when the base constructor returns. Dynamic mode shows "-" because no
            // length applies; otherwise the field shows "2".
            lengthInput.Text = dynamic ? "-" : default_length.ToString();
            this.dynamic = dynamic;
       
            // Anonymous arrays need no name: the field is filled and locked, and CheckInput skips
            // both name checks.
            if (anonymous)
            {
                nameInput.Text = " - ";
                nameInput.Enabled = false;
            }

            // The handlers are attached before the fixed-length branch below, so unchecking there
            // already runs CheckBoxStateChanged.
            checkBox.CheckStateChanged += CheckBoxStateChanged;
            varComboBox.SelectedIndexChanged += ComboBoxIndexChanged;

            // Fixed length: the check box leaves the panel, and unchecking it fires
            // CheckBoxStateChanged. Because length is still 0, that handler enables lengthInput
            // and sets it to "2".
            if (!dynamic)
            {
                this.Controls.Remove(checkBox);
                checkBox.Checked = false;
            }
        }

        /// <summary>
        /// These display strings must match the cases in ConvertType exactly, or the element type
        /// falls back to ArrayExp.
        /// </summary>
        private void InitComboBox()
        {   
            typeComboBox.Items.Add("Number");
            typeComboBox.Items.Add("Integer");
            typeComboBox.Items.Add("Boolean");
            typeComboBox.Items.Add("String");
            typeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the variables that GetVariables returns for the current environment, read once
        /// when the panel is built. The "-" entry is listed first and means "no cast". No entry
        /// starts out selected, so Convert returns false at first.
        /// </summary>
        private void InitVarComboBox()
        {
            List<VPVariable> vars = VPFactoryManagement.Instance.GetVariables(VPEvalType.Expression, Env.Current);

            varComboBox.Items.Add("-");

            foreach (VPVariable var in vars)
            {
                varComboBox.Items.Add(var.IdKey);
            }

            typeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Maps the selected display string to an element eval type. For example, "Integer" gives
        /// IntegerExp.
        /// </summary>
        private VPEvalType ConvertType()
        { 
            String entry = typeComboBox.SelectedItem.ToString();

            switch (entry){ 
                
                case "Number":
                    return VPEvalType.NumberExp;
                case "Integer":
                    return VPEvalType.IntegerExp;
                case "Boolean":
                    return VPEvalType.BooleanExp;
                case "String":
                    return VPEvalType.StringExp;
                default:
                    break;
            
            }

            return VPEvalType.ArrayExp;
        }

        /// <summary>
        /// Returns true when no variable named varname exists in the current component's scope. It
        /// reads the field, so varname must be set first.
        /// </summary>
        private bool CheckSingleton ()
        {
            VPComponent comp = Env.Current;
            VPVariable variable = VPFactoryManagement.Instance.GetVariable(varname, comp.Scope);
            
            return variable == null;
        }

        /// <summary>
        /// True only when a real cast variable is selected. Both a null selection and "-" count as
        /// no cast.
        /// </summary>
        private bool Convert()
        {
            if (varComboBox.SelectedItem == null)
            {
                return false;
            }

            return !varComboBox.SelectedItem.ToString().Equals("-");
        }

        /// <summary>
        /// Binds the new variable to the left child, but only when the component's logic is a
        /// primitive constructor. That is the shape ReplaceComponent builds for named arrays.
        /// </summary>
        private void AddBinding(VPComponent comp, VPCompositeVar var)
        {
            if (comp.Logic.IsPrimConstructor())
            {
                comp.GetLeftChild().Assign(var);
            } 
        }

        public override void Show()
        {
            base.Show();
            nameInput.Focus();
        }

        /// <summary>
        /// Creates and lays out the nine controls, then fills both combo boxes. Each TabIndex is
        /// taken from the inherited tabIndex counter, which is incremented in the visual order
        /// name, length, type, check box and cast.
        /// </summary>
        public override void InitComponents()
        {
            this.SuspendLayout();
            // 
            // typeComboBox
            // 
            this.typeComboBox = new ComboBox();
            // 
            // lengthInput
            // 
            this.lengthInput = new TextBox();
            // 
            // nameInput
            // 
            this.nameInput = new TextBox();
            // 
            // lengthLabel
            // 
            this.lengthLabel = new Label();
            // 
            // typeLabel
            // 
            this.typeLabel = new Label();
            // 
            // nameLabel
            // 
            this.nameLabel = new Label();
            // 
            // checkBox
            // 
            this.checkBox = new CheckBox();   
            // 
            // varLabel
            // 
            this.varLabel = new Label();   
            // 
            // varComboBox
            // 
            this.varComboBox = new ComboBox();   
            // 
            // nameLabel
            // 
            this.nameLabel.Location = new System.Drawing.Point(3, 5);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(45, 20);
            this.nameLabel.Text = Resources.getStr("Name");
            // 
            // nameInput
            // 
            this.nameInput.Location = new System.Drawing.Point(48, 3);
            this.nameInput.Name = "nameInput";
            this.nameInput.Size = new System.Drawing.Size(136, 21);
            this.nameInput.TabIndex = tabIndex++;
            // 
            // lengthLabel
            // 
            this.lengthLabel.Location = new System.Drawing.Point(3, 29);
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.Size = new System.Drawing.Size(45, 20);
            this.lengthLabel.Text = Resources.getStr("Length");
            // 
            // lengthInput
            // 
            this.lengthInput.Location = new System.Drawing.Point(48, 27);
            this.lengthInput.Name = "lengthInput";
            this.lengthInput.Size = new System.Drawing.Size(30, 21);
            this.lengthInput.TabIndex = tabIndex++;
            // 
            // typeLabel
            // 
            this.typeLabel.Location = new System.Drawing.Point(80, 29);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(31, 20);
            this.typeLabel.Text = Resources.getStr("Type");
            // 
            // typeComboBox
            // 
            this.typeComboBox.Location = new System.Drawing.Point(113, 27);
            this.typeComboBox.Name = "typeComboBox";
            this.typeComboBox.Size = new System.Drawing.Size(71, 22);
            this.typeComboBox.TabIndex = tabIndex++;
                       
            // 
            // dynamic checkbox
            // 
            this.checkBox.Location = new System.Drawing.Point(3, 54);
            this.checkBox.Name = "checkBox";
            this.checkBox.Text = Resources.getStr("Dynamic");
            this.checkBox.Checked = true;
            // The check box starts checked, so the panel opens in dynamic mode unless the
            // constructor removes the box.
            this.checkBox.Size = new Size(65, this.checkBox.Height);
            this.checkBox.TabIndex =  tabIndex++;
            
            // 
            // Cast Label
            // 
            this.varLabel.Location = new System.Drawing.Point(80, 57);
            this.varLabel.Name = "Cast";
            this.varLabel.Text = Resources.getStr("Cast");
            this.varLabel.Size = new System.Drawing.Size(30, this.varLabel.Height);
            
            // 
            // varComboBox
            // 
            this.varComboBox.Location = new System.Drawing.Point(113, 54);
            this.varComboBox.Name = "varComboBox";
            this.varComboBox.Size = new System.Drawing.Size(71, 22);
            this.varComboBox.TabIndex = tabIndex++;  
            // 
            // VPCreateArrayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.nameInput);
            this.Controls.Add(this.lengthLabel);
            this.Controls.Add(this.lengthInput);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.typeComboBox);
            this.Controls.Add(this.checkBox);
            this.Controls.Add(this.varLabel);
            this.Controls.Add(this.varComboBox);
            
            this.Name = "VPCreateArrayControl";
            this.Size = new System.Drawing.Size(304, 83);
            this.ResumeLayout();

            InitComboBox();
            InitVarComboBox();

            tabIndex = 2;
        }

        /// <summary>
        /// Entering dynamic mode saves the typed length and shows "-"; a parse failure keeps the
        /// previous value. Leaving it restores that value, or "2" if none was ever parsed. Example:
        /// typing 5 and checking stores 5; unchecking shows "5" again.
        /// </summary>
        private void CheckBoxStateChanged (Object sender, EventArgs e)
        {
            lengthInput.Enabled = !checkBox.Checked;

            if (checkBox.Checked)
            {
                try
                {
                    length = int.Parse(lengthInput.Text);
                }
                catch { }

                lengthInput.Text = "-";
                
            }
            else 
            {
                lengthInput.Text = (length == 0) ? default_length.ToString() : length.ToString();
            }             
        }

        /// <summary>
        /// Choosing a cast variable switches dynamic mode on, which runs CheckBoxStateChanged, and
        /// disables the check box. Choosing "-" enables it again.
        /// </summary>
        private void ComboBoxIndexChanged (Object sender, EventArgs e)
        {
            if (!checkBox.Checked && Convert())
            {
                checkBox.CheckState = CheckState.Checked;
            }

            checkBox.Enabled = !Convert();
        }

        /// <summary>
        /// The checks run in this order: length, then name pattern, then name uniqueness. In
        /// dynamic mode the length is not read and becomes 2, and that value later reaches the
        /// VPCompositeVar.
        /// </summary>
        public override bool CheckInput()
        {   
            if (!checkBox.Checked)
            {
                try
                {
                    length = int.Parse(lengthInput.Text);
                }
                catch
                {
                    // An invalid length clears the field so the user must type it again.
                    MessageBox.Show(Resources.getStr("Length must be an integer value"));
                    lengthInput.Text = "";
                    return false;
                }
            } 
            else
            {
                length = default_length;
            }

            if (!anonymous && !Regex.Match(nameInput.Text, VPEnvironment.IDPATTERN).Success)
            {   
                MessageBox.Show(Resources.getStr("Identifier should only contain either letters, numbers or \"_\" and can not start with a number."));
                return false;
            }

            // These are stored before the uniqueness test because CheckSingleton reads varname.
            varname = nameInput.Text;
            type = ConvertType();

            if (!anonymous && !CheckSingleton())
            {   
                MessageBox.Show(Resources.getStr("An identifier with the given name already exists."));
                return false;
            }
            
            inputChecked = true;
            return true;
        }

        /// <summary>
        /// Rebuilds the tree for the array and requires a successful CheckInput first. A named
        /// array first becomes a primitive constructor whose right child is then built as the
        /// array, while AddBinding later assigns the variable to its left child.
        /// </summary>
        public override void ReplaceComponent(VPComponent comp)
        {   
            if (!inputChecked)
            {
                throw new InvalidOperationException(Resources.getStr("Input is unchecked"));
            }

            if (!anonymous)
            {
                VPEnvironment.Instance.Replace(comp, VPFactory.PrimPackage.Constructor);
            }
            
            if (!anonymous)
            {
                comp = comp.GetRightChild();
            }

            // With a cast, the array is built by conversion from the selected variable; otherwise
            // a plain array constructor is used.
            if (Convert())
            {
                VPFactory.ArrayPackage.Convert (comp, Env.Manager.GetVariable(varComboBox.SelectedItem.ToString()));    
            }
            else
            {
                Env.Replace(comp, VPFactory.ArrayPackage.Constructor);
            }

            // Fixed length: the first child becomes a placeholder of the element type, then the
            // loop runs length - 1 Expander replacements, each moving on to the right child.
            // Length 3 gives two expansions; length 1 or less gives none.
            if (!checkBox.Checked)
            {
                VPComponent child = comp.Children[0];
                Env.Replace(child, Env.Manager.GetPlaceholderLogic(type));

                for (int i = 0; i < length - 1; i++)
                {
                    Env.Replace(child, VPFactory.ArrayPackage.Expander);
                    child = child.GetRightChild();
                }
            } 
            else if (!Convert()) 
            {
                comp.Children[0].Delete(true);
            }
        }

        /// <summary>
        /// Requires checked input and a named array. The length passed on is the parsed value, or 2
        /// in dynamic mode, and binding happens only when a component is given.
        /// </summary>
        public override VPCompositeVar CreateVariable(VPComponent comp)
        {
            if (!inputChecked)
            {
                throw new InvalidOperationException(Resources.getStr("Input is unchecked"));
            }

            if (anonymous)
            {
                throw new InvalidOperationException(Resources.getStr("Variable creation is prohbited due to anonymous creation"));
            }

            VPCompositeVar var = new VPCompositeVar(varname, comp, VPEvalType.ArrayExp, type, length);
            
            if (comp != null) 
            {
                AddBinding(comp, var);
            }

            return var;
        }
    }
}
