/*
 * Singleton that builds the visual programming language's vocabulary and edits component trees.
 * `CreateLogics` registers placeholders, the Array and Primitive type packages, special forms, and
 * functions loaded from XML library files with the shared VPFactoryManagement, then sorts them.
 * Placeholders must exist before packages and forms, because those look placeholder logics up by
 * enum. The public methods then use the registered logics to create variables and to rewrite a
 * component in place as a function call, a special form, an assignment or a new logic.
 */
using System;
using System.Collections.Generic;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPTranslation;
using PocketCoder.VP.VPExceptions;
using PocketCoder.VP.VPXML;
using System.IO;

namespace PocketCoder.VP
{
    /// <summary>
    /// Factory responsible for variables, logics and component creation and management
    /// </summary>
    public sealed class VPFactory
    {
        #region singleton
        /// <summary>
        /// Created once by the static initializer; the private constructor prevents any other
        /// instance.
        /// </summary>
        private static readonly VPFactory instance = new VPFactory();
        public static VPFactory Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Every registration and lookup goes through this shared manager singleton, not state held
        /// in the factory.
        /// </summary>
        public VPFactoryManagement Manager
        {
            get { return VPFactoryManagement.Instance; }
        }
        #endregion

        #region public variables

        /// <summary>
        /// Both package fields stay null until `CreateLogics` has run the package creators.
        /// </summary>
        public static VPCompTypePackage ArrayPackage = null;
        public static VPTypePackage PrimPackage = null;
        /// <summary>
        /// Display text of the VARIABLE placeholder; it is read when placeholders are created, so
        /// changing it afterwards does not alter that logic.
        /// </summary>
        public static string VARSTR = "<<Var>>";

        #endregion


        private VPFactory()
        {
        }

        /// <summary>
        /// Registers the ARRAY placeholder here rather than in `CreatePlaceholders`, so it exists
        /// before the array logics below fetch it. The WRAPPER, ABSTRACT, INTEGER and EXPRESSION
        /// placeholders it also fetches must already be registered.
        /// </summary>
        private void CreateArrayPackage()
        {

            // array definition
            CreatePlaceholderLogic(VPPlaceholders.ARRAY, "<<Array>>", VPType.Replaceable, VPEvalType.ArrayExp);

            VPLogic array_type = this.Manager.GetPlaceholderLogic(VPPlaceholders.ARRAY);
            // The compound form pairs its code pieces "[", "" and "]" with an ARRAY placeholder
            // and a WRAPPER, which is how an array literal is laid out.
            VPLogic array_compound = new VPSpecialForm("Array", "[",
                                            new VPTypePair(VPType.SpecialForm, VPEvalType.ArrayExp),
                                            null,
                                            new string[] {"[", "", "]" },
                                            new VPLogic[] {this.Manager.GetPlaceholderLogic(VPPlaceholders.ARRAY),
                                                           this.Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER)});

            // An infix "," function over two ABSTRACT operands; its constraint check accepts every
            // component.
            VPLogic array_comma = new VPFunction(",", ",",
                                    new VPTypePair(VPType.Function, VPEvalType.Void_SF_Exp),
                                    new VPConstraintCheck((VPComponent comp) => { return true; }),
                                                ",", true,
                                    new VPLogic[] { this.Manager.GetPlaceholderLogic(VPPlaceholders.ABSTRACT),
                                                    this.Manager.GetPlaceholderLogic(VPPlaceholders.ABSTRACT) });

            // array emptyfunction
            VPLogic array_empty = new VPSpecialForm("[]", "[",
                                            new VPTypePair(VPType.SpecialForm, VPEvalType.Void_SF_Exp),
                                            null,
                                            new string[] { "[", "", "]" },
                                            new VPLogic[] { this.Manager.GetPlaceholderLogic(VPPlaceholders.INTEGER),
                                                        this.Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER)});

