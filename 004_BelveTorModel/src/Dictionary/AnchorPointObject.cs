/*
 * Dictionary object of kind ANCHOR_POINT. Identity and access data go to the base constructor, and
 * the given type definitions are stored in TypeDefs.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class AnchorPointObject : DictionaryObject
    {
        public AnchorPointObject(AccessType accessType, string textID, int numericID, int resourceID, MultiKeyDictionary<int, string, string> typeDefs)
            : base(ObjectType.ANCHOR_POINT, accessType, textID, numericID, resourceID)
        {
            this.TypeDefs = typeDefs;
        }
    }
}
