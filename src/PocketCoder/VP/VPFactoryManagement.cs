/*
 * Keeps one shared registry of logic objects, type packages and variables for the visual
 * programming code. Logic objects are appended to per-type lists, and a string key maps to a
 * bucket that remembers the logic's position in its list; lookups then read the list at that
 * position. Sort reorders the lists and rewrites every bucket's position, so keyed lookups still
 * find the same logic afterwards. Variables are stored under keys built by VPVariable.CreateKey
 * from a name and a scope, and lookups try several scope keys in a fixed order. Packages are
 * stored one per evaluation type.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

using PocketCoder.VP.VPExceptions;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP {
	public sealed class VPFactoryManagement
	{
		/// <summary>
		/// The static readonly field and the private constructor make this the only instance,
		/// created when the type is first used.
		/// </summary>
		private static readonly VPFactoryManagement instance = new VPFactoryManagement(); 
		
		public  static VPFactoryManagement Instance {
			get { return instance; }
		}
		
		/// <summary>
		/// Values are TableBucket objects, not logics, so sorting only has to update bucket indexes
		/// and never rebuild the table.
		/// </summary>
		private Hashtable contentTable 	 = new Hashtable();
		private Hashtable packageTable	 = new Hashtable();
		private Hashtable variableTable	 = new Hashtable();
		
		public Hashtable PackageTable {
			get { return packageTable; }
		}
		
		public Hashtable VariableTable {
			get { return variableTable; }
		}

		/// <summary>
		/// Not registered in typelist, so Sort never reorders it.
		/// </summary>
		private ArrayList placeholderList = new ArrayList();
		/// <summary>
		/// Holds exactly the lists built through NewArrayList; Sort walks these and no others.
		/// </summary>
		private List<ArrayList> typelist = new List<ArrayList>();
        private VPFactory Factory { get { return VPFactory.Instance; } }

        private ArrayList arrayList;
        private ArrayList specialFormList;
        private ArrayList specialOpList;
        private ArrayList boolList;
        private ArrayList numberList;
        private ArrayList stringList;
        private ArrayList expressionList;
        private ArrayList abstractList;

        private ArrayList NewArrayList() {
            ArrayList x = new ArrayList();
            typelist.Add(x);
            return x;
        }

        private List<string> reservationList = new List<string>();

		/// <summary>
		/// arrayList is created directly, not through NewArrayList, so Sort leaves its order alone;
		/// the other seven lists are registered for sorting.
		/// </summary>
		private VPFactoryManagement() {
            arrayList = new ArrayList();
            specialFormList = NewArrayList();
            specialOpList = NewArrayList();
            boolList = NewArrayList();
            numberList = NewArrayList();
            stringList = NewArrayList();
            expressionList = NewArrayList();
            abstractList = NewArrayList();
		}

		/// <summary>
		/// A duplicate key leaves both the list and the table untouched and returns false.
		/// Otherwise the logic goes to the end of the list, and the new bucket captures that last
		/// position. For example, if the list already has 3 entries, the logic lands at index 3 and
		/// the bucket stores 3. Sort later finds the bucket through the logic's Name, so the key
		/// passed here has to equal that Name.
		/// </summary>
		public bool AddLogic(ArrayList list, String hashkey, VPLogic logic) {
			
			if (contentTable.Contains(hashkey))
			{
				return false;
			}
			else
			{				
				list.Add(logic);	
				contentTable.Add(hashkey, new TableBucket(list));
			}
			return true;
		}
		
		public bool HandlesLogic(String key) {
			return contentTable.Contains(key);
		}
        
		public VPLogic GetPlaceholderLogic(VPPlaceholders placeholder) {
			if (contentTable.Contains(placeholder.ToString())) {
				return ((TableBucket)contentTable[placeholder.ToString()]).GetLogic();
			}
			throw new VPNullLogicException(string.Format(Resources.getStr("Attempt to get non-existing placeholder-logic: {0}"),placeholder.ToString()));
		}
		
		/// <summary>
		/// Maps each listed evaluation type to its placeholder key. NumberExp and IntegerExp get
		/// separate placeholders here, although GetList gives them one shared list. Any other type
		/// throws VPNullLogicException.
		/// </summary>
		public VPLogic GetPlaceholderLogic(VPEvalType type) {
			switch (type)
			{
				case VPEvalType.Expression:	return ((TableBucket)contentTable[VPPlaceholders.EXPRESSION.ToString()]).GetLogic();
				case VPEvalType.BooleanExp: return ((TableBucket)contentTable[VPPlaceholders.BOOLEAN.ToString()]).GetLogic();
                case VPEvalType.NumberExp: return ((TableBucket)contentTable[VPPlaceholders.NUMBER.ToString()]).GetLogic();
                case VPEvalType.IntegerExp: return ((TableBucket)contentTable[VPPlaceholders.INTEGER.ToString()]).GetLogic();
                case VPEvalType.StringExp: return ((TableBucket)contentTable[VPPlaceholders.STRING.ToString()]).GetLogic();
                case VPEvalType.ArrayExp: return ((TableBucket)contentTable[VPPlaceholders.ARRAY.ToString()]).GetLogic();
				case VPEvalType.AbstractExp: return ((TableBucket)contentTable[VPPlaceholders.ABSTRACT.ToString()]).GetLogic();
                default: throw new VPNullLogicException(string.Format(Resources.getStr("Attempt to get non-existing placeholder-logic by type: {0}"), type.ToString()));		
			}
		}
		
		public VPLogic GetLogic(String key) {
			if (contentTable.Contains(key)) {
				return ((TableBucket)contentTable[key]).GetLogic();
			}
			throw new VPNullLogicException(string.Format(Resources.getStr("Attempt to get non-existing logic: {0}"), key));
		}


        /// <summary>
        /// Several types share a list: NumberExp and IntegerExp both return numberList, and
        /// Expression and VoidExp both return expressionList. Any type not listed returns null.
        /// </summary>
        public ArrayList GetList(VPEvalType type) {
			switch (type)
			{	
				case VPEvalType.NumberExp:
                case VPEvalType.IntegerExp: return numberList;
				case VPEvalType.BooleanExp: return boolList;
                case VPEvalType.StringExp:  return stringList;
                case VPEvalType.ArrayExp: return arrayList;
				
				case VPEvalType.Void_SF_Exp: return specialFormList;
				case VPEvalType.AbstractExp: return abstractList;

                case VPEvalType.Expression: return expressionList;
				case VPEvalType.VoidExp: return expressionList;
				
				default: return null;
			}
		}

		public ArrayList GetPlaceholderList() {
			return placeholderList;
		}

		public ArrayList GetSpecialOpList() {
			return specialOpList;
		}

		/// <summary>
		/// Sorts each registered list by the ordering its VPLogic elements define, then walks the
		/// list by position. Each logic's bucket is found through its Name and given the logic's
		/// new index, so GetLogic still returns the same object after its position changes.
		/// </summary>
		public void Sort() {
            IEnumerator ienumerator = typelist.GetEnumerator();
            while (ienumerator.MoveNext())
            {
                ArrayList nextlist = (ArrayList)ienumerator.Current;
                nextlist.Sort();
                for (int i = 0; i < nextlist.Count; i++)
                {
                    ((TableBucket)contentTable[((VPLogic)nextlist[i]).Name]).ResetIndex(i);
                }
            }
        }

        /// <summary>
        /// Any scope other than GLOBAL first tries the GLOBAL key, so a global variable shadows one
        /// of the same name in that scope. A GLOBAL lookup first tries MAIN, then RECEIVE. Last
        /// comes the requested scope's own key. Example: name "x" in scope MAIN checks x/GLOBAL,
        /// then x/MAIN. Returns null when no key matches.
        /// </summary>
        public VPVariable GetVariable(String name, VPScope scope) {

            String idkey;

            if (!scope.Equals(VPScope.GLOBAL)) {
                idkey = VPVariable.CreateKey(name, VPScope.GLOBAL);
                if (variableTable.Contains(idkey)) {
                    return (VPVariable)variableTable[idkey];
                }
            } else {
                idkey = VPVariable.CreateKey(name, VPScope.MAIN);
                if (variableTable.Contains(idkey)) {
                    return (VPVariable)variableTable[idkey];
                }
                idkey = VPVariable.CreateKey(name, VPScope.RECEIVE);
                if (variableTable.Contains(idkey)) {
                    return (VPVariable)variableTable[idkey];
                }
            }

            idkey = VPVariable.CreateKey(name, scope);
            if (variableTable.Contains(idkey)) {
                return (VPVariable)variableTable[idkey];
            }
            return null;
        }

        public VPVariable GetVariable(String key) {
            if (VariableTable.Contains(key)) {
                return (VPVariable)VariableTable[key];
            }
            return null;
        }

        /// <summary>
        /// Returns false and keeps the existing entry when a variable with the same IdKey is
        /// already registered.
        /// </summary>
        public bool AddVariable(VPVariable var) {
            if (!VariableTable.Contains(var.IdKey)) {
                VariableTable.Add(var.IdKey, var);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A name already used in the binding's scope gets the binding added to the existing
        /// variable and returns false. Otherwise a new variable is built from the binding's scope
        /// and level, flagged FINAL, ANONYMOUS and BLOCKSCOPED, bound, registered, and true is
        /// returned.
        /// </summary>
        public bool AddScopeVariable(VPComponent binding, String name, VPEvalType type) {
            if (binding == null)
                throw new System.ArgumentNullException();
            String idkey = VPVariable.CreateKey(name, binding.Scope);
            if (VariableTable.Contains(idkey)) {
                GetVariable(idkey).AddBinding(binding);
                return false;
            }

            VPVariable var = new VPVariable(name, binding.Scope, binding.Niveau, type,
                 VPVariable.VarState.FINAL | VPVariable.VarState.ANONYMOUS | VPVariable.VarState.BLOCKSCOPED);
            var.AddBinding(binding);
            AddVariable(var);
            return true;
        }
				
		/// <summary>
		/// Looks the name up by the component row's scope. When nothing is found and the right
		/// child of the parent component holds a composite logic, an array-typed VPCompositeVar is
		/// created and registered here. Otherwise VPFactory creates the variable. In both cases the
		/// found or new variable is assigned to the component.
		/// </summary>
		public VPVariable CheckPrimitiveVariable(String name, VPDynComponent comp) {
			VPVariable var = GetVariable(name, comp.ComponentRow.Scope);
			if (var == null) {
                if (comp.Super.GetRightChild().Logic.IsCompositeType()) {
                    var = new VPCompositeVar(name, comp.Super, VPEvalType.ArrayExp, VPEvalType.Expression, 1);
				    AddVariable(var); // global
                } else {
                    var = Factory.CreatePrimitiveVar(name, comp.Super);
                }
			}
			comp.Assign(var);
			return var;
		}

        /// <summary>
        /// Scans every registered variable and keeps those whose type matches and whose scope
        /// covers the component. The result follows Hashtable enumeration order, which is
        /// unspecified.
        /// </summary>
        public List<VPVariable> GetVariables(VPEvalType oftype, VPComponent comp) {
            IDictionaryEnumerator ienumerator = VariableTable.GetEnumerator();
            List<VPVariable> list = new List<VPVariable>();
            while (ienumerator.MoveNext()) {
                VPVariable var = (VPVariable)ienumerator.Value;
                if (var.CompareType(oftype)) {
                    if (var.InScope(comp)) {
                        list.Add(var);
                    }
                }
            }
            return list;
        }

		
		/// <summary>
		/// The key is the package's evaluation type as a string, so a second package of the same
		/// type returns false and is not stored.
		/// </summary>
		public bool AddPackage(VPTypePackage package) {
			if (packageTable.Contains(package.EvalType.ToString())) {
				return false;
			}
			packageTable.Add(package.EvalType.ToString(), package);
			return true;
		}
		
		/// <summary>
		/// Returns the first non-null match. Hashtable order is unspecified, so when several
		/// packages know the same key, which one answers is not fixed. Throws VPNullLogicException
		/// when no package knows the key.
		/// </summary>
		public VPLogic GetPackageLogic(String key) {
			IDictionaryEnumerator ienumerator = packageTable.GetEnumerator();
			while (ienumerator.MoveNext()) {
				VPLogic logic = ((VPTypePackage)ienumerator.Value).Get(key);
				if (logic != null) {
					return logic;
				}
			}
			throw new VPNullLogicException(string.Format(Resources.getStr("Attempt to get non-existing package logic: {0}"), key));
		}

		public VPTypePackage GetPackage(String name) {
			IDictionaryEnumerator ienumerator = packageTable.GetEnumerator();
			VPTypePackage package = null;
			while (ienumerator.MoveNext()) {
				package = (VPTypePackage)ienumerator.Value;
				if (package.Name.Equals(name)) {
					return package;
				}
			}
			return null;
		}
		
		/// <summary>
		/// The Hashtable indexer returns null for an unregistered type.
		/// </summary>
		public VPTypePackage GetPackage(VPEvalType type) {
			return (VPTypePackage)packageTable[type.ToString()];
		}
		
		/// <summary>
		/// Points into a list that other buckets may share. The index must be kept in step with the
		/// list's order, which Sort does.
		/// </summary>
		private class TableBucket 
		{
			int index;	
			ArrayList list;
			TableBucket bucket;
			
			public TableBucket(ArrayList _list)
			{
				list = _list;
				index = _list.Count-1;
			}
			
			public VPLogic GetLogic() {
				return ((VPLogic)list[index]);
			}
			
			
			public void ResetIndex(int i) {
				index = i;
			}
		}
    }
}
