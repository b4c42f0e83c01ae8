using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics
{
    /// <summary>
    /// Represent variables as external counterparts of corresponding components
    /// defining their properties.
    /// Several variables can have the same name as long as their scopes differ.
    /// They are also assigned a niveau that determined to where in the AST
    /// they belong too.
    /// </summary>
    public class VPVariable
    {
        // Name of variable can be changed... to enable on the fly refactoring.
        private String name;
        /// <summary>
        /// Lookup key in VariableTable, built by CreateKey from name and scope; it must be rebuilt
        /// whenever the name changes, otherwise the table entry can no longer be found.
        /// </summary>
        private String key;
        private int niveau;
        private VPScope scope;
        private VPEvalType staticevaltype;
        /// <summary>
        /// Default for variables made without an explicit state. The full constructor overwrites it
        /// with its state argument, so the defaults are lost there.
        /// </summary>
        private VarState state = VarState.REFACTORABLE | VarState.BLOCKSCOPED;

        /// <summary>
        /// Count of handlers added through AddRefactorHandler. Handlers added through the
        /// OnRefactoring event are not counted.
        /// </summary>
        protected int refactors = 0;                                      // reference count

        /// <summary>
        /// Kept ordered by ascending Location.Y, with equal Y placed before existing entries, by
        /// AddBinding. The first node is treated as the declaring binding by GetPrimeType, InScope
        /// and SimpleTypeCheck.
        /// </summary>
        protected LinkedList<VPComponent> bindings =
                new LinkedList<VPComponent>();                      // sorted by Y-coordinates

        /// <summary>
        /// Backing delegate for OnRefactoring and the Add/RemoveRefactorHandler pair. It is null
        /// when no handler is attached, which RemoveRefactorHandler uses to decide on deletion.
        /// </summary>
        private RefactorHandler/*event*/ refactorHandlers;  // RefactorHandler-Queue

        /// <summary>
        /// Bit flags combined with |, so a variable may be, for example, both REFACTORABLE and
        /// BLOCKSCOPED.
        /// </summary>
        [Flags]
        public enum VarState : int
        {
            FINAL       = 0x1,
            REFACTORABLE= 0x2,
            ANONYMOUS   = 0x4,
            BLOCKSCOPED = 0x8
        }

        /// <summary>
        /// Creates an empty variable without binding it to any component.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="scope"></param>
        /// <param name="niveau"></param>
        public VPVariable(string name, VPScope scope, int niveau, VPEvalType staticevaltype, VarState state)
        {
            Name = name;
            this.scope = scope;
            this.niveau = niveau;
            this.staticevaltype = staticevaltype;
            this.state = state;
            // The key is fixed here from the initial name and scope; only InvokeNameChange
            // rebuilds it later.
            this.key = CreateKey(name,scope);
        }

        /// <summary>
        /// Creates a variable bound to the scope, and niveau of firstBinding's component.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="firstBinding"></param>
        public VPVariable(string name, VPComponent firstBinding)
        {
            if (firstBinding == null)
                throw new ArgumentNullException();

            Name = name;
            // The binding is added before scope and niveau are set. With the list still empty,
            // AddBinding does not read any location.
            AddBinding(firstBinding);
            // A component with no row is not placed in the tree yet, so the environment's current
            // scope is used instead.
            if (firstBinding.ComponentRow == null)
            {
                scope = VPEnvironment.Instance.Scope;
            }
            else
            { 
                scope = firstBinding.Scope;
                                
            }
            // use plain variable niveau...
            niveau = firstBinding.Niveau;
            this.key = CreateKey(name, scope);
        }

        /// <summary>
        /// Creates a variable bound to given niveau, scope, and to first passed
        /// component.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="firstBinding"></param>
        /// <param name="niveau"></param>
        /// <param name="scope"></param>
        public VPVariable(string name, VPComponent firstBinding, int niveau, VPScope scope)
        {
            if (firstBinding == null)
                throw new ArgumentNullException();

            Name = name;
            AddBinding(firstBinding);
            this.scope = scope;
            this.niveau = niveau;
            this.key = CreateKey(name, scope);
        }

        /// <summary>
        /// Creates an anonymous variable.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="firstBinding"></param>
        /// <param name="staticevaltype"></param>
        public VPVariable(string name, VPDynComponent firstBinding, VPEvalType staticevaltype)
            : this(name, firstBinding)
        {
            // Valid only for Variable logic components. The base constructor has already run, so
            // firstBinding is bound to this instance even when this check throws.
            if (! firstBinding.Logic.Type.Equals(VPType.Variable))
                 throw new InvalidOperationException();

            this.name = name; // default naming..?

            this.staticevaltype = staticevaltype;
            // Anonymous makes GetPrimeType return staticevaltype instead of the first binding's
            // EvalType.
            Anonymous = true;
            
            // verbinden...
            firstBinding.Assign(this);
        }

        // Start Eventhandling
        public event RefactorHandler OnRefactoring {
            // Synchronized so that concurrent subscribe and unsubscribe calls don't lose a handler
            // during the += / -= read-modify-write.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { refactorHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { refactorHandlers -= value; }
        }
        // End Eventhandling

        public bool IsGlobal()
        {
            return scope.Equals(VPScope.GLOBAL);
        }

        public int CountBindings()
        {
            return bindings.Count;
        }

        /// <summary>
        /// True when more than one component is bound, or when any counted refactor handler is
        /// registered.
        /// </summary>
        public bool WarnBeforeRefactoring()
        {
            // Watch out when we have more than 1 binding...
            // OR we have active bindings ( > 1 )
            return bindings.Count > 1 || refactors > 0;
        }

        public VPComponent GetFirstBinding()
        {
            if (CountBindings() == 0)
                return null;

            return bindings.First.Value;
        }

        /// <summary>
        /// Returns the evaltype of the first binding, or, if this variable doesn't belong
        /// to the syntax tree, the static evav type.
        /// </summary>
        /// <returns></returns>
        public virtual VPEvalType GetPrimeType()
        {
            if (Anonymous)
                return staticevaltype;

            return bindings.First.Value.EvalType;
        }

        /// <summary>
        /// Checks if a subtree with a root at a given y -coordinate, niveau and scope 
        /// is inside the scope of the variable. It does not perform a real typecheck
        /// yet. 
        /// </summary>
        /// <param name="y_coord"></param>
        /// <param name="niveau"></param>
        /// <param name="scope"></param>
        /// <returns></returns>
        public bool InScope(int y_coord, int comp_niveau, VPScope scope)
        {
            // no scope check against...
            if (Scope.Equals(VPScope.GLOBAL))
                return true;
            else
                // 1.) first lets check the scope...
                if ( ! Scope.Equals(scope) )
                    return false;
            
            // 2.) global scope ok. lets see if the variable is declared globaly
            if ( niveau == 0 )
                return true;

            // 3.) we have a local scoped variable...
            // 3) we are inside a newly created closure -> 
            // no blockscope: prima vista j, d.h. also keine unterscheidung in 
            //                 "vor" oder "nach" der ZuweisungsZEILE
            // blockscope    : also auch "vor" oder "nach" der ZuweisungsZEILE
            // o.k. wir holen uns zunächst die erste und letzte relevante Zuweisung 
            // zu dieser Variable. 
            // Zugewiesen ist eine Variable aber nur höchstens innerhalb der aktuellen
            // Prozedur.
            if (Blockscoped && bindings.Count > 0)
            {
                // unless they are... then compare to the innermost...
                if (comp_niveau < niveau)
                    return false;

                // Walk the following rows while they are nested at least as deep as the variable.
                // The first shallower row ends the block; a null row means the block runs to the
                // end.
                VPComponentRow firstBindingRow = GetFirstBinding().ComponentRow;
                VPComponentRow lastBindingRow = firstBindingRow.Next;
                while (lastBindingRow != null && lastBindingRow.Niveau >= niveau)
                    lastBindingRow = lastBindingRow.Next;

                // ok. prüfen ob comp_y zwischen first.Y <= comp_y <= last.Y
                // oder comp_y vor first.Y < comp_y

                // aktuell: nur wenn nach der zuweisung.
                if (y_coord <= firstBindingRow.Head.Location.Y)  // wenn nach der zuweisung, dann <= : comp_y > first.Y
                    return false;
                else
                    // wenn es ein letztes gibt...
                    if (lastBindingRow != null
                        && y_coord > lastBindingRow.Head.Location.Y)  // wenn vor der zuweisung, dann <= : comp_y < last.Y
                        return false;
                
            }
            
            return true;
        }

        public bool InScope( VPComponent comp )
        {
            return InScope(comp.Location.Y, comp.Niveau, comp.Scope);
        }

        /// <summary>
        /// Comparse answer VPEvalTypes with variables VPEvalTypes.
        /// A placeholder can be replaced by replacement 
        /// components of the same type only.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual bool CompareType(VPEvalType type)
        {
            if (bindings.Count == 0)
                return false;

            // Automatic type transformations ...
            bool autoType = false;
            
            // they work left to right only x = 1, but not 1 = x
            if (type == VPEvalType.NumberExp)
                autoType = GetPrimeType().Equals(VPEvalType.IntegerExp);
            
            return autoType || GetPrimeType().Equals(type);
        }
        
        // check links in the syntax tree! aka, the components above (if found) or
        // below are checked for their type. They replaced by the dyncomponent...
        protected virtual bool CheckLink(VPDynComponent comp)
        {
            if (bindings.Count == 0)
                return false;

            // collect the component above...
            IEnumerator<VPComponent> e = bindings.GetEnumerator();
            VPComponent preb = null, b;
            while (e.MoveNext())
            {
                b = e.Current;
                if (b.Location.Y <= comp.Location.Y)
                    preb = b;
            }

            // ok. now we have found the component above ANY other component with a smaller
            // or eqaul y coordinate, thus competing it is our own job.
            if (preb == null)
                return false;
            else
                return preb.CompareType(comp.EvalType);
        }

        /// <summary>
        /// Returns a definite answer, or throws to tell TypeCheck to fall through to the anonymous
        /// and link checks. The thrown Exception is a control-flow signal here, not an error
        /// report.
        /// </summary>
        protected virtual bool SimpleTypeCheck(VPDynComponent comp, VPScope scope)
        {
            // check the scope for +y_coordinate... simple test as for now...
            if (!this.InScope(comp)) // better check for arbitrary y..
                return false;

            // if the component is adoptable and final is set then it should not replace
            if (comp.IsAdoptable() && Final)
                return false;
            
            // if the component is adoptable and not final, and the component above is a head, 
            // then it should be replaced
            if (comp.IsAdoptable() && !Final && comp.Super.IsHead())
                return true;
        
            // if we havent any bindings we should have replaced the variable earlier.
            if (bindings.Count == 0)
                throw new Exception();

            // if we are looking for the primary instance of the variable where we 
            // are not supposed to look for, return false
            if (comp.ComponentRow.Head.Logic.IsPrimConstructor() && 
                    ( comp.ComponentRow.Head == bindings.First.Value)) 
                return false;

            // global variable are the only ones having a transition from
            // local scope to another. But here we want to relocate a local variable due
            // to the new found globality. So the remaining bindings need to be checked -
            // we just need a different comparef
            if (Scope.Equals(VPScope.GLOBAL) && !comp.Scope.Equals(VPScope.GLOBAL))
            {
                // shouldnt occur anyway...
                if (bindings.Count == 0)
                    return false;

                return CompareType(comp.EvalType);
            }

            // Any case not settled above is left to TypeCheck's fallback through this throw.
            throw new Exception();
        }

        private void InvokeRemove(LinkedListNode<VPComponent> node, VPComponent runtimeComp)
        {
            if (node == null)
                return;

            // update range below...
            if ( refactorHandlers != null )
            {
                // The REMOVE event fires only when the removed node is first or its predecessor
                // has a different EvalType. The range runs from the removed Y to the next
                // binding's Y, or to -1 when none follows, meaning to the end.
                if (node.Previous == null || !node.Previous.Value.EvalType.Equals( runtimeComp.EvalType ) )
                    refactorHandlers(this, runtimeComp, new VPRefactorRange(runtimeComp.Location.Y, node.Next == null ? -1 : node.Next.Value.Location.Y),
                        VPRefactorMode.REMOVE);
            }
        }

        /// <summary>
        /// Order matters: the old key is removed before the name changes, because IdKey still
        /// returns the old key at that point. The new key is then added. Add throws if another
        /// variable already holds that name and scope.
        /// </summary>
        private void InvokeNameChange(VPComponent sender, String name)
        {
            // delete key
            VPFactoryManagement.Instance.VariableTable.Remove(IdKey);

            // update our name
            key = CreateKey(this.name = name, scope);
            
            // add key
            VPFactoryManagement.Instance.VariableTable.Add(key, this);
            
            // update bindings...
            foreach (VPComponent c in bindings)
            {
                // Each binding's left child displays the variable's name, so the new text is
                // pushed there.
                c.GetLeftChild().ChangeText(name);
            }
            
            // propagate refactoring event...
            if (refactorHandlers != null )
                refactorHandlers(this, sender, new VPRefactorRange(0, -1),VPRefactorMode.UPDATE);
        }

        private void InvokeTypeChange(VPComponent sender)
        {
            // we dont invoke refactoring events: we invoke our children to do so!
            // thus, every component which has a binding to us will change its type...
            VPComponent right;
            foreach (VPComponent c in bindings)
            {
                if (c != sender)
                {
                    right = c.GetRightChild();
                    // if we detect a transition, we replace the var with a placeholder of our new type...
                    if (!right.CompareType(sender.EvalType))
                    {
                        // Nested children are discarded first, and the position is reset to the
                        // leftmost child's X, so the placeholder takes the expression's place.
                        if (right.HasChildren())
                        {
                            // remove the stuff thats nested, and set the proper location.
                            right.Location = new Point(right.GetLeftChild().GetMostLeftLocation().X, right.Location.Y);
                            right.DisposeChildren(true);
                        }

                        // replacement
                        try
                        {
                            right.Logic = VPFactoryManagement.Instance.GetPlaceholderLogic(sender.EvalType);
                        }
                        // if we dont find a proper placeholer we need to...?
                        catch
                        {
                            // Fallback to a generic Expression placeholder when no placeholder
                            // exists for the new type.
                            right.Logic = VPFactoryManagement.Instance.GetPlaceholderLogic(VPEvalType.Expression);
                        }
                    }
                }
            }

            if (refactorHandlers != null)
                refactorHandlers(this, sender, new VPRefactorRange(0, -1), VPRefactorMode.TYPE);
        }

        /// <summary>
        /// Invoke refactorings if event handlers exist...
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="sender"></param>
        public void InvokeRefactoring(VPComponent sender, VPRefactorMode mode, String text)
        {
            switch (mode) {
                case VPRefactorMode.TYPE:
                    InvokeTypeChange(sender);
                    break;
                case VPRefactorMode.UPDATE: // name
                    InvokeNameChange(sender, text);
                    break;
                case VPRefactorMode.REMOVE:
                    // Find returns null when sender is not bound, and InvokeRemove then does
                    // nothing.
                    this.InvokeRemove(bindings.Find(sender), sender);
                    break;
            }
        }

        public void AddRefactorHandler(RefactorHandler handler)
        {
            refactorHandlers += handler;
            refactors++;
        }

        public void RemoveRefactorHandler(RefactorHandler handler)
        {
            refactorHandlers -= handler;
            refactors--;
            // An anonymous variable with no handlers and no bindings is dropped from the table as
            // soon as its last handler goes.
            if (refactorHandlers == null && Anonymous && bindings.Count == 0)
                this.Delete();
        }

        /// <summary>
        /// Let the variable remove itself (from the database)
        /// </summary>
        public void Delete()
        {
            VPFactoryManagement.Instance.VariableTable.Remove(IdKey);
        }

        /// <summary>
        /// If a binding dissapeared, refactoring is triggered, and the binding
        /// database is updated. In the case the variable refers to the scope 
        /// global and no more bindings exist, the variable is removed from the 
        /// database
        /// </summary>
        /// <param name="runtimeComp"></param>
        public void RemoveBinding(VPComponent runtimeComp)
        {
            VPScope scope = Scope;

            // we wont remove the right child either... because we want
            // all other pices removed before doing so...
            if (scope == VPScope.GLOBAL)
            {
                if (bindings.Count == 1)
                    InvokeRefactoring(runtimeComp, VPRefactorMode.REMOVE, "");
            }
            else
                InvokeRefactoring(runtimeComp, VPRefactorMode.REMOVE, "");

            // remove it from the list!
            bindings.Remove(runtimeComp);

            // if this was the last binding..
            if (bindings.Count == 0)
                Delete();
        }

        public void AddBinding(VPComponent runtimeComp)
        {
            // erstmal ohne checken..
            if (bindings.Contains(runtimeComp))
                return;

            LinkedListNode<VPComponent> n = new LinkedListNode<VPComponent>(runtimeComp);

            // simple case... not checking for y-coordinates..
            if (bindings.Count == 0)
            {
                bindings.AddFirst(n);
                return;
            }

            LinkedListNode<VPComponent> q = bindings.First;

            // find smallest y coordinate for which the comp has no small y coord.
            while (q != null)
            {
                // Insert before the first binding whose Y is not smaller, so a new component with
                // equal Y goes ahead of existing ones.
                if (q.Value.Location.Y < runtimeComp.Location.Y)
                    q = q.Next;
                else
                    break;
            }

            if (q == null)
                bindings.AddLast(n);
            else
                bindings.AddBefore(q, n);
        }

        /// <summary>
        /// Checks if this variable can match the component
        /// </summary>
        /// <param name="comp"></param>
        /// <returns>True, if match otherwise false</returns>
        public virtual bool TypeCheck(VPDynComponent comp, VPScope scope)
        {
            // first: try to replace any currently set binding comparisions...
            try
            {
                return this.SimpleTypeCheck(comp, scope);
            }
            catch
            {
                // Exceptions from SimpleTypeCheck are swallowed on purpose; they mean "undecided"
                // and the checks below run instead.
                ;
            }

            // if we have anonymous binding, then spezitial check.
            if (Anonymous && !comp.Super.Type.Equals(VPType.SpecialForm) )
                    return comp.CompareType(staticevaltype);
            
            // any error eaten above? always use link checks for the rest..
            return CheckLink(comp);
        }

        /// <summary>
        /// Identity is name, scope and niveau. Bindings, type and state are not compared.
        /// </summary>
        public bool Equals(VPVariable var)
        {
            return Name.Equals(var.Name)
                && Scope == var.Scope
                && Niveau == var.Niveau;
        }

        public static string CreateKey(string name, VPScope scope)
        {
            // For example, name "x" with scope GLOBAL gives "x[@GLOBAL]", which is the
            // VariableTable key.
            return name + "[@" + scope.ToString() + "]";
        }

        #region Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string IdKey
        {
            get { return key; }
        }

        public VPScope Scope
        {
            get { return scope; }
        }

        public VPEvalType StaticType
        {
            get { return staticevaltype; }
        }

        public int Niveau
        {
            get { return niveau; }
        }

        public VPVariable.VarState State
        {
            get { return state; }
            set { state = value; }
        }

        public bool Final
        {
            get
            {
                return (state & VarState.FINAL) == VarState.FINAL;
            }
            set
            {
                // Sets or clears only the FINAL bit, leaving the other flags intact. The same
                // pattern is used by the properties below.
                state = (value) ? state | VarState.FINAL : state & ~VarState.FINAL;
            }
        }

        public bool Refactorable
        {
            get
            {
                return (state & VarState.REFACTORABLE) == VarState.REFACTORABLE;
            }
            set
            {
                state = (value) ? state | VarState.REFACTORABLE : state & ~VarState.REFACTORABLE;
            }
        }

        public bool Blockscoped
        {
            get
            {
                return (state & VarState.BLOCKSCOPED) == VarState.BLOCKSCOPED; 
            }
            set 
            {
                state = (value) ? state | VarState.BLOCKSCOPED : state & ~VarState.BLOCKSCOPED; 
            }
        }
        public bool Anonymous
        {
            get
            {
                return (state & VarState.ANONYMOUS) == VarState.ANONYMOUS;
            }

            set
            {
                state = (value) ? state | VarState.ANONYMOUS : state & ~VarState.ANONYMOUS;
            }
        }
        #endregion
    }
}
