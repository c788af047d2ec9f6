using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The Tool Inputs Node
    /// </summary>
    public class ToolInputsNode : Node
    {
        /// <summary>
        /// Numeric ID is always 0.
        /// </summary>
        public ToolInputsNode(string textID)
            : base(NodeType.TOOL_INPUTS, textID)
        { }
    }
}
