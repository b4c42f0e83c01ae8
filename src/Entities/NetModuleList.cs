/*
 * Plain container whose ArrayList is serialized as one XML element per item, each typed as a
 * string.
 */
using System.Collections;
using System.Xml.Serialization;


namespace Entities
{
    public class NetModuleList
    {
        #region Attributes

        [XmlElement(typeof(string))]
        public ArrayList xmlModules;

        #endregion
        #region Konstruktor
            public NetModuleList()
            {
                this.xmlModules = new ArrayList();
            }

        #endregion
    }
}
