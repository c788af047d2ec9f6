using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// Class representing a “Tool Group Node”
    /// </summary>
    public class ToolGroupNode : Node
    {
        /// <summary>
        /// Numeric ID is always 0.
        /// </summary>
        public ToolGroupNode(string textID)
            : base(NodeType.TOOL_GROUP, textID)
        { }
    }
}
