/*
 * Extends VPVariable with a fixed array of element types plus a type of its own. The array is
 * either homogenous, where slot 0 stands for every element, or holds one type per index. Type
 * comparisons use the first element type. Link checks look at the nearest binding at or above the
 * component. Copy builds a variable without bindings that gets its own copy of the type array.
 */
using System;
using System.Collections.Generic;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics
{
    public class VPCompositeVar : VPVariable
    {
        private VPEvalType[] types;
        private VPEvalType type;
        private bool homogenous;

        public VPCompositeVar(String name, VPScope scope, int niveau, VPEvalType selfType,
                VPEvalType[] values, bool homogenous, VarState state)
            : base(name, scope, niveau, selfType, state)
        {
            // Both constructors require a non-empty type array, because GetCompositeType and
            // CompareType read slot 0.
            if (values == null)
                throw new ArgumentNullException();
            if (values.Length == 0)
                throw new ArgumentException(Resources.getStr("Length of value array can' t be 0"));

            type = selfType;  
            this.types = values;
            this.homogenous = homogenous;
        }

        public VPCompositeVar(String name, VPComponent firstBinding, VPEvalType selfType,
                VPEvalType[] values, bool homogenous)
            : base(name, firstBinding)
        {
            if (values == null)
                throw new ArgumentNullException();
            if (values.Length == 0)
                throw new ArgumentException(Resources.getStr("Length of value array can' t be 0"));

            type = selfType;
            this.types = values;
            this.homogenous = homogenous;
        }
        
        /// <summary>
        /// Fills every slot with the same type and marks the variable homogenous; a length of 0
        /// makes the chained constructor throw ArgumentException before the loop runs.
        /// </summary>
        public VPCompositeVar(String name, VPComponent firstBinding, VPEvalType selfType, VPEvalType type, int length)
            : this(name, firstBinding, selfType, new VPEvalType[length], true) { 
            for (int i = 0; i < length; i++)
                types[i] = type;
        }

        public VPEvalType GetCompositeType(int index)
        {
            // In the homogenous case the index is not range checked, and any index returns slot 0.
            if (homogenous)
                return EvalTypes[0];
            if (index < 0 || index >= EvalTypes.Length)
                throw new ArgumentOutOfRangeException();
            return EvalTypes[index];
            
        }

        public override VPEvalType GetPrimeType()
        {
            return EvalType;
        }

        public override bool CompareType(VPEvalType type)
        {
            if (bindings.Count == 0)
                return false;
            bool autoType = false;
            // Accepts an integer element where a number is requested, but not the reverse: an
            // IntegerExp element with a NumberExp request gives true, and a NumberExp element with
            // an IntegerExp request gives false.
            if (type == VPEvalType.NumberExp)
                autoType = GetCompositeType(0).Equals(VPEvalType.IntegerExp);
            return autoType || GetCompositeType(0).Equals(type);
        }

        // check links in the syntax tree! aka, the components above (if found) or
        // below are checked for their type. They replaced by the dyncomponent...
        protected override bool CheckLink(VPDynComponent comp)
        {
            if (bindings.Count == 0)
                return false;

            // collect the component above...
            IEnumerator<VPComponent> e = bindings.GetEnumerator();
            // AddBinding keeps bindings sorted by Y, so preb ends up as the lowest binding still
            // at or above comp; bindings at Y 10, 40 and 90 with comp at Y 50 select the one at
            // 40.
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

            // A homogenous variable accepts a component that matches its element type without
            // consulting the binding.
            if (Homogenous && comp.EvalType.Equals(GetCompositeType(0)))
                return true;

            return preb.CompareType(comp.EvalType);
        }

        public override bool TypeCheck(VPDynComponent comp, VPScope scope)
        {
            try
            {
                // SimpleTypeCheck throws for the cases it does not decide; those exceptions are
                // swallowed and the link check decides instead, with no separate path for
                // anonymous variables as in the base class.
                return SimpleTypeCheck(comp, scope);
            }
            catch
            {
            }
            // any error eaten above? always use link checks for the rest..
            return CheckLink(comp);
        }


        public bool Equals(VPCompositeVar var)
        {
            // Test the inherited stuff
            bool b = base.Equals(var) && type.Equals(var.EvalType) && Length == var.Length
                && Homogenous == var.Homogenous;
            // Now test the children...
            if (!b) 
                return false;
            // Compares the element types in order; the lengths are already known to be equal here,
            // so var[i] stays in range.
            for (int i=0;i<Length; i++)
                if (!this[i].Equals(var[i]))
                    return false;

            return true;
        }
        
        public VPCompositeVar Copy(int niveau, VPScope scope)
        {
            // The type array is copied so the new variable does not share element types with this
            // one; the copy is built with the constructor that takes no binding.
            VPEvalType[] vals = new VPEvalType[EvalTypes.Length];
            EvalTypes.CopyTo(vals,0);
            return new VPCompositeVar(Name, scope, niveau, EvalType,vals,homogenous,State);
        }

        public VPEvalType this[int index]
        {
            get
            {
                if (index < 0 || index > types.Length-1)
                    throw new IndexOutOfRangeException();
                return types[index];
            }
        }

        public VPEvalType EvalType
        {
            get { return type; }
        }

        public VPEvalType[] EvalTypes
        {
            get { return types; }
        }

        public bool Homogenous
        {
            get { return homogenous; }
        }

        public int Length
        {
            get
            {
                return types.Length;
            }
        }
    }
}