            // A prefix function whose code is "list" and which takes one EXPRESSION argument,
            // returning an array expression.
            VPLogic array_function = new VPFunction("toArray", "toArray",
                                        new VPTypePair(VPType.Function, VPEvalType.ArrayExp), new VPConstraintCheck((VPComponent comp) => { return true; }),
                                        "list", false, new VPLogic[] { this.Manager.GetPlaceholderLogic(VPPlaceholders.EXPRESSION) });

            // Also publishes the package through the static ArrayPackage field. The translation
            // appends "[]" to the translator's conversion of composite type 0, so a translator
            // that returns X for that type yields "X[]".
            this.Manager.AddPackage(ArrayPackage = new VPCompTypePackage("Array", array_type, array_compound, array_empty, array_comma, array_function,
                        new VPPackageTranslation(delegate(IVPTranslator translator, VPCompositeVar var)
                        { return translator.ConvertType(var.GetCompositeType(0)) + "[]"; }), null));
            
        }


        private void CreatePrimPackage()
        {

            // An infix "=" with a VARIABLE target and an ABSTRACT value. Its constraint allows it
            // only where `comp.IsHead()` is true.
            VPLogic prim_assignment = new VPFunction("Primitive", "=",
                                                new VPTypePair(VPType.Function, VPEvalType.AbstractExp),
                                                        new VPConstraintCheck((VPComponent comp) => { return comp.IsHead(); }),
                                                        "=", true,
                                                        new VPLogic[] {this.Manager.GetPlaceholderLogic(VPPlaceholders.VARIABLE), 
                                                                       this.Manager.GetPlaceholderLogic(VPPlaceholders.ABSTRACT)});

            VPTypePackage prim = new VPTypePackage("Primitive", prim_assignment);
            this.Manager.AddPackage(PrimPackage = prim);
        }

        /// <summary>
        /// Array first, then Primitive; both rely on placeholders registered earlier by
        /// `CreateLogics`.
        /// </summary>
        private void CreatePackages()
        {
            CreateArrayPackage();
            CreatePrimPackage();

        }

        /// <summary>
        /// Each placeholder is registered under its enum name, for example VPPlaceholders.BLOCK
        /// under "BLOCK". Repeating an entry here throws VPFactoryException.
        /// </summary>
        private void CreatePlaceholders()
        {

            //placeholder
            CreatePlaceholderLogic(VPPlaceholders.BLOCK, "<<Block>>", VPType.Block, VPEvalType.VoidExp);
            CreatePlaceholderLogic(VPPlaceholders.EXPRESSION, "<<Exp>>", VPType.Replaceable, VPEvalType.Expression);
            // ABSTRACT and WRAPPER have empty display text, unlike the other placeholders.
            CreatePlaceholderLogic(VPPlaceholders.ABSTRACT, "", VPType.Replaceable, VPEvalType.AbstractExp);
            CreatePlaceholderLogic(VPPlaceholders.BOOLEAN, "<<Bool>>", VPType.Replaceable, VPEvalType.BooleanExp);
            CreatePlaceholderLogic(VPPlaceholders.NUMBER, "<<Num>>", VPType.Replaceable, VPEvalType.NumberExp);
            CreatePlaceholderLogic(VPPlaceholders.INTEGER, "<<Int>>", VPType.Replaceable, VPEvalType.IntegerExp);
            CreatePlaceholderLogic(VPPlaceholders.STRING, "<<String>>", VPType.Replaceable, VPEvalType.StringExp);
            CreatePlaceholderLogic(VPPlaceholders.WRAPPER, "", VPType.Wrapper, VPEvalType.VoidExp);
            // The variable placeholder evaluates as a general Expression and shows VARSTR.
            CreatePlaceholderLogic(VPPlaceholders.VARIABLE, VARSTR, VPType.Variable, VPEvalType.Expression);
                                   
        }

        /// <summary>
        /// All four forms use the evaluation type Void_SF_Exp and no constraint. Each code array
        /// holds the text pieces laid around the form's argument logics.
        /// </summary>
        private void CreateSpecialForms()
        {

            //if
            CreateFormLogic(  "if", "if", new string[] { "if", "", ":", "" }, new VPLogic[]{ Manager.GetPlaceholderLogic(VPPlaceholders.BOOLEAN),
                                                                        Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER),
                                                                        Manager.GetPlaceholderLogic(VPPlaceholders.BLOCK)}, VPEvalType.Void_SF_Exp, null);
            
            
            //ifelse
            CreateFormLogic("ifelse", "if", new string[] { "if", "", ":", "", "else", ":", "" }, 
                new VPLogic[]{Manager.GetPlaceholderLogic(VPPlaceholders.BOOLEAN), 
                              Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER),
                              Manager.GetPlaceholderLogic(VPPlaceholders.BLOCK), 
                              Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER), 
                              Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER),
                              Manager.GetPlaceholderLogic(VPPlaceholders.BLOCK)}, VPEvalType.Void_SF_Exp, null);

            //while
            CreateFormLogic("while", "while", new string[] { "while", "", ":", "" }, new VPLogic[]{ Manager.GetPlaceholderLogic(VPPlaceholders.BOOLEAN),
                                                                        Manager.GetPlaceholderLogic(VPPlaceholders.WRAPPER),
                                                                        Manager.GetPlaceholderLogic(VPPlaceholders.BLOCK)}, VPEvalType.Void_SF_Exp, null);

            //region
            CreateFormLogic("region", "region", new string[] {"if True: #","",""}, new VPLogic[]{ Manager.GetPlaceholderLogic(VPPlaceholders.STRING),
                                                                        Manager.GetPlaceholderLogic(VPPlaceholders.BLOCK)}, VPEvalType.Void_SF_Exp, null);
        }

        private void CreateBuiltInFunctions(IVPTranslator translator)
        {
        }

        /// <summary>
        /// Loads every *.xml file in the "Library" subfolder of `path` through one function loader.
        /// Files of zero length are skipped.
        /// </summary>
        private void LoadLibrary(String path)
        {
            VPXMLLoader loader = new VPXMLFunctionLoader();

            FileStream reader;
            String cur_file = "unknown";
            // The folder listing happens before the try, so a missing Library folder raises the
            // plain IO exception rather than VPXMLException.
            DirectoryInfo di = new DirectoryInfo(path + "\\Library");
            FileInfo[] rgFiles = di.GetFiles("*.xml");
            try
            {
                foreach (FileInfo fi in rgFiles)
                {
                    cur_file = fi.FullName; // save filename for later error message

                    // The `finally` below closes each stream even when the loader throws.
                    reader = new FileStream(cur_file, FileMode.Open);
                    try
                    {
                        if (reader.Length > 0)
                            loader.Load(reader);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // The first failing file stops the loop; its full path goes into the message and
                // the original exception becomes the inner one.
                throw new VPXMLException(String.Format(Resources.getStr("Loading library failed [ error in {0} ]"), cur_file), e);
            }
        }

        /// <summary>
        /// Order matters: placeholders first, then packages, forms and library functions, then
        /// `Manager.Sort` once everything is registered.
        /// </summary>
        public void CreateLogics(VP.VPTranslation.VPTranslator translator, String path) 
        {
            // create wrapper components
            CreatePlaceholders();

            // create packages
            CreatePackages();

            // create special forms
            CreateSpecialForms();

            // create library functions
            CreateBuiltInFunctions(translator);
            LoadLibrary(path);

            Manager.Sort();
        }

        /// <summary>
        /// Every creation helper follows the same pattern: register the new logic in the manager's
        /// list only if `Manager.HandlesLogic` does not already report its name, and otherwise
        /// throw VPFactoryException.
        /// </summary>
        private void CreatePlaceholderLogic(VPPlaceholders placeholder, String rep, VPType type, VPEvalType evalType)
        {
            if (!Manager.HandlesLogic(placeholder.ToString()))
            {
                VPLogic logic = new VPLogic(placeholder.ToString(), rep, new VPTypePair(type, evalType), null);
                Manager.AddLogic(Manager.GetPlaceholderList(), placeholder.ToString(), logic);
            }
            else
            {
                throw new VPFactoryException(String.Format(Resources.getStr("Duplicate placeholder entry [ {0} ]"), placeholder.ToString()));
            }
        }

        /// <summary>
        /// Functions go into the manager list chosen by their return type, so a BooleanExp function
        /// is filed where boolean slots look.
        /// </summary>
        private void CreateFunctionLogic(String name, String rep, String code, bool infix, VPLogic[] argLogic, VPEvalType returnType, VPConstraintCheck constraint)
        {
            if (!Manager.HandlesLogic(name))
            {
                VPTypePair tp = new VPTypePair(VPType.Function, returnType);
                VPFunction logic = new VPFunction(name, rep, tp, constraint, code, infix, argLogic);
                Manager.AddLogic(Manager.GetList(returnType), name, logic);
            }
            else
            {
                throw new VPFactoryException(String.Format(Resources.getStr("Duplicate function entry [ {0} ]"), name));
            }
        }

        
        /// <summary>
        /// Overload for the XML loader side that registers the function without a constraint check.
        /// </summary>
        internal void CreateFunctionLogic(String name, String rep, String code, bool infix, VPLogic[] argLogic, VPEvalType returnType)
        {
            CreateFunctionLogic(name, rep, code, infix, argLogic, returnType, null);
        }

        /// <summary>
        /// This overload always uses Void_SF_Exp and the special-operator list; the one below files
        /// the form under the list for a given evaluation type.
        /// </summary>
        private void CreateFormLogic(String name, String rep, String[] code,  VPLogic[] logic, VPConstraintCheck constraint)
        {
            if (!Manager.HandlesLogic(name))
            {
                VPTypePair tp = new VPTypePair(VPType.SpecialForm, VPEvalType.Void_SF_Exp);
                Manager.AddLogic(Manager.GetSpecialOpList(), name, new VPSpecialForm(name, rep, tp, constraint, code, logic));
            }
            else
            {
                throw new VPFactoryException(String.Format(Resources.getStr("Duplicate special form entry [ {0} ]"), name));
            }
        }

        private void CreateFormLogic(String name, String rep, String[] code, VPLogic[] logic, VPEvalType evalType, VPConstraintCheck constraint)
        {
            if (!Manager.HandlesLogic(name))
            {
                VPTypePair tp = new VPTypePair(VPType.SpecialForm, evalType);
                Manager.AddLogic(Manager.GetList(evalType), name, new VPSpecialForm(name, rep, tp,  constraint, code, logic));
            }
            else
            {
                throw new VPFactoryException(String.Format(Resources.getStr("Duplicate special form entry [ {0} ]"), name));
            }
        }

        #region variable management
        /// <summary>
        /// Create primitive variable
        /// </summary>
        public VPVariable CreatePrimitiveVar(String name, VPComponent firstBinding)
        {
            // When `AddVariable` reports false, the variable already stored under the same IdKey
            // is returned and the new one is discarded.
            VPVariable var = new VPVariable(name, firstBinding);
            return Manager.AddVariable(var) ? var : (VPVariable)Manager.VariableTable[var.IdKey];
        }
        /// <summary>
        /// create anonymous variable which is only used due language constraints
        /// e.q. parameter at logic construction
        /// </summary>
        public VPVariable CreateAnonymousVariable(String name, VPDynComponent firstBinding)
        {
            // The evaluation type comes from the binding component, and `firstBinding` must not be
            // null.
            VPVariable var = new VPVariable(name, firstBinding, firstBinding.EvalType);
            // The flags are combined bitwise, so the variable carries all three states at once.
            // The result of `AddVariable` is ignored and the new instance is always returned.
            var.State = VPVariable.VarState.FINAL | VPVariable.VarState.ANONYMOUS | VPVariable.VarState.BLOCKSCOPED;
            Manager.AddVariable(var);
            return var;
        }

        /// <summary>
        /// Create component.
        /// </summary>
        private VPComponent CreateComponent(VPComponent parent, VPLogic logic, VPLogic abstractLogic, int index)
        {
            // Assignable logics get a VPDynComponent so a variable can later be assigned to them;
            // all others get a static VPComponent.
            return logic.IsAssignable() ? new VPDynComponent(parent, VPLogic.CheckAbstractLogic(logic, abstractLogic), index): 
                                          new VPComponent(parent, VPLogic.CheckAbstractLogic(logic, abstractLogic), index); 
        }

        /// <summary>
        /// Replace a dynamic component by an variable assignement
        /// </summary>
        public void ReplaceByAssignment(VPDynComponent comp, VPVariable variable)
        {
            comp.Assign(variable);
        }

        /// <summary>
        /// Replace the logic of a statical component
        /// </summary>
        public void ReplaceByLogic(VPComponent comp, VPLogic logic)
        {
            comp.Logic = logic;
        }

        /// <summary>
        /// Replace a dynamic component by a function call
        /// </summary>
        public VPComponent ReplaceByFunction(VPComponent comp, VPFunction func)
        {
            // The component's old logic is saved before it is overwritten, because each new child
            // is checked against it.
            VPLogic abstractLogic = comp.Logic;

            comp.Logic = func;
            // Clears what is buffered for this component before the argument children are
            // appended.
            comp.ComponentRow.ClearBuffer(comp);

            // Adds one child per function argument, in argument order, with `comp` as parent and
            // the argument index as position.
            for (int i = 0; i < func.Args; i++)
                comp.ComponentRow.Add(CreateComponent(comp, func[i], abstractLogic, i));

            return comp;
        }

        /// <summary>
        /// Replace a dynamic component by a specialform
        /// </summary>
        public List<VPComponentRow> ReplaceByForm(VPComponent comp, VPSpecialForm form)
        {
            // `niveau` tracks the nesting depth while slots are walked. It goes up by one at a
            // BLOCK slot and back down by one at the next non-block slot.
            int niveau = comp.Niveau;
            List<VPComponentRow> rowList = new List<VPComponentRow>();
            VPComponentRow cur_row = comp.ComponentRow;
            VPComponent cur_comp;
            VPLogic abstractLogic = comp.Logic;

            comp.Logic = form;
            comp.ComponentRow.ClearBuffer(comp);
            // For "ifelse" (BOOLEAN, WRAPPER, BLOCK, WRAPPER, WRAPPER, BLOCK) at depth n: slots 0
            // and 1 join comp's row; slot 2 opens a row at n+1; slot 3 opens a row back at n; slot
            // 4 joins that row with text "else"; slot 5 opens a row at n+1. That returns three
            // rows.
            for (int i = 0; i < form.Length; i++)
            {
                VPLogic logic = VPLogic.CheckAbstractLogic(form[i], abstractLogic);

                // The check uses the form's own slot type, not the abstract-checked logic.
                if (form[i].Type.Equals(VPType.Block))
                {
                    VPComponent block_comp = new VPComponent(logic);
                    // The new row is linked after the current one and headed by the block
                    // component, in the original component's scope.
                    cur_row = new VPComponentRow(cur_row, null, block_comp, ++niveau, comp.Scope);
                    rowList.Add(cur_row);

                    cur_comp = block_comp;
                }
                else if (niveau > comp.Niveau)
                {
                    // The first slot after a block returns one level and starts a new row, headed
                    // by that slot's component.
                    VPComponent comp_logic = new VPComponent(logic);
                    cur_row = new VPComponentRow(cur_row, null, comp_logic, --niveau, comp.Scope);
                    rowList.Add(cur_row);

                    cur_comp = comp_logic;
                }
                else
                {
                    // Slots on the original row are parented to `comp`; slots on a later row are
                    // parented to that row's head.
                    cur_row.Add(cur_comp = CreateComponent((cur_row == comp.ComponentRow ? comp : cur_row.Head), form[i], abstractLogic, i));
                }

                // Wrapper slots show the form's code text for the same index, for example "else"
                // in ifelse.
                if (cur_comp.Type.Equals(VPType.Wrapper))
                    cur_comp.Text = form.CodeList[i];

            }

            // Holds only the rows created here; the original row is edited in place and not
            // included.
            return rowList;
        }
        #endregion
    }
}
