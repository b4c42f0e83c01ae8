/*
 * Carries one message between the kernel and Python: an internal operation, a Python opcode, a
 * list of string parameters and a trailing data string. PythonDecoder fills it from incoming text,
 * and ToString writes the same length-prefixed layout back out.
 */
using System;

namespace PocketCoder.ExeCom
{
    class DataPackage
    {
        private InternConfig.Operation myOperation;
        /// <summary>
        /// Constructors that take no opcode leave it at STDIN.
        /// </summary>
        private PythonConfig.OPCODE myOpcode = PythonConfig.OPCODE.STDIN;
        private String[] parameter;
        private String daten;

        public DataPackage() { }

        public DataPackage(InternConfig.Operation myOperation)
        {
            this.myOperation = myOperation;
        }
       
        /// <summary>
        /// The operation keeps its default value; params lets callers list parameters inline or
        /// pass none, which gives an empty array.
        /// </summary>
        public DataPackage(PythonConfig.OPCODE myOpcode, String daten, params String[] parameter)
        {
            this.myOpcode = myOpcode;
            this.daten = daten;
            this.parameter = parameter;
        }

        public DataPackage(InternConfig.Operation myOperation, PythonConfig.OPCODE myOpcode)
        {
            this.myOpcode = myOpcode;
            this.myOperation = myOperation;
        }

        /// <summary>
        /// Chained so that the operation is set first; the parameter array stays null with this
        /// constructor.
        /// </summary>
        public DataPackage(InternConfig.Operation myOperation, String daten) : this(myOperation)
        {
            this.daten = daten;
        }

        public DataPackage(InternConfig.Operation myOperation, String daten, params String[] parameter)
            : this(myOperation, daten)
        {
            this.parameter = parameter;
        }

        public String Daten
        {
            get { return daten; }
            set { daten = value; }
        }

        public String[] Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        /// <summary>
        /// Read-only: only a constructor sets the operation.
        /// </summary>
        public InternConfig.Operation Funktion
        {
            get { return myOperation; }
        }

        public PythonConfig.OPCODE OPCODE
        {
            get { return myOpcode; }
            set { myOpcode = value; }
        }

        /// <summary>
        /// The message as PythonEncoder writes it: the opcode's char, then each parameter as its
        /// length, "." and its text; parameter must be non-null.
        /// </summary>
        public override String ToString()
        {
            // Casting the enum gives its character, so RUN gives "2"; with parameters {"mod"} and
            // daten "x", the result is "23.modx".
            String _ret = (char)this.myOpcode + "";
            foreach (String s in this.parameter)
            {
                _ret += s.Length + "." + s;
            }
            // A null daten adds nothing, because string concatenation treats null as empty.
            return _ret + daten;
        }
    }
}
