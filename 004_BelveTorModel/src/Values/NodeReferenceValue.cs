/*
 * Keeps a reference to one node, identified by a tool id, a node numeric id, an index and a
 * member, that must match one of an injected set of allowed entries. Binary and text input are
 * parsed into these four numbers and matched on tool id and node id against PossibleEntries. The
 * matching entry is cloned with the received index and member and becomes ActualValue; input that
 * matches nothing leaves ActualValue unchanged and returns false. InjectPossibleEntries has to run
 * before any stream is applied, because reading PossibleEntries throws while it is unset. Output
 * streams serialize PendingValue as text, and the sync hooks assign the same reference between
 * pending and actual.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
public class NodeReferenceValue : DataValue
{
    #region Initialization

    public NodeReferenceValue(bool isLocked,
                              NodeReferenceObject nodeReferenceObject,
                              uint instanceIndex,
                              ushort instanceLifeTimeID,
                              Common.TransformSettings transformSettings)
        : base(isLocked,
               nodeReferenceObject,
               instanceIndex,
               instanceLifeTimeID,
               transformSettings)
    {
        if (nodeReferenceObject == null)
            throw new ArgumentNullException("nodeReferenceObject");

        _Object = nodeReferenceObject;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// The sequence reference is stored as given. FirstOrDefault enumerates it on every lookup, so
    /// changes to a backing collection are seen later.
    /// </summary>
    public void InjectPossibleEntries(
        IEnumerable<NodeReferenceObject> possibleEntries)
    {
        _PossibleEntries = possibleEntries;
    }

    #endregion

    #region Public Properties

    public IEnumerable<NodeReferenceObject> PossibleEntries
    {
        get
        {
            // This throws instead of returning an empty sequence, so decoding before injection
            // ends in an exception.
            if (_PossibleEntries == null)
                throw new Exception("Possible entries list is null");

            return _PossibleEntries;
        }
    }

    public NodeReferenceObject ActualValue
    {
        get { return _ActualValue; }

        // The log line reads fields of both the old and the new value. The field starts as a new
        // NodeReferenceObject rather than null.
        private set
        {
            if (_ActualValue != value)
            {
                Log.DebugFormat("ActualValue.Enter ({0},{1},{2},{3}) => ({4},{5},{6},{7})",
                    _ActualValue.ToolId, _ActualValue.NodeReferenceNumericId, _ActualValue.NodeReferenceIndex, _ActualValue.NodeReferenceMember,
                    value.ToolId, value.NodeReferenceNumericId, value.NodeReferenceIndex, value.NodeReferenceMember);

                _ActualValue = value;
                FirePropertyChanged("ActualValue");
                Log.DebugFormat("ActualValue.Exit");
            }
        }
    }

    public NodeReferenceObject PendingValue
    {
        get { return _PendingValue; }

        // The lock state is read here but does not block the write. A change is announced only
        // when the new value compares unequal.
        set
        {
            // doesn't make sense to do write to a Locked value...
            bool isLocked = IsLocked;

            if (_PendingValue != value)
            {
                _PendingValue = value;
                FirePropertyChanged("PendingValue");
            }
        }
    }
    #endregion

    #region DataValue Overrides

    /// <summary>
    /// The binary form is two int32 values (tool id and node numeric id), optionally followed by an
    /// index and a member. With 8 to 15 bytes only the first two are read and index and member stay
    /// 0; with 16 or more bytes all four are read. Fewer than 8 bytes throws.
    /// </summary>
    protected override bool OnSetValueFromStream(BinaryReader streamReader,
        int streamLengthBytes, bool isBinary)
    {
        if (isBinary)
        {
            if (streamLengthBytes < 8)
                throw new Exception("Wrong streamLengthBytes for NodeReferenceObject type");

            int nodeReferenceIndex = 0;
            int nodeReferenceMember = 0;

            int toolID = streamReader.ReadInt32();
            int nodeNumericID = streamReader.ReadInt32();

            if (streamLengthBytes >= 16)
            {
                // Added in the future: optional future for tool sync
                nodeReferenceIndex = streamReader.ReadInt32();
                nodeReferenceMember = streamReader.ReadInt32();
            }

            Log.DebugFormat("NodeReferenceValue::OnSetValueFromStream: {0},{1},{2},{3}",
                toolID, nodeNumericID, nodeReferenceIndex, nodeReferenceMember);

            // Any NR index from cFoundation must have corresponding entry in possible entries
            NodeReferenceObject possibleEntry = PossibleEntries.FirstOrDefault
                (pe => pe.ToolId == toolID && pe.NodeReferenceNumericId == nodeNumericID);

            // Only tool id and node id were compared. The index and member from the stream are
            // applied through Clone, so the shared entry itself is not modified.
            if (possibleEntry != null)
            {
                NodeReferenceObject nodeReferenceObjectClone =
                    possibleEntry.Clone(nodeReferenceIndex, nodeReferenceMember);
                // Assigning through the setter makes the change get logged and announced.
                ActualValue = nodeReferenceObjectClone;
                return true;
            }
            else
                return false;
        }
        else
        {
            // Each byte is turned into one char by its code value, so the text is read one byte
            // per character.
            string stringOfChars = "";

            // Read out the whole data stream as char string
            if (streamLengthBytes > 0)
            {
                for (int i = 0; i < streamLengthBytes; i++)
                    stringOfChars += Convert.ToChar(streamReader.ReadByte()).ToString();
            }

            // ex:     (u_Ref:(AnchorID:InstanceIndex:PointID:Member))
            string[] parameters = Serializers.BaseSerializer.
                ParseSetNotationParameters(stringOfChars);

            // Fewer than two parts throws. A part that is not a number also throws, from
            // Convert.ToInt32.
            if (parameters.Length < 2)
            {
                string errorMsg =
                    string.Format("Incorrect number of parameters for NodeReferenceObject: {0}",
                        parameters.Length);
                Log.Error(errorMsg);
                throw new Exception(errorMsg);
            }

            int toolID = Convert.ToInt32(parameters[0]);
            int nodeNumericID = Convert.ToInt32(parameters[1]);
            int nodeReferenceIndex = 0;
            int nodeReferenceMember = 0;

            // Index and member are taken only when exactly four parts arrive. With two, three or
            // five parts both stay 0.
            if (parameters.Length == 4)
            {
                nodeReferenceIndex = Convert.ToInt32(parameters[2]);
                nodeReferenceMember = Convert.ToInt32(parameters[3]);
            }

            // Any NR index from control must have corresponding entry in possible entries
            NodeReferenceObject possibleEntry = PossibleEntries.FirstOrDefault
                (pe => pe.ToolId == toolID && pe.NodeReferenceNumericId == nodeNumericID);

            if (possibleEntry != null)
            {
                NodeReferenceObject nodeReferenceObjectClone =
                    possibleEntry.Clone(nodeReferenceIndex, nodeReferenceMember);
                ActualValue = nodeReferenceObjectClone;
                Log.DebugFormat("NodeReferenceValue::OnSetValueFromStream: {0}",
                    nodeReferenceObjectClone);
                return true;
            }
        }

        // Only text input whose ids match no entry reaches this point; every other path has
        // already returned.
        Log.DebugFormat("OnSetValueFromStream Stream: {0}", ActualValue);
        return false;
    }

    /// <summary>
    /// Serializes PendingValue, not ActualValue, as "(tool:node:index:member)". For example, tool
    /// 3, node 12, index 0 and member 1 give "(3:12:0:1)".
    /// </summary>
    public override bool OnGetValueToStream(BinaryWriter streamWriter)
    {
        string dataString = string.Format("({0}:{1}:{2}:{3})",
            _PendingValue.ToolId,
            _PendingValue.NodeReferenceNumericId,
            _PendingValue.NodeReferenceIndex,
            _PendingValue.NodeReferenceMember);

        Log.DebugFormat("OnGetValueToStream:{0}", dataString);

        // Each char is written through the BinaryWriter's encoding with no length prefix.
        foreach (var c in dataString)
            streamWriter.Write(c);

        return true;
    }

    // NOTE:  This does not set PendingValue = ActualValue.Clone()...
    protected override void OnSynchPendingToActual()
    {
        // After this both properties refer to the same instance. PendingValue notifies only if it
        // held a different value.
        PendingValue = ActualValue;
    }

    protected override void OnSynchActualToPending()
    {
        // This is the opposite direction: the pending reference becomes actual, with logging and
        // notification through the ActualValue setter.
        ActualValue = PendingValue;
    }
    #endregion

    #region string overrides

    public override string ToString()
    {
        return ActualValue.ToString();
    }

    /// <summary>
    /// Unlike ToString, this returns only the short text id of the actual value, and it is a
    /// method, not a property.
    /// </summary>
    public string FriendlyString()
    {
        return ActualValue.ShortTextID;
    }
    #endregion

    #region Private Fields

    private readonly NodeReferenceObject _Object;
    /// <summary>
    /// This stays null until InjectPossibleEntries runs.
    /// </summary>
    private IEnumerable<NodeReferenceObject> _PossibleEntries;
    private NodeReferenceObject _ActualValue = new NodeReferenceObject();
    private NodeReferenceObject _PendingValue = new NodeReferenceObject();

    private static readonly ILog Log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #endregion
}
}
