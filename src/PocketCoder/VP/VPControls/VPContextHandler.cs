namespace PocketCoder.VP.VPControls
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using VPLogics;
	using VPGraphics;

	#region delegates
	public delegate void VPInputListener(VPCreateControl control, VPButtonTag tag);
	// event will be triggered if a VPCreateControl 
	// is opend
	#endregion

	public enum VPButtonTag
	{
		OK,
		EXIT
	};

	public sealed class VPContextHandler
	{
		static readonly VPContextHandler instance = new VPContextHandler();
		VPEnvironment Env;
		VPFactory Factory;
		VPFactoryManagement Manager;
		VPInputListener inputListeners;
		
		bool enabled = true;
		
		public VPContextHandler()
		{
			Env = VPEnvironment.Instance;
			Factory = VPFactory.Instance;
			Manager = VPFactoryManagement.Instance;
		}

		VPComponent Current {
			get { return Env.Current; }
		}

		VPDynComponent DynCurrent {
			get { return Env.DynCurrent; }
		}

		public static VPContextHandler Instance {
			get { return instance; }
		}

		VPScope Scope {
			get { return Env.Scope; }
		}

		public bool Enable { 
			get { return enabled; }
			set { enabled = value; }
		}
		
		// adder methods
		
		public event VPInputListener OnInput {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				inputListeners += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { 
				inputListeners -= value; 
			}
		}
		
		public VPInputListener AddListener() {
			VPInputListener listener = new VPInputListener(InputHandler);
			inputListeners += listener;
			return listener;
		}

		void InputHandler(VPCreateControl control, VPButtonTag tag) {
			switch (tag)
			{
				case VPButtonTag.OK:
					if (control.CheckInput())
					{
						control.ReplaceComponent(Current);
						if (!control.AnonymousCreation) {
							Manager.AddVariable(control.CreateVariable(Current));
						}
						control.Close();
					}
					break;
					
				case VPButtonTag.EXIT:
					control.Close();
					break;

				default:
					break;
			}	
		}

		// end adder methods

		// menu handler 

		#region Menu handling method

		void AddTo(ContextMenu cmenu, MenuItem item, bool compactify) {
			if (item.MenuItems.Count == 0)
				return;
			
			if (compactify) {
				while (item.MenuItems.Count == 1) {
					// skip unnecessary
					item = item.MenuItems[0];					
				}				
			}

			if (item.Parent != null) {
				item.Parent.MenuItems.Remove(item);
			}
			
			cmenu.MenuItems.Add(item);
		}
		
		void AddTo(MenuItem menu, MenuItem item, bool compactify) {
			if (item.MenuItems.Count == 0)
				return;
			
			if (compactify) {
				while (item.MenuItems.Count == 1) {
					// skip unnecessary
					item = item.MenuItems[0];					
				}				
			}

			if (item.Parent != null) {
				item.Parent.MenuItems.Remove(item);
			}
			
			menu.MenuItems.Add(item);			
		}
		
		void AddItems(MenuItem menu, IEnumerator iterator) {
			while (iterator.MoveNext()) {
				VPLogic logic = (VPLogic)iterator.Current;
				// do not check against package constraint
				// package constraints regard the package signature
				// therefore checking in a context leads to false results
				if (logic.ConstraintCheck(Current)) {
					menu.MenuItems.Add(new VPMenuItem("", logic.Name, new EventHandler(ReplaceWrapper)));
				}
			}
		}
		
		void AddItems(MenuItem menu, VPEvalType ofType) {
			// add constrained items according to ofType
			AddItems(menu, Manager.GetList(ofType).GetEnumerator());
			// add abstract items
			if (!ofType.Equals(VPEvalType.VoidExp) && !VPEvaluator.CheckInference(Current))
				AddItems(menu, Manager.GetList(VPEvalType.AbstractExp).GetEnumerator());
		}

		void AddAbstractItems(ContextMenu cmenu, string text) {
			// add abstract items
			IEnumerator iterator = Manager.GetList(VPEvalType.AbstractExp).GetEnumerator();
			MenuItem menu = new MenuItem();
			menu.Text = text;
			
			while (iterator.MoveNext()) {
				VPLogic logic = (VPLogic)iterator.Current;
				menu.MenuItems.Add(new VPMenuItem("", logic.Name, new EventHandler(ReplaceWrapper)));
			}
			
			AddTo(cmenu, menu, false);
		}

		void AddMenu(ContextMenu cmenu, string text, VPEvalType type, bool constraint) {
			MenuItem mi = new MenuItem();
			mi.Text = text;

			// do not edit these items
			if (Current.Logic.IsPrimConstructor())
				return;

			if (Current.EvalType.Equals(type) || VPEvaluator.CheckInference(Current)) {
				if (constraint) {
					AddItems(mi, type);
				}
				AddTo(cmenu, mi, false);
			}			
		}

		void AddVarMenu(ContextMenu cmenu, string text) {
			if (!(Current is VPDynComponent))
				return;
			if (!DynCurrent.IsReplaceable())
				return;
			
			MenuItem mi = new MenuItem();
			
			mi.Text = text;
			
			VPVariable var;
			
			IDictionaryEnumerator iterator = Manager.VariableTable.GetEnumerator();
			while(iterator.MoveNext()) {
				var = (VPVariable)iterator.Value;
				// show only variables of the same type
				if (var.TypeCheck(DynCurrent, Scope) && !DynCurrent.IsAssigned(var)) {
					string name = var.Scope.Equals(VPScope.GLOBAL)
							? var.Name + " (G)" : var.Name;
					mi.MenuItems.Add(new VPMenuItem(var.IdKey, name, new EventHandler(ReplaceVarWrapper)));	
				}
			}

			AddTo(cmenu, mi, false);	
		}

		void AddEditItems(ContextMenu cmenu, string text) {
			VPMenuItem menu = new VPMenuItem("", text, null);			
			// release op
			if (Current is VPDynComponent && ((VPDynComponent)Current).IsReleaseable()) {		
				menu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Release"), new EventHandler(EditWrapper)));			
			}
			if (Current.IsDeleteable()) {
				menu.MenuItems.Add(new VPMenuItem("", Current.IsHead()
				                   ? Resources.getStr("Delete") : Resources.getStr("Remove"), new EventHandler(EditWrapper)));
				// ignore blocks
				if (!Current.Logic.IsBlock()) {
					menu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Copy"), new EventHandler(EditWrapper)));
				}
				menu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Add block"), new EventHandler(EditWrapper)));
				menu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Cut"), new EventHandler(EditWrapper)));
			}
			
			if (Env.Clipboard.IsFull() && Current.CompareType(Env.Clipboard.GetFrameType())) {
				string pasteText = (Current.IsHead()) ? Resources.getStr("Paste before")
					  : Resources.getStr("Paste");
				menu.MenuItems.Add(new VPMenuItem("", pasteText, new EventHandler(EditWrapper)));
			}

			if (Current is VPDynComponent && DynCurrent.IsAssigned()) {
				// if we are in an array constructor assigned is not a
				// sufficient condition to show the Unassigned operation
				// therefore in this case we check additionally
				// weter Current is the right side value
				if (Current.Super.Logic.IsPrimConstructor()) {
					if (DynCurrent.IsRightSideValue()) {
						menu.MenuItems.Add(new VPMenuItem("", "Unassign", 
												   new EventHandler(EditWrapper)));
					}
				}
				else {
					menu.MenuItems.Add(new VPMenuItem("", "Unassign", 
																	   new EventHandler(EditWrapper)));
				}
			}
			
			AddTo(cmenu, menu, false);
		}

		void AddConvertItems(ContextMenu cmenu)  {
			if (Current is VPDynComponent && DynCurrent.IsAssigned())
				return;
			VPMenuItem cmItem = new VPMenuItem("", Resources.getStr("Convert"), null);
			cmItem.MenuItems.Add(new VPMenuItem("", "Boolean", new EventHandler(SetWrapper)));
			cmItem.MenuItems.Add(new VPMenuItem("", "Number", new EventHandler(SetWrapper)));
			cmItem.MenuItems.Add(new VPMenuItem("", "Integer", new EventHandler(SetWrapper)));
			cmItem.MenuItems.Add(new VPMenuItem("", "String", new EventHandler(SetWrapper)));
			if (!Current.Super.Logic.IsPrimConstructor()) {
				IDictionaryEnumerator iterator = Manager.PackageTable.GetEnumerator();
				while (iterator.MoveNext()) {
					if (iterator.Value is VPCompTypePackage) {
						cmItem.MenuItems.Add(new VPMenuItem("", ((VPCompTypePackage)iterator.Value).Name, new EventHandler(SetWrapper)));
					}
				}
			}
			cmenu.MenuItems.Add(cmItem);
		}

		void AddSetItems(ContextMenu cmenu) {
			// not in arrays
			if (Current.Logic.IsCompositeType(VPFactory.ArrayPackage)) {
				return;
			}
			// not for indexed
			if (Current is VPDynComponent && ((VPDynComponent)Current).IsIndexed()) {
				return;
			}
			try {
				if (!DynCurrent.IsConvertable()) {
					if (!DynCurrent.IsAssigned() || DynCurrent.AssignedVar.Refactorable) {
						if (DynCurrent.IsAssigned() && DynCurrent.IsAdoptable()) {
							cmenu.MenuItems.Add(new VPMenuItem("",  Resources.getStr("Rename"), new EventHandler(SetWrapper)));
						}
						if (Current.EvalType.Equals(VPEvalType.BooleanExp)) {
							cmenu.MenuItems.Add(new VPMenuItem("",  Env.Translator.TranslationInfos.GetInfo(true), new EventHandler(SetWrapper)));
							cmenu.MenuItems.Add(new VPMenuItem("",  Env.Translator.TranslationInfos.GetInfo(false), new EventHandler(SetWrapper)));
						}		
						else if (!DynCurrent.IsAssigned()) {
							cmenu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Set"), new EventHandler(SetWrapper)));
						}
					} else {
						AddConvertItems(cmenu);
					}
				} else { 
					AddConvertItems(cmenu);
				}
			} catch {}
		}

		void AddBlockItems(ContextMenu cmenu, string ctext, string vtext) {
			if (Current.Type.Equals(VPType.Block))  {
				VPMenuItem menu = new VPMenuItem("", ctext, null);
				AddItems(menu, Manager.GetList(VPEvalType.Void_SF_Exp).GetEnumerator());
				AddTo(cmenu, menu , false);
				menu = new VPMenuItem("", vtext, null);
				AddItems(menu, Manager.GetList(VPEvalType.VoidExp).GetEnumerator());
				AddTo(cmenu, menu, false);
			}
		}

		void AddPackageItems(System.Windows.Forms.ContextMenu cmenu, string ctext) {
			VPMenuItem menu = new VPMenuItem("", ctext, null);
			
			if (VPFactory.PrimPackage.Constructor.ConstraintCheck(Current)) {
				menu.MenuItems.Add(new VPMenuItem("", VPFactory.PrimPackage.Constructor.Name, new EventHandler(PackageWrapper)));			
			}
			
			if (Current.Type.Equals(VPType.Block) || Current.Type.Equals(VPType.Replaceable)) {
				IDictionaryEnumerator iterator = VPFactoryManagement.Instance.PackageTable.GetEnumerator();
				VPMenuItem compmenu = new VPMenuItem("", Resources.getStr("Composite"), null);
				while(iterator.MoveNext()) {
					VPTypePackage package = (VPTypePackage)iterator.Value;
					if (package is VPCompTypePackage){
						if (package.EvalsTo(Current.EvalType) || Current.Logic.IsVoid()) {
							compmenu.MenuItems.Add(new VPMenuItem("", package.Constructor.Name, new EventHandler(PackageWrapper)));
						}
					}
				}
				AddTo(menu, compmenu, true);
			}
			
			AddTo(cmenu, menu, false);
			
		}
		
		#endregion

		#region Menu handler methods

		void ReplaceWrapper(object sender, EventArgs e) {
			if (sender is VPMenuItem) {
				VPMenuItem vpMenu = (VPMenuItem)sender;
				try {
					Env.Replace(Current, Manager.GetLogic(vpMenu.ItemKey));
				} catch {}
			}
		}

		void ReplaceVarWrapper(object sender, EventArgs e) {
			if (sender is VPMenuItem && Current is VPDynComponent) {		
				Factory.ReplaceByAssignment((VPDynComponent)Current, Manager.GetVariable(((VPMenuItem)sender).ItemKey));
			}
		}

		void PackageWrapper(object sender, EventArgs e) {
			if (sender is VPMenuItem) {
				VPMenuItem vpMenu = (VPMenuItem)sender;
				if (vpMenu.Text.Equals(VPFactory.PrimPackage.Constructor.Name)) {
					Env.Replace(Current, VPFactory.PrimPackage.Constructor);
				}
				if (vpMenu.Text.Equals(VPFactory.ArrayPackage.Constructor.Name)) {
					new VPCreateArrayControl(true, false, !Current.Type.Equals(VPType.Block), true).Show();
				}
			}
		}

		void EditWrapper(object sender, EventArgs e) {
			if (sender is VPMenuItem) {
				VPMenuItem vpMenu = (VPMenuItem) sender;
				if (vpMenu.Text.Equals(Resources.getStr("Delete")) || vpMenu.Text.Equals(Resources.getStr("Remove"))) {
					Env.Delete(Current);
				} 
				else if (vpMenu.Text.Equals(Resources.getStr("Release"))) {
					DialogResult answer = DialogResult.OK;
					if (Current.Super.Logic.IsPrimConstructor()) {
						VPDynComponent assignment = Current.Super.GetLeftChild();
						if (assignment.WarnBeforeRefactoring()) {	
							answer = MessageBox.Show(
								String.Format("Releasing this component will trigger refactoring of all components " +
							              "assigned with \"{0}\"", assignment.AssignedVar.Name),
							         	"",
							         	MessageBoxButtons.OKCancel,
							         	MessageBoxIcon.Question,
							         	MessageBoxDefaultButton.Button2);
						}
					}		
					if (answer.Equals(DialogResult.OK)) {
						Env.Delete(Current);
						Env.Replace(Current, Current.GetNativeLogic(true));
					}
				}
				else if (vpMenu.Text.Equals(Resources.getStr("Add ") + VPFactory.ArrayPackage.Selector.Name)) {
					// indexed
					((VPDynComponent)Current).AddIndexer();
				}
				else if (vpMenu.Text.Equals(Resources.getStr("Remove ") + VPFactory.ArrayPackage.Selector.Name)) {
					((VPDynComponent)Current).RemoveIndexer(true);
				}
				else if (vpMenu.Text.Equals(Resources.getStr("Copy"))) {
					Env.Clipboard.Add(Current);
				}
				else if (vpMenu.Text.Equals(Resources.getStr("Paste before"))
				         || vpMenu.Text.Equals(Resources.getStr("Paste"))) {
					Env.Clipboard.Paste(Current);
				}
				else if (vpMenu.Text.Equals(Resources.getStr("Add block"))) {
					Env.GetTreeView(Current.Scope).InsertNewBlockRow(Current.ComponentRow);
				}
				else if (vpMenu.Text.Equals(Resources.getStr("Cut"))) {
					Env.Clipboard.Add(Current);
					Env.Delete(Current);
				}
				else if (vpMenu.Text.Equals("Unassign")) {
					DynCurrent.Unassign();
					Env.Replace(Current, Current.GetNativeLogic(false));
				}
				
			}
		}

		void SetWrapper(object sender, EventArgs e) {
			if (sender is VPMenuItem) {
				VPMenuItem vpMenu = (VPMenuItem) sender;
				// we do not use a factory here, since in this context we can assume that 
				// the params are correct
				if (vpMenu.Text.Equals("Number")) {
					Env.Replace(Current, Manager.GetPlaceholderLogic(VPPlaceholders.NUMBER));
				} 
				else if (vpMenu.Text.Equals("Integer")) {
					Env.Replace(Current, Manager.GetPlaceholderLogic(VPPlaceholders.INTEGER));
				} 
				else if (vpMenu.Text.Equals("Boolean")) {
					Env.Replace(Current, Manager.GetPlaceholderLogic(VPPlaceholders.BOOLEAN));
				} 
				else if (vpMenu.Text.Equals("String")) {
					Env.Replace(Current, Manager.GetPlaceholderLogic(VPPlaceholders.STRING));
				} 
				else if (Manager.HandlesLogic(vpMenu.Text)) {
					Env.Replace(Current, Manager.GetLogic(vpMenu.Text));
				} 
				else if (Manager.GetPackage(vpMenu.Text) is VPCompTypePackage) {
					Env.Replace(Current, ((VPCompTypePackage)Manager.GetPackage(vpMenu.Text)).Placeholder);
				} 
				else if (vpMenu.Text.Equals(Resources.getStr("Set")) 
				         	|| vpMenu.Text.Equals(Resources.getStr("Rename"))) {
					Env.OpenInputDialog(vpMenu.Text.Equals(Resources.getStr("Rename")));
				} 
				else {
					Current.ChangeText(vpMenu.Text);
				}
			}
		}

		#endregion

		// end menu handler

		bool InGlobalConstraint() {
			return (Scope == VPScope.GLOBAL && Current.Niveau == 0 && Current.Type.Equals(VPType.Block));
		}
		
		void OpenConstraintMenu(Point where) {
			ContextMenu menu = new ContextMenu();
			
			if (Env.Clipboard.ContainsPrimConstructor()) {
				menu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Paste before"), 
				                                  new EventHandler(EditWrapper)));
			}
			if (Current.IsDeleteable()) {
				menu.MenuItems.Add(new VPMenuItem("", Resources.getStr("Delete"), 
				                                  new EventHandler(EditWrapper)));
			}
			
			AddPackageItems(menu, Resources.getStr("Assignments"));
			
			if (menu.MenuItems.Count > 0)
				menu.Show(Current, where);
		}
		
		public void OpenContextMenu(VPComponent comp, Point where)
		{
			if (!Enable)
				return;
			Env.Current = comp;
			
			if (InGlobalConstraint()) {
				OpenConstraintMenu(where);
				return;
			}
			ContextMenu cmenu = new ContextMenu();
		
			// edit
			AddEditItems(cmenu, Resources.getStr("Edit"));
			// Blocks
			AddBlockItems(cmenu, Resources.getStr("Controls"), Resources.getStr("Functions"));
			AddMenu(cmenu, Resources.getStr("Arithmetics"), VPEvalType.NumberExp, true);
			
			if (!VPEvaluator.CheckInference(Current))
				AddMenu(cmenu, Resources.getStr("Integer"), VPEvalType.IntegerExp, true);
			AddMenu(cmenu, Resources.getStr("Conditions"), VPEvalType.BooleanExp, true);
			AddMenu(cmenu, Resources.getStr("Strings"), VPEvalType.StringExp, true);
			AddMenu(cmenu, "Arrays", VPEvalType.ArrayExp, true);

			if (VPEvaluator.CheckInference(Current))
				AddAbstractItems(cmenu, "Abstract");
			
			// packages

			AddPackageItems(cmenu, Resources.getStr("Assignments"));
			// convert & set
			if (Current.Logic.IsAssignable()) {
				AddVarMenu(cmenu, Resources.getStr("Variables"));
				AddSetItems(cmenu);
			}
			if (cmenu.MenuItems.Count > 0)
				cmenu.Show(Current, where);

		}
		
	}
}
