using System;
using System.Collections;
using System.Xml.Serialization;
using System.IO;

namespace Entities
{
	/// <summary>
	/// Also acts as its own IComparer so binary searches can compare a Module with a name string.
	/// </summary>
	public class ModuleList : IEnumerable, IComparer
    {
        #region Attributen

    		private ArrayList myModules;
    		private bool isSorted;

        #endregion
        #region Konstruktor

            public ModuleList()
            {
                this.myModules = new ArrayList();
                this.isSorted = true;
            }
        #endregion
        #region Methoden

    		/// <summary>Entfernt alle NICHTaktiven ModuleTOs aus der Liste</summary>
    		public void RemoveNonActive()
    		{
    			// The index is decremented after RemoveAt so the element that moved into this slot
    			// is checked too.
    			for ( int i = 0; i < this.myModules.Count; ++i )
    			{
    				if ( ( (Module)this.myModules[ i ] ).Status != ModuleStatus.ACTIVE )
    				{
    					this.myModules.RemoveAt( i );
    					i--;
    				}
    			}
    		}

            /// <summary> Fügt ein Modul am Ende der Liste an </summary>
            /// <param name="me">Das hinzuzufügende Modul</param>
            /// <returns>Den Index des hinzugefügten Moduls</returns>
            public int Add( Module me )
            {
                this.isSorted = false;
                return this.myModules.Add(me);
            }

            
            public void Remove( Module me )
            {
                this.isSorted = false;
                this.myModules.Remove(me);
            }

            /// <summary> Setzt / ermittelt das Modul an der angegebenen Listenposition </summary>
            public Module this[int index]
            {
                get
                {
                	// Negative indexes return null instead of throwing; indexes past Count still
                	// throw.
                	if ( index >= 0 )
                	{
                  		return (Module)this.myModules[index];
                   	}

                	return null;
                }
                set 
                { 
                    // Raising Capacity does not raise Count, so setting past the end still throws.
                    if ( myModules.Capacity <= index )
                        myModules.Capacity = index + 1;
                    
                    myModules[ index ] = value;
                    this.isSorted = false;
                }
            }

            /// <summary> Fügt das Modul an der angegebenen Stelle hinzu </summary>
            /// <param name="index">Die gewünschte Position</param>
            /// <param name="me">Das einzufügende Modul</param>
            public void Insert( int index, Module me )
            {
                this.isSorted = false;
                this.myModules.Insert(index, me);
            }
            
            /// <summary>Ermittelt / setzt die interne Kapazität der Modulliste</summary>
            public int Capacity
            {
                get{return myModules.Capacity;}
                set{this.myModules.Capacity = value;}
            }

            public int Count
            {
                get{return myModules.Count;}
            }

            /// <summary>
            /// Sortiert die Liste, so dass Methoden wie Contains/IndexOf später schnell arbeiten können.
            /// </summary>
            public void Sort()
            {
                this.myModules.Sort();
                this.isSorted = true;
            }

            /// <summary>
            /// Prüft, ob sich das ModuleTO in der Liste befindet.
            /// </summary>
            public bool Contains(Module mod)
            {
                return this.myModules.Contains(mod);
            }

            /// <summary>
            /// Prüft anhand des Modulnamens, ob das Module vorhanden ist
            /// </summary>
            public bool Contains(String modulName)
            {
                // Name lookups sort first when needed, because BinarySearch needs the list in name
                // order.
                if (!isSorted) Sort();
                return this.myModules.BinarySearch(0, this.myModules.Count, modulName, this) >= 0;
            }

            /// <summary>
            /// Ermittelt den Index des angegebenen ModuleTOs
            /// </summary>
            public int IndexOf(String modulName)
            {
                if (!isSorted) Sort();
                return this.myModules.BinarySearch(0, this.myModules.Count, modulName, this);
            }

    		/// <summary>Merget die Liste mit der ÜBERGEBENEN Liste und übernimmt nicht dort nicht enthaltene ModuleTOs in diese</summary>
    		/// <returns>Alle nicht hier vorhandenen ModuleTOs</returns>
            public ModuleList Merge(ModuleList addme)
            {
            	// Modules moved into this list are removed from addme, and i steps back so none is
            	// skipped; addme keeps only names already present here.
            	for ( int i = 0; i < addme.Count; i++ )
            	{
            		Module mod = addme[ i ];

            		if ( this.IndexOf( mod.Name ) < 0 )
            		{
						this.Add( mod );
						addme.myModules.RemoveAt( i );
						i--;
            		}
                }

            	this.Sort();

            	// null means every module was taken over.
            	if ( addme.Count == 0 )
            		return null;

            	return addme;
            }

            public override string ToString()
            {
                String str = "";
                foreach (Object obj in myModules)
                {   
                    str += "Module: " + obj.ToString();
                }
                return str;
            }
        #endregion

            #region IEnumerable Member

            public System.Collections.IEnumerator GetEnumerator()
            {
                return this.myModules.GetEnumerator();
            }

            #endregion

            #region SearchHelpers

            public int Compare(Object x, Object y)
            {
                if (x is Module && y is String)
                {
                    return ((Module)x).Name.CompareTo((String)y);
                }
			
                if (y is Module && x is String)
                {
                    return ((Module)y).Name.CompareTo((String)x);
                }

                // Two modules or two strings are never compared here; they just give -1.
                return -1;
            }

            #endregion

            /// <summary>
            /// Loescht alle Module, die nicht gefunden werden.
            /// </summary>
            internal void Validate()
            {
                // Removes modules whose Path no longer exists on disk, stepping back after each
                // removal.
                for (int i = 0; i < myModules.Count; ++i)
                {
                    if (!File.Exists(this[i].Path))
                    {
                        myModules.RemoveAt(i);
                        --i;
                    }
                }
            }
    }
}
