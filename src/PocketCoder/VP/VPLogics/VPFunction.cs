/*
 * Logic entry that also holds an ordered list of argument logics and an infix flag, with the code
 * string passed straight to the base.
 */
using System.Collections.Generic;

using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics {
	public class VPFunction : VPLogic {

		bool infix;
		List<VPLogic> logicList = new List<VPLogic>();

		public VPFunction(string name,string text,VPTypePair typePair,VPConstraintCheck constraint,string code,bool infix,VPLogic[] logicArray) : base(name,text,typePair,constraint){
			this.infix=infix;
			Code=code;
			// A null array leaves the function with zero arguments.
			if(logicArray!=null) foreach(VPLogic logic in logicArray) logicList.Add(logic);
		}
		
		public VPLogic this [int index]{
			get{
				// An out-of-range index returns null instead of throwing, e.g. with Args 2,
				// this[2] is null.
				return (index<0 || index>=Args) ? null : logicList[index];
			}
		}

		public int Args{
			get{
				return logicList.Count;
			}
		}

		public bool Infix{
			get{
				return infix;
			}
		}
	}
}
