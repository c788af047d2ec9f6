/*
 * Dictionary object of kind METHOD whose parameters are its sub-objects.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class CommandObject : DictionaryObject
    {
        private readonly bool _DefaultValue;

        /// <summary>
        /// Reads and writes SubObjects directly, so setting Parameters replaces the base class's
        /// sub-object list.
        /// </summary>
        public List<DictionaryObject> Parameters { get { return this.SubObjects; } set { this.SubObjects = value; } }

        public CommandObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.METHOD, accessType, textID, numericID, resourceID)
        {
        }
    }
}
