/*
 * Dictionary object of kind BYTE_ARRAY, adding nothing to the identity and access data held by the
 * base.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class ByteArrayObject : DictionaryObject
    {
        public ByteArrayObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.BYTE_ARRAY, accessType, textID, numericID, resourceID)
        {
        }
    }
}
