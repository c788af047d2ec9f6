/*
 * A tree node of the device dictionary. It has a type, a dotted text ID and a numeric ID, and owns
 * a list of child nodes and a list of dictionary objects. AddSubNode attaches children, and
 * AddObject attaches objects but only those whose type appears in
 * DeviceDictionary.SupportedObjectTypes. Find walks the tree depth-first to locate a node by its
 * full text ID.
 */
using System;
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary Node. Represents a node (aka "group") in the Device Dictionary.
    /// A Node can contain multiple sub-nodes as well as zero or multiple Entries.
    /// This class is used as the foundation for <see cref="ToolRootNode"/>, <see cref="ToolGroupNode"/>, etc.
    /// </summary>
    public class Node
    {
        private readonly NodeType _NodeType;
        private readonly string _TextID;
        private readonly int _NumericID;
        private readonly List<Node> _SubNodes = new List<Node>();
        private readonly List<DictionaryObject> _Objects = new List<DictionaryObject>();
        private readonly bool _IsReferenceNode;

        /// <summary>
        /// Used by the tool node subclasses; nodes built this way have numeric ID 0 and
        /// IsReferenceNode false.
        /// </summary>
        protected Node(NodeType nodeType, string textID)
        {
            _NodeType = nodeType;
            _TextID = textID;
            _NumericID = 0;
        }
        public Node(NodeType nodeType, string textID, int numericID)
        {
            _NodeType = nodeType;
            _TextID = textID;
            _NumericID = numericID;
        }
        public Node(NodeType nodeType, string textID, int numericID, bool isReferenceNode)
        {
            _NodeType = nodeType;
            _TextID = textID;
            _NumericID = numericID;
            _IsReferenceNode = isReferenceNode;
        }

        #region Actions
        public void AddSubNode(Node newSubNode)
        {
            if (newSubNode == null)
                throw new System.ArgumentNullException("newSubNode");
            _SubNodes.Add(newSubNode);
        }

        public void AddObject(DictionaryObject newObject)
        {
            if (newObject == null)
                throw new System.ArgumentNullException("newObject");
            // Checked against the static list on every add, so an object of a type missing from
            // that list is rejected with a plain Exception and not stored.
            if (!DeviceDictionary.SupportedObjectTypes.Contains(newObject.ObjectType))
                throw new Exception("Unsupported type detected");
            _Objects.Add(newObject);
        }


        #endregion Actions

        #region Properties
        public NodeType NodeType
        {
            get { return _NodeType; }
        }
        public string TextID
        {
            get { return _TextID; }
        }
        public int NumericID
        {
            get { return _NumericID; }
        }

        /// <summary>
        /// Returns the live list; items added to it directly skip the null and type checks of
        /// AddSubNode and AddObject.
        /// </summary>
        public List<Node> SubNodes
        {
            get { return _SubNodes; }
        }

        public List<DictionaryObject> Objects
        {
            get { return _Objects; }
        }

        public bool IsReferenceNode
        {
            get { return _IsReferenceNode; }
        }

        public string ShortTextID
        {
            get
            {
                // Keeps the last dot-separated segment: "Sensor.Inspection.Tools" gives "Tools".
                // Empty segments are dropped, so "a.b." gives "b". A text ID with no non-empty
                // segment leaves fields empty, and index -1 then throws.
                var fields = _TextID.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                return fields[fields.Length - 1];
            }
        }
        #endregion Properties

        public Node Find(string textId)
        {
            return Find(this, textId);
        }

        /// <summary>
        /// Searches in pre-order, comparing full text IDs exactly. A node is tested before its
        /// children, and children in list order, so with duplicate IDs the first one reached wins.
        /// Returns null when nothing matches. This instance is not used, so any subtree can be
        /// searched.
        /// </summary>
        public Node Find(Node node, string textId)
        {
            if (node.TextID == textId)
                return node;

            foreach (Node subNode in node.SubNodes)
            {
                Node result = Find(subNode, textId);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
