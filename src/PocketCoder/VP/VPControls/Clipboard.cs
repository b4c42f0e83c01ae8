using System;
using System.Collections.Generic;
using System.Text;

using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPXML;

namespace PocketCoder.VP.VPControls
{
    /// <summary>
    /// Represents a component clipboard with a flexible number of frames. (Instances may or may not hold more
    /// than one frame at at time.)
    /// </summary>
    /// <remarks>
    /// Instances may contain a flexible number of frames, each for copying purpose. The Cut-Function also uses
    /// the Copy-Mechanism, but also marks the comp to copy for deletion after pasting. This means, copying and
    /// cutting always works with the topmost component of a group.
    /// </remarks>
    public class VPClipboard
    {
        /// <summary>
        /// Messages collected by ReportWarning during one paste; cleared in StartPasting and shown
        /// by CheckWarnings once the paste ends.
        /// </summary>
        List<string> warnings = new List<string>();

        List<Board> boards;
        bool pasting;
        VPComponent pasteComp;
        VPFrame current;

        /// <summary>
        /// Gets the frame which is currently being pasted
        /// </summary>
        public VPFrame CurrentFrame
        {
            get { return current; }
        }

        /// <summary>
        /// Instances represent a clipboard with a number of frames. The initial value for the maximum capacity has to be passed.
        /// If capacity is zero or less, an exception will be thrown. 
        /// 
        /// Note, that there is a variant of this class, which holds only one frame per instance, XVPClipboard.
        /// </summary>
        /// <param name="capacity"></param>
        public VPClipboard(int capacity)
        {
            if (capacity <= 0)
                throw new InvalidOperationException(Resources.getStr("Capacity can not be less than or equal to zero"));

            // Every slot is filled with an empty Board up front, so IsEmpty stays false even when
            // no frame holds content; use IsEmptyFrame to test a slot.
            boards = new List<Board>(capacity);
            for (int i = 0; i < capacity; i++)
                boards.Add(new Board(null));
        }

        /// <summary>
        /// Tells whether the clipboard is full.
        /// </summary>
        /// <returns></returns>
        public bool IsFull()
        {
            return GetNextFree() == -1;
        }

        /// <summary>
        /// Tells whether the clipboard is empty.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // This is true only for a list with no slots, which the constructor never builds, so
            // it is not a test for copied content.
            return boards.Count == 0;
        }

        /// <summary>
        /// Empties the given frame.
        /// </summary>
        /// <param name="index"></param>
        void FreeBoard(int index)
        {
            // An empty board has a null Frame, so this return is what keeps the next line from
            // failing.
            if (boards[index].IsEmpty) return;
            // The variable list is cleared in place, so anything still holding CopiedVariables
            // from this frame sees it empty.
            boards[index].Frame.CopiedVariables.Clear();
            boards[index] = new Board(null);
        }

        /// <summary>
        /// Empties a frame of a clipboard for a new copying.
        /// </summary>
        /// <param name="index"></param>
        public void Empty(int index)
        {
            if (index < 0 || index >= boards.Count)
                throw new ArgumentOutOfRangeException(Resources.getStr("Index out of range"));

            FreeBoard(index);
        }

        /// <summary>
        /// Tells whether the current frame is empty.
        /// </summary>
        /// <returns></returns>
        public bool IsEmptyFrame(int index)
        {
            if (index < 0 || index >= boards.Count)
                throw new ArgumentOutOfRangeException(Resources.getStr("Index out of range"));

            return boards[index].IsEmpty;
        }

        /// <summary>
        /// Tells whether the current frame holds a primary constructor.
        /// </summary>
        /// <returns>True if frame holds a primary constructor.</returns>
        public bool ContainsPrimConstructor(int index)
        {
            // No index check here, so an out-of-range index surfaces as the list's own exception
            // rather than the localized message used elsewhere.
            return boards[index].IsEmpty ? false : boards[index].Frame.IsPrimConstructor();
        }

