/*
 * Adapts the translator to the Storable and Storage interfaces. getStorage wraps this object in a
 * VPCodeStorage, whose write makes the environment's translator emit into the given stream;
 * reading is not supported.
 */
using System.IO;
using System;
namespace PocketCoder.VP.VPTranslation
{
    public class VPTranslationStoreable : Storable
    {
        public VPTranslationStoreable()
        {
        }

        #region Storable Member

        public Storage getStorage()
        {
            return new VPCodeStorage(this);
        }

        #endregion Storable Member

        public class VPCodeStorage : Storage
        {
            private VPTranslationStoreable storable;

            public VPCodeStorage()
            {
            }

            public VPCodeStorage(VPTranslationStoreable storable)
            {
                this.storable = storable;
            }

            #region Storage Member

            public void write(Stream stream)
            {
                // The output comes from the global environment's translator, not from the wrapped
                // storable.
                VPEnvironment.Instance.Translator.Translate(stream);
            }
            public void read(Stream stream)
            {
                throw new NotImplementedException(Resources.getStr("Not supported"));
            }

            public Storable getStoreable()
            {
                // Returns null when the storage was built with the parameterless constructor.
                return storable;
            }

            #endregion Storage Member
        }
    }
}
