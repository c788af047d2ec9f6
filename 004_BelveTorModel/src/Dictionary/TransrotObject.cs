namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary TRANSROT Entry Type (TRANSROT). This type is used to represent a TransRot structure (a transform for a 2D ROI). 
    /// It can only contain sub-entries and cannot contain sub-nodes.
    /// </summary>
    public class TransrotObject : DictionaryObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TransrotObject(AccessType accessType, string textID, int numericID, int resourceID, MultiKeyDictionary<int, string, string> typeDefs)
            : base(ObjectType.TRANSROT, accessType, textID, numericID, resourceID)
        {
            // The type definitions describe the structure's fields, and they are held in the base
            // TypeDefs member.
            this.TypeDefs = typeDefs;
        }
    }
}
