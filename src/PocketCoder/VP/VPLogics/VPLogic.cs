/*
 * Describes one visual-language element by name, display text, code, a pair of structural and
 * evaluation types, and a constraint that decides which components it accepts. Type queries
 * compare EvalType with fixed kinds or with the packages held in the factory's package table.
 * Sorting uses the display text, while Equals compares type, evaluation type and name.
 */
using System;

using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics {
	public class VPLogic : System.IComparable{

		VPTypePair type;
		VPConstraintCheck constraint;
		string text;
		string name;
		string code;
		/// <summary>
		/// Cache for IsPackageOp: empty means not yet computed, otherwise "true" or "false".
		/// </summary>
		string isPackageOp="";

		public static readonly int NUMBER_OF_TYPES = 7;

		public VPLogic(string name,string text,VPTypePair typePair,VPConstraintCheck constraint){

			this.type=typePair;
			this.text=text;
			this.name=name;
			this.code="";

			if(constraint==null){
				// The default constraint is chosen by EvalType at construction, but each lambda
				// reads EvalType again whenever it is invoked.
				switch(EvalType) {
					// Void logic accepts only components whose own logic is void and which are not
					// variables.
					case VPEvalType.VoidExp: this.constraint=new VPConstraintCheck( comp => comp.Logic.IsVoid() && !comp.Type.Equals(VPType.Variable) ); break;
					case VPEvalType.Void_SF_Exp: this.constraint = new VPConstraintCheck(comp => true); break;
					// Without inference the component's type is matched through CompareType; with
					// inference it must match exactly or be a generic Expression.
					default: this.constraint=new VPConstraintCheck( comp => !VPEvaluator.EvalByInference() ? CompareType(comp.EvalType) : EvalType.Equals(comp.EvalType) || comp.EvalType.Equals(VPEvalType.Expression) ); break;
				}

			}
			else this.constraint=constraint;
		}

		bool ReplaceableBy(VPLogic logic){
			return IsAbstract() && logic.Type.Equals(VPType.Replaceable);
		}

		public virtual bool ConstraintCheck(VPComponent runtimeComp) {
			// Variables are always rejected; only Replaceable and Block components reach the
			// constraint, and any other type gives false.
			if(!runtimeComp.Type.Equals(VPType.Variable)) if(runtimeComp.Type.Equals(VPType.Replaceable) || runtimeComp.Type.Equals(VPType.Block)) return constraint(runtimeComp);
			return false;
		}

		public bool CompareType(VPEvalType type) {
			bool autoType;

			switch(type) {
				// A NumberExp slot also accepts an IntegerExp logic, but not the reverse: a
				// NumberExp logic checked against IntegerExp falls to the default branch and
				// fails.
				case VPEvalType.NumberExp: autoType = EvalType.Equals(VPEvalType.IntegerExp); break;
				// The two void kinds count as interchangeable.
				case VPEvalType.VoidExp: case VPEvalType.Void_SF_Exp: autoType=EvalType.Equals(VPEvalType.VoidExp)||EvalType.Equals(VPEvalType.Void_SF_Exp); break;
				default: autoType=false; break;
			}

			return autoType || type.Equals(EvalType);
		}

		public bool IsBlock(){
			return Type.Equals(VPType.Block);
		}
		
		public bool IsReplaceable(){
			return Type.Equals(VPType.Replaceable);
		}

		public bool IsAssignable() {
			return IsNonVoidExpression() || Type.Equals(VPType.Variable);
		}

		public bool IsNonVoidExpression() {
			return Type.Equals(VPType.Replaceable) && !IsVoid();
		}

		public bool IsVoid(){
			return EvalType.Equals(VPEvalType.Void_SF_Exp) || EvalType.Equals(VPEvalType.VoidExp);
		}

		public bool IsAbstract(){
			return EvalType.Equals(VPEvalType.AbstractExp);
		}
		
		public bool IsNumber(){
			return EvalType.Equals(VPEvalType.NumberExp) || IsInteger();
		}
		
		public bool IsInteger(){
			return EvalType.Equals(VPEvalType.IntegerExp);
		}

		public bool IsString(){
			return EvalType.Equals(VPEvalType.StringExp);
		}

		public bool IsBoolean(){
			return EvalType.Equals(VPEvalType.BooleanExp);
		}

		public bool IsPrimitive(){
            System.Collections.IDictionaryEnumerator pEnum = VPFactoryManagement.Instance.PackageTable.GetEnumerator();
            while (pEnum.MoveNext())
            {
				// A logic is primitive only if no package in the table has the same evaluation
				// type.
				if(((VPTypePackage)pEnum.Value).EvalType.Equals(EvalType)) return false;
			}
			return true;
		}

		public bool Equals(VPLogic logic){
			// Text and Code are ignored in the comparison; this overload does not override
			// object.Equals.
			return Type.Equals(logic.Type) && EvalType.Equals(logic.EvalType) && Name.Equals(logic.Name);
		}

		public bool IsPackageOp(VPCompTypePackage package,VPTypeOperator op){
			switch(op){
			case VPTypeOperator.CONSTRUCTOR: return Equals(package.Constructor);
			case VPTypeOperator.SELECTOR: return Equals(package.Selector);
			case VPTypeOperator.EXPANDER: return Equals(package.Expander);
			case VPTypeOperator.ANY: return Equals(package.Constructor) || Equals(package.Selector) || Equals(package.Expander);
			}
			return false;
		}

		public bool IsPackageOp(){
			// Once computed, the result is never recalculated, so later changes to Name or to the
			// package table are not seen.
			if(isPackageOp!="")return bool.Parse(isPackageOp);
            System.Collections.IDictionaryEnumerator pEnum = VPFactoryManagement.Instance.PackageTable.GetEnumerator();
            while (pEnum.MoveNext())
            {
				if(((VPTypePackage)pEnum.Value).Contains(Name)){
					isPackageOp="true";
					return true;
				}
			}
			isPackageOp="false";
			return false;
		}

		public bool IsCompositeType(VPCompTypePackage package){
			return EvalType.Equals(package.EvalType);
		}

		public bool IsCompositeType(){
            System.Collections.IDictionaryEnumerator pEnum = VPFactoryManagement.Instance.PackageTable.GetEnumerator();
            while (pEnum.MoveNext())
            {
                if (pEnum.Value is VPCompTypePackage && ((VPCompTypePackage)pEnum.Value).EvalsTo(EvalType)) return true;
            }
            return false;
		}

		public bool IsPrimConstructor(){
			return Equals(VPFactory.PrimPackage.Constructor);
		}

		public bool IsInfixFunction(){
			return this is VPFunction && ((VPFunction)this).Infix;
		}

		public bool IsCommentFunction(){
			return Code.IndexOf(VPEnvironment.Instance.Translator.TranslationInfos.GetInfo(VPTranslation.VPTranslator.SpecialCharacters.COMMENT_LINE))>=0;
		}

		int System.IComparable.CompareTo(object obj){
			// A non-VPLogic argument makes the cast throw; the ordering uses String.Compare on
			// Text.
			VPLogic logic=(VPLogic)obj;
			return String.Compare(Text,logic.Text);
		}

		public static VPLogic CheckAbstractLogic(VPLogic logic,VPLogic repLogic){
			// An abstract logic is replaced by repLogic when repLogic is Replaceable, and
			// otherwise by the expression placeholder; logic that is not abstract is returned
			// unchanged.
			if(logic.ReplaceableBy(repLogic)) return repLogic;
			if(logic.IsAbstract()) return VPFactoryManagement.Instance.GetPlaceholderLogic(VPPlaceholders.EXPRESSION);
			return logic;
		}

		public string Code{
			get{
				return code;
			}
			set{
				code=value;
			}
		}

		public VPType Type{
			get{
				return type.TSelf;
			}
		}

		public VPEvalType EvalType{
			get{
				return type.TEval;
			}
		}

		public VPTypePair TypePair{
			get{
				return type;
			}
			set{
				type=value;
			}
		}

		public string Text{
			get{
				return text;
			}
			set{
				text=value;
			}
		}

		public string Name{
			get{
				return name;
			}
			set{
				name=value;
			}
		}
	}
}