        /// <summary>
        /// Returns the next free frame. A clipboard does not necessarily points to an empty frame after pasting,
        /// rather it keeps to its current frame. Some kind of rotation is not provided by this class, yet.
        /// </summary>
        /// <returns></returns>
        int GetNextFree()
        {
            // Capacity equals Count only because the constructor fills exactly capacity slots;
            // adding more slots later would break this bound.
            for (int i = 0; i < boards.Capacity; i++)
                if (boards[i].IsEmpty)
                    return i;

            return -1;
        }

        /// <summary>
        /// Copies a comp into the current frame of the clipboard. If the frame is full, an exception will be thrown. The
        /// routines up stream have to check for a full frame.
        /// </summary>
        /// <remarks>
        /// Note, that this method always operates on the topmost comp of a group, only!
        /// </remarks>
        /// <param name="comp"></param>
        /// <returns></returns>
        public virtual void Add(VPComponent comp)
        {
            int next = GetNextFree();
            // Callers are expected to check IsFull first; this exception is the fallback.
            if (next == -1) throw new InvalidOperationException(Resources.getStr("Clipboard is full"));

            UnsafeAdd(next, comp);
        }

        /// <summary>
        /// Encapsulates the actual work of adding a component to the clipboard at the given position.
        /// </summary>
        /// <param name="next"></param>
        /// <param name="comp"></param>
        protected void UnsafeAdd(int next, VPComponent comp)
        {
            // A primary constructor is stored as VoidExp whatever the component reports, so
            // GetFrameType tells a paste target to treat it as a statement.
            VPEvalType evalType = comp.Logic.IsPrimConstructor() ? VPEvalType.VoidExp : comp.EvalType;
            boards[next] = new Board(VPFrame.Convert(comp), evalType);
        }

        /// <summary>
        /// Return the eval-type of the current target frame.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public VPEvalType GetFrameType(int index)
        {
            if (index < 0 || index >= boards.Count)
                throw new ArgumentOutOfRangeException(Resources.getStr("Index out of range"));

            if (IsEmptyFrame(index)) throw new InvalidOperationException(Resources.getStr("Frame is empty"));

            return boards[index].EvalType;
        }

        /// <summary>
        /// Initial preparation for pasting routine
        /// </summary>
        /// <param name="comp"></param>
        void StartPasting(int index, VPComponent comp)
        {
            // Setting Pasting before clearing warnings lets ReportWarning collect only the
            // messages of this paste.
            PasteComponent = comp;
            Pasting = true;
            warnings.Clear();
            // CurrentFrame is non-null only between StartPasting and StopPasting.
            current = boards[index].Frame;
        }

        /// <summary>
        /// Flags the end of pasting
        /// </summary>
        void StopPasting()
        {
            // If an exception escapes between StartPasting and here, Pasting stays true and later
            // warnings keep being collected.
            Pasting = false;
			PasteComponent = null;
            current = null;
        }

