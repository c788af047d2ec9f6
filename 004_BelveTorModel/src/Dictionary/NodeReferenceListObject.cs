/*
 * NODE_REFERENCE_LIST dictionary object whose value is read from a binary stream as one
 * length-prefixed string by BinaryReader.ReadString.
 */
using System.IO;

namespace BelveTor.Model.Dictionary
{
    public class NodeReferenceListObject: DictionaryObject
    {
        public NodeReferenceListObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.NODE_REFERENCE_LIST, accessType, textID, numericID, resourceID)
        { }

        public override string ToString(BinaryReader reader)
        {
            return (reader.ReadString());
        }
    }
}
