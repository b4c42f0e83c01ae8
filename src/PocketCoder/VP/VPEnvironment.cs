/*
 * Holds the visual programming editor as one shared object: a tab control with Main, Receive and
 * Global tree-view tabs plus a Debug tab, the first row of each scope, the selected component and
 * the module being edited. CreateInstance must run first: the constructor stores the object in the
 * static field and builds clipboard, translator and factory logics, then InitComponents builds the
 * tabs and a hidden input control. A module is set by CreateDefault or LoadStorable, Open attaches
 * the controls to the form, and Close clears and detaches them. Editing calls (Replace, Delete,
 * AddNewRow, Highlight) change rows through the factory singletons and keep the head array and
 * highlighting in step. A VPScope cast to int indexes the head and treeView arrays and matches the
 * first three tab pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PocketCoder.VP.VPXML;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPControls;
using PocketCoder.VP.VPExceptions;
using PocketCoder.VP.VPTranslation;
using PocketCoder.Properties;
using System.Text.RegularExpressions;
using Entities;
using System.IO;

namespace PocketCoder.VP
{
    public sealed class VPEnvironment : IVPEnvironment
    {
        //Strucure
        private static VPEnvironment instance;

        /// <summary>
        /// An identifier starts with a letter or underscore and continues with letters, digits or
        /// underscores; "_x1" matches, "1x" and "a-b" do not. ShowIdentifierInput checks input
        /// against it.
        /// </summary>
        public static string IDPATTERN = "^[A-Za-z_]+[A-Za-z0-9_]*$";

        //Model
        private VPXMLModule cModule;
        /// <summary>
        /// Row in RECEIVE scope whose head component owns the scope variables "_sender" and
        /// "_incoming"; CreateScopeVariables builds it again on every ClearAll.
        /// </summary>
        private VPComponentRow receivevarbindingrow;

        //View	
        private Form mainForm;
        private TabControl tab;
        /// <summary>
        /// Scope of the selected tab; TabIndexChanged updates it for the first three tabs only.
        /// </summary>
        private VPScope scope;
        /// <summary>
        /// Selected component; Highlight sets it and marks it, and ClearTab and TabIndexChanged use
        /// it to decide whether the highlight must be removed or redrawn.
        /// </summary>
        private VPComponent current_component;
        private VPSetValueControl inputControl;

        /// <summary>
        /// First row of each scope's row chain; null means the scope is not initialized, which
        /// IsInitialized and IsEmpty rely on.
        /// </summary>
        private VPComponentRow[] head = new VPComponentRow[3];
        /// <summary>
        /// One tree view per scope, replaced by CreateTreeViews on every ClearAll; the slots stay
        /// null until then.
        /// </summary>
        private XVPTreeView[] treeView = new XVPTreeView[3];
        private int xDist = 5;

        //Control
        private XVPClipboard clipboard;
        /// <summary>
        /// Created as a side effect of InitDebugTab; CheckTranslation writes translation errors
        /// into it.
        /// </summary>
        private VPInfoPanel infopanel;
        private VPTranslator translator;

        /// <summary>
        /// Data directory passed to the translator and to the factory's CreateLogics.
        /// </summary>
        private String path;

        //Manage Singelton constructor call for the first time

        private VPEnvironment(Form parent, string datadirectory)
        {
            // Assigned first, so Instance already refers to this object while the rest of the
            // constructor and InitComponents run.
            instance = this;
            this.mainForm = parent;
            this.path = datadirectory;
            this.clipboard = new XVPClipboard();
            // The translator is created before CreateLogics, which receives it.
            this.Translator = new VPTranslator(datadirectory);
            this.Factory.CreateLogics(this.Translator, this.path);
        }

        /// <summary>
        /// Because of the dependecy between the MainForm and VPEnvironment a class
        /// must create the Environment first call this method to create a VPEnvironment
        /// for the parent.
        /// </summary>
        public static VPEnvironment CreateInstance(Form parent, string datadirectory)
        {
            // The result of new is discarded because the constructor stores itself in the static
            // field; each call replaces any earlier instance.
            new VPEnvironment(parent, datadirectory);
            // Runs after the constructor because InitTab reads MainForm, which the constructor
            // sets.
            instance.InitComponents();

            return instance;
        }

        public static VPEnvironment GetInstance()
        {
            // Null until CreateInstance has run.
            return VPEnvironment.Instance;
        }

        #region Intialisations

        #region TreeView

        private XVPTreeView InitTreeView(VPScope scope)
        {
            return new XVPTreeView(scope) { Dock = DockStyle.Fill };
        }

        private XVPTreeView CreateTreeView(VPScope scope)
        {
            // Stores the new view in its scope's slot and returns it, so the caller can add it to
            // a tab page in one step.
            return this.treeView[(int)scope] = this.InitTreeView(scope);
        }

        /// <summary>
        /// Removes the old views from the first three pages, disposes their rows and views, and
        /// adds fresh empty views; all heads are null afterwards.
        /// </summary>
        private void CreateTreeViews()
        {
            //try block present in case no row is present
            this.TabControl.TabPages[0].Controls.Remove(this.treeView[(int)VPScope.MAIN]);
            this.TabControl.TabPages[1].Controls.Remove(this.treeView[(int)VPScope.RECEIVE]);
            this.TabControl.TabPages[2].Controls.Remove(this.treeView[(int)VPScope.GLOBAL]);

            // On the first call every view slot is null, so ClearTab returns early for MAIN and
            // the Dispose that follows throws; the catch lets the new views still be created.
            try
            {
                this.ClearTab(VPScope.MAIN);
                this.treeView[(int)VPScope.MAIN].Dispose();

                this.ClearTab(VPScope.RECEIVE);
                this.treeView[(int)VPScope.RECEIVE].Dispose();

                this.ClearTab(VPScope.GLOBAL);
                this.treeView[(int)VPScope.GLOBAL].Dispose();
            }
            catch
            {
                //ignore

            }

            // Page indexes 0, 1 and 2 follow the order InitTab added Main, Receive and Global,
            // matching the VPScope casts.
            this.TabControl.TabPages[0].Controls.Add(this.CreateTreeView(VPScope.MAIN));
            this.TabControl.TabPages[1].Controls.Add(this.CreateTreeView(VPScope.RECEIVE));
            this.TabControl.TabPages[2].Controls.Add(this.CreateTreeView(VPScope.GLOBAL));

        }
        #endregion

        #region TabControl
        private TabPage InitTabPage(String pagename)
        {
            // Text and Name both get the localized page name.
            return new TabPage() { Text = pagename, Name = pagename, AutoScroll = false };
        }

        private TabPage InitDebugTab(Size size)
        {
            // The page's Name is fixed as "Debug" while its Text is localized; the info panel is
            // sized to the tab control's client area.
            return new TabPage() { Text = Resources.getStr("Debug"), Name = "Debug", AutoScroll = false, Controls = { (infopanel = new VPInfoPanel(size)) } };
        }

        private void InitTab(Form parent)
        {
            this.tab = new TabControl();

            // Size is taken from the form's client area; Dock then keeps it filling the form.
            this.tab.Size = parent.ClientSize;
            this.tab.Dock = DockStyle.Fill;
            this.tab.SelectedIndexChanged += new EventHandler(this.TabIndexChanged);

            // Tabs are added as Main, Receive, Global, Debug; TabIndexChanged treats indexes below
            // 3 as scopes and CheckTranslation selects index 3 to show the Debug tab.
            this.tab.TabPages.Add(InitTabPage(Resources.getStr("Main")));
            this.tab.TabPages.Add(InitTabPage(Resources.getStr("Receive")));
            this.tab.TabPages.Add(InitTabPage(Resources.getStr("Global")));
            this.tab.TabPages.Add(InitDebugTab(this.tab.ClientSize));


        }
        #endregion

        private void InitComponents()
        {
            // Neither the tab control nor the input control is on the form yet; Open adds them.
            this.InitTab(this.MainForm);
            this.InputControl = new VPSetValueControl();
            this.InputControl.Hide();
        }
        #endregion
        #region Create
        private void CreateStartBlock(VPScope scope)
        {
            // Passing null inserts the first block row into the scope's empty tree.
            this.GetTreeView(scope).InsertNewBlockRow(null);
        }

        private void CreateDefaultTabs()
        {
            this.CreateStartBlock(VPScope.MAIN);
            this.CreateStartBlock(VPScope.RECEIVE);
            this.CreateStartBlock(VPScope.GLOBAL);
        }

        private bool IsInitialized(VPScope scope)
        {
            return this.head[(int)scope] != null;
        }

        /// <summary>
        /// True when the scope has no head row, the head row has no head component, or it is a
        /// single block row with nothing after it; a scope holding only the start block from
        /// CreateDefaultTabs counts as empty.
        /// </summary>
        private bool IsEmpty(VPScope scope)
        {
            if (!this.IsInitialized(scope))
            {
                return true;
            }

            if (this.head[(int)scope].Head == null)
            {
                return true;
            }

            return this.head[(int)scope].Head.Logic.IsBlock() && this.head[(int)scope].Next == null;
        }

        /// <summary>
        /// Removes the highlight if the selected component is in this scope, disposes the whole row
        /// chain and resets the head to null; Current itself is left unchanged.
        /// </summary>
        private void ClearTab(VPScope scope)
        {
            if (!this.IsInitialized(scope))
            {
                return;
            }

            if (this.Current != null && this.Current.Scope.Equals(scope))
            {
                RenderService.RemoveHighlight();
            }

            VPComponentRow buffer;
            VPComponentRow row = head[(int)scope];
            while (row != null)
            {
                // The next independent row is read before Dispose, which disposes the rows
                // nested in or depending on this one, so the walk goes on after them.
                buffer = row.GetNextIndependent();
                row.Dispose();
                row = buffer;
            }
            head[(int)scope] = null;
        }

        /// <summary>
        /// Clearing the variable table first and registering the scope variables after the views
        /// are rebuilt means "_sender" and "_incoming" exist again after every clear; with
        /// createblock false each scope keeps a null head until rows are set.
        /// </summary>
        public void ClearAll(bool createblock)
        {
            Manager.VariableTable.Clear();
            this.CreateTreeViews();
            this.CreateScopeVariables();

            if (createblock)
            {
                this.CreateDefaultTabs();
            }
        }

        private void CreateScopeVariables()
        {
            // Row with no predecessor or successor, a variable placeholder component, niveau 0 and
            // RECEIVE scope; this method does not put it in the head array.
            this.receivevarbindingrow =
                new VP.VPGraphics.VPComponentRow
                    (null, null,
                        new VP.VPGraphics.VPComponent(Manager.GetPlaceholderLogic(VPPlaceholders.VARIABLE)),
                    0, VPScope.RECEIVE);


            // "_sender" is registered as a string expression and "_incoming" as a general
            // expression.
            Manager.AddScopeVariable(receivevarbindingrow.Head, "_sender", VPEvalType.StringExp);
            Manager.AddScopeVariable(receivevarbindingrow.Head, "_incoming", VPEvalType.Expression);
        }

        public void CreateDefault(String name)
        {
            // The new module is set before ClearAll, so Open succeeds right afterwards on a module
            // with one start block per scope.
            this.cModule = new VPXMLModule(name);
            this.ClearAll(true);
        }
        #endregion

        #region Open and Hide

        /// <summary>
        /// Throws without a module; selecting index 0 shows the Main tab, and TabIndexChanged sets
        /// the scope if the index actually changes.
        /// </summary>
        public void Open()
        {
            if (this.cModule == null)
            {
                throw new InvalidOperationException(Resources.getStr("No module loaded"));
            }

            this.MainForm.Controls.Add(this.TabControl);
            this.MainForm.Controls.Add(this.InputControl);
            this.TabControl.SelectedIndex = 0;
        }

        public void Hide()
        {
            // The controls are removed but not disposed, so a later Open can add them again.
            this.MainForm.Controls.Remove(this.TabControl);
            this.MainForm.Controls.Remove(this.InputControl);
        }

        public void Close(bool shutdown)
        {
            // Rows and views are cleared without start blocks and the selection is dropped; Open
            // throws afterwards until CreateDefault or LoadStorable sets a module.
            this.ClearAll(false);
            this.cModule = null;
            this.Current = null;
            this.Hide();
        }

        #endregion

        #region Conversion

        public Storage GetCode()
        {
            if (this.Module == null)
            {
                throw new InvalidOperationException(Resources.getStr("No module loaded"));
            }

            // Needs a loaded module; the storage comes from a new VPTranslationStoreable.
            return new VPTranslationStoreable().getStorage();
        }

        public Storable GetStorable()
        {
            // The held module is replaced by the one VPXMLModule.Convert returns before it is
            // wrapped.
            return new VPXMLStorable(this.cModule = VPXMLModule.Convert());
        }

        /// <summary>
        /// A null argument gives ArgumentNullException and any other storable type gives
        /// InvalidOperationException before anything is changed.
        /// </summary>
        public void LoadStorable(Storable storable)
        {
            if (storable == null)
            {
                throw new ArgumentNullException(Resources.getStr("The given storable is null"));
            }

            if (!(storable is VPXMLStorable))
            {
                throw new InvalidOperationException(Resources.getStr("Storable must be of type VPXML.VPXMLStorable"));
            }

            try
            {
                ((VPXMLStorable)storable).Create();
            }
            catch (Exception e)
            {
                // A VPNullModuleException skips the corrupted-file message, but every failure
                // clears the environment without start blocks and passes the exception on.
                if (!(e is VPNullModuleException))
                {
                    MessageBox.Show(String.Format(Resources.getStr("Corrupted File: Unable to load {0}. Starting with default environment."), ((VPXMLStorable)storable).XMLModule.Name));
                }
                this.ClearAll(false);
                throw e;
            }

            // The module is taken only after Create succeeds; the info panel is cleared and
            // translation rechecked, which selects the Debug tab if it fails.
            this.cModule = ((VPXMLStorable)storable).XMLModule;
            cModule.GetMode();
            this.InfoPanel.Clear();
            this.CheckTranslation();
        }

        public string GetCurrentModuleName()
        {
            if (Module == null) throw new InvalidOperationException(Resources.getStr("No module loaded"));
            return Module.Name;
        }
        /// <summary>
        /// Mode starts as MAIN, becomes MANUAL when both Main and Receive are empty and NOMAIN when
        /// only Main is empty; e.g. a module with only start blocks in every scope is MANUAL.
        /// Running CheckTranslation also stores the validity in the module and may switch to the
        /// Debug tab.
        /// </summary>
        public VPModus GetModuleMode()
        {
            if (Module == null) throw new InvalidOperationException(Resources.getStr("No module loaded"));
            VPModus retType = new VPModus();
            retType.Modus = ModuleMode.MAIN;
            if (IsEmpty(VPScope.MAIN) && IsEmpty(VPScope.RECEIVE)) retType.Modus = ModuleMode.MANUAL;
            else if (IsEmpty(VPScope.MAIN)) retType.Modus = ModuleMode.NOMAIN;
            retType.ValidCode = CheckTranslation();
            Module.ValidCode = retType.ValidCode;
            return retType;
        }

        /// <summary>
        /// Reads mode and validity from the storable alone, without touching the loaded module or
        /// trees.
        /// </summary>
        public VPModus GetModuleMode(Storable storable)
        {
            if (storable == null)
            {
                throw new ArgumentNullException("The given storable is null");
            }
            if (!(storable is VPXMLStorable))
            {
                throw new InvalidOperationException("Storable must be of type VPXML.VPXMLStorable");
            }
            VPModus retType = new VPModus();
            // A storable without a module counts as MANUAL with valid code. Otherwise mode and
            // validity come from the storable's module.
            if (((VPXMLStorable)storable).XMLModule == null)
            {
                retType.Modus = ModuleMode.MANUAL;
                retType.ValidCode = true;
            }
            else
            {
                retType.Modus = ((VPXMLStorable)storable).XMLModule.GetMode();
                retType.ValidCode = ((VPXMLStorable)storable).XMLModule.ValidCode;
            }
            return retType;
        }
        #endregion

        #region Check

        public bool ModuleLoaded()
        {
            return !(this.Module == null);
        }

        /// <summary>
        /// Translates with a null stream, reports the tracer's errors to the info panel, and on
        /// failure selects the Debug tab; the translation result is returned.
        /// </summary>
        public bool CheckTranslation()
        {
            bool retValue = Translator.Translate((Stream)null);
            Translator.Tracer.CheckErrors(infopanel);
            if (!retValue) TabControl.SelectedIndex = 3;
            return retValue;
        }

        #endregion

        #region XMLTreeServices

        /// <summary>
        /// Stores the row as head of its own scope; unlike SetScopeStart there is no null check, so
        /// the row must not be null.
        /// </summary>
        public void SetNewHead(VPComponentRow newHead)
        {
            this.head[(int)newHead.Scope] = newHead;
        }

        public bool IsCastableScope(VPScope scope)
        {
            // Returns true for every scope.
            return true;
        }

        /// <summary>
        /// Null until ClearAll has created the views.
        /// </summary>
        public XVPTreeView GetTreeView(VPScope scope)
        {
            return this.treeView[(int)scope];
        }

        public Font GetFont(VPScope scope)
        {
            return this.treeView[(int)scope].TreeFont;
        }

        /// <summary>
        /// A null row is ignored, leaving the current head in place.
        /// </summary>
        public void SetScopeStart(VPComponentRow headrow)
        {
            if (headrow == null)
            {
                return;
            }
            this.head[(int)headrow.Scope] = headrow;
        }

        public VPComponentRow GetStartRow(VPScope scope)
        {
            return this.head[(int)scope];
        }

        /// <summary>
        /// True when the row's head logic is a block and it is either the last row or the next row
        /// has a different niveau; a block row at niveau 1 followed by one at niveau 0 gives true,
        /// followed by one at niveau 1 gives false. Replace uses it to decide whether to add a new
        /// block row.
        /// </summary>
        private bool NewBlockExpected(VPComponentRow row)
        {
            if (row == null)
            {
                return false;
            }
            return row.Head.Logic.IsBlock() && ((row.Next == null) || !(row.Next.Niveau == row.Niveau));
        }

        /// <summary>
        /// Replaces a given logic of a component with a new one. The method decides wich replacing
        /// method should be used by the signature of the logic object.
        /// </summary>
        /// <param name="comp">The component to modify</param>
        /// <param name="logic">The new logic of the component</param>
        public void Replace(VPComponent comp, VPLogic logic)
        {
            // |new block| ==> |->previous=next
            //                 next=someone_else->|new block|

            if (logic == null) throw new ArgumentNullException();

            // buffered informations	
            bool newBlockExpected = NewBlockExpected(comp.ComponentRow);
            // Set by the function and special-form branches so the generic ReplaceByLogic does not
            // run for them.
            bool handled = false;
            // Read before the factory changes the row, so the original successor is still known
            // when new rows are linked in.
            VPComponentRow nextRow = comp.ComponentRow.Next;



            if (logic is VPFunction)
            {
                // comp now refers to the component the factory returns, and all later steps,
                // including the marked check at the end, use it.
                comp = this.Factory.ReplaceByFunction(comp, (VPFunction)logic);
                comp.ComponentRow.IntegrateBuffer();
                if (newBlockExpected)
                {
                    // Adds a block row after the replaced row, linked to the old successor at the
                    // same niveau and expanded.
                    this.AddNewRow(comp.ParentNode, comp.ComponentRow, nextRow, comp.Niveau, true);
                }

                handled = true;
            }

            if (logic is VPSpecialForm)
            {
                // list of new headrows
                List<VPComponentRow> rows = this.Factory.ReplaceByForm(comp, (VPSpecialForm)logic);
                // rows holds the head rows the factory created for the form's sub-blocks, possibly
                // none.
                comp.ComponentRow.IntegrateBuffer();
                // add rows if necessary
                if (rows.Count != 0)
                {
                    // The new rows are added to the tree before the old successor.
                    this.GetTreeView(comp.Scope).AddToTree(rows, nextRow, true);
                }
                if (newBlockExpected)
                {
                    if (rows.Count != 0)
                    {
                        // The new block row goes after the last created row, or after comp's own
                        // row when the form created none.
                        this.AddNewRow(comp.ParentNode, rows[rows.Count - 1], nextRow, comp.Niveau, true);
                    }
                    else
                    {
                        this.AddNewRow(comp.ParentNode, comp.ComponentRow, nextRow, comp.Niveau, true);
                    }
                }
                else
                {
                    if (rows.Count > 0)
                    {
                        //buffer
                        rows[rows.Count - 1].Next = nextRow;
                    }
                }

                handled = true;

            }

            if (!handled)
            {
                if (logic != null)
                {
                    this.Factory.ReplaceByLogic(comp, logic);
                }
            }

            // Only the highlight and the mark are cleared; Current may still refer to the
            // component.
            if (comp.Marked)
            {
                this.RenderService.RemoveHighlight();
                comp.Marked = false;
            }
        }

        public void Delete(VPComponent comp)
        {
            if (comp.Marked)
            {
                this.RenderService.RemoveHighlight();
            }

            // Deleting a row's head component removes the whole row: the head or the predecessor
            // is linked to the next independent row, skipping rows that depend on this one, and
            // the row is then disposed.
            if (comp.IsHead())
            {
                if (this.head[(int)comp.Scope].Head == comp)
                {
                    VPComponentRow row = comp.ComponentRow.GetNextIndependent();
                    this.head[(int)comp.Scope] = row;
                    // The new first row gets no predecessor.
                    if (row != null)
                        row.Pred = null;
                }

                else
                {
                    comp.ComponentRow.Pred.Next = comp.ComponentRow.GetNextIndependent();
                }
                comp.ComponentRow.Dispose();
                return;
            }

            //component is deleted but not displayed
            if (comp.ParameterIndex == -1)
            {
                comp.Delete(true);
                return;
            }

            //prepair the component for replaceing by a new logic.
            comp.Location = comp.GetMostLeftLocation();
            comp.DisposeChildren(false);
            //find matching placeholders
            VPLogic logic = null;
            // The placeholder for the component's eval type is used; if that lookup throws, the
            // component's own native logic takes its place.
            try
            {
                logic = Manager.GetPlaceholderLogic(comp.EvalType);
            }
            catch
            {
                logic = comp.GetNativeLogic(false);
            }
            //show it
            this.Factory.ReplaceByLogic(comp, logic);

        }

        /// <summary>
        /// Creates a block row between predRow and nextRow at the given niveau in predRow's scope
        /// tree and inserts it after the row GetPredRowFromPred returns for that niveau under
        /// parentNode.
        /// </summary>
        public void AddNewRow(XVPTreeNode parentNode, VPComponentRow predRow, VPComponentRow nextRow, int niveau, bool expand)
        {
            XVPTreeView tree = this.GetTreeView(predRow.Scope);
            tree.InsertNewRowAfter(parentNode, tree.CreateBlockRow(predRow, nextRow, niveau), tree.GetPredRowFromPred(predRow, niveau), expand);
        }

        public void Highlight(VPComponent comp)
        {
            // The selection only moves while the context handler is enabled; otherwise the
            // highlight is drawn but Current and the marks stay as they were.
            if (ContextHandler.Enable)
            {
                if (this.Current != null)
                {
                    this.Current.Marked = false;
                }
                this.Current = comp;
                this.Current.Marked = true;
            }

            this.RenderService.SetHighlight(comp);
        }

        public void OpenContextMenu(VPComponent comp, Point where)
        {
            this.ContextHandler.OpenContextMenu(comp, where);
        }
        #endregion

        /// <summary>
        /// Scope changes only for tabs 0 to 2; selecting Debug keeps the previous scope, so a
        /// highlight in that scope stays. Example: a marked component in Main loses its highlight
        /// when Global is selected and gets it back when Main is selected again, because the scope
        /// changed and matches the component's scope.
        /// </summary>
        private void TabIndexChanged(object sender, EventArgs e)
        {
            VPScope previous = scope;
            int index = -1;
            if (sender is TabControl)
            {
                index = ((TabControl)sender).SelectedIndex;

                if (index < 3)
                {
                    scope = (VPScope)index;
                }
            }

            if (Current != null)
            {
                //unHighligt before Scope change
                if (Current.Marked && (!Current.Scope.Equals(this.Scope)))
                {
                    this.RenderService.RemoveHighlight();
                }
                //refresh higlighting after scope swap back
                if (!previous.Equals(this.Scope) && Current.Scope.Equals(this.Scope) && Current.Marked)
                {
                    this.RenderService.SetHighlight(Current);
                }
            }
        }


        #region InputDialoge

        private void ShowNumberInput(bool rename)
        {

            // Current must be a VPDynComponent or the cast throws; each constraint is paired with
            // the message at the same index, and input passes if double.Parse accepts it in the
            // current culture.
            this.InputControl.Show((VPDynComponent)Current, new VPInputConstraint[]{ 
												new VPInputConstraint(delegate(string input)
												{
													try
													{
														double.Parse(input);
														return true;
													}
													catch {}
													return false;
												})
												}, new String[]{Resources.getStr("The given input could not be parsed into either an integer, float or double number.")}
												, rename);
        }

        private void ShowIntegerInput(bool rename)
        {
            // Input passes only if int.Parse accepts it, so a value out of range, e.g.
            // "3000000000", is rejected like non-numeric text.
            this.InputControl.Show((VPDynComponent)Current, new VPInputConstraint[]{ 
												new VPInputConstraint(delegate(string input)
												{
													try
													{
														int.Parse(input);
														return true;
													}
													catch {}
													return false;
												})
												}, new String[]{Resources.getStr("An integer value is exspected.")}
												, rename);

        }

        private void ShowStringInput(bool rename)
        {

            // Accepts any input, so its message is empty.
            this.InputControl.Show((VPDynComponent)Current, new VPInputConstraint[]{ 
												new VPInputConstraint(delegate(string input)
												{
													return true;
												})
												}, new String[]{""}
												, rename);
        }

        private void ShowIdentifierInput(bool rename)
        {

            // Four checks paired with the four messages in order: the identifier pattern; no
            // variable of that name in the current scope unless the super component's logic is a
            // primitive constructor; no existing variable of that name; and no final variable of
            // that name when Current is an adoptable VPDynComponent. Each lookup runs at
            // validation time against Current's scope.
            this.InputControl.Show((VPDynComponent)Current, new VPInputConstraint[]{ 
			new VPInputConstraint(delegate(string input)
			{
				return Regex.Match(input,VPEnvironment.IDPATTERN).Success;
					
			}),
			new VPInputConstraint(delegate(string input)
			{
					VPVariable varOut = VPFactoryManagement.Instance.GetVariable(input,Current.Scope);
					return ((varOut==null)|| Current.Super.Logic.IsPrimConstructor());						
			}),
			new VPInputConstraint(delegate(string input){
				VPVariable varOut = VPFactoryManagement.Instance.GetVariable(input,Current.Scope);
				return (varOut == null);
			}),
			new VPInputConstraint(delegate(string input)
			{
					VPVariable varOut = VPFactoryManagement.Instance.GetVariable(input,Current.Scope);
					return ((varOut==null) || !varOut.Final || ! (Current is VPDynComponent) || !((VPDynComponent)Current).IsAdoptable());
						
			})}, new String[]{Resources.getStr("Identifier should only contain either letters, numbers or \"_\" and can not start with a number."),
									Resources.getStr("The given identifier is bounded to a variable, and therefore can not be used in an anonymous context."),
										Resources.getStr("An identifier with the given name already exists."),
										Resources.getStr("The given identifier is bounded to a final variable and therefore can not be used on the left side of an assignment.")},rename);
        }


        /// <summary>
        /// Needs a non-null Current; variables get identifier input with the given rename flag, the
        /// number, integer and string branches pass rename as true, and other eval types open no
        /// dialog.
        /// </summary>
        public void OpenInputDialog(bool rename)
        {
            if (Current.Type.Equals(VPType.Variable))
            {
                this.ShowIdentifierInput(rename);
            }
            else
            {
                switch (this.Current.EvalType)
                {
                    case VPEvalType.NumberExp:
                        {
                            this.ShowNumberInput(true);
                            break;
                        }
                    case VPEvalType.IntegerExp:
                        {
                            this.ShowIntegerInput(true);
                            break;
                        }
                    case VPEvalType.StringExp:
                        {
                            this.ShowStringInput(true);
                            break;
                        }
                }
            }
        }
        #endregion

        #region Properites
        public static VPEnvironment Instance
        {
            get
            {
                // Null until CreateInstance has run.
                return instance;
            }
        }

        public VPFactory Factory
        {
            get
            {
                // Each of these properties returns the matching singleton on every access rather
                // than a stored field.
                return VPFactory.Instance;
            }
        }

        public VPFactoryManagement Manager
        {
            get
            {
                return VPFactoryManagement.Instance;
            }
        }

        public VPContextHandler ContextHandler
        {
            get
            {
                return VPContextHandler.Instance;
            }
        }

        public VPRenderService RenderService
        {
            get
            {
                return VPRenderService.Instance;
            }
        }

        public VPTranslator Translator
        {
            get
            {
                return this.translator;
            }
            set
            {
                this.translator = value;
            }
        }

        public Form MainForm
        {
            get
            {
                return this.mainForm;
            }
        }

        public TabControl TabControl
        {
            get
            {
                return this.tab;
            }
        }

        public VPSetValueControl InputControl
        {
            get
            {
                return this.inputControl;
            }

            set
            {
                this.inputControl = value;
            }
        }



        public VPScope Scope
        {
            get
            {
                return this.scope;
            }

            set
            {
                this.scope = value;
            }
        }

        public VPComponent Current
        {
            get
            {
                return this.current_component;
            }

            set
            {
                this.current_component = value;
            }
        }


        public VPDynComponent DynCurrent
        {
            get
            {
                // Throws InvalidCastException when Current is null or any other component type.
                if (Current is VPDynComponent)
                {
                    return (VPDynComponent)Current;
                }
                else
                {
                    throw new InvalidCastException(Resources.getStr("Casting the currently selected component to VPDynComponent failed"));
                }
            }
        }

        public int XDist
        {
            get
            {
                return this.xDist;
            }
            set
            {
                this.xDist = value;
            }
        }

        public VPXMLModule Module
        {
            get
            {
                // Null before CreateDefault or LoadStorable and after Close.
                return this.cModule;
            }
        }

        public XVPClipboard Clipboard
        {
            get
            {
                return this.clipboard;
            }
        }

        public VPInfoPanel InfoPanel
        {
            get
            {
                // Null until InitComponents has built the Debug tab.
                return this.infopanel;
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
        }

        #endregion
    }
}
