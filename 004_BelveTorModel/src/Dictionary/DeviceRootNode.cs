/*
 * Node of type DEVICE_ROOT, built from a text ID alone or from a text ID plus a numeric ID.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class DeviceRootNode : Node
    {
        public DeviceRootNode(string textID)
            : base(NodeType.DEVICE_ROOT, textID)
        {
        }

        public DeviceRootNode(string textID, int numericID)
            : base(NodeType.DEVICE_ROOT, textID, numericID)
        {
        }
    }
}
