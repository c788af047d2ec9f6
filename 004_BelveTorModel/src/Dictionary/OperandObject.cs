/*
 * Operand entry whose target is chosen by four mutable members: a tool index, the operand's
 * numeric ID, an optional element index and an optional regular expression on the target's text
 * ID. Neither constructor sets them, so they start at 0 or null. ToString builds a readable label
 * from the text ID and these members.
 */
namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary OPERAND Entry (OPERAND). Represents the Operand type in the DeviceDictionary.
    /// </summary>
    public class OperandObject : DictionaryObject
    {
        int _ToolIndex;
        int _OperandNumericId;
        int _OptionalIndex;
        string _OptionalRegex;

        public OperandObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.OPERAND, accessType, textID, numericID, resourceID)
        { }

        /// <summary>
        /// Placeholder operand with text ID "Empty", access NONE and numeric and resource IDs 0.
        /// </summary>
        public OperandObject()
            : base(ObjectType.OPERAND, AccessType.NONE, "Empty", 0, 0)
        { }

        public int ToolIndex
        {
            get { return _ToolIndex; }
            set { _ToolIndex = value; }
        }

        public int OperandNumericId
        {
            get { return _OperandNumericId; }
            set { _OperandNumericId = value; }
        }


        public int OptionalIndex
        {
            get { return _OptionalIndex; }
            set { _OptionalIndex = value; }
        }

        /// <summary>
        /// For a string-based access operand, this member contains a regular expression for matching the target node's Text ID.
        /// </summary>
        public string OptionalRegex
        {
            get { return _OptionalRegex; }
            set { _OptionalRegex = value; }
        }

        public override string ToString(System.IO.BinaryReader reader)
        {
            return (base.ToString(reader));
        }

        public override string ToString()
        {
            var id = TextID;
            const string toolPrefix = "Sensor.Inspection.Tools.";
            if (id.Contains(toolPrefix))
            {
                id = id.Substring(toolPrefix.Length);
                var index = id.IndexOf(".");
                var toolType = id.Substring(0, index);
                id = id.Substring(index + 1);
                id = string.Format("{0}{1} - {2}", toolType, ToolIndex.ToString("D2"), id);
                // A non-empty regex takes precedence over OptionalIndex. An OptionalIndex of 0
                // adds no element suffix.
                if (!string.IsNullOrEmpty(OptionalRegex))
                {
                    id = string.Format("{0} Element Specification:[{1}]", id, OptionalRegex);
                }
                else if (OptionalIndex != 0)
                {
                    // Example: "Sensor.Inspection.Tools.Edge.Results.Points" with ToolIndex 7 and
                    // OptionalIndex 4 gives "Edge07 - Results.Points Element(4)". With
                    // OptionalRegex "^P" set, it gives "Edge07 - Results.Points Element
                    // Specification:[^P]" instead.
                    id = string.Format("{0} Element({1})", id, OptionalIndex);
                }
            }
            return id;
        }
    }
}
