using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The Tool Results Node.
    /// </summary>
    public class ToolResultsNode : Node
    {
        /// <summary>
        /// Numeric ID is always 0.
        /// </summary>
        public ToolResultsNode(string textID)
            : base(NodeType.TOOL_RESULTS, textID)
        { }
    }
}
