/*
 * Logic for a special form with its own code fragment plus an ordered list of sub-logics, each
 * paired with the code fragment stored at the same position in CodeList.
 */
using System;
using System.Collections.Generic;
using PocketCoder.VP.VPExceptions;


namespace PocketCoder.VP.VPLogics
{
    public class VPSpecialForm : VPLogic
    {
        private List<VPLogic> logicList = new List<VPLogic>();
        private List<string> codeList = new List<string>();

        /// <summary>
        /// codeArray[0] is the form's own code and codeArray[i + 1] belongs to logicArray[i], so
        /// codeArray needs at least one entry more than logicArray; two sub-logics need three
        /// strings.
        /// </summary>
        public VPSpecialForm(String name, String text, VPTypePair typePair, VPConstraintCheck constraint, String[] codeArray, 
                                params VPLogic[] logicArray)
            : base(name, text, typePair, constraint)
        {
            this.Code = codeArray[0];

            int i = 1;
            foreach (VPLogic logic in logicArray)
            {
                this.logicList.Add(logic);
                this.codeList.Add(codeArray[i++]);
            }
        }

        public VPLogic this[int index]
        {
            get
            {
                // An index out of range returns null instead of throwing.
                if (this.Length == 0 || index >= this.Length || index < 0)
                {
                    return null;
                }
                return this.logicList[index];
            }
        }

        public List<String> CodeList
        {
            get
            {
                return this.codeList;
            }
        }

        public int Length
        {
            get
            {
                return this.logicList.Count;
            }
        }
    }
}
