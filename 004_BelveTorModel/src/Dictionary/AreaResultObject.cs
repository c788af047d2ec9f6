/*
 * Dictionary object of kind AREA_RESULT that keeps the supplied type definitions in TypeDefs.
 */
using System.Collections.Generic;
using System.IO;

namespace BelveTor.Model.Dictionary
{
    public class AreaResultObject : DictionaryObject
    {
        public AreaResultObject(AccessType accessType, string textID, int numericID, int resourceID, MultiKeyDictionary<int, string, string> typeDefs)
            : base(ObjectType.AREA_RESULT, accessType, textID, numericID, resourceID)
        {
            this.TypeDefs = typeDefs;
        }

        /// <summary>
        /// Overrides only to delegate, so decoding from the reader is exactly the base class
        /// behaviour.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }
    }
}