        /// <summary>
        /// Pastes the content of the current frame to the given component. If component is a head, content will be
        /// pasted in a serial form a head-and-nonhead-combination (r-combination). If component is not a head, then
        /// content must consist of only single rows, which will replace the position of the given comp.
        /// </summary>
        /// <param name="comp"></param>
        public void Paste(int index, VPComponent comp)
        {
            if (index < 0 || index >= boards.Count)
                throw new ArgumentOutOfRangeException(Resources.getStr("Index out of range"));

            // The comp null check comes after this one, so a null comp on an empty frame reports
            // the empty frame.
            if (boards[index].IsEmpty) throw new InvalidOperationException(Resources.getStr("Empty clipboard frame"));
            if (comp == null) throw new ArgumentNullException(Resources.getStr("Comp is null"));

            StartPasting(index, comp);

            VPFrame frame = boards[index].Frame;

            /// ComponentsOnly = comp is not a head, so create component and replace the original comp (including variables)
            if (frame.ComponentsOnly)
            {
                // The copy is hung under the same parent at the same parameter slot, so a non-head
                // comp is assumed to have a Super.
                VPComponent super = comp.Super;
                VPComponent copier = frame.Create(super);

                /// adjust layout stuff
                copier.ParameterIndex = comp.ParameterIndex;
                // Uses the leftmost location of comp's subtree, so the replacement starts where
                // the whole replaced subtree started.
                copier.Location = comp.GetMostLeftLocation();

                // Buffer steps run in order: clear with the new comp, put it in the child slot,
                // add its subtree, then integrate.
                super.ComponentRow.ClearBuffer(copier);

                super.Children[comp.ParameterIndex] = copier;
                super.ComponentRow.AddChildrenCompletely(copier);
                super.ComponentRow.IntegrateBuffer();
                VPEnvironment.Instance.RenderService.RemoveHighlight();

                /// comp has to be disposed manually, because this is the only way
                /// to automatically dispose subtree, too.
                comp.Dispose();
            }
            /// Rows = comp is a head, so add rows to/after comp
            else
            {
                /// /*** Preparation ***/

                XVPTreeView tview = VPEnvironment.Instance.GetTreeView(comp.Scope);

                // The new rows are linked between the head's predecessor and the head's own row,
                // so the pasted block lands before comp.
                VPComponentRow pred = comp.ComponentRow.Pred;
                VPComponentRow targetRow = comp.ComponentRow;
                // The shift moves every copied row to the target level, for example copied at
                // niveau 1 and pasted on a head at niveau 3 gives a shift of 2.
                int niveau_shift_difference = comp.Niveau - frame.GetStartNiveau();
                List<VPComponentRow> rowList = frame.Create(pred, targetRow, niveau_shift_difference, comp.Scope);

                /// predecessor may have changed while creating 
                pred = comp.ComponentRow;

                // Only rows at comp's own level get pred as their explicit predecessor; deeper
                // rows pass null and are placed through the node FindParentNode returns.
                for (int i = 0; i < rowList.Count; i++)
                    tview.InsertNewRowBefore(FindParentNode(i, rowList, comp),
                                                rowList[i],
                                                (rowList[i].Niveau == comp.Niveau)? pred: null,
                                                /// note, that additional adjusting metrics are not be needed,
                                                /// because this method does print comps from bottom to top
                                                true);

                // Clears any highlight left on rows that have just moved.
                VPEnvironment.Instance.RenderService.RemoveHighlight();
            }

            StopPasting();
            CheckWarnings();
        }

        /// <summary>
        /// Finds the right treenode where a row has to inserted into. It searches top-down wether for the next
        /// predecessor or any parent, and returns the corresponding node.
        /// </summary>
        /// <remarks>
        /// Note, that this algorithm bases on the fact, that XVPTreeView.InsertNewRowBefore works well, if rows are
        /// inserted from bottom to top. Use caution due to the above limitation.
        /// </remarks>
        XVPTreeNode FindParentNode(int last, List<VPComponentRow> list, VPComponent pasteOnComp)
        {
            // Level-0 rows attach to the paste target's parent node and the first row to the
            // target row's host parent; other rows look back for the nearest row of lower level
            // (their parent) or equal level (a sibling sharing its parent).
            int startNiv = list[last].Niveau;
            if (startNiv == 0) return pasteOnComp.ParentNode;
            if (last == 0) return pasteOnComp.ComponentRow.HostNode.ParentNode;

            for (int i = (last - 1); i >= 0; i--)
                if (list[i].Niveau < list[last].Niveau) return list[i].HostNode;
                else if (list[i].Niveau == list[last].Niveau) return list[i].HostNode.ParentNode;

            // Reached only when no earlier row has a level less than or equal to this one.
            return null;
        }

        /// <summary>
        /// Checks for any warnings to be reported to the user
        /// </summary>
        /// <returns></returns>
        public void CheckWarnings()
        {
            if (warnings.Count == 0) return;

            VPEnvironment.Instance.InfoPanel.Report(VPInfoMode.CLIPBOARD, PrintWarnings(), false);
            // Switches to the fourth tab, expected to be the one showing the info panel.
            VPEnvironment.Instance.TabControl.SelectedIndex = 3;
        }

