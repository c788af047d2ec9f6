/*
 * Wraps one inspection tool instance: it takes dictionaries of input, result, test, outcome, pass,
 * history, binned-result and command values, caches the entries it needs by text ID, and exposes
 * them as grouped collections, flags and notifying properties. The constructor runs in a fixed
 * order. It resolves the named values (a tool-type key first, then a Base fallback), builds the
 * combined Inputs and Results collections and the test-summary groups, and builds candidate lists
 * from upstream tools. It injects those lists into reference and operand inputs, then sets
 * category and edit permissions from the tool type. Afterwards, UpdateInputs and UpdateResults
 * move values to and from a CapturedInspection and refresh two annotation holders. PropertyChanged
 * is raised for ToolName, ToolRelativity, ProvidesLocation and IsAutoExposing when the underlying
 * values change. Dispose detaches the value subscriptions and disposes every held value.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using BelveTor.Model.Values;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using System.Collections.Generic;
using BelveTor.Model.Common;
using BelveTor.Model.Annotations;
using BelveTor.Model.MemoryCore;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.ComponentModel;
using System.Text;
using BelveTor.Common;
using log4net;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// Shows the tool's name in the debugger by reading FriendlyString from the cached name value;
    /// the class implements INotifyPropertyChanged so bindings can follow the derived properties
    /// that the value handlers below re-raise.
    /// </summary>
    [DebuggerDisplay("{ToolNameValue.FriendlyString}")]
    public class Tool : INotifyPropertyChanged
    {
        #region Private Member Variables
        /// <summary>
        /// The class logger, named after the declaring type and used by GetDataValue to report IDs
        /// that match no dictionary; DataLog is a second logger looked up by a fixed name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog DataLog = LogManager.GetLogger("TheDataLogger");
        /// <summary>
        /// The name written into the name value of an unspecified tool at the end of the
        /// constructor, so such tools always show this text.
        /// </summary>
        public const string UNSPECIFIED_TOOL_NAME = "Unspecified???";
        #endregion // Private Member Variables
        #region Construction
        /// <summary>
        /// Builds the tool from dictionaries keyed both by numeric ID and by text ID. It throws if
        /// any required value is missing: the name, the Pass result, ToolStatus, or any test's
        /// condition, outcome or tested result. upstreamValues holds one dictionary per upstream
        /// tool and is the source of every candidate list injected into this tool's reference
        /// inputs.
        /// </summary>
        public Tool(bool isLocked, EnumerationEntry toolType, UInt32 instanceIndex, LayoutSet toolLayoutSet, MultiKeyDictionary<int, string, DataValue> inputValueDictionary, MultiKeyDictionary<int, string, DataValue> resultValueDictionary, MultiKeyDictionary<int, string, DataValue> testValueDictionary, MultiKeyDictionary<int, string, DataValue> testOutcomeValueDictionary,
                    MultiKeyDictionary<int, string, DataValue> testPassValueDictionary, MultiKeyDictionary<int, string, DataValue> historyValueDictionary, MultiKeyDictionary<int, string, CommandValue> commandValueDictionary, MultiKeyDictionary<int, string, DataValue> binnedResultValueDictionary, List<MultiKeyDictionary<int, string, DataValue>> upstreamValues, List<Tool> upstreamToolList, Rect boundingRectangle)
        {
            #region Error Checking
            // Only the layout set, the dictionaries and the upstream value list are checked;
            // toolType is dereferenced unchecked in the key lookups below, and upstreamToolList is
            // stored as given.
            if (toolLayoutSet == null)
                throw new ArgumentNullException("toolLayoutSet");
            if (inputValueDictionary == null)
                throw new ArgumentNullException("inputs");
            if (resultValueDictionary == null)
                throw new ArgumentNullException("results");
            if (testValueDictionary == null)
                throw new ArgumentNullException("tests");
            if (testOutcomeValueDictionary == null)
                throw new ArgumentNullException("test outcomes");
            if (testPassValueDictionary == null)
                throw new ArgumentNullException("test passes");
            if (historyValueDictionary == null)
                throw new ArgumentNullException("history");
            if (commandValueDictionary == null)
                throw new ArgumentNullException("commands");
            if (binnedResultValueDictionary == null)
                throw new ArgumentNullException("binnedResult");
            if (upstreamValues == null)
                throw new ArgumentNullException("upstreamValues");
            #endregion // Error Checking

            // Every dictionary is stored before CreateTestSummary runs, because that method
            // iterates the _testValueDictionary field rather than its parameter.
            _IsLocked = isLocked;
            _ToolType = toolType;
            _InstanceIndex = instanceIndex;
            _LayoutSet = toolLayoutSet;
            _inputValueDictionary = inputValueDictionary;
            _resultValueDictionary = resultValueDictionary;
            _testValueDictionary = testValueDictionary;
            _testOutcomeValueDictionary = testOutcomeValueDictionary;
            _testPassValueDictionary = testPassValueDictionary;
            _historyValueDictionary = historyValueDictionary;
            _binnedResultValueDictionary = binnedResultValueDictionary;
            _commandValueDictionary = commandValueDictionary;
            // Keys are built from the tool type's text ID first; for a type "Blob" this asks for
            // "Sensor.Inspection.Tools.Blob.Inputs.Name", and only if that is absent does it fall
            // back to the shared Base key.
            DataValue valueToUpdate = inputValueDictionary.Item(string.Format("Sensor.Inspection.Tools.{0}.Inputs.Name", toolType.TextID));
            if (valueToUpdate == null)
            {
                valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.Name");
                if (valueToUpdate == null)
                    throw new Exception("ToolName value not found, tool can not be created");
            }
            // The name value is subscribed at once, so later name edits raise ToolName through
            // OnToolNamePropertyChanged; the cast means the stored entry has to be a StringValue
            // for the subscription to work.
            _ToolNameValue = valueToUpdate as StringValue;
            _ToolNameValue.PropertyChanged += OnToolNamePropertyChanged;

            // The search ROI follows the same type-then-Base lookup but is optional, so the field
            // may stay null; AddMask checks for that case.
            valueToUpdate = inputValueDictionary.Item(string.Format("Sensor.Inspection.Tools.{0}.Inputs.SearchROI.ROI2D", toolType.TextID));
            if (valueToUpdate == null)
            {
                valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.SearchROI.ROI2D");
            }
            _SearchROI2DValue = valueToUpdate as ROI2DValue;

            // The bead ROI has only a Base key; for tools without one, _SearchROIBeadValue stays
            // null.
            valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.SearchROI.BeadROI");
            _SearchROIBeadValue = valueToUpdate as BeadROIValue;
            // The mask list is optional as well; a null here makes MasksDataValue null and AddMask
            // return false.
            valueToUpdate = inputValueDictionary.Item(string.Format("Sensor.Inspection.Tools.{0}.Inputs.SearchROI.MaskList", toolType.TextID));
            if (valueToUpdate == null) 
            {
                valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.SearchROI.MaskList");
            }
            _MasksDataValue = valueToUpdate as ROI2DListValue;

            // The Pass result is required: type key first, then Base, otherwise construction is
            // aborted with an exception.
            valueToUpdate = resultValueDictionary.Item(string.Format("Sensor.Inspection.Tools.{0}.Results.Pass", toolType.TextID));
            if (valueToUpdate == null)
            {
                valueToUpdate = resultValueDictionary.Item("Sensor.Inspection.Tools.Base.Results.Pass");
                if (valueToUpdate == null)
                    throw new Exception("Pass result value not found, tool can not be created");
            }
            _PassFailValue = valueToUpdate as BooleanValue;
            // ToolStatus is looked up only under the Base key and is required.
            valueToUpdate = resultValueDictionary.Item("Sensor.Inspection.Tools.Base.Results.ToolStatus");
            if (valueToUpdate == null)
                throw new Exception("ToolStatus result value not found, tool can not be created");
            _ToolStatusValue = valueToUpdate as EnumerationValue;
            // The contribution flag is optional, so PassFailContributionValue can be null for
            // callers.
            valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.ContributeToInspectionPassFail");
            if (valueToUpdate != null)
                _PassFailContributionValue = valueToUpdate as BooleanValue;

            // The anchor reference is the one node-reference input that later receives the
            // transrot candidate list, and its changes drive ToolRelativity.
            _AnchorToolReferenceValue = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.AnchorToolRef") as BelveTor.Model.Values.NodeReferenceValue;
            if (_AnchorToolReferenceValue != null)
                _AnchorToolReferenceValue.PropertyChanged += OnAnchorToolReferencePropertyChanged;

            // The three Hide flags are looked up by Base key only; the cast to BooleanValue before
            // the null check means a value of any other type leaves the field null.
            valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.HideAnnotation") as BelveTor.Model.Values.BooleanValue;
            if (valueToUpdate != null)
                _HideAnnotationValue = valueToUpdate as BelveTor.Model.Values.BooleanValue;
            valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.HideMasks") as BelveTor.Model.Values.BooleanValue;
            if (valueToUpdate != null)
                _HideMasksValue = valueToUpdate as BelveTor.Model.Values.BooleanValue;
            valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.HideROI") as BelveTor.Model.Values.BooleanValue;
            if (valueToUpdate != null)
                _HideROIValue = valueToUpdate as BelveTor.Model.Values.BooleanValue;

            // The Id field is set only when the entry is a Uint16Value; otherwise
            // InstanceLifeTimeID reports 0.
            valueToUpdate = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.Id");
            if (valueToUpdate is Uint16Value)
                _InstanceLifeTimeIDValue = valueToUpdate as Uint16Value;
            // Inputs are the input values followed by the test values, so test settings are pushed
            // together with ordinary inputs in UpdateInputs.
            _Inputs = new ReadOnlyCollection<DataValue>(inputValueDictionary.Items.Concat(testValueDictionary.Items).ToList());
            // Results concatenate, in order, results, test outcomes, test passes, history and
            // binned results; UpdateResults refreshes this whole set in one call.
            _Results = new ReadOnlyCollection<DataValue>(
                             resultValueDictionary.Items.Concat(testOutcomeValueDictionary.Items).Concat(
                                 testPassValueDictionary.Items).Concat(historyValueDictionary.Items).Concat(binnedResultValueDictionary.Items).ToList());
            // Builds TestSummaries from the test values; it throws if any enabled test lacks its
            // condition, outcome or tested result, which aborts construction.
            CreateTestSummary(toolType, resultValueDictionary, testValueDictionary, testOutcomeValueDictionary, testPassValueDictionary);
            // Every input that implements IROIDataValue, for example search ROIs and mask lists,
            // is collected for ROI-oriented callers.
            _IROIDataValues = new ReadOnlyCollection<IROIDataValue>(inputValueDictionary.Items.OfType<IROIDataValue>().ToList());

            // The three candidate lists are computed once, here, from the upstream values as they
            // are at construction time.
            var upstreamNumerics = buildUpstreamList(upstreamValues, inputValueDictionary);
            var upstreamTransrotNumerics = buildUpstreamTransrotList(upstreamValues);
            UpstreamMeasureableList = buildUpstreamMeasureableList(upstreamValues, inputValueDictionary);
            // Injects candidates into each reference-style input: node references get numeric
            // candidates, operand lists get raw upstream values, and measure operands get the
            // measurable list.
            foreach (var dataValue in inputValueDictionary.Items)
            {
                if (dataValue != null)
                {
                    if (dataValue.ObjectType == ObjectType.NODE_REFERENCE)
                    {
                        // The anchor reference is the only node reference that is offered transrot
                        // values; every other node reference gets the numeric list, which starts
                        // with the "None" entry.
                        if (dataValue == _AnchorToolReferenceValue)
                        {
                            ((BelveTor.Model.Values.NodeReferenceValue)dataValue).InjectPossibleEntries(upstreamTransrotNumerics);
                        }
                        else
                        {
                            ((BelveTor.Model.Values.NodeReferenceValue)dataValue).InjectPossibleEntries(upstreamNumerics);
                        }
                    }
                    // Operand lists receive the upstream DataValues themselves, filtered by the
                    // same type and node rules as the numeric list, but without this tool's
                    // constants or a "None" entry.
                    if (dataValue is OperandListValue)
                    {
                        (dataValue as OperandListValue).InjectPossibleEntries(
                            from r in upstreamValues from dv in r.Items where UpstreamListIncludeDataValueType(dv) && UpstreamListIncludeDataValueNode(dv) select dv);
                    }
                    if (dataValue is MeasureOperandValue)
                    {
                        (dataValue as MeasureOperandValue).InjectPossibleEntries(UpstreamMeasureableList);
                    }
                }
            }
            // Only entries whose ObjectType is METHOD are exposed as Commands; GetCommandValue
            // still searches the full command dictionary.
            _Commands = new ReadOnlyCollection<CommandValue>(commandValueDictionary.Items.Where(dv => dv.ObjectType == ObjectType.METHOD).ToList());
            // Both annotation holders share the same bounding rectangle. The input holder works
            // over Inputs and the result holder over Results, and each is refreshed separately in
            // the update methods.
            _AnnotationHolderInputs = new AnnotationHolder(_Inputs, boundingRectangle);
            _AnnotationHolderResults = new AnnotationHolder(_Results, boundingRectangle);

            // The tool type is upper-cased here, so "Camera", "camera" and "CAMERA" all match. The
            // IsPathBased and similar properties compare TextID case-sensitively.
            switch (_ToolType.TextID.ToUpper())
            {
                // The camera tool is fixed in place: it cannot be renamed, deleted, moved or
                // copied.
                case "CAMERA":
                    _ToolCategory = ToolCategoryType.IMAGE;
                    _CanRename = false;
                    _CanDelete = false;
                    _CanMove = false;
                    _CanCopy = false;
                    break;
                case "LOCATEEX":
                    _ToolCategory = ToolCategoryType.LOCATION;
                    _CanRename = true;
                    _CanDelete = true;
                    _CanMove = true;
                    _CanCopy = true;
                    break;
                case "MATH":
                case "MEASURE":
                case "LOGIC":
                    _ToolCategory = ToolCategoryType.ANALYSIS;
                    _CanRename = true;
                    _CanDelete = true;
                    _CanMove = true;
                    _CanCopy = true;
                    break;
                // An unspecified tool can only be deleted, and it is grouped with the vision
                // tools.
                case "UNSPECIFIED":
                    _ToolCategory = ToolCategoryType.VISION;
                    _CanRename = false;
                    _CanDelete = true;
                    _CanMove = false;
                    _CanCopy = false;
                    break;
                // Any type not listed above, such as Blob or Edge, is a vision tool with full
                // rename, delete, move and copy rights.
                default:
                    _ToolCategory = ToolCategoryType.VISION;
                    _CanRename = true;
                    _CanDelete = true;
                    _CanMove = true;
                    _CanCopy = true;
                    break;
            }

            // ForceToAbsolute uses the type-then-Base lookup and is optional; when present, its
            // pending changes re-raise ToolRelativity.
            _ForceToAbsoluteValue = inputValueDictionary.Item(string.Format("Sensor.Inspection.Tools.{0}.Inputs.ForceToAbsolute", toolType.TextID)) as BelveTor.Model.Values.BooleanValue;
            if (_ForceToAbsoluteValue == null)
            {
                _ForceToAbsoluteValue = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.ForceToAbsolute") as BelveTor.Model.Values.BooleanValue;
            }

            if (_ForceToAbsoluteValue != null)
                _ForceToAbsoluteValue.PropertyChanged += OnForceToAbsolutePropertyChanged;

            // EnableTranslation uses the same lookup; its pending changes re-raise
            // ProvidesLocation, and without it ProvidesLocation is false.
            _EnableTranslationValue = inputValueDictionary.Item(string.Format("Sensor.Inspection.Tools.{0}.Inputs.EnableTranslation", toolType.TextID)) as BelveTor.Model.Values.BooleanValue;
            if (_EnableTranslationValue == null)
            {
                _EnableTranslationValue = inputValueDictionary.Item("Sensor.Inspection.Tools.Base.Inputs.EnableTranslation") as BelveTor.Model.Values.BooleanValue;
            }

            if (_EnableTranslationValue != null)
                _EnableTranslationValue.PropertyChanged += OnEnableTranslationPropertyChanged;
            // IsUnspecifiedTool tests the numeric type ID for 0, while the category switch above
            // tests the text ID "UNSPECIFIED". The name is overwritten by streaming the ASCII
            // bytes of UNSPECIFIED_TOOL_NAME into the value, with the byte count as the length.
            if (IsUnspecifiedTool)
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(UNSPECIFIED_TOOL_NAME)));
                reader.BaseStream.Position = 0;
                _ToolNameValue.InjectValueFromStream(reader, Convert.ToInt32(reader.BaseStream.Length), false);
            }
            // Stored after all other setup, so the list is unavailable to anything the constructor
            // triggers earlier.
            UpstreamToolList = upstreamToolList;
        }
        #endregion // Construction

        #region Private Methods

        /// <summary>
        /// Re-raises only when the committed ActualValue changes, so edits to the pending name
        /// alone do not raise ToolName.
        /// </summary>
        private void OnToolNamePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
                FirePropertyChanged("ToolName");
        }

        /// <summary>
        /// Relativity depends on both the anchor's pending reference and its inactive state, so
        /// either change re-raises ToolRelativity.
        /// </summary>
        private void OnAnchorToolReferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue" || e.PropertyName == "IsInputInactive")
                FirePropertyChanged("ToolRelativity");
        }

        /// <summary>
        /// Only pending changes matter, because ToolRelativity reads the pending value of
        /// ForceToAbsolute.
        /// </summary>
        private void OnForceToAbsolutePropertyChanged(object source, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "PendingValue")
                FirePropertyChanged("ToolRelativity");
        }

        /// <summary>
        /// ProvidesLocation reads EnableTranslation's pending value, so only PendingValue changes
        /// re-raise it.
        /// </summary>
        private void OnEnableTranslationPropertyChanged(object source, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "PendingValue")
                FirePropertyChanged("ProvidesLocation");
        }

        /// <summary>
        /// Builds the candidates offered to node-reference inputs. A "None" constant with IDs 0
        /// comes first, then this tool's own values whose text ID contains "Constant", then every
        /// upstream value that passes both filters. Each candidate carries the source's lifetime
        /// tool ID and numeric ID.
        /// </summary>
        private List<NodeReferenceObject> buildUpstreamList(List<MultiKeyDictionary<int, string, DataValue>> upstreamValues, MultiKeyDictionary<int, string, DataValue> inputValues)
        {
            var numerics = new List<NodeReferenceObject>();
            // The "None" entry is always first, so the list is never empty even when nothing
            // upstream qualifies.
            numerics.Add(new NodeReferenceObject(AccessType.CONSTANT, "None", 0, 0));
            foreach (var dataValue in inputValues.Items)
            {
                if (dataValue != null)
                {
                    // Own constants are matched by the substring "Constant" in the text ID, then
                    // filtered by the same type and node rules as upstream values.
                    if (dataValue.TextID.Contains("Constant"))
                    {
                        if (UpstreamListIncludeDataValueType(dataValue, true) && UpstreamListIncludeDataValueNode(dataValue))
                        {
                            var node = new NodeReferenceObject(AccessType.CONSTANT, dataValue.TextID, dataValue.NumericID, 0);
                            node.ToolId = dataValue.InstanceLifeTimeID;
                            node.NodeReferenceNumericId = dataValue.NumericID;
                            numerics.Add(node);
                        }
                    }
                }
            }
            foreach (var tool in upstreamValues)
            {
                foreach (var dataValue in tool.Items)
                {
                    if (dataValue != null)
                    {
                        // Both filters must pass: the value must be a numeric-compatible type and
                        // must not be on the excluded-node list.
                        if (UpstreamListIncludeDataValueType(dataValue) && UpstreamListIncludeDataValueNode(dataValue))
                        {
                            var node = new NodeReferenceObject(AccessType.CONSTANT, dataValue.TextID, dataValue.NumericID, 0);
                            node.ToolId = dataValue.InstanceLifeTimeID;
                            node.NodeReferenceNumericId = dataValue.NumericID;
                            // Compound values get default selectors of 1: lists get an element
                            // index, ranges and structured results get a member, and types that
                            // are both indexed and structured get both. For example, a FLOAT_LIST
                            // gets NodeReferenceIndex 1, and an AREA_RESULT gets index 1 and
                            // member 1.
                            switch (dataValue.ObjectType)
                            {
                                case ObjectType.INTEGER32_LIST:
                                case ObjectType.FLOAT_LIST:
                                    node.NodeReferenceIndex = 1;
                                    numerics.Add(node);
                                    continue;
                                case ObjectType.TRANSROT:
                                    node.NodeReferenceMember = 1;
                                    numerics.Add(node);
                                    continue;
                                case ObjectType.ANCHOR_POINT:
                                    node.NodeReferenceMember = 1;
                                    numerics.Add(node);
                                    continue;
                                case ObjectType.AREA_RESULT:
                                    node.NodeReferenceIndex = 1;
                                    node.NodeReferenceMember = 1;
                                    numerics.Add(node);
                                    continue;
                                case ObjectType.INTEGER32_RANGE:
                                case ObjectType.FLOAT_RANGE:
                                    node.NodeReferenceMember = 1;
                                    numerics.Add(node);
                                    continue;
                                case ObjectType.MEASURE_RESULT:
                                    node.NodeReferenceMember = 1;
                                    numerics.Add(node);
                                    continue;
                                case ObjectType.EDGE_LIST:
                                case ObjectType.OBJECT_LIST:
                                case ObjectType.BCR_RESULT_ARRAY:
                                case ObjectType.MATCH_POINT_LIST:
                                    node.NodeReferenceIndex = 1;
                                    node.NodeReferenceMember = 1;
                                    numerics.Add(node);
                                    continue;
                                // Scalars such as BOOLEAN, INTEGER32 or FLOAT keep the selectors
                                // the constructor gave them.
                                default:
                                    numerics.Add(node);
                                    break;
                            }
                        }
                    }
                }
            }
            return (numerics);
        }

        /// <summary>
        /// Whitelists the object types that can serve as numeric sources: scalars, their ranges and
        /// lists, and several structured result types. Any other type returns false.
        /// </summary>
        private static bool UpstreamListIncludeDataValueType(DataValue dataValue, bool isCurrentToolConstant=false)
        {
            switch (dataValue.ObjectType)
            {
                case (ObjectType.BOOLEAN):
                case (ObjectType.INTEGER16):
                case (ObjectType.INTEGER32):
                case (ObjectType.INTEGER32_RANGE):
                case (ObjectType.INTEGER32_LIST):
                case (ObjectType.FLOAT):
                case (ObjectType.FLOAT_LIST):
                case (ObjectType.FLOAT_RANGE):
                case (ObjectType.EDGE_LIST):
                case (ObjectType.OBJECT_LIST):
                case (ObjectType.MEASURE_RESULT):
                case (ObjectType.BCR_RESULT_ARRAY):
                case (ObjectType.ANCHOR_POINT):
                case ObjectType.AREA_RESULT:
                case ObjectType.MATCH_POINT_LIST:
                    return (true);
                default:
                    return (false);
            }
        }

        /// <summary>
        /// Rejects specific result nodes even when their type qualifies; the exact-match list below
        /// is checked first, then the prefix and substring rules.
        /// </summary>
        private static bool UpstreamListIncludeDataValueNode(DataValue dataValue)
        {
            switch (dataValue.TextID)
            {
                // don't allow tool results that update continuously (and sometime vigorously, as in Blob's range)
                // so they can't stream the UI update
                case ("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X"):
                case ("Sensor.Inspection.Tools.Blob.Results.Range.Centroid.Y"):
                case ("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.X"):
                case ("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.Y"):
                case ("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.X"):
                case ("Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.Y"):
                case ("Sensor.Inspection.Tools.Base.Results.PartialResults"):
                case ("Sensor.Inspection.Tools.Base.Results.AnnotationClipped"):
                case ("Sensor.Inspection.Tools.Blemish.Results.EdgeLengthRange"):
                case ("Sensor.Inspection.Tools.Edge.Results.EdgeProfileRange"):
                case ("Sensor.Inspection.Tools.Edge.Results.EdgeStrengthRange"):
                case ("Sensor.Inspection.Tools.Object.Results.MinBrightWidth"):
                case ("Sensor.Inspection.Tools.Object.Results.MaxBrightWidth"):
                case ("Sensor.Inspection.Tools.Object.Results.MinDarkWidth"):
                case ("Sensor.Inspection.Tools.Object.Results.MaxDarkWidth"):
                case ("Sensor.Inspection.Tools.Object.Results.EdgeProfileRange"):
                case ("Sensor.Inspection.Tools.Object.Results.EdgeStrengthRange"):
                case ("Sensor.Inspection.Tools.Base.Results.ResultAnchor"):
                case ("Sensor.Inspection.Tools.Match.Results.MatchPercentageRange"):
                case ("Sensor.Inspection.Tools.LocateEx.Results.EdgeProfileRange"):
                case ("Sensor.Inspection.Tools.LocateEx.Results.EdgeStrengthRange"):
                case ("Sensor.Inspection.Tools.Match.Results.NearMatches"):
                case ("Sensor.Inspection.Tools.Match.Results.TeachBufferFull"):
                case ("Sensor.Inspection.Tools.Match.Results.SearchBufferFull"):
                case ("Sensor.Inspection.Tools.LineDetect.Results.IterationLimit"):
                case ("Sensor.Inspection.Tools.LineDetect.Results.MeasuredResult"):
                case ("Sensor.Inspection.Tools.CircleDetect.Results.IterationLimit"):
                case ("Sensor.Inspection.Tools.Barcode.Results.Grade"):
                case ("Sensor.Inspection.Tools.Camera.Results.AutoExposureProgress"):
                    return (false);
                default:
                    break;
            }
            // All Math ValuesUsed entries, anything with "History" in its ID, and every Blob Range
            // and Indexes entry are excluded by prefix or substring, not one by one.
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Math.Results.ValuesUsed"))
                return false;
            if (dataValue.TextID.Contains("History"))
                return (false);
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Blob.Results.Range"))
                return (false);
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Blob.Results.Indexes"))
                return (false);
            return (true);
        }

        /// <summary>
        /// Collects only TRANSROT values from upstream tools, for the anchor reference. Unlike the
        /// numeric list it has no "None" entry, so it is empty when no upstream tool produces a
        /// transrot.
        /// </summary>
        private List<NodeReferenceObject> buildUpstreamTransrotList(List<MultiKeyDictionary<int, string, DataValue>> upstreamValues)
        {
            var numerics = new List<NodeReferenceObject>();
            foreach (var tool in upstreamValues)
            {
                foreach (var dataValue in tool.Items)
                {
                    if (dataValue != null) 
                    {
                        switch (dataValue.ObjectType)
                        {
                            case ObjectType.TRANSROT:
                                var node = new NodeReferenceObject(AccessType.CONSTANT, dataValue.TextID, dataValue.NumericID, 0);
                                node.ToolId = dataValue.InstanceLifeTimeID;
                                node.NodeReferenceNumericId = dataValue.NumericID;
                                numerics.Add(node);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return(numerics);
        }

        /// <summary>
        /// Builds the candidates for measure operands. It takes this tool's INTEGER32 and FLOAT
        /// constants and upstream values of point-list, list and structured result types. Unlike
        /// the numeric list, it applies neither the type whitelist nor the node exclusions.
        /// </summary>
        private List<MeasureOperandObject> buildUpstreamMeasureableList(List<MultiKeyDictionary<int, string, DataValue>> upstreamValues, MultiKeyDictionary<int, string, DataValue> inputValues)
        {
            var measureables = new List<MeasureOperandObject>();
            foreach (var dataValue in inputValues.Items)
            {
                if (dataValue != null)
                {
                    // As in the numeric list, own constants are found by the substring "Constant"
                    // in the text ID; only 32-bit integer and float constants qualify.
                    if (dataValue.TextID.Contains("Constant"))
                    {
                        switch (dataValue.ObjectType)
                        {
                            case ObjectType.INTEGER32:
                            case ObjectType.FLOAT:
                                var node = new MeasureOperandObject(AccessType.CONSTANT, dataValue.TextID, dataValue.NumericID, 0);
                                node.ToolId = dataValue.InstanceLifeTimeID;
                                node.OperandNumericId = dataValue.NumericID;
                                measureables.Add(node);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            foreach (var tool in upstreamValues)
            {
                foreach (var dataValue in tool.Items)
                {
                    if (dataValue != null)
                    {
                        // Upstream measurables are the collection-style types, and each gets
                        // ElementIndex 1 as its default element; scalar upstream values are not
                        // offered here.
                        switch (dataValue.ObjectType)
                        {
                            case ObjectType.FLOAT_POINT_LIST:
                            case ObjectType.EDGE_LIST:
                            case ObjectType.OBJECT_LIST:
                            case ObjectType.MEASURE_RESULT:
                            case ObjectType.BCR_RESULT_ARRAY:
                            case ObjectType.AREA_RESULT:
                            case ObjectType.MATCH_POINT_LIST:
                                var node = new MeasureOperandObject(AccessType.CONSTANT, dataValue.TextID, dataValue.NumericID, 0);
                                node.ToolId = dataValue.InstanceLifeTimeID;
                                node.OperandNumericId = dataValue.NumericID;
                                node.ElementIndex = 1;
                                measureables.Add(node);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return (measureables);
        }

        /// <summary>
        /// For each qualifying test it appends four values in a fixed order: the boolean enable
        /// flag, its condition, its outcome and the result it tests. TestSummaries therefore always
        /// has a length that is a multiple of four. Related IDs are derived by string edits on the
        /// test's text ID.
        /// </summary>
        private void CreateTestSummary(EnumerationEntry toolType, MultiKeyDictionary<int, string, DataValue> resultValueDictionary, MultiKeyDictionary<int, string, DataValue> testValueDictionary,
                                       MultiKeyDictionary<int, string, DataValue> outcomeValueDictionary, MultiKeyDictionary<int, string, DataValue> passValueDictionary)
        {
            _TestSummaries = new List<DataValue>();
            // Reads the stored field, not the testValueDictionary parameter, which is why the
            // constructor assigns fields before calling this method.
            foreach (var test in _testValueDictionary.Items.ToList())
            {
                // Only boolean enable flags start a group; IsTestSummarySkipped drops IDs without
                // ".Enabled" and a few special cases.
                if (test.ObjectType != ObjectType.BOOLEAN || IsTestSummarySkipped(test.TextID, toolType.TextID))
                    continue;

                _TestSummaries.Add(test);

                // the condition belonging to this test
                DataValue summaryValue;
                // The condition key replaces "Enabled" with a type-specific suffix; for
                // "X.Tests.Integer.Enabled" it looks up "X.Tests.Integer.Conditions.IntegerRange",
                // and unmatched tests fall back to "Conditions.Range".
                if (test.TextID.Contains("Counts.Enabled") || test.TextID.Contains("DarkCount.Enabled") || test.TextID.Contains("BrightCount.Enabled"))
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.CountRange"));
                else if (test.TextID.Contains("Integer.Enabled"))
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.IntegerRange"));
                else if (test.TextID.Contains("Float.Enabled"))
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.FloatRange"));
                else if (test.TextID.Contains("Bool.Enabled"))
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.BoolValue"));
                else if (test.TextID.Contains("TotalBlobArea"))
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.AreaRange"));
                else if (test.TextID.Contains("Data.Enabled"))
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.String"));
                else
                    summaryValue = testValueDictionary.Item(test.TextID.Replace("Enabled", "Conditions.Range"));
                // A missing condition, outcome or result throws, so a tool is never built with a
                // partial summary group.
                if (summaryValue == null)
                    throw new Exception("Range not found, tool can not be created");
                _TestSummaries.Add(summaryValue);

                // the outcome of this test
                summaryValue = outcomeValueDictionary.Item(test.TextID.Replace("Enabled", "Outcome"));
                if (summaryValue == null)
                    throw new Exception("Outcome not found, tool can not be created");
                _TestSummaries.Add(summaryValue);

                // the result that is tested
                string resultId;
                // For Bead tools the result prefix is everything before the last "Tests" plus
                // "Results.", and the tested region picks the suffix. For example, a
                // ".Tests.GoodRegion…Enabled" ID under the Bead tool maps to
                // "…Bead.Results.NumberGood".
                if (toolType.TextID.ToUpper() == "BEAD")
                {
                    resultId = test.TextID.Remove(test.TextID.LastIndexOf("Tests")) + "Results.";
                    if (test.TextID.Contains("GoodRegion"))
                        summaryValue = resultValueDictionary.Item(resultId + "NumberGood");
                    else if (test.TextID.Contains("NarrowRegion"))
                        summaryValue = resultValueDictionary.Item(resultId + "NumberNarrow");
                    else if (test.TextID.Contains("WideRegion"))
                        summaryValue = resultValueDictionary.Item(resultId + "NumberWide");
                    else if (test.TextID.Contains("MinFound"))
                        summaryValue = resultValueDictionary.Item(resultId + "MinWidthFound");
                    else if (test.TextID.Contains("MaxFound"))
                        summaryValue = resultValueDictionary.Item(resultId + "MaxWidthFound");
                    else if (test.TextID.Contains("AvgFound"))
                        summaryValue = resultValueDictionary.Item(resultId + "AvgWidthFound");
                    else if (test.TextID.Contains("TotalLength.Good"))
                        summaryValue = resultValueDictionary.Item(resultId + "TotalLengthGood");
                    else if (test.TextID.Contains("TotalLength.Narrow"))
                        summaryValue = resultValueDictionary.Item(resultId + "TotalLengthNarrow");
                    else if (test.TextID.Contains("TotalLength.Wide"))
                        summaryValue = resultValueDictionary.Item(resultId + "TotalLengthWide");
                    else if (test.TextID.Contains("Longest.Good"))
                        summaryValue = resultValueDictionary.Item(resultId + "LongestGood");
                    else if (test.TextID.Contains("Longest.Narrow"))
                        summaryValue = resultValueDictionary.Item(resultId + "LongestNarrow");
                    else if (test.TextID.Contains("Longest.Wide"))
                        summaryValue = resultValueDictionary.Item(resultId + "LongestWide");
                }
                else if (test.TextID.Contains("Base.Tests.Counts"))
                {
                    // Count tests live under Base. Edge and Object tools substitute their type and
                    // use TotalCount, so "Sensor.Inspection.Tools.Base.Tests.Counts.Enabled" for
                    // Edge becomes "Sensor.Inspection.Tools.Edge.Results.TotalCount"; other tools
                    // keep Base and use "Results.Count".
                    if (toolType.TextID == "Edge" || toolType.TextID == "Object")
                        summaryValue = resultValueDictionary.Item(test.TextID.Remove(test.TextID.LastIndexOf("Tests")).Replace("Base", toolType.TextID) + "Results.TotalCount");
                    else
                        summaryValue = resultValueDictionary.Item(test.TextID.Remove(test.TextID.LastIndexOf("Tests")) + "Results.Count");
                }
                else if (test.TextID.Contains("LineLength"))
                {
                    // Drops the last segment and renames Tests and LineLength, so
                    // "X.Tests.LineLength.Enabled" becomes "X.Results.Length".
                    summaryValue = resultValueDictionary.Item(test.TextID.Remove(test.TextID.LastIndexOf('.')).Replace("Tests", "Results").Replace("LineLength", "Length"));
                }
                else if (test.TextID.Contains("First.") || test.TextID.Contains("Individual.") || test.TextID.Contains("All."))
                {
                    // First, Individual and All tests all point at the tool's Objects result.
                    resultId = test.TextID.Remove(test.TextID.LastIndexOf("Tests")) + "Results.Objects";
                    summaryValue = resultValueDictionary.Item(resultId);
                }
                else if (toolType.TextID == "LocateEx")
                {
                    // For LocateEx, anchor-offset tests check the shared TransrotProduced result,
                    // strength tests check MaximumEdgeStrength, and all other tests check Edges.
                    resultId = test.TextID.Remove(test.TextID.LastIndexOf("Tests")) + "Results.";
                    if (test.TextID.Contains("MaximumEdgeStrength"))
                        summaryValue = resultValueDictionary.Item(resultId + "MaximumEdgeStrength");
                    else if (test.TextID.Contains("AnchorOffset"))
                        summaryValue = resultValueDictionary.Item("Sensor.Inspection.Tools.Base.Results.TransrotProduced");
                    else
                        summaryValue = resultValueDictionary.Item(resultId + "Edges");
                }
                else if (toolType.TextID == "Match")
                {
                    // Match tests check either TransrotProduced (anchor offset) or the Matches
                    // result.
                    if (test.TextID.Contains("AnchorOffset"))
                        summaryValue = resultValueDictionary.Item("Sensor.Inspection.Tools.Base.Results.TransrotProduced");
                    else
                        summaryValue = resultValueDictionary.Item("Sensor.Inspection.Tools.Match.Results.Matches");
                }
                else
                {
                    // The general rule drops the last segment and swaps Tests for Results; for
                    // "…Edge.Tests.Widths.Enabled" that gives "…Edge.Results.Widths".
                    resultId = test.TextID.Remove(test.TextID.LastIndexOf('.')).Replace("Tests", "Results");
                    // Trailing "s" characters are trimmed, so the example becomes
                    // "…Edge.Results.Width". Blob and CircleDetect are exempt so that names such
                    // as "MinRadius" keep their last letter.
                    if (resultId.EndsWith("s") && toolType.TextID != "Blob" && toolType.TextID != "CircleDetect")
                    {
                        resultId = resultId.TrimEnd('s');
                    }
                    else if (toolType.TextID == "Math")
                    {
                        // For Math, the last segment moves under Calculated, and "Float" maps to
                        // "Single": "…Math.Results.Float" becomes
                        // "…Math.Results.Calculated.Single", and "…Math.Results.Integer" becomes
                        // "…Math.Results.Calculated.Integer".
                        int lastDot = resultId.LastIndexOf('.');
                        if (resultId.Substring(lastDot + 1) == "Float")
                            resultId = resultId.Remove(lastDot) + ".Calculated.Single";
                        else
                            resultId = resultId.Remove(lastDot) + ".Calculated" + resultId.Substring(lastDot);
                    }
                    else if (test.TextID.Contains("TotalBlobArea"))
                    {
                        resultId = resultId.Replace("TotalBlobArea", "TotalArea");
                    }
                    else if (resultId.Contains("Advanced."))
                    {
                        // Advanced tests map into the Range results, and compound names gain a
                        // dot. For a Blob "…Tests.Advanced.MinRadius.Enabled", the result ID goes
                        // from "…Blob.Results.Advanced.MinRadius" to
                        // "…Blob.Results.Range.Radius.Min".
                        resultId = resultId.Replace("Advanced", "Range");
                        if (test.TextID.Contains("MinRadius"))
                            resultId = resultId.Replace("MinRadius", "Radius.Min");
                        else if (test.TextID.Contains("MaxRadius"))
                            resultId = resultId.Replace("MaxRadius", "Radius.Max");
                        else if (test.TextID.Contains("TopLeftBoundingBoxPositionX"))
                            resultId = resultId.Replace("TopLeftBoundingBoxPositionX", "TopLeftBoundingBoxPosition.X");
                        else if (test.TextID.Contains("TopLeftBoundingBoxPositionY"))
                            resultId = resultId.Replace("TopLeftBoundingBoxPositionY", "TopLeftBoundingBoxPosition.Y");
                        else if (test.TextID.Contains("BottomRightBoundingBoxPositionX"))
                            resultId = resultId.Replace("BottomRightBoundingBoxPositionX", "BottomRightBoundingBoxPosition.X");
                        else if (test.TextID.Contains("BottomRightBoundingBoxPositionY"))
                            resultId = resultId.Replace("BottomRightBoundingBoxPositionY", "BottomRightBoundingBoxPosition.Y");
                    }
                    summaryValue = resultValueDictionary.Item(resultId);
                }
                if (summaryValue == null)
                    throw new Exception("Result value not found, tool can not be created");
                _TestSummaries.Add(summaryValue);
            }
        }

        /// <summary>
        /// Skips anchor-point tests, the Blob Advanced master switch, and any ID that is not an
        /// enable flag; the ".Enabled" check comes last.
        /// </summary>
        private bool IsTestSummarySkipped(string id, string tooltype)
        {
            if (id.Contains("ResultAnchorPoint."))
                return (true);
            if (id == "Sensor.Inspection.Tools.Blob.Tests.Advanced.Enabled")
                return (true);
            if (!id.Contains(".Enabled"))
                return (true);
            return (false);
        }

        #endregion // Private Methods

        /// <summary>
        /// Return true if this is an unspecified tool, whose output values are ignored.
        /// </summary>
        public bool IsUnspecifiedTool { get { return _ToolType.NumericID == 0; } }

        #region Private Member Variables

        /// <summary>
        /// Set only in the constructor; IsLocked reports it.
        /// </summary>
        private readonly bool _IsLocked;
        /// <summary>
        /// Set by TempLock and cleared by RemoveTempLock; each change raises IsAutoExposing.
        /// </summary>
        private bool _IsAutoExposing;
        private readonly EnumerationEntry _ToolType;
        private readonly UInt32 _InstanceIndex;

        /// <summary>
        /// Chosen in the constructor's tool-type switch together with the four permission flags
        /// below.
        /// </summary>
        private readonly ToolCategoryType _ToolCategory;

        private readonly bool _CanRename;
        private readonly bool _CanDelete;
        private readonly bool _CanMove;
        private readonly bool _CanCopy;
        private readonly LayoutSet _LayoutSet;

        /// <summary>
        /// Nothing in this class adds to these lists; they are handed out as mutable lists through
        /// ValidMoveToIndexes and ValidCopyToIndexes.
        /// </summary>
        private readonly List<int> _ValidMoveToIndexes = new List<int>();
        private readonly List<int> _ValidCopyToIndexes = new List<int>();
        private readonly ReadOnlyCollection<DataValue> _Inputs;
        private readonly ReadOnlyCollection<DataValue> _Results;
        private readonly ReadOnlyCollection<IROIDataValue> _IROIDataValues;
        private readonly ReadOnlyCollection<CommandValue> _Commands;
        /// <summary>
        /// Starts as an empty read-only collection and is never reassigned in this class.
        /// </summary>
        private readonly ReadOnlyCollection<DataValue> _BinnedResults = new ReadOnlyCollection<DataValue>(new List<DataValue>());
        /// <summary>
        /// Filled by CreateTestSummary in groups of four: enable flag, condition, outcome, tested
        /// result.
        /// </summary>
        private IList<DataValue> _TestSummaries;

        /// <summary>
        /// The source dictionaries are kept for lookups by ID (GetDataValue, GetCommandValue), for
        /// the temporary locks and for Dispose.
        /// </summary>
        MultiKeyDictionary<int, string, DataValue> _inputValueDictionary;
        MultiKeyDictionary<int, string, DataValue> _resultValueDictionary;
        MultiKeyDictionary<int, string, DataValue> _testValueDictionary;
        MultiKeyDictionary<int, string, DataValue> _testOutcomeValueDictionary;
        MultiKeyDictionary<int, string, DataValue> _testPassValueDictionary;
        MultiKeyDictionary<int, string, DataValue> _historyValueDictionary;
        MultiKeyDictionary<int, string, DataValue> _binnedResultValueDictionary;
        MultiKeyDictionary<int, string, CommandValue> _commandValueDictionary;
        private readonly BooleanValue _PassFailValue;
        private readonly BooleanValue _PassFailContributionValue;
        private readonly EnumerationValue _ToolStatusValue;
        private readonly StringValue _ToolNameValue;
        private readonly NodeReferenceValue _AnchorToolReferenceValue;

        private readonly ROI2DValue _SearchROI2DValue;
        private readonly BeadROIValue _SearchROIBeadValue;
        private readonly ROI2DListValue _MasksDataValue;

        private readonly BooleanValue _ForceToAbsoluteValue;
        private readonly BooleanValue _EnableTranslationValue;

        private readonly BooleanValue _HideAnnotationValue;
        private readonly BooleanValue _HideMasksValue;
        private readonly BooleanValue _HideROIValue;

        /// <summary>
        /// Null unless the Base Id input is a Uint16Value, in which case InstanceLifeTimeID reports
        /// 0.
        /// </summary>
        private readonly Uint16Value _InstanceLifeTimeIDValue;

        private AnnotationHolder _AnnotationHolderInputs;
        private AnnotationHolder _AnnotationHolderResults;

        /// <summary>
        /// Refreshed from the captured inspection's calibration settings on every UpdateInputs and
        /// UpdateResults call.
        /// </summary>
        private TransformSettings _TransformSettings;
        #endregion // Private Member Variables
        #region Public Interface
        /// <summary>
        /// Update the values used by the tool with the given Pending values.
        /// </summary>
        public void UpdateInputs(CapturedInspection capturedInspection, int toolIndex)
        {
            // The calibration settings are stored before the unspecified-tool check, so they are
            // refreshed even for tools that ignore input changes.
            _TransformSettings = capturedInspection.CalibrationSettings;

            // Ignore changes to output-only Unspecified Tools.
            if (_ToolType.TextID.ToUpper() == "UNSPECIFIED")
                return;

            // Hands the combined inputs and tests to the captured inspection for this tool's
            // position, then updates the input annotations with the current pass state and
            // committed name.
            capturedInspection.UpdateInputs(_Inputs, toolIndex);
            _AnnotationHolderInputs.ToolPassFailState = _PassFailValue.ActualValue;
            _AnnotationHolderInputs.ToolName = _ToolNameValue.ActualValue;

            _AnnotationHolderInputs.Update();
        }

        /// <summary>
        /// Update Only Sparse Vector annotations from inputs.
        /// </summary>
        public void UpdateSparseVectorAnnotation()
        {
            // Same header data as UpdateInputs, but only the sparse annotations are refreshed and
            // nothing is pushed to the inspection.
            _AnnotationHolderInputs.ToolPassFailState = _PassFailValue.ActualValue;
            _AnnotationHolderInputs.ToolName = _ToolNameValue.ActualValue;

            _AnnotationHolderInputs.UpdateSparse();
        }

        /// <summary>
        /// Update the results for the tool from the given capturedInspection
        /// </summary>
        public void UpdateResults(CapturedInspection capturedInspection, int toolIndex)
        {
            _TransformSettings = capturedInspection.CalibrationSettings;
            // Results are refreshed first, then cross-referenced against both inputs and results
            // using the pending name. The result holder is refreshed before the input holder, and
            // ResultsUpdated fires only after both, so subscribers see updated annotations.
            capturedInspection.UpdateResults(_Results, toolIndex);
            foreach (DataValue dv in _Results)
            {
                dv.CrossReferenceAnnotations(_Inputs, _PassFailValue.ActualValue, _ToolNameValue.PendingValue);
                dv.CrossReferenceAnnotations(_Results, _PassFailValue.ActualValue, _ToolNameValue.PendingValue);
            }

            _AnnotationHolderResults.ToolPassFailState = _PassFailValue.ActualValue;
            _AnnotationHolderResults.ToolName = _ToolNameValue.ActualValue;
            // The numeric type ID is cast straight to the ToolType enum, so the enum's values have
            // to match the entry IDs.
            _AnnotationHolderResults.ToolType = (ToolType)_ToolType.NumericID;
            _AnnotationHolderResults.Update();
            _AnnotationHolderInputs.ToolPassFailState = _PassFailValue.ActualValue;
            _AnnotationHolderInputs.ToolName = _ToolNameValue.ActualValue;
            _AnnotationHolderInputs.ToolType = (ToolType)_ToolType.NumericID;
            _AnnotationHolderInputs.Update();

            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = ResultsUpdated;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// Update the input limits when calibrations are changed, this handles the limits on the inputs
        /// This is called when precalibrated inputs are used.
        /// </summary>
        public void UpdateInputsLimitOnCalibrationChanged()
        {
            // Only inputs that report limits recompute them; the others are left untouched.
            foreach (var dataValue in _Inputs)
            {
                if (dataValue.HasLimits)
                    dataValue.OnUpdateLimits();
            }
        }

        /// <summary>
        /// Update the input units when calibrations are changed, this handles the unit changes
        /// This is called when precalibrated inputs are used.
        /// </summary>
        public void UpdateInputsUnitsOnCalibrationChanged()
        {
            // Every input refreshes its units key, with no filtering.
            foreach (var dataValue in _Inputs)
            {
                dataValue.OnUpdateUnitsTextKey();
            }
        }

        /// <summary>
        /// Return the "Name" data value
        /// </summary>
        public StringValue ToolNameValue { get { return (_ToolNameValue); } }

        /// <summary>
        /// Return the "Pass/Fail" value
        /// </summary>
        public BooleanValue PassFailValue { get { return (_PassFailValue); } }

        /// <summary>
        /// Return the "Inspection pass contribution" value
        /// </summary>
        public BooleanValue PassFailContributionValue { get { return (_PassFailContributionValue); } }

        /// <summary>
        /// Return the "ToolStatus" value
        /// </summary>
        public EnumerationValue ToolStatusValue { get { return (_ToolStatusValue); } }

        /// <summary>
        /// Return the "MaskList" value
        /// </summary>
        public ROI2DListValue MasksDataValue { get { return (_MasksDataValue); } }

        /// <summary>
        /// Return true if this tool is locked and may not be edited
        /// </summary>
        public bool IsLocked { get { return (_IsLocked); } }

        /// <summary>
        /// Return true while this tool is auto exposing
        /// </summary>
        public bool IsAutoExposing { get { return (_IsAutoExposing); } }

        /// <summary>
        /// Raw text and numeric IDs of the tool type, as used by the string comparisons in this
        /// class.
        /// </summary>
        public string ToolTypeString { get { return _ToolType.TextID; } }

        public int ToolTypeInt { get { return _ToolType.NumericID; } }

        public LayoutSet LayoutSet { get { return (_LayoutSet); } }

        /// <summary>
        /// Return the type of this tool
        /// </summary>
        public EnumerationEntry ToolType { get { return (_ToolType); } }

        /// <summary>
        /// Return this tool's instance index
        /// </summary>
        public UInt32 InstanceIndex { get { return (_InstanceIndex); } }

        /// <summary>
        /// Return the category of this tool instance
        /// </summary>
        public ToolCategoryType ToolCategory { get { return (_ToolCategory); } }

        /// <summary>
        /// Return true if this tool instance may be renamed
        /// </summary>
        public bool CanRename { get { return (_CanRename); } }

        /// <summary>
        /// Return true if this tool instance may be deleted
        /// </summary>
        public bool CanDelete { get { return (_CanDelete); } }

        /// <summary>
        /// Return true if this tool instance may be moved
        /// </summary>
        public bool CanMove { get { return (_CanMove); } }

        /// <summary>
        /// Return true if this tool instance may be copied
        /// </summary>
        public bool CanCopy { get { return (_CanCopy); } }

        /// <summary>
        /// Same list instances on every call, so callers change the tool's state directly.
        /// </summary>
        public List<int> ValidMoveToIndexes { get { return (_ValidMoveToIndexes); } }

        public List<int> ValidCopyToIndexes { get { return (_ValidCopyToIndexes); } }
        

        /// <summary>
        /// Return the collection of inputs for this tool instance
        /// </summary>
        public ReadOnlyCollection<DataValue> Inputs { get { return (_Inputs); } }

        /// <summary>
        /// Return the collection of results for this tool instance
        /// </summary>
        public ReadOnlyCollection<DataValue> Results { get { return (_Results); } }

        /// <summary>
        /// Return the ROIDataValues for this tool instance
        /// </summary>
        public ReadOnlyCollection<IROIDataValue> IROIDataValues { get { return (_IROIDataValues); } }

        /// <summary>
        /// Return the collection of commands for this tool instance
        /// </summary>
        public ReadOnlyCollection<CommandValue> Commands { get { return (_Commands); } }

        /// <summary>
        /// Return the collection of binned results for this tool instance
        /// </summary>
        public ReadOnlyCollection<DataValue> BinnedResults { get { return (_BinnedResults); } }

        /// <summary>
        /// Return the collection of limit ranges, counts, and outcomes for this tool instance
        /// </summary>
        public IList<DataValue> TestSummaries { get { return (_TestSummaries); } }

        /// <summary>
        /// Return the id of the tool, used for references
        /// </summary>
        public ushort InstanceLifeTimeID
        {
            get 
            {
                // Returns 0 when there is no Id value, the value's own InstanceLifeTimeID while
                // its data is not valid, and otherwise the ActualValue converted to ushort.
                return _InstanceLifeTimeIDValue == null ? (ushort)0 : (!_InstanceLifeTimeIDValue.IsDataValid ? _InstanceLifeTimeIDValue.InstanceLifeTimeID : Convert.ToUInt16(_InstanceLifeTimeIDValue.ActualValue)); 
            }
        }

        /// <summary>
        /// Return the annotation holder for inputs for this tool instance
        /// </summary>
        public AnnotationHolder AnnotationHolderInputs { get { return _AnnotationHolderInputs; } }

        /// <summary>
        /// Return the annotation holder for results for this tool instance
        /// </summary>
        public AnnotationHolder AnnotationHolderResults { get { return _AnnotationHolderResults; } }

        /// <summary>
        /// These values control the visibility of annotations onscreen, as displayed in the UI
        /// </summary>
        public BooleanValue HideAnnotationValue { get { return _HideAnnotationValue; } }
        /// <summary>
        /// Each of these is null when the corresponding Base Hide input is absent or not a
        /// BooleanValue.
        /// </summary>
        public BooleanValue HideMasksValue { get { return _HideMasksValue; } }
        public BooleanValue HideROIValue { get { return _HideROIValue; } }

        /// <summary>
        /// Used when Unspecified tool is consolidating after a sequence edit
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Exact, case-sensitive matches on TextID; any type not named here returns false.
        /// </summary>
        public bool IsPathBased
        {
            get
            {
                if (ToolType.TextID == "LocateEx" ||
                    ToolType.TextID == "Edge" ||
                    ToolType.TextID == "Object" ||
                    ToolType.TextID == "LineDetect" ||
                    ToolType.TextID == "CircleDetect")
                    return (true);
                else
                    return (false);
            }
        }

        /// <summary>
        /// Shape-based types are likewise matched case-sensitively; Bead is both shape-based and
        /// bead-based.
        /// </summary>
        public bool IsShapeBased
        {
            get
            {
                if (ToolType.TextID == "Area" ||
                    ToolType.TextID == "AverageGray" ||
                    ToolType.TextID == "Barcode" ||
                    ToolType.TextID == "Bead" ||
                    ToolType.TextID == "Blemish" ||
                    ToolType.TextID == "Blob" ||
                    ToolType.TextID == "Match")
                    return (true);
                else
                    return (false);
            }
        }

        public bool IsBeadBased
        {
            get
            {
                if (ToolType.TextID == "Bead")
                    return (true);
                else
                    return (false);
            }
        }

        /// <summary>
        /// Checks run in priority order. A pending ForceToAbsolute of true wins, even without an
        /// anchor; no anchor input gives NOT_APPLICABLE; an inactive anchor or an anchor whose
        /// pending reference has ToolId 0 gives ABSOLUTE; anything else is RELATIVE.
        /// </summary>
        public ToolRelativityType ToolRelativity
        {
            get
            {
                if (_ForceToAbsoluteValue != null && _ForceToAbsoluteValue.PendingValue == true)
                    return ToolRelativityType.ABSOLUTE;
                if(_AnchorToolReferenceValue == null)
                    return ToolRelativityType.NOT_APPLICABLE;

                if(_AnchorToolReferenceValue.IsInputInactive)
                    return ToolRelativityType.ABSOLUTE;

                if (_AnchorToolReferenceValue.PendingValue.ToolId == 0)
                        return ToolRelativityType.ABSOLUTE;
                    
                return ToolRelativityType.RELATIVE;
            }
        }

        /// <summary>
        /// Reads the pending setting, so the result reflects unsent edits; it is false when the
        /// tool has no EnableTranslation input.
        /// </summary>
        public bool ProvidesLocation
        {
            get
            {
                if (_EnableTranslationValue == null)
                    return false;
                return _EnableTranslationValue.PendingValue;
            }
        }

        /// <summary>
        /// Return the CommandValue given the id
        /// </summary>
        /// <param name="Id">textID of the command</param>
        /// <returns>the CommandValue</returns>
        public CommandValue GetCommandValue(string Id) { return (_commandValueDictionary.Item(Id)); }

        /// <summary>
        /// Return the DataValue given the id
        /// </summary>
        /// <param name="layoutItem">the layoutItem containing the accessid/textid</param>
        /// <returns>the DataValue</returns>
        public DataValue GetDataValue(LayoutItem layoutItem)
        {
            // Resolves by the layout item's AccessID through the string overload, so the same
            // search order and error logging apply.
            return GetDataValue(layoutItem.AccessID);
        }

        /// <summary>
        /// Return the DataValue given the id
        /// </summary>
        /// <param name="Id">textID of the dataValue</param>
        /// <returns>the DataValue</returns>
        public DataValue GetDataValue(string Id)
        {
            // Searches inputs, results, outcomes, tests, history and binned results in that order
            // and returns the first hit; pass values are not searched, and a miss is logged and
            // returned as null.
            DataValue dataValue = _inputValueDictionary[Id] ?? _resultValueDictionary[Id] ?? _testOutcomeValueDictionary[Id]
                                  ?? _testValueDictionary[Id] ?? _historyValueDictionary[Id] ?? _binnedResultValueDictionary[Id];
            if (dataValue == null)
                Log.ErrorFormat("No DataValue for {0}", Id);
            return dataValue;
        }

        /// <summary>
        /// Return the DataValue given the id
        /// </summary>
        /// <param name="Id">numericID of the dataValue</param>
        /// <returns>the DataValue</returns>
        public DataValue GetDataValue(int Id)
        {
            // The numeric overload checks tests before outcomes, the reverse of the string
            // overload; the rest of the order is the same.
            DataValue dataValue = _inputValueDictionary[Id] ?? _resultValueDictionary[Id] ?? _testValueDictionary[Id]
                                  ?? _testOutcomeValueDictionary[Id] ?? _historyValueDictionary[Id] ?? _binnedResultValueDictionary[Id];
            if (dataValue == null)
                Log.ErrorFormat("No DataValue for {0}", Id);
            return dataValue;
        }

        /// <summary>
        /// Return the measureable values of the upstream tools and constants
        /// </summary>
        public List<MeasureOperandObject> UpstreamMeasureableList { get; private set; }

        /// <summary>
        /// Return the upstream tools that this one can reference
        /// </summary>
        public List<Tool> UpstreamToolList { get; private set; }

        /// <summary>
        /// Event raised when the tools results change.
        /// </summary>
        public event EventHandler ResultsUpdated;

        /// <summary>
        /// Required method to implement INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Private methods

        /// <summary>
        /// Handler method to raise the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed</param>
        private void FirePropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscribe on another thread cannot
            // null it between the check and the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A lazy iterator: nothing is created until the result is enumerated, and each LayoutData
        /// is built with this tool's GetDataValue as its value resolver.
        /// </summary>
        private IEnumerable<LayoutData> CreateLayoutItems(List<LayoutItem> items)
        {
            foreach (var item in items)
            {
                yield return LayoutData.Create(item, GetDataValue, null);
            }
        }

        #endregion

        ~Tool()
        {
            // The finalizer drops the ResultsUpdated subscribers and records the tool's name with
            // DisposedObjectsTest.
            if (ResultsUpdated != null)
                ResultsUpdated = null;

            if (_ToolNameValue != null)
                DisposedObjectsTest.Add("~Tool " + _ToolNameValue.ActualValue);
        }

        /// <summary>
        /// Keep track when auto exposing
        /// </summary>
        public void TempLock()
        {
            // The flag is raised before the values are locked, so bindings see IsAutoExposing
            // before the inputs become read-only; null entries are skipped.
            _IsAutoExposing = true;
            FirePropertyChanged("IsAutoExposing");
            if (_inputValueDictionary != null && _inputValueDictionary.Items != null)
            {
                foreach (var value in _inputValueDictionary.Items)
                {
                    if (value != null)
                        value.TempLock();
                }
            }
        }

        /// <summary>
        /// Remove the lock when done with temp lock
        /// </summary>
        public void RemoveTempLock()
        {
            // The change notification fires only when the flag was set, but every input is
            // unlocked regardless, so a call without a prior TempLock still clears value locks.
            if (_IsAutoExposing)
            {
                _IsAutoExposing = false;
                FirePropertyChanged("IsAutoExposing");
            }
            if (_inputValueDictionary != null && _inputValueDictionary.Items != null)
            {
                foreach (var value in _inputValueDictionary.Items)
                {
                    if (value != null)
                        value.RemoveTempLock();
                }
            }
        }

        /// <summary>
        /// Adds one mask shape and returns whether it did. It copies the last existing mask if
        /// there is one, otherwise it creates a rectangle centred on the search ROI. It returns
        /// false when there is no mask list, the list accepts no more shapes, or no centre can be
        /// found.
        /// </summary>
        public bool AddMask()
        {
            ROI2DListValue shapeList = this.MasksDataValue;
            if (shapeList == null)
                return false;
            if (!shapeList.CanAddShape)
                return false;

            // first check if a source shape list has been assigned
            List<ROIShape> roiShapes = shapeList.PendingValue;
            if (roiShapes.Count > 0)
            {
                // The last shape is cloned and shifted by 10 in X and Y, so repeated adds step
                // diagonally: centre (100,100) gives (110,110), then (120,120).
                ROIShape lastShape = roiShapes.Last().Clone();

                XYPoint newCenter = lastShape.Center;
                newCenter.X += 10;
                newCenter.Y += 10;
                lastShape.Center = newCenter;

                roiShapes.Add(lastShape);
                // The modified list is written back through the PendingValue setter.
                shapeList.PendingValue = roiShapes;
                return true;
            }

            // no sources shapes available, so create one
            ROIRectangle newShape = new ROIRectangle();
            // The size comes from the shape rules. With MaximumWidth 640 and MinimumWidth 8, Width
            // is 640 / (8 * 4.0) = 20; Height divides the same MaximumWidth by four times
            // MinimumHeight.
            newShape.Width = (int)(shapeList.ShapeRules.MaximumWidth / (shapeList.ShapeRules.MinimumWidth * 4.0));
            newShape.Height = (int)(shapeList.ShapeRules.MaximumWidth / (shapeList.ShapeRules.MinimumHeight * 4.0));
            // A rectangular search ROI supplies its pending centre; otherwise a bead ROI needs
            // more than one click, and the middle click is used. With 5 clicks that is index 2,
            // and with 4 clicks it is index 2 as well.
            if (_SearchROI2DValue != null)
                newShape.Center = _SearchROI2DValue.PendingShape.Center;
            else if (_SearchROIBeadValue != null)
            {
                XYPointFloatList clicks = _SearchROIBeadValue.PendingValue.Clicks;
                if (clicks.Count > 1)
                {
                    XYPointFloat point = clicks[clicks.Count / 2];
                    newShape.Center = new XYPoint(point.X, point.Y);
                }
                else
                {
                    return false;
                }
            }
            else
                return false;

            roiShapes.Add(newShape);
            shapeList.PendingValue = roiShapes;
            return true;
        }

        public void HighlightAnnotation(int index)
        {
            // Passes the tool's friendly name along with the index so the result holder can select
            // the matching annotation.
            if (AnnotationHolderResults != null)
                AnnotationHolderResults.HighlightAnnotation(index, ToolNameValue.FriendlyString);
        }

        /// <summary>
        /// Detaches the four handlers before disposing their values, then disposes the remaining
        /// cached values and every entry of all eight dictionaries, followed by the Results, Inputs
        /// and binned collections.
        /// </summary>
        public void Dispose()
        {
            // disconnect events
            if (_ToolNameValue != null)
            {
                _ToolNameValue.PropertyChanged -= OnToolNamePropertyChanged;
                _ToolNameValue.Dispose();
            }

            if (_AnchorToolReferenceValue != null)
            {
                _AnchorToolReferenceValue.PropertyChanged -= OnAnchorToolReferencePropertyChanged;
                _AnchorToolReferenceValue.Dispose();
            }

            if (_ForceToAbsoluteValue != null)
            {
                _ForceToAbsoluteValue.PropertyChanged -= OnForceToAbsolutePropertyChanged;
                _ForceToAbsoluteValue.Dispose();
            }
            if (_EnableTranslationValue != null)
            {
                _EnableTranslationValue.PropertyChanged -= OnEnableTranslationPropertyChanged;
                _EnableTranslationValue.Dispose();
            }

            if(_ToolStatusValue != null)
                _ToolStatusValue.Dispose();

            if (_InstanceLifeTimeIDValue != null)
                _InstanceLifeTimeIDValue.Dispose();

            foreach (var dataValue in _inputValueDictionary.Items)
                dataValue.Dispose();
            foreach (var dataValue in _resultValueDictionary.Items)
                dataValue.Dispose();
            foreach (var dataValue in _testValueDictionary.Items)
                dataValue.Dispose();
            foreach (var dataValue in _testOutcomeValueDictionary.Items)
                dataValue.Dispose();
            foreach (var dataValue in _testPassValueDictionary.Items)
                dataValue.Dispose();
            foreach (var dataValue in _historyValueDictionary.Items)
                dataValue.Dispose();
            foreach (var dataValue in _binnedResultValueDictionary.Items)
                dataValue.Dispose();
            foreach (var commandValue in _commandValueDictionary.Items)
                commandValue.Dispose();
            foreach (var dataValue in Results)
                dataValue.Dispose();
            foreach (var dataValue in Inputs)
                dataValue.Dispose();
            foreach (ROI2DValue dataValue in _BinnedResults)
                dataValue.Dispose();
        }

        #endregion // Public Interface
    }
}
