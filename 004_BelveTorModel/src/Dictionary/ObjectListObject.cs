namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary OBJECT_LIST Entry Type (OBJECT_LIST). This type is used to represent generic Object Lists.
    /// </summary>
    public class ObjectListObject : DictionaryObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ObjectListObject(AccessType accessType, string textID, int numericID, int resourceID, MultiKeyDictionary<int, string, string> typeDefs)
            : base(ObjectType.OBJECT_LIST, accessType, textID, numericID, resourceID)
        {
            // The type definitions are assigned through the base TypeDefs member, so later lookups
            // can resolve the list's element layout by ID or by name.
            this.TypeDefs = typeDefs;
        }
    }
}
