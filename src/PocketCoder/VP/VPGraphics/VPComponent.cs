/*
 * A Windows Forms control that is one node of a visual program tree. Each node holds a logic
 * object that supplies its text, type and evaluation type, a parent link that points to the node
 * itself at the root, a child list, and the row it shares with its parent. Every constructor sets
 * the parent first, so a child is added to its parent's list and takes the parent's row before
 * InitComponents hooks mouse input and subscribes to the render service. Layout walks the tree
 * left to right and places an infix function between its two operands. Delete and Dispose remove
 * the node from its parent, its row and the environment's current selection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPGraphics
{
    public class VPComponent : Control, IDisposable {
        /// <summary>
        /// super holds this object for a root and the parent otherwise; row is copied from the
        /// parent when the parent is set.
        /// </summary>
        private VPComponentRow row; private VPComponent super;
        /// <summary>
        /// EvalType reports runtimeType in place of the logic's own evaluation type whenever the
        /// logic is abstract.
        /// </summary>
        private VPLogic logic; private VPEvalType runtimeType;
        private bool marked = false;
        /// <summary>
        /// DisposeChildren replaces this list with a new one instead of clearing it.
        /// </summary>
        public List<VPComponent> children = new List<VPComponent>();
        /// <summary>
        /// Stays -1 unless a constructor supplies an index; GetNativeLogic uses it to read the
        /// parent function's or special form's declared parameter type.
        /// </summary>
        private int parameterIndex = -1;
        private System.EventHandler textChanger;
        /// <summary>
        /// OnPaint calls the handler assigned through PaintDelegate to draw this component.
        /// </summary>
        private PaintEventHandler paintChanger;

        /// <summary>
        /// The logic key is looked up as ordinary logic first and, if that throws, as package
        /// logic. An rntTypeID of -1 leaves runtimeType at its default. The text is set after
        /// InitComponents, so it replaces the logic's text.
        /// </summary>
        public VPComponent(VPComponent super, string logicKey, int rntTypeID, int paramIndex, string text) {
            if (super != null) Super = super;
            else Super = this;
            try { Logic = VPFactoryManagement.Instance.GetLogic(logicKey); }
            catch { Logic = VPFactoryManagement.Instance.GetPackageLogic(logicKey); }
            if (rntTypeID != -1) runtimeType = (VPEvalType)rntTypeID;
            parameterIndex = paramIndex;  InitComponents(); Text = text;
        }
        /// <summary>
        /// Setting the parent first adds this component to the parent's children and copies the
        /// parent's row.
        /// </summary>
        public VPComponent(VPComponent super, VPLogic logic, int parameterIndex) {
            Super = super;
            Logic = logic; this.parameterIndex = parameterIndex; InitComponents();
        }
        /// <summary>
        /// Root constructor: the parent link points to itself, so IsChild is false and Index is -1.
        /// </summary>
        public VPComponent(VPLogic logic) {
            Super = this;
            Logic = logic; InitComponents(); 
        }
        /// <summary>
        /// Reads the text from the logic, so Logic must already be set when this runs.
        /// </summary>
        private void InitComponents() {
            MouseDown += new MouseEventHandler(HandleMouseDown);
            VPRenderService.Instance.Subscribe(this);
            Text = Logic.Text;
        }
        /// <summary>
        /// A press on an unmarked component asks the environment to highlight it, and a press on a
        /// marked one opens the context menu at the press position. Any exception is shown to the
        /// user in a message box and is not rethrown.
        /// </summary>
        private void HandleMouseDown(object sender, MouseEventArgs e) {
            try {
                if (Marked) {
                    VPEnvironment.Instance.OpenContextMenu(this, new Point(e.X, e.Y));
                } else {
                    VPEnvironment.Instance.Highlight(this);
                }                
            }
            catch (Exception) { MessageBox.Show(Resources.getStr("Unexpected Error occured. Try to save and restart PocketCoder.")); }
        }
        public void OnFontChange(EventArgs e) { }
        /// <summary>
        /// After the text changes, the row shifts the items that follow from this component's right
        /// edge and the control repaints. A marked component then loses its highlight.
        /// </summary>
        public void ChangeText(string text) {
            Text = text;
            if (ComponentRow != null) ComponentRow.ShiftX(this, Location.X + Width);
            Invalidate();
            if (Marked) VPRenderService.Instance.RemoveHighlight();
        }
        /// <summary>
        /// Returns true when the logic is not a block, when there is no row or no next row, or when
        /// the next row's Niveau differs from this row's. Only a block followed by a row at the
        /// same Niveau gives false.
        /// </summary>
        private bool IsUndeletableBlock() {
            if (!Logic.IsBlock()) return true;
            if (ComponentRow == null) return true;
            if (ComponentRow.Next == null) return true;
            return !(ComponentRow.Next.Niveau == ComponentRow.Niveau);
        }
        /// <summary>
        /// Array selectors and expanders, and array constructors whose parent is a primitive
        /// constructor, are never deletable. Functions, special forms and macros are deletable; any
        /// other component is deletable only when IsUndeletableBlock is false.
        /// </summary>
        public bool IsDeleteable() {
            if (Logic.IsPackageOp(VPFactory.ArrayPackage, VPTypeOperator.SELECTOR)) return false;
            if (Logic.IsPackageOp(VPFactory.ArrayPackage, VPTypeOperator.EXPANDER)) return false;
            if (Logic.IsPackageOp(VPFactory.ArrayPackage, VPTypeOperator.CONSTRUCTOR) && Super.Logic.IsPrimConstructor()) return false;
            return Type.Equals(VPType.Function) || Type.Equals(VPType.SpecialForm) || Type.Equals(VPType.Macro) || !IsUndeletableBlock();
        }
        /// <summary>
        /// Only expression-typed components that are not variables qualify; VPDynComponent narrows
        /// this further.
        /// </summary>
        public virtual bool IsConvertable() {
            return EvalType.Equals(VPEvalType.Expression) && !Type.Equals(VPType.Variable);
        }
        /// <summary>
        /// A root is its own parent, so identity with super decides.
        /// </summary>
        public bool IsChild() { return !(super == this); }
        public bool IsHead() { return ComponentRow.Head == this; }
        /// <summary>
        /// Any child other than its parent's first child; GetLeftChild casts, so the parent's first
        /// child must be a VPDynComponent.
        /// </summary>
        public bool IsRightSideValue() { return IsChild() && !(Super.GetLeftChild() == this); }

        /// <summary>
        /// True only when some direct child has children of its own.
        /// </summary>
        public bool IsGrandParent() {
            if (!HasChildren()) return false;
            foreach (VPComponent child in Children) if (child.HasChildren()) return true;
            return false;
        }
        public bool HasChildren() { return !(children.Count == 0); }
        /// <summary>
        /// The left and right children are the first two list entries cast to VPDynComponent.
        /// Reading them throws when the list is shorter than the index or when the entry is a plain
        /// VPComponent.
        /// </summary>
        public VPDynComponent GetLeftChild() { return (VPDynComponent)Children[0]; }
        public VPDynComponent GetRightChild() { return (VPDynComponent)Children[1]; }
        public VPComponent GetLastChild() { if (Children.Count == 0) return null; return Children[Children.Count - 1]; }
        /// <summary>
        /// Returns the next entry in the parent's list, or null for a root or the last child.
        /// </summary>
        public VPComponent GetRightSibling() {
            if (IsChild() && Index < Super.Children.Count - 1) return Super.Children[Index + 1];
            return null;
        }
        /// <summary>
        /// Returns the placeholder logic for this component's own evaluation type. With superlookup
        /// on a child, it uses instead the type that the parent's function or special form declares
        /// at ParameterIndex, and AbstractExp is mapped to Expression. For example, a child whose
        /// parent declares IntegerExp at that index gets the IntegerExp placeholder whatever its
        /// own type is.
        /// </summary>
        public VPLogic GetNativeLogic(bool superlookup) {
            VPEvalType parenttype = EvalType;
            if (superlookup && Super != this) {
                if (Super.Logic is VPFunction) parenttype = ((VPFunction)Super.Logic)[ParameterIndex].EvalType;
                if (Super.Logic is VPSpecialForm) parenttype = ((VPSpecialForm)Super.Logic)[ParameterIndex].EvalType;
            }
            if (parenttype.Equals(VPEvalType.AbstractExp)) parenttype = VPEvalType.Expression;
            return VPFactoryManagement.Instance.GetPlaceholderLogic(parenttype);
        }
        /// <summary>
        /// Accepts an exact match, an IntegerExp component when NumberExp is asked for, and either
        /// void kind when either void kind is asked for. For example, an IntegerExp component
        /// accepts NumberExp, but a NumberExp component does not accept IntegerExp.
        /// </summary>
        public bool CompareType(VPEvalType type) {
            bool accepted = false;
            switch (type) {
                case VPEvalType.NumberExp: accepted = EvalType.Equals(VPEvalType.IntegerExp); break;
                case VPEvalType.VoidExp:
                case VPEvalType.Void_SF_Exp: accepted = EvalType.Equals(VPEvalType.VoidExp) || EvalType.Equals(VPEvalType.Void_SF_Exp); break;
            }
            return accepted || type.Equals(EvalType);
        }
        /// <summary>
        /// Scans every registered package and returns true as soon as a composite type package
        /// reports that it evaluates to this EvalType.
        /// </summary>
        public bool IsCompositeType() {
            System.Collections.IDictionaryEnumerator sEnum = VPFactoryManagement.Instance.PackageTable.GetEnumerator();
            while (sEnum.MoveNext()) if (sEnum.Value is VPCompTypePackage) if (((VPCompTypePackage)sEnum.Value).EvalsTo(EvalType)) return true;
            return false;
        }
        /// <summary>
        /// Acts only on a real change. When this is a primitive constructor whose left child is
        /// bound to a variable that is not indexable, that variable is told to refactor for the new
        /// type, with this component as the invoker.
        /// </summary>
        private void CheckTypeChange(VPEvalType oldtype, VPEvalType newtype) {
            if (oldtype.Equals(newtype)) return;            
            if (Logic.IsPrimConstructor() && GetLeftChild().IsAssigned() && !GetLeftChild().IsIndexable()) {
                GetLeftChild().AssignedVar.InvokeRefactoring(this, VPRefactorMode.TYPE, "");
            }
        }
        public void AddChild(VPComponent comp) { children.Add(comp); }
        /// <summary>
        /// Depth-first: a replaceable dynamic child takes the new logic and is not descended into,
        /// and every other child is searched further.
        /// </summary>
        public void ConvertChildrenTo(VPLogic logic) {
            if (!HasChildren()) return;
            foreach (VPComponent child in Children) {
                if (child is VPDynComponent && ((VPDynComponent)child).IsReplaceable()) child.Logic = logic;
                else child.ConvertChildrenTo(logic); 
            }
        }
        /// <summary>
        /// For an infix function the leftmost point is found recursively through left children; any
        /// exception leaves this component's own location.
        /// </summary>
        public Point GetMostLeftLocation() {
            Point retpoint = Location;
            try { if (Logic is VPFunction && ((VPFunction)Logic).Infix) retpoint = GetLeftChild().GetMostLeftLocation(); }
            catch { }
            return retpoint;            
        }

        /// <summary>
        /// Places the subtree left to right from toX and returns the x where the next item starts.
        /// Each placed component adds its width plus the environment's XDist. An infix function
        /// places child 0, then itself, then child 1. For example, with XDist 5, a prefix node 20
        /// wide placed at toX 10 sits at 10, and its first child starts at 35.
        /// </summary>
        public int TraverseXCoordinate(int toX) {
            if (Logic is VPFunction && ((VPFunction)Logic).Infix) {
                toX = Children[0].TraverseXCoordinate(toX);
                Location = new Point(toX, Location.Y);
                toX = Location.X + Width + VPEnvironment.Instance.XDist;
                toX = Children[1].TraverseXCoordinate(toX);
            } else {
                Location = new Point(toX, Location.Y);
                toX = Location.X + Width + VPEnvironment.Instance.XDist;
                foreach (VPComponent child in Children) toX = child.TraverseXCoordinate(toX);                
            }
            return toX;
        }
        /// <summary>
        /// Moves the whole subtree onto one horizontal line at toY and leaves x unchanged.
        /// </summary>
        public void TraverseYCoordinate(int toY) {
            Location = new Point(Location.X, toY);
            foreach (VPComponent child in Children) child.TraverseYCoordinate(toY);
        }
        public void Draw(int y) {
            Location = new Point(Location.X, y);
        }
        /// <summary>
        /// The delegate draws this component, and then every child is moved to this component's y
        /// coordinate.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            PaintDelegate(this, e);
            foreach (VPComponent child in Children) child.Draw(Location.Y);
        }
        /// <summary>
        /// Returns a rectangle around the whole subtree, padded by offset on each side. The left
        /// edge comes from the innermost left operand of nested infix functions, and the far corner
        /// from following last children down to a leaf. For example, a childless 40x20 component at
        /// (100,50) with offset (2,2) gives (98,48,43,23).
        /// </summary>
        public Rectangle GetBoundary(Point offset) {
            Point subloc; Size size;
            if (Logic is VPFunction && ((VPFunction)Logic).Infix) {
                VPComponent leftchild = GetLeftChild();
                while (leftchild.Logic is VPFunction && ((VPFunction)leftchild.Logic).Infix && leftchild.HasChildren())
                    leftchild = leftchild.GetLeftChild();
                subloc = new Point(leftchild.Location.X - offset.X, leftchild.Location.Y - offset.Y);
            }
            else subloc = new Point(Location.X - offset.X, Location.Y - offset.Y);
            if (GetLastChild() == null) size = new Size(Width + offset.X * 2 - 1, Height + offset.Y * 2 - 1);
            else {
                VPComponent lastChild = GetLastChild();
                while (lastChild.HasChildren()) lastChild = lastChild.GetLastChild();
                size = new Size(lastChild.Location.X + lastChild.Width - subloc.X + offset.X - 1, lastChild.Location.Y + lastChild.Height - subloc.Y + offset.Y - 1);
            }
            return new Rectangle(subloc.X, subloc.Y, size.Width, size.Height);
        }

        /// <summary>
        /// The parent is captured before disposal and is used for the shift afterwards; a root is
        /// not removed from any list.
        /// </summary>
        public virtual void Delete(bool dosupershift) {
            VPComponent super = Super;
            if (Super != this) Super.Children.Remove(this);
            Dispose();
            if (dosupershift) super.ComponentRow.ShiftX(super, super.Location.X + super.Width);
        }
        /// <summary>
        /// Clears the environment's current component if it is this one, disposes the subtree, then
        /// removes this component from its row before the control itself is disposed.
        /// </summary>
        public virtual void Dispose() {
            if (VPEnvironment.Instance.Current == this) VPEnvironment.Instance.Current = null;
            DisposeChildren();
            if (ComponentRow != null) ComponentRow.Items.Remove(this);
            base.Dispose();
        }
        /// <summary>
        /// Does nothing without children. Otherwise it disposes them and, when doshift is true,
        /// shifts the row's later items from this component's right edge.
        /// </summary>
        public void DisposeChildren(bool doshift) {
            if (Children.Count == 0) return;
            DisposeChildren();
            if (doshift) ComponentRow.ShiftX(this, Location.X + Width); 
        }
        /// <summary>
        /// A child's Dispose does not remove the child from this list, so the foreach runs over an
        /// unchanged list; the list is replaced afterwards.
        /// </summary>
        private void DisposeChildren() {
            if (HasChildren()) foreach (VPComponent child in Children) child.Dispose();
            if (children.Count > 0) children = new List<VPComponent>();
        }
        #region Properties
        /// <summary>
        /// The first assignment only stores the value. On later assignments a non-variable logic
        /// replaces the text. A change of VPType stores the old logic's evaluation type in
        /// runtimeType and notifies the render service. A concrete logic under a primitive
        /// constructor pushes its evaluation type to the parent's RuntimeType, which can start
        /// CheckTypeChange there.
        /// </summary>
        public virtual VPLogic Logic {
            get { return logic; }
            set {
                if (logic != null) {
                    if (!value.Type.Equals(VPType.Variable)) ChangeText(value.Text);
                    if (!value.Type.Equals(logic.Type)) {
                        runtimeType = Logic.EvalType;
                        VPEnvironment.Instance.RenderService.Change(this, Type, value.Type);
                    }
                    if (!value.IsAbstract() && !value.Equals(logic.EvalType) && Super.Logic.IsPrimConstructor()) Super.RuntimeType = value.EvalType;
                }
                logic = value;
            } }
        public VPEvalType RuntimeType {
            get { return runtimeType; }
            // The old value is read first and the field is assigned inside the argument list, so
            // CheckTypeChange receives the old and new values after the field already holds the
            // new one.
            set { CheckTypeChange(runtimeType, runtimeType = value); }
        }
        public VPType Type { get { return Logic.Type; } }
        /// <summary>
        /// For abstract logic this reports the runtime type set on the component; otherwise it
        /// reports the logic's own type.
        /// </summary>
        public VPEvalType EvalType { get { return Logic.IsAbstract() ? RuntimeType : Logic.EvalType; } }
        public VPComponentRow ComponentRow { get { return row; } set { row = value; } }
        /// <summary>
        /// HostNode and ParentNode come from the row and require ComponentRow to be set.
        /// </summary>
        public XVPTreeNode HostNode { get { return ComponentRow.HostNode; } }
        public XVPTreeNode ParentNode { get { return ComponentRow.ParentNode; } }
        public VPComponent Super {
            get { return super; }
            set {
                // The parent can be set once. A later assignment throws unless the current value
                // is null or the component itself. Setting it to null or to the component itself
                // adds no child and copies no row.
                if (super != null && super != this) throw new InvalidOperationException(Resources.getStr("Super can only be initialized once."));                
                super = value; 
                if (super != null && super != this) { 
                    super.AddChild(this);
                    ComponentRow = super.ComponentRow;
                }
            }
        }
        public List<VPComponent> Children { get { return children; } }
        /// <summary>
        /// Returns -1 for a root; otherwise the position in the parent's list, found by a linear
        /// search.
        /// </summary>
        public int Index { get { if (IsChild()) return Super.Children.IndexOf(this); return -1; } }
        public int ParameterIndex { get { return parameterIndex; } set { parameterIndex = value; } }
        public int Niveau { get { return ComponentRow.Niveau; } }
        public VPScope Scope { get { return ComponentRow.Scope; } }
        public bool Marked { get { return marked; } set { marked = value; } }
        public EventHandler TextDelegate { get { return textChanger; } set { textChanger = value; } }
        public PaintEventHandler PaintDelegate { get { return paintChanger; } set { paintChanger = value; } }
        #endregion
    }
}
