using System.IO;
using System.Text;

namespace BelveTor.Model.MotorControl
{
    /// <summary>
    /// One entry of a generic reference list. The list reads the entry's block id and lets the
    /// entry decode the body that follows; writes send each entry's Encode text.
    /// </summary>
    public abstract class GenericReferenceListItem
    {
        protected GenericReferenceListItem(uint blockId)
        {
            BlockId = blockId;
        }

        public uint BlockId { get; private set; }

        /// <summary>
        /// Reads the entry's body (after its block id).
        /// </summary>
        public abstract void Decode(BinaryReader streamReader, int streamLengthBytes, bool isBinary);

        /// <summary>
        /// The entry in the text form a write sends.
        /// </summary>
        public abstract string Encode();
    }

    /// <summary>
    /// A reference to a VCI input or output block: the tool (by life time ID), the value's
    /// numeric ID, an optional index, index expression and member. The body has the layout of an
    /// operand list record: Int32 tool ID, numeric ID and index, 20 bytes of UTF-8 expression
    /// (NUL padded), Int32 member.
    /// </summary>
    public class GenericReferenceListVciNode : GenericReferenceListItem
    {
        private const int REGEX_FIELD_BYTES = 20;

        public GenericReferenceListVciNode(uint blockId)
            : base(blockId)
        {
        }

        public int ToolId { get; private set; }
        public int OperandNumericId { get; private set; }
        public int OptionalIndex { get; private set; }
        public string OptionalRegex { get; private set; }
        public int OptionalMember { get; private set; }

        public override void Decode(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            ToolId = streamReader.ReadInt32();
            OperandNumericId = streamReader.ReadInt32();
            OptionalIndex = streamReader.ReadInt32();
            string regex = Encoding.UTF8.GetString(streamReader.ReadBytes(REGEX_FIELD_BYTES));
            int end = regex.IndexOf('\0');
            OptionalRegex = end >= 0 ? regex.Substring(0, end) : regex;
            OptionalMember = streamReader.ReadInt32();
        }

        /// <summary>
        /// "(block id:tool ID:numeric ID:index:expression:member)".
        /// </summary>
        public override string Encode()
        {
            return string.Format("({0}:{1}:{2}:{3}:{4}:{5})", BlockId, ToolId, OperandNumericId, OptionalIndex, OptionalRegex, OptionalMember);
        }

        public override bool Equals(object obj)
        {
            GenericReferenceListVciNode other = obj as GenericReferenceListVciNode;
            return other != null && BlockId == other.BlockId && ToolId == other.ToolId && OperandNumericId == other.OperandNumericId &&
                   OptionalIndex == other.OptionalIndex && OptionalRegex == other.OptionalRegex && OptionalMember == other.OptionalMember;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + BlockId.GetHashCode();
            hash = hash * 23 + ToolId;
            hash = hash * 23 + OperandNumericId;
            hash = hash * 23 + OptionalIndex;
            hash = hash * 23 + (OptionalRegex ?? string.Empty).GetHashCode();
            hash = hash * 23 + OptionalMember;
            return hash;
        }

        public override string ToString()
        {
            return Encode();
        }
    }
}
