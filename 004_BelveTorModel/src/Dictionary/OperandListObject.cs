using System.IO;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// BufferDictionary OPERAND LIST Type (OPERAND_LIST). Represents the Operand list type in the
    /// BufferDictionary.
    /// </summary>
    public class OperandListObject : DictionaryObject
    {
        public OperandListObject(AccessType accessType, string textID, int numericID, int resourceID)
            :base(ObjectType.OPERAND_LIST, accessType, textID, numericID,resourceID)
        { }

        /// <summary>
        /// Decodes the value as a length-prefixed BinaryReader string, a 7-bit length followed by
        /// UTF-8 bytes.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            return (reader.ReadString());
        }
    }
}
