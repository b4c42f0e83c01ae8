/*
 * A component that can be bound to a variable. Assign, Unassign and the refactor handler keep the
 * component, its parent and the variable's bindings in step. As the left child of a primitive
 * constructor the component is adoptable: binding a variable gives the parent's right child a
 * placeholder of the variable's type, and a composite variable gets an indexer child that becomes
 * an array selector. Variables pass renames, removals and type changes back through
 * RefactorVariable, which a bound component registers as its handler.
 */
using System;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPGraphics
{
    public class VPDynComponent : VPComponent {
        /// <summary>
        /// The bound variable, or null; IsAssigned and most checks below depend on it.
        /// </summary>
        private VPVariable assignedVar;
        /// <summary>
        /// Keeps the registered delegate so that the same instance can be removed later; it is null
        /// when no handler is registered.
        /// </summary>
        private RefactorHandler refactorHandler;
        public VPDynComponent(VPComponent super, string logicKey, int rntTypeID, int paramIndex, string text)
            : base(super, logicKey, rntTypeID, paramIndex, text) { }
        public VPDynComponent(VPComponent super, VPLogic logic, int parameterIndex) : base(super, logic, parameterIndex) { }
        public bool WarnBeforeRefactoring() { return IsAssigned() && AssignedVar.WarnBeforeRefactoring(); }
        public override bool IsConvertable() { return base.IsConvertable() && !IsAssigned(); }
        public bool IsReplaceable() { return Type.Equals(VPType.Replaceable) || Type.Equals(VPType.Variable); }
        /// <summary>
        /// True for a child of a primitive constructor that is its parent's first child.
        /// </summary>
        public bool IsAdoptable() { return Super.Logic.IsPrimConstructor() && !IsRightSideValue(); }
        public bool IsAssigned() { return AssignedVar != null; }
        public bool IsAssigned(VPVariable var) { return IsAssigned() && var.Equals(AssignedVar); }
        public bool IsIndexable() { return IsAssigned() && AssignedVar is VPCompositeVar; }
        public bool IsIndexed() { return IsIndexable() && HasChildren(); }
        /// <summary>
        /// True when the variable's first recorded binding is this component's parent.
        /// </summary>
        public bool IsFirstBinding() { return IsAssigned() && AssignedVar.GetFirstBinding() == Super; }
        /// <summary>
        /// True only when the parent is not a dynamic component, this component no longer matches
        /// the type the parent declares for it, and the parent is not a primitive constructor with
        /// an indexed left child.
        /// </summary>
        public bool IsReleaseable() { 
            return !(Super is VPDynComponent) && !CompareType(GetNativeLogic(true).EvalType) && (!Super.Logic.IsPrimConstructor() || !Super.GetLeftChild().IsIndexed());
        }
        /// <summary>
        /// Sets the text and drops any binding. When adoptable, the factory then checks the text as
        /// a primitive variable; otherwise a variable-type component gets an anonymous variable
        /// made from the text.
        /// </summary>
        public void InitText(string text) {
            ChangeText(text); if (IsAssigned()) Unassign();
            if (IsAdoptable()) VPFactoryManagement.Instance.CheckPrimitiveVariable(text, this);
            if (!IsAdoptable() && Logic.Type.Equals(VPType.Variable)) VPFactory.Instance.CreateAnonymousVariable(text, this);
        }
        /// <summary>
        /// When adoptable, the variable found under the old name in this row's scope updates its
        /// components to the new name; it passes this component as the invoker, which
        /// RefactorVariable then skips.
        /// </summary>
        public void ChangeText(string oldtext, string newtext) {
            ChangeText(newtext);
            if (IsAdoptable()) {
                VPVariable var = VPFactoryManagement.Instance.GetVariable(oldtext, ComponentRow.Scope);
                if (var != null) var.InvokeRefactoring(this, VPRefactorMode.UPDATE, newtext);
            }
        }
        /// <summary>
        /// The target type is the variable's prime type, or position 0 of a composite variable's
        /// type. If either lookup throws, nothing changes.
        /// </summary>
        private void AdoptLogic(VPVariable variable) {
            VPEvalType dyntype;
            try {
                dyntype = variable.GetPrimeType();
                if (variable is VPCompositeVar) dyntype = ((VPCompositeVar)variable).GetCompositeType(0);
            } catch { return; }
            AdoptLogic(dyntype);
            
        }
        /// <summary>
        /// If the placeholder lookup throws, the Expression placeholder is used and the parent's
        /// runtime type becomes Expression. The parent's right child is replaced only when it is
        /// replaceable and its evaluation type differs from the target.
        /// </summary>
        private void AdoptLogic(VPEvalType type) {
            VPLogic dynlogic;
            try { dynlogic = VPFactoryManagement.Instance.GetPlaceholderLogic(type); }
            catch {
                dynlogic = VPFactoryManagement.Instance.GetPlaceholderLogic(VPEvalType.Expression);
                type = VPEvalType.Expression;
                Super.RuntimeType = VPEvalType.Expression;
            }
            if (dynlogic != null && Super.GetRightChild().IsReplaceable()) {
                if (Super.GetRightChild().EvalType.Equals(type)) return;
                VPEnvironment.Instance.Replace(Super.GetRightChild(), dynlogic);
            }
        }
        /// <summary>
        /// Needs a bound composite variable and a row. Between ClearBuffer and IntegrateBuffer a
        /// number placeholder child is added to the row. When adoptable, the parent's binding is
        /// removed and the right side takes the element type at position 0, or Expression for an
        /// array that is not homogeneous. The handler is registered once, and finally the
        /// placeholder becomes the array selector.
        /// </summary>
        public void AddIndexer() {
            if (!IsAssigned() || !IsIndexable()) return; 
            if (ComponentRow == null) return;
            ComponentRow.ClearBuffer(this);
            VPDynComponent indexer; ComponentRow.Add(indexer = new VPDynComponent(this, VPFactoryManagement.Instance.GetPlaceholderLogic(VPPlaceholders.NUMBER), -1));
            VPCompositeVar array = (VPCompositeVar)AssignedVar;
            if (IsAdoptable()) { 
                array.RemoveBinding(Super);                
                if (array.Homogenous) AdoptLogic(array.GetCompositeType(0)); else AdoptLogic(VPEvalType.Expression); 
            }
            if (RefactorDelegate == null) array.AddRefactorHandler(RefactorDelegate = new RefactorHandler(RefactorVariable));            
            ComponentRow.IntegrateBuffer();
            VPEnvironment.Instance.Replace(indexer, VPFactory.ArrayPackage.Selector);
        }
        /// <summary>
        /// Reverses AddIndexer: disposes the children with a row shift and unregisters the handler.
        /// When adoptable, the right side takes the array's own evaluation type, and the parent's
        /// binding is restored when addbinding is true.
        /// </summary>
        public void RemoveIndexer(bool addbinding) {
            if (!IsAssigned() || !IsIndexed()) return;
            DisposeChildren(true);
            AssignedVar.RemoveRefactorHandler(RefactorDelegate); RefactorDelegate = null;
            if (IsAdoptable()) {
                AdoptLogic(((VPCompositeVar)AssignedVar).EvalType);
                if (addbinding) AssignedVar.AddBinding(Super);
            }
        }
        /// <summary>
        /// True only when a global variable is used from a row whose scope is not global; false
        /// when there is no row.
        /// </summary>
        private bool UsingGlobal(VPVariable var) { 
            if (!var.IsGlobal()) return false; 
            if (ComponentRow == null) return false;
            return !Scope.Equals(VPScope.GLOBAL); 
        }
        /// <summary>
        /// Clears any earlier binding, shows the variable's name and stores the variable; a
        /// component that is already indexed then only registers its handler.
        /// </summary>
        public void Assign(VPVariable variable) {
            Unassign();
            ChangeText(variable.Name);
            assignedVar = variable;
            if (IsIndexed() && RefactorDelegate == null) {
                variable.AddRefactorHandler(RefactorDelegate = new RefactorHandler(RefactorVariable));
                return;
            }
            // If the parent's right child already has composite logic, only the parent is bound.
            // Otherwise the right side adopts the variable's type, and a composite variable gets
            // an indexer while any other variable binds the parent. This path registers a handler
            // only through AddIndexer.
            if (IsAdoptable() && !UsingGlobal(variable)) {
                if (!Super.GetRightChild().Logic.IsCompositeType()) {
                    AdoptLogic(variable);
                    if (variable is VPCompositeVar) AddIndexer();
                    else variable.AddBinding(Super);
                } else variable.AddBinding(Super);
            } else {
                // In every other case a global used from a local scope still adopts its type when
                // adoptable. A composite variable gets an indexer unless the logic is already
                // array-composite, and the handler is registered once.
                if (UsingGlobal(variable) && IsAdoptable() && !Super.GetRightChild().Logic.IsCompositeType()) AdoptLogic(variable);                
                if (variable is VPCompositeVar && !Logic.IsCompositeType(VPFactory.ArrayPackage)) AddIndexer();
                if (RefactorDelegate == null) variable.AddRefactorHandler(RefactorDelegate = new RefactorHandler(RefactorVariable));
            }
        }
        /// <summary>
        /// An indexed component drops its indexer. Otherwise the parent's binding is removed for an
        /// adoptable component that is not using a global from a local scope, or this component's
        /// own binding is removed when it is the variable's first binding.
        /// </summary>
        public void Unassign() {
            if (AssignedVar == null) return;
            if (IsIndexed()) RemoveIndexer(false);
            else if (Super.Logic.IsPrimConstructor() && !IsRightSideValue() && !UsingGlobal(AssignedVar)) AssignedVar.RemoveBinding(Super);
            else if (AssignedVar.GetFirstBinding() == this) AssignedVar.RemoveBinding(this);
            AssignedVar.RemoveRefactorHandler(RefactorDelegate); RefactorDelegate = null;
            assignedVar = null;
        }
        /// <summary>
        /// In range when y is at least StartY and below EndY; an EndY of -1 leaves the range open
        /// downwards.
        /// </summary>
        private bool InRange(VPRefactorRange range) { 
            if (Location.Y < range.StartY) return false;
            return Location.Y < range.EndY || range.EndY == -1; 
        }
        /// <summary>
        /// Ignores calls this component started itself and acts only in range or for a global
        /// variable. REMOVE disposes the children and resets the text or logic before unbinding.
        /// UPDATE shows the new name. TYPE unbinds and falls back to the native placeholder when
        /// the variable no longer matches and this is not a variable component.
        /// </summary>
        public void RefactorVariable(VPVariable var, VPComponent invokedBy, VPRefactorRange range, VPRefactorMode mode) {
            if (invokedBy == this) return;
            if (InRange(range) || var.IsGlobal()) switch (mode) {
                case VPRefactorMode.REMOVE: DisposeChildren(true);
                    // On a bound component, setting Logic to a different value already unbinds
                    // through the overriding setter, so the following Unassign then returns at
                    // once.
                    if(Type.Equals(VPType.Variable)) ChangeText(VPFactory.VARSTR); else Logic = GetNativeLogic(false); Unassign(); break;
                case VPRefactorMode.UPDATE: ChangeText(var.Name); break;
                case VPRefactorMode.TYPE:
                    if (!var.CompareType(EvalType) && !Logic.Type.Equals(VPType.Variable)) {
                        Unassign();
                        Logic = GetNativeLogic(false);
                    }
                    break;
            }
        }
        /// <summary>
        /// Unbinding first removes the variable's binding and handler before the subtree and
        /// control are disposed.
        /// </summary>
        public override void Dispose() {
            Unassign();
            base.Dispose();
        }
        #region Properties
        /// <summary>
        /// A different logic unbinds the variable first; the first assignment and re-setting the
        /// same logic keep the binding.
        /// </summary>
        public override VPLogic Logic {
            get { return base.Logic; }
            set {
                if (Logic != null && !value.Equals(base.Logic) && IsAssigned()) Unassign();
                base.Logic = value;
            }
        }
        public VPVariable AssignedVar { get { return assignedVar; } }
        public RefactorHandler RefactorDelegate { get { return refactorHandler; } set { refactorHandler = value; } }
        #endregion
    }
}
