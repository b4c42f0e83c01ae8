/*
 * Holds one node of a visual component tree in XML-serializable form. Convert walks a live
 * VPComponent tree and, for each node, records its logic name, runtime type id, parameter index,
 * whether it is dynamic, whether it is bound to a variable, a value and its children. Create
 * rebuilds the tree under a parent, creating the children first and then binding dynamic
 * components to variables by scope. While the clipboard is pasting, scope checks use the paste
 * location and problems become clipboard warnings; otherwise those warnings are dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPControls;

namespace PocketCoder.VP.VPXML
{
    public class VPXMLComponent
    {
        [XmlElement("Logic_Key")]
        public String LogicKey;

        [XmlElement("Runtime_Type")]
        public int RntTypeID;

        [XmlElement("Param_Index")]
        public int Index;

        [XmlElement("Dynamic")]
        public bool Dynamic;

        [XmlElement("Assigned")]
        public bool Assigned;

        /// <summary>
        /// For a dynamic component bound to a variable this holds the variable's IdKey, otherwise
        /// the component text.
        /// </summary>
        [XmlElement("Value")]
        public String Value;

        /// <summary>
        /// Null when the component had no children; Create then skips the child loop.
        /// </summary>
        [XmlArray("ChildrenArray")]
        [XmlArrayItem("Child")]
        public VPXMLComponent[] Children;

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer to rebuild objects when reading XML.
        /// </summary>
        public VPXMLComponent()
        {
        }

        public VPXMLComponent(string key, int type, int index, bool dynamic, bool assigned, string value, VPXMLComponent[] children)
        {
            LogicKey = key;
            RntTypeID = type;
            Index = index;
            Dynamic = dynamic;
            Assigned = assigned;
            Value = value;
            Children = children;
        }

        private string UnScopify(string key)
        {
            // Cuts everything from the first "[" on, so "x[2]" becomes "x"; a key without a
            // bracket is returned unchanged.
            int pos = key.IndexOf("[");
            if (pos != -1)
            {
                return key.Remove(pos,key.Length-pos);
            }
            else
            {
                return key;
            }
        }

        private bool InScope(VPVariable var, int niveau, VPScope scope)
        {
            if (var == null)
            {
                // A missing variable counts as in scope, so the callers' own null checks decide
                // what happens.
                return true;
            }
            // While pasting, the variable judges its scope against the vertical position of the
            // pasted component.
            if (VPEnvironment.Instance.Clipboard.Pasting)
            {
                return var.InScope(VPEnvironment.Instance.Clipboard.PasteComponent.Location.Y, niveau, scope);
            }
            return scope.Equals(var.Scope) || var.Scope.Equals(VPScope.GLOBAL);
        }

        private void ReportWarning(string str)
        {
            VPClipboard clipboard = VPEnvironment.Instance.Clipboard;
            // Outside a paste the warning is dropped.
            if (clipboard.Pasting)
            {
                clipboard.ReportWarning(str);
            }
        }

        private void Reset(VPComponent comp, VPScope scope)
        {

            string name = UnScopify(comp.Text);
            string errmsg = "Variable \"" + name + "\" does not exist or attempt to override existing variable within scope: " + scope;

            ReportWarning(errmsg);
            if (comp.HasChildren())
            {
                // Children (an index expression) are removed before the text falls back to the
                // variable placeholder VPFactory.VARSTR.
                comp.DisposeChildren(false);
                ReportWarning("Index removed from variable \"" + UnScopify(comp.Text) + "\"");
            }
            comp.Text = VPFactory.VARSTR;
        }

        private VPCompositeVar CreateCompVariable(VPDynComponent comp, int niveau, VPScope scope)
        {
            string name = UnScopify(comp.Text);
            VPCompositeVar compvar = null;

            VPClipboard clip = VPEnvironment.Instance.Clipboard;
            foreach (VPVariable variable in clip.CurrentFrame.CopiedVariables)
            {
                // The loop does not stop at a match, so the last copied composite with this name
                // wins; with no match the result stays null.
                if (variable is VPCompositeVar && variable.Name.Equals(name))
                {
                    compvar = ((VPCompositeVar)variable).Copy(niveau, scope);
                }
            }
            return compvar;
        }

        private bool CreateVariable(VPVariable var, VPDynComponent comp, int niveau, VPScope scope)
        {
            // The var argument is replaced in both branches. Composite types are copied from the
            // clipboard frame, and other types get a new variable typed by the parent component.
            if (comp.Super.IsCompositeType())
            {
                var = CreateCompVariable(comp, niveau, scope);
            }
            else
            {
                var = new VPVariable(UnScopify(comp.Text), comp.Super, niveau, scope);
            }
            // Only the composite branch can produce null here, which makes the creation fail with
            // a warning.
            if (var != null)
            {
                VPFactoryManagement.Instance.AddVariable(var);
                comp.Assign(var);
                return true;
            }
            else
            {
                ReportWarning("Creating composite variable \"" + UnScopify(comp.Text) + "\" failed");
                return false;
            }
        }


        private void Assign(VPDynComponent comp, VPScope scope)
        {
            // Looks the variable up by the stored Value, the IdKey, rather than by the component
            // text. A missing variable or a type mismatch turns the component back into the
            // placeholder for its eval type.
            VPVariable var = VPFactoryManagement.Instance.GetVariable(UnScopify(Value), scope);
            if (var != null && var.CompareType(comp.EvalType))
            {
                comp.Assign(var);
            }
            else
            {
                ReportWarning("Variable \"" + UnScopify(comp.Text) + "\" does not exists within scope "+ scope);
                comp.ChangeText(VPFactoryManagement.Instance.GetPlaceholderLogic(comp.EvalType).Text);
            }
        }

        private void Assign(VPDynComponent comp, int niveau, VPScope scope)
        {
            VPVariable var = VPFactoryManagement.Instance.GetVariable(UnScopify(comp.Text), scope);
            bool inscope = InScope(var, niveau, scope);
            bool success = false;
            if (var != null && inscope != false)
            {
                // A composite variable with an index is bound only if its first element type fits
                // the parent. It counts as handled even without binding, so no reset follows.
                if (var is VPCompositeVar && comp.HasChildren())
                {
                    VPLogics.VPEvalType type = ((VPCompositeVar)var).GetCompositeType(0);
                    if (comp.Super.CompareType(type))
                    {
                        comp.Assign(var);
                    }
                    success = true;
                }
                // This can run after the composite branch above and bind the same variable a
                // second time.
                if (var.CountBindings() == 0 || comp.Super.CompareType(var.GetPrimeType()))
                {
                    comp.Assign(var);
                    success = true;
                }
            }
            else if (var == null && !comp.HasChildren())
            {
                success = CreateVariable(var, comp, niveau, scope);
            }
            if (!success)
            {
                Reset(comp,scope);
            }
        }

        private void TryToAssign(VPComponent comp, int niveau, VPScope scope)
        {
            string left = comp.GetLeftChild().Text;
            string right = comp.GetRightChild().Text;
            // The left child is bound only once it holds a real name instead of the VARSTR
            // placeholder.
            if (!left.Equals(VPFactory.VARSTR))
            {
                Assign(comp.GetLeftChild(), niveau, scope);
            }
            string def = VPFactoryManagement.Instance.GetPlaceholderLogic(comp.GetRightChild().EvalType).Text;
            // The right child's text is written back only when it differs from the placeholder
            // text for its eval type.
            if (!right.Equals(def))
            {
                comp.GetRightChild().Text = right;
            }
        }
        public VPComponent Create(VPComponent super, int niveau, VPScope scope)
        {
            VPComponent comp;
            if (Dynamic)
            {
                comp = new VPDynComponent(super, LogicKey, RntTypeID, Index, Value);
            } 
            else
            {
                comp = new VPComponent(super, LogicKey, RntTypeID, Index, Value);
            }

            if (Children != null)
            {
                // Children are built before any binding, so HasChildren in the Assign steps sees
                // the restored index children; every child gets the same niveau and scope.
                foreach (VPXMLComponent child in Children)
                {
                    child.Create(comp, niveau, scope);
                }
            }

            // The cast holds because Dynamic caused a VPDynComponent to be built above.
            if (Assigned && Dynamic && !((VPDynComponent)comp).IsAdoptable())
            {
                Assign((VPDynComponent)comp, scope);
            }
            if (comp.Logic.IsPrimConstructor())
            {
                TryToAssign(comp, niveau,scope);
            }
            return comp;
        }

        /// <summary>
        /// Walks the tree recursively and keeps child order, so Create rebuilds the children in the
        /// same sequence.
        /// </summary>
        public static VPXMLComponent Convert(VPComponent comp)
        {
            bool dynamic = comp is VPDynComponent;
            VPXMLComponent[] children = null;
            if (comp.HasChildren())
            {
                children = new VPXMLComponent[comp.Children.Count];
                for (int count = 0; count < comp.Children.Count; count++)
                {
                    children[count] = Convert(comp.Children[count]);
                }
            }
            string value;
            if (dynamic)
            {
                if (((VPDynComponent)comp).IsAssigned())
                {
                    value = ((VPDynComponent)comp).AssignedVar.IdKey;
                }
                else
                {
                    value = comp.Text;
                }
            }
            else
            {
                value = comp.Text;
            }

            return new VPXMLComponent(comp.Logic.Name, (int)comp.RuntimeType, comp.ParameterIndex, dynamic,
                dynamic && ((VPDynComponent)comp).IsAssigned(),
                value,
                children);
        }
    }
}
