/*
 * Dictionary object of kind BOOLEAN that adds a default value, fixed at construction and exposed
 * read-only through DefaultValue.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class BooleanObject : DictionaryObject
    {
        private readonly bool _DefaultValue;

        public BooleanObject(AccessType accessType, string textID, int numericID, int resourceID, bool defaultValue)
            : base(ObjectType.BOOLEAN, accessType, textID, numericID, resourceID)
        {
            _DefaultValue = defaultValue;
        }

        public bool DefaultValue { get { return _DefaultValue; } }
    }
}
