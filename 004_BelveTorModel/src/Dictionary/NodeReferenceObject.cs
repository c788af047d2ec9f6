/*
 * Describes a pointer to a value inside one tool of an inspection. ToolId is matched against a
 * tool's InstanceLifeTimeID, NodeReferenceNumericId names the value within that tool, and
 * NodeReferenceIndex and NodeReferenceMember further qualify it. FindValue resolves the pointer
 * against an Inspection, ToString builds a readable label from the text ID, and == compares every
 * identifying field. The locator fields are mutable, so Clone copies them into a new instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// BufferDictionary NODE_REFERENCE Type (NODE_REFERENCE). Represents a NODE_REFERENCE type in the Device Dictionary.
    /// </summary>
    [DebuggerDisplay("NodeReferenceObject({ToolId},{NodeReferenceNumericId},{NodeReferenceIndex},{NodeReferenceMember})")]
    public class NodeReferenceObject : DictionaryObject, ILanguageResource
    {
        private int _NodeReferenceNumericId;
        private int _NodeReferenceIndex;
        private int _NodeReferenceMember;

        /// <summary>
        /// The referenced value's ID starts out equal to this object's own numeric ID, with tool,
        /// index and member all 0.
        /// </summary>
        public NodeReferenceObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.NODE_REFERENCE, accessType, textID, numericID, resourceID)
        {
            ToolId = 0;
            _NodeReferenceNumericId = numericID;
            _NodeReferenceIndex = 0;
            _NodeReferenceMember = 0;
        }
        public NodeReferenceObject(AccessType accessType, string textID, int numericID, int resourceID, int toolId, int index, int member)
            : base(ObjectType.NODE_REFERENCE, accessType, textID, numericID, resourceID)
        {
            ToolId = toolId;
            _NodeReferenceNumericId = numericID;
            _NodeReferenceIndex = index;
            _NodeReferenceMember = member;
        }

        /// <summary>
        /// Empty placeholder: ToolId and NodeReferenceNumericId are both 0, so FindValue returns
        /// null for it.
        /// </summary>
        public NodeReferenceObject()
            : base(ObjectType.NODE_REFERENCE, AccessType.NONE, "Empty", 0, 0)
        { }

        public NodeReferenceObject Clone()
        {
            // NodeReferenceNumericId is set again after construction because the constructor
            // initialises it from NumericID. Without this, a value changed through the setter
            // would be lost.
            return new NodeReferenceObject(AccessType, TextID, NumericID, ResourceID, ToolId, NodeReferenceIndex,NodeReferenceMember) { NodeReferenceNumericId = NodeReferenceNumericId };
        }

        /// <summary>
        /// Same as Clone but with index and member replaced, so the copy can point at another
        /// element of the same tool value.
        /// </summary>
        public NodeReferenceObject Clone(int indexId, int memberId)
        {
            return new NodeReferenceObject(AccessType, TextID, NumericID, ResourceID, ToolId, indexId, memberId) { NodeReferenceNumericId = NodeReferenceNumericId };
        }
        public int ToolId { get; set; }

        public int NodeReferenceNumericId
        {
            get { return _NodeReferenceNumericId; }
            set { _NodeReferenceNumericId = value; }
        }

        public int NodeReferenceIndex
        {
            get { return _NodeReferenceIndex; }
            set { _NodeReferenceIndex = value; }
        }

        public int NodeReferenceMember
        {
            get { return _NodeReferenceMember; }
            set { _NodeReferenceMember = value; }
        }

        public override string ToString(BinaryReader reader)
        {
            return (base.ToString(reader));
        }

        public DataValue FindValue(Inspection inspection)
        {
            // A zero tool ID together with a zero value ID means the reference is unset. If only
            // one of them is zero, the search still runs.
            if(ToolId==0 && NodeReferenceNumericId==0)
                return null;

            // Uses the first tool whose InstanceLifeTimeID equals ToolId. If none matches, it
            // throws an ArgumentException instead of returning null.
            var tool = inspection.Tools.FirstOrDefault(t => t.InstanceLifeTimeID == ToolId);
            if (tool == null)
                throw new ArgumentException("inspection", "can not find tool with index");

            return tool.GetDataValue(NodeReferenceNumericId);
        }

        public override string ToString()
        {
            var id = TextID;
            // Only text IDs containing this prefix are reformatted; others are returned unchanged.
            const string toolPrefix = "Sensor.Inspection.Tools.";
            if (id.Contains(toolPrefix))
            {
                // Example: "Sensor.Inspection.Tools.Blob.Results.Count" with ToolId 3, member 2
                // and index 5 becomes "Blob03 - Results.Count.2[5]". The text after the prefix
                // must contain a dot; otherwise IndexOf returns -1 and Substring throws.
                id = id.Substring(toolPrefix.Length);
                var index = id.IndexOf(".");
                var toolType = id.Substring(0, index);
                id = id.Substring(index + 1);
                // D2 pads the tool ID to at least two digits: 3 gives "03", while 123 stays "123".
                id = string.Format("{0}{1} - {2}", toolType, ToolId.ToString("D2"), id);
                if (_NodeReferenceMember != 0)
                {
                    id = string.Format("{0}.{1}", id, _NodeReferenceMember);
                }
                if(_NodeReferenceIndex != 0)
                {
                    id = string.Format("{0}[{1}]", id, _NodeReferenceIndex);
                }
            }
            return id;
        }

        public string TextKeyName
        {
            // Resource key; for text ID "Sensor.Inspection" it is "VCI_SENSOR_INSPECTION".
            get { return $"VCI_{TextID.ToUpperInvariant().Replace(".", "_")}"; }
        }

        /// <summary>
        /// Last dot segment of TextID. Empty entries are kept, so a trailing dot yields an empty
        /// string.
        /// </summary>
        public string TextFallbackValue { get { return TextID.Split(new char[]{'.'}).LastOrDefault(); } }

        /// <summary>
        /// The casts to object stop the null checks from re-entering this operator. Members other
        /// than those listed below, such as TypeDefs, are not compared.
        /// </summary>
        public static bool operator == (NodeReferenceObject a, NodeReferenceObject b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
                return true;

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
                return false;

            // Return true if the fields match:
            return
                a.ToolId == b.ToolId &&
                a.NodeReferenceNumericId == b.NodeReferenceNumericId &&
                a.NodeReferenceIndex == b.NodeReferenceIndex &&
                a.NodeReferenceMember == b.NodeReferenceMember &&
                a.ObjectType == b.ObjectType &&
                a.AccessType == b.AccessType &&
                a.TextID == b.TextID &&
                a.NumericID == b.NumericID &&
                a.ResourceID == b.ResourceID &&
                a.PhysicalType == b.PhysicalType &&
                a.Physicality == b.Physicality;
        }

        public static bool operator != (NodeReferenceObject a, NodeReferenceObject b)
        {
            return !(a == b);
        }
    }
}
