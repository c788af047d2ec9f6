/*
 * Dictionary object of kind BASE, carrying only the identity and access data held by the base
 * class.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class BaseTypeObject : DictionaryObject
    {
        public BaseTypeObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.BASE, accessType, textID, numericID, resourceID)
        {
        }
    }
}
