/*
 * Root node of one tool's dictionary subtree, tagged TOOL_ROOT with numeric ID 0. It records the
 * tool's ToolType and exposes its inputs and results children by position.
 */
namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The Root Node for all of the Tool Dictionary data.
    /// </summary>
    public class ToolRootNode : Node
    {
        private ToolType _ToolType;

        public ToolRootNode(string textID, ToolType toolType)
            : base(NodeType.TOOL_ROOT, textID)
        {
            _ToolType = toolType;
        }

        public ToolType ToolType
        {
            get { return _ToolType; }
        }

        public ToolInputsNode Inputs
        {
            // Assumes the inputs node was added first and the results node second. A child of
            // another type gives null, and fewer children makes the list index throw.
            get { return SubNodes[0] as ToolInputsNode; }
        }

        public ToolResultsNode Results
        {
            get { return SubNodes[1] as ToolResultsNode; }
        }
    }
}
