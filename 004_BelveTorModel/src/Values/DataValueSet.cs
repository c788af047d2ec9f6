using System.Collections.Generic;
using System.Reflection;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The values of a sensor: one value for each object of its device dictionary, found by
    /// numeric ID or by dotted text ID. MakeValue creates the value class that belongs to a
    /// dictionary object.
    /// </summary>
    public class DataValueSet
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MultiKeyDictionary<int, string, DataValue> _ValueSet = new MultiKeyDictionary<int, string, DataValue>();
        private readonly Sensor _Sensor;
        private readonly FeatureFlags _FeatureFlags;
        private readonly TransformSettings _TransformSettings = new TransformSettings();

        /// <summary>
        /// An empty set, only for making single values; no features are assumed.
        /// </summary>
        public DataValueSet()
        {
            _FeatureFlags = new FeatureFlags();
        }

        /// <summary>
        /// Makes a value for every object under the dictionary's root node (methods with their
        /// arguments).
        /// </summary>
        public DataValueSet(bool isLocked, DeviceDictionary deviceDictionary, Sensor sensor, FeatureFlags featureFlags)
        {
            _Sensor = sensor;
            _FeatureFlags = featureFlags;
            AddValues(isLocked, deviceDictionary.RootNode);
        }

        public MultiKeyDictionary<int, string, DataValue> ValueSet
        {
            get { return _ValueSet; }
        }

        private void AddValues(bool isLocked, Node node)
        {
            foreach (DictionaryObject dictionaryObject in node.Objects)
            {
                if (dictionaryObject == null)
                {
                    continue;
                }

                DataValue dataValue = MakeValue(isLocked, dictionaryObject, 0, 0, _TransformSettings);
                if (dataValue != null)
                {
                    _ValueSet.Add(dataValue.NumericID, dataValue.TextID, dataValue);
                }
            }

            foreach (Node subNode in node.SubNodes)
            {
                AddValues(isLocked, subNode);
            }
        }

        /// <summary>
        /// Creates the value class of the dictionary object; null for objects that carry no value
        /// (string lists, transrot, node reference lists, base entries).
        /// </summary>
        public DataValue MakeValue(bool isLocked, DictionaryObject dictionaryObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
        {
            switch (dictionaryObject)
            {
                case BooleanObject o: return new BooleanValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Integer16Object o: return new Integer16Value(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Integer32Object o: return new Integer32Value(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Integer32RangeObject o: return new Integer32RangeValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Integer32ListObject o: return new Integer32ListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Int32StatisticsObject o: return new Int32StatisticsValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Uint16Object o: return new Uint16Value(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case Uint32Object o: return new Uint32Value(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case FloatObject o: return new FloatValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case FloatRangeObject o: return new FloatRangeValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case FloatListObject o: return new FloatListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case FloatPointListObject o: return new FloatPointListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings, _FeatureFlags);
                case FloatStatisticsObject o: return new FloatStatisticsValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case DoubleObject o: return new DoubleValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case DoubleRangeObject o: return new DoubleRangeValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case StringObject o: return new StringValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case EnumerationObject o: return new EnumerationValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case EnumListObject o: return new EnumListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case TimeStampObject o: return new TimeStampValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case ByteArrayObject o: return new ByteArrayValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case XMLFileObject o: return new XMLFileValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case ImageBMPObject o: return new ImageBMPValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case BCRResultObject o: return new BCRResultValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case BCRResultArrayObject o: return new BCRResultArrayValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings, _FeatureFlags);
                case VectorAnnotationObject o: return new VectorAnnotationValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case PixelAnnotationObject o: return new PixelAnnotationValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case ROI2DObject o: return new ROI2DValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case ROI2DListObject o: return new ROI2DListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case BeadRoiObject o: return new BeadROIValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case PathROIObject o: return new PathROIValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case AnchorPointObject o: return new AnchorPointValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings, _FeatureFlags);
                case HistogramObject o: return new HistogramValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case AreaResultObject o: return new AreaResultValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case InspectionEventListObject o: return new InspectionEventListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case InspectionInfoListObject o: return new InspectionInfoListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case FeatureFindTargetObject o: return new FeatureFindTargetValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case MatchPointListObject o: return new MatchPointListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case XYStatusListObject o: return new XYStatusListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case EdgeListObject o: return new EdgeListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case ObjectListObject o: return new ObjectListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings, _FeatureFlags);
                case MeasureResultObject o: return new MeasureResultValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings, _FeatureFlags);
                case MeasureOperandObject o: return new MeasureOperandValue(isLocked, o, instanceIndex, _Sensor, instanceLifeTimeID, transformSettings);
                case NodeReferenceObject o: return new NodeReferenceValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case OperandObject o: return new OperandValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case OperandListObject o: return new OperandListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case GenericReferenceListObject o: return new GenericReferenceListValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case GenericReferenceObject o: return new GenericReferenceValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case DIO_DefinitionObject o: return new DIO_DefinitionValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case NullObject o: return new NullValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings);
                case CommandObject o:
                    {
                        List<DataValue> parameters = new List<DataValue>();
                        foreach (DictionaryObject parameterObject in o.Parameters)
                        {
                            DataValue parameter = parameterObject != null ? MakeValue(isLocked, parameterObject, instanceIndex, instanceLifeTimeID, transformSettings) : null;
                            if (parameter != null)
                            {
                                parameters.Add(parameter);
                            }
                        }
                        return new CommandValue(isLocked, o, instanceIndex, instanceLifeTimeID, transformSettings, parameters);
                    }
                default:
                    Log.DebugFormat("No value for {0} ({1})", dictionaryObject.TextID, dictionaryObject.ObjectType);
                    return null;
            }
        }

        /// <summary>
        /// Locks every value until RemoveTempLock.
        /// </summary>
        public void TempLock()
        {
            foreach (DataValue dataValue in _ValueSet.Items)
            {
                dataValue.TempLock();
            }
        }

        public void RemoveTempLock()
        {
            foreach (DataValue dataValue in _ValueSet.Items)
            {
                dataValue.RemoveTempLock();
            }
        }
    }
}
