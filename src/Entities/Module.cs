using System;
using System.Xml.Serialization;

namespace Entities
{
    ///<summary>
    /// Repräsentiert vereinfachtes Modul
    /// </summary>
    public class Module : IComparable
    {
        #region Attribute
            private String _name;
            private ModuleStatus status;
            private ModuleMode modus;
            private String path;
        #endregion
        #region Konstruktoren
            /// <summary>
            /// Parameterless constructor for XML serialization.
            /// </summary>
            private Module()
            { }
            public Module(String name)
            {
                this._name = name;
            }
            public Module(String name,ModuleMode mod): this(name)
            {
                this.modus = mod;
            }
            public Module(String name, ModuleMode mod, ModuleStatus stat): this(name,mod)
            {
                this.status = stat;
            }
        #endregion
        #region Interface
            public String Path
            { 
                get { return path; }
                set { this.path = value; }
            }
            public override string ToString()
            {
                return _name + " "+ modus;
            }
            ///<summary>gibt den Namen eines Moduls</summary>
            public String Name
            {
                get{return this._name;}
            set{this._name = value;}
            }
            ///<summary>gibt den Modus an in dem ein Modul laufen kann</summary>
            public ModuleMode Modus
            {
                get{return this.modus;}
                set{this.modus = value;}
            }
            ///<summary> Python Status eines Moduls.
            /// mit diesem Wert wird gesteuert ob es schon/noch aktiv ist und somit aufrufbar</summary>
            public ModuleStatus Status
            {
                get{return this.status;}
                set{this.status = value;}
            }

        #endregion
            /// <summary>
            /// CompareTo für Moduleinträge. Nötig für die Sortierung.
            /// </summary>
            /// <param name="you">Verglichen wird mit this.Name</param>
            public int CompareTo(object you)
            {
                // Sorting is by name alone; comparing with anything other than a Module gives -1.
                if (you is Module)
                {
                    return String.Compare(this._name, ((Module)you).Name);
                }
                else
                {
                    return -1;
                }
            }
    }
}