        /// <summary>
        /// Returns a prepared warnings string
        /// </summary>
        /// <returns></returns>
        public string PrintWarnings()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (string w in warnings) buffer.Append(w + "\r\n");

            return buffer.ToString();
        }

        /// <summary>
        /// Reports warnings within pasting procedure
        /// </summary>
        /// <param name="warning"></param>
        public void ReportWarning(string warning)
        {
            // Warnings outside a paste are dropped on purpose, so only paste-related messages
            // reach the user.
            if (!pasting) return;
            warnings.Add(warning);
        }

        /// <summary>
        /// Gets or sets wether a pasting process is running or not
        /// </summary>
        public bool Pasting
        {
            get { return pasting; }
            set { pasting = value; }
        }

        /// <summary>
        /// Gets or sets the paste component
        /// </summary>
        public VPComponent PasteComponent
        {
            get { return pasteComp; }
            set { pasteComp = value; }
        }

        /// <summary>
        /// Represents a rectangular area of copied components. The actual
        /// copying is done by (de)serializing it. This is invisible for the outside.
        /// 
        /// Of course only completed program entrie copies should be saved. Therefore
        /// this method will only serialize complete heads in XML format to
        /// avoid inconsistencies in format and content while writing inner nodes
        /// separately.
        /// </summary>
        public class VPFrame
        {
            VPXMLComponent Component;

            bool components_only;
            bool is_prim_constructor;

            List<VPXMLCRow> Rows = new List<VPXMLCRow>();
            List<VPVariable> Variables = new List<VPVariable>();

            /// representation for H-graphs
            private VPFrame(List<VPXMLCRow> rows, List<VPVariable> vars, bool prim)
            {
                Rows = rows;
                Variables = vars;

                components_only = false;
                is_prim_constructor = prim;
            }

            /// representation for simple graphs
            private VPFrame(VPXMLComponent comp)
            {
                Component = comp;
                components_only = true;
            }

            /// <summary>
            /// Looks for direct variables within a given row and simples adds them to a given varlist
            /// </summary>
            /// <param name="row">row to look for variables</param>
            /// <param name="varlist">list to add the variables to</param>
            static void CheckForVariable(VPComponentRow row, List<VPVariable> varlist)
            {
                // Only rows headed by a primary constructor whose left child is assigned
                // contribute a variable.
                if (row.Head.Logic.IsPrimConstructor() && row.Head.GetLeftChild().IsAssigned())
                    varlist.Add(row.Head.GetLeftChild().AssignedVar);
            }

            /// <summary>
            /// Creates a frame out of the given root. Returns the created frame. If the root is not a head, root is
            /// the only component within the frame.
            /// </summary>
            public static VPFrame Convert(VPComponent root)
            {
                if (root == null) throw new ArgumentNullException(Resources.getStr("Root component is null"));

                // A non-head is stored as a single component; everything below treats root as the
                // head of a row group.
                if (!root.IsHead()) return new VPFrame(VPXMLComponent.Convert(root));

                List<VPXMLCRow> frmList = new List<VPXMLCRow>();
                List<VPVariable> varList = new List<VPVariable>();
                VPComponentRow crow, headRow;

                headRow = root.ComponentRow;

                CheckForVariable(headRow, varList);
                frmList.Add(VPXMLCRow.Convert(headRow));

                crow = headRow.Next;
                // Collects the following rows that are deeper than the head or belong directly to
                // it, so the frame holds the head plus its whole block, up to the end of the page.
                while (crow != null && (crow.Niveau > headRow.Niveau || crow.Super == headRow))
                {
                    CheckForVariable(crow, varList);
                    frmList.Add(VPXMLCRow.Convert(crow));
                    crow = crow.Next;
                }

                // The primary-constructor flag is set only for a single-row frame, i.e. a
                // constructor with no nested rows.
                bool is_prim_constructor = frmList.Count == 1 && root.Logic.IsPrimConstructor();

                return new VPFrame(frmList, varList, is_prim_constructor);
            }

            /// <summary>
            /// Create comp from XML node
            /// </summary>
            /// <param name="super"></param>
            /// <returns></returns>
            public VPComponent Create(VPComponent super)
            {
                if (!components_only) throw new InvalidOperationException(Resources.getStr("Frame holds rows, not a component"));
                if (Component == null) throw new InvalidOperationException(Resources.getStr("Component hasn' t been converted, yet"));

                // Created at the parent's level and scope, so the copy fits wherever it is pasted.
                VPComponent comp = Component.Create(super, super.Niveau, super.Scope);

                // since not a head comp, remove empty child row for new sub-head
                super.Children.RemoveAt(super.Children.Count - 1);

                return comp;
            }

            /// <summary>
            /// Tells wether this type represents component only or rows (called r-combination)
            /// </summary>
            public bool ComponentsOnly
            {
                get { return components_only; }
            }

            /// <summary>
            /// Tells whether the only head within the frame represents a primary constructor
            /// </summary>
            /// <returns></returns>
            public bool IsPrimConstructor()
            {
                return is_prim_constructor;
            }

            /// <summary>
            /// Create rows from XML nodes with all it needs (nxt,pred,insertion in neighbour
            /// rows and sub-/parent-rows. This method uses the references already created while
            /// loading a row.
            /// 
            /// If pred and next are non-null, the (internal/private) method XVPComponentRow.InsertInRowBefore() will
            /// also be called from within this method.
            /// </summary>
            /// <returns></returns>
            public List<VPComponentRow> Create(VPComponentRow pred, VPComponentRow next, int shift, VPScope scope)
            {
                if (components_only) throw new InvalidOperationException(Resources.getStr("Frame hold a component, not rows"));
                if (Rows.Count == 0) throw new InvalidOperationException(Resources.getStr("Number of rows within the frame is zero"));

                List<VPComponentRow> rows = new List<VPComponentRow>();

                foreach (VPXMLCRow row in Rows)
                    rows.Add(pred = row.Create(pred, shift, scope));

                // Only the last created row is linked forward to next; the whole block then sits
                // between pred and next.
                rows[rows.Count - 1].Next = next;

                return rows;
            }

            /// <summary>
            /// Gets the initial niveau of the copied frame. Note, that this is rather used
            /// to calibrate each row, so it matches the set of rows when the paste is done.
            /// </summary>
            /// <returns></returns>
            public int GetStartNiveau()
            {
                // Zero for a frame without rows, so the paste shift is then simply the target's
                // niveau.
                return (Rows.Count > 0) ? Rows[0].Niveau : 0;
            }

            /// <summary>
            /// Return a list of all copied variables within the clipboard
            /// </summary>
            public List<VPVariable> CopiedVariables
            {
                get { return Variables; }
            }
        }

        /// <summary>
        /// Stores the internal variables of the clipboard
        /// </summary>
        struct Board
        {
            public VPFrame Frame;
            public bool IsEmpty;
            public VPEvalType EvalType;

            public Board(VPFrame frame)
            {
                Frame = frame;
                // Emptiness is stored, not computed, so it must stay in step with Frame; both
                // constructors derive it from the null check.
                IsEmpty = (frame == null);
                EvalType = VPEvalType.Expression;
            }

            public Board(VPFrame frame, VPEvalType evaltype)
            {
                Frame = frame;
                IsEmpty = (frame == null);
                EvalType = evaltype;
            }
        }
    }

    /// <summary>
    /// The clipboard can contain a flexible number of frames, but for usual use, the the number of frames is set to one.
    /// This variant is used within PocketCoder
    /// </summary>
    public class XVPClipboard : VPClipboard
    {
        public XVPClipboard() : base(1) { }

        public VPEvalType GetFrameType()
        {
            return GetFrameType(0);
        }

        public bool ContainsPrimConstructor()
        {
            return ContainsPrimConstructor(0);
        }

        public void Paste(VPComponent comp)
        {
            Paste(0, comp);
        }

        public override void Add(VPComponent comp)
        {
            // The single slot is always cleared and refilled, so Add never throws the
            // full-clipboard error here.
            Empty(0);
            UnsafeAdd(0, comp); 
        }
    }
}
