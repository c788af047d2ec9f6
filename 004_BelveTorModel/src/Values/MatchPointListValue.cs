/*
 * Holds the list of match results sent as a binary block and turns them into display annotations.
 * OnSetValueFromStream parses each point twice: once into the collection returned by ActualValue
 * and PendingValue, and once into a private list. For match-results values, the returned copies
 * then get transformed centers, while the private copies keep the centers as read.
 * CrossReferenceAnnotations later combines the private copies with the preferred feature-find
 * target to build a pixel cloud and one target annotation per match. Both point lists and both
 * annotation lists are cleared together on each load and on data loss.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using log4net;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Common.Extensions;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Members are addressed by DefinedMatchPointList ids, with a zero-based index in
    /// MemberMapFunction and a one-based index in ToString(index, member).
    /// </summary>
    public class MatchPointListValue : AggregateDataValue, iVectorAnnotatable, iPixelAnnotatable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Points returned by both ActualValue and PendingValue. For match-results values,
        /// Transform replaces their Center after loading, so these are the coordinates shown in the
        /// GUI and written to aggregate columns.
        /// </summary>
        private ObservableCollection<MatchPoint> _StoredValues = new ObservableCollection<MatchPoint>();
        /// <summary>
        /// Second copy of each parsed point, with Center exactly as read from the stream.
        /// CrossReferenceAnnotations places its pixel cloud and targets from these copies.
        /// </summary>
        private List<MatchPoint> _MatchPointList = new List<MatchPoint>();

        // framework variables
        private readonly MatchPointListObject _MatchPointListObject;
        /// <summary>
        /// Gets one point marker per match when match results load, and one target entry per match
        /// in CrossReferenceAnnotations. Exposed as VectorAnnotations.
        /// </summary>
        VectorAnnotationList _VectorAnnotationList = new VectorAnnotationList();
        /// <summary>
        /// Pixel cloud that CrossReferenceAnnotations fills through Open, AddEntry and Close. It is
        /// emptied on every binary load and on data loss, and exposed as PixelAnnotations.
        /// </summary>
        PointAnnotationList _PointAnnotationList = new PointAnnotationList();
        
        public MatchPointListValue(bool isLocked, MatchPointListObject matchPointListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
          : base(isLocked, matchPointListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (matchPointListObject == null) throw new ArgumentNullException("matchPointListObject");
            IsList = true;
            _MatchPointListObject = matchPointListObject;
        }

        /// <summary>
        /// Simple accessor to get the value
        /// </summary>
        public ObservableCollection<MatchPoint> ActualValue
        {
            get { return _StoredValues; }
        }

        /// <summary>
        /// Simple accessor to get the value
        /// </summary>
        public ObservableCollection<MatchPoint> PendingValue
        {
            // Returns the same collection as ActualValue, so pending and actual can never hold
            // different points.
            get { return _StoredValues; }
        }


        /// <summary>
        /// Clear the value
        /// </summary>
        protected override void OnDataUnavailable()
        {
            // Empties the points and both annotation lists in one step, so no marker outlives its
            // match. Only ActualValue is announced here; PendingValue and VectorAnnotations raise
            // no event.
            _StoredValues.Clear();
            _MatchPointList.Clear();
            _VectorAnnotationList.Clear();
            _PointAnnotationList.Clear();
            FirePropertyChanged("ActualValue");
        }

        /// <summary>
        /// Set the value from a data stream
        /// </summary>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            // Only the binary form is parsed; a text stream reaches the exception at the end.
            if (isBinary)
            {
                _StoredValues.Clear();
                _MatchPointList.Clear();

                // The 8-byte header holds a version, a 16-bit field that is read and then ignored,
                // and the point count. Each point takes 16 bytes, or 24 when the version is 2 or
                // more; for example, version 2 with count 3 occupies 8 + 3 × 24 = 80 bytes.
                var version = streamReader.ReadUInt16();
                var padding = streamReader.ReadUInt16();
                uint count = streamReader.ReadUInt32();

                // Kept on the object, so Transform and ToString later follow the version of the
                // last loaded stream.
                SupportsRWC = version > 1;

                for (int i = 0; i < count; ++i)
                {
                    MatchPoint matchPoint = null;

                    float xCoord = streamReader.ReadSingle();
                    float yCoord = streamReader.ReadSingle();
                    float rotationRadians = streamReader.ReadSingle();
                    float quality = streamReader.ReadSingle();
                    // Version 1 records carry no RWC pair, so zeros are passed to MatchPoint for
                    // those points.
                    float RWC_XCoord = 0;
                    float RWC_YCoord = 0;
                    if (SupportsRWC)
                    {
                        RWC_XCoord = streamReader.ReadSingle();
                        RWC_YCoord = streamReader.ReadSingle();
                    }

                    matchPoint = new MatchPoint(
                    xCoord,
                    yCoord,
                    rotationRadians,
                    quality,
                    RWC_XCoord,
                    RWC_YCoord
                    );

                    // Two separate MatchPoint objects are built on purpose, because Transform
                    // changes Center on the stored copy. If both lists shared one object, the
                    // pixel cloud would be transformed twice.
                    _StoredValues.Add(matchPoint);
                    matchPoint = new MatchPoint(
                    xCoord,
                    yCoord,
                    rotationRadians,
                    quality,
                    RWC_XCoord,
                    RWC_YCoord
                    );
                    _MatchPointList.Add(matchPoint);
                    // One debug line per point, including the RWC pair only when the stream
                    // contained it.
                    if (SupportsRWC)
                        Log.DebugFormat("{0},{1},{2},{3},{4},{5}", xCoord, yCoord, rotationRadians, quality, RWC_XCoord, RWC_YCoord);
                    else
                        Log.DebugFormat("{0},{1},{2},{3}", xCoord, yCoord, rotationRadians, quality);
                } // end for loop

                

                // Old markers are dropped first. For a TextID that does not end in
                // .RESULTS.MATCHES, the list stays empty after the load.
                _VectorAnnotationList.Clear();
                // ToUpper makes this suffix test case-insensitive, whereas
                // CrossReferenceAnnotations requires the exact-case TextID.
                if (TextID.ToUpper().EndsWith(".RESULTS.MATCHES"))
                {
                    //  appears we need to apply Results.Geometry.Transform here as Match does not transform them
                    foreach (var p in _StoredValues)
                    {
                        // The marker takes the center before Transform runs, so it shows the
                        // untransformed position.
                        _VectorAnnotationList.AddEntry(new AnnotationEntryPoint(0, new XYPoint(p.Center.X, p.Center.Y)));

                        // dont transform if already done
                        if (!IsTransformed)
                            Transform(p);
                    }

                }

                // The previous pixel cloud was built from the old points. It is emptied here and
                // filled again only when CrossReferenceAnnotations runs.
                _PointAnnotationList.Clear();

                // PixelAnnotations gets no change notification here.
                FirePropertyChanged("ActualValue");
                FirePropertyChanged("PendingValue");
                FirePropertyChanged("VectorAnnotations");
                return true;
            }

            // Text streams always end in this exception.
            throw new Exception("Set MatchPointListValue via text stream is not supported");
        }

        /// <summary>
        /// Replaces Center in place. It uses the RWC center when the stream had RWC data and the
        /// value is RWC-corrected; otherwise it forward-transforms the current Center. That second
        /// branch depends on the current Center, so a repeated call would transform again, which is
        /// why the loader checks IsTransformed.
        /// </summary>
        private void Transform(MatchPoint matchPoint)
        {
            if (SupportsRWC && IsRWCCorrectedValue)
            {
                matchPoint.Center = matchPoint.RWC_Center;
            }
            else
            {
                matchPoint.Center = _TransformSettings.ForwardTransformPosition(matchPoint.Center);
            }
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="streamWriter"></param>
        /// <returns></returns>
        public override bool OnGetValueToStream(System.IO.BinaryWriter streamWriter)
        {
            // Writing this value to a stream always throws.
            throw new Exception("MatchPointListValue.OnGetValueToStream not supported");
        }

        /// <summary>
        /// Nothing to copy, because both accessors share _StoredValues.
        /// </summary>
        protected override void OnSynchPendingToActual() { }
        
        protected override void OnSynchActualToPending() { }

        /// <summary>
        /// Cross-reference with datavalue from the listener tool
        /// </summary>
        /// <param name="relatedValues"></param>
        /// <param name="parentPassFailFlag"></param>
        /// <param name="parentName"></param>
        public override void CrossReferenceAnnotations(IEnumerable<DataValue> relatedValues, bool parentPassFailFlag, string parentName)
        {
            // Requires an exact, case-sensitive TextID match. Every other match-point list gets no
            // pixel cloud or target annotations from this method.
            if (TextID != "Sensor.Inspection.Tools.Match.Results.Matches")
            {
                return;
            }

            string targetName = null;
            // The preferred index must be valid, active and non-negative to name a target; for
            // example, index 2 selects FeatureFindTarget2. Otherwise targetName stays null and the
            // loop below adds nothing.
            var indexValue = relatedValues.FirstOrDefault(t => t.TextID == "Sensor.Inspection.Tools.Match.Inputs.PreferredTargetIndex") as Integer32Value;
            if (indexValue != null && indexValue.IsDataValid && !indexValue.IsInputInactive && indexValue.ActualValue >= 0)
            {
                targetName = "Sensor.Inspection.Tools.Match.Inputs.FeatureFindTarget" + indexValue.ActualValue;
            }

            // determine the image size from which the bounding box is to be drawn
            foreach (var v in relatedValues)
            {
                // Scans all related values and processes only the one whose TextID equals
                // targetName.
                if (targetName != null && v.TextID == targetName)
                {
                    if (v is FeatureFindTargetValue)
                    {
                        var val = v as FeatureFindTargetValue;
                        short transformedPixelX = 0;
                        short transformedPixelY = 0;
                        uint expectedEntries = 0;
                        // Every pixel and target entry gets one pass/fail state, taken from the
                        // parent tool's flag.
                        ushort shapeState = parentPassFailFlag ? VectorAnnotationList.SHAPE_STATE_PASS : VectorAnnotationList.SHAPE_STATE_FAIL;
                        ushort shapeType = VectorAnnotationList.SHAPE_TYPE_POINTS;
                        // Target annotations are numbered 0, 1, 2 and so on, in _MatchPointList
                        // order.
                        uint targetId = 0;

                        // total points to create the annotation pixel cloud
                        expectedEntries = 9 * Convert.ToUInt32(val.ActualValue.TotalEntries * _MatchPointList.Count);

                        // open pixel cloud for the match tool
                        _PointAnnotationList.Open(1, ToolType.MATCH_TOOL, shapeState, shapeType, expectedEntries);

                        // Open reserves 9 entries per target pixel per match; for example, 50
                        // pixels and 2 matches give 900. Without decimation, only one entry per
                        // pixel is added, so 100 in that example. The loop reads the untransformed
                        // copies.
                        foreach (var matchPoint in _MatchPointList)
                        {
                            // find all populated target pixels
                            var decimationCorrection = val.Header.decimationLevel == 0 ? 1.0 : 2.0;
                            // Built from the match center, a (-0.5, -0.5) offset, the match
                            // rotation, and a scale of 2.0 when the target's decimationLevel is
                            // nonzero, or 1.0 otherwise.
                            var xyTransform = new XYTransform(matchPoint.Center, new XYPoint(-0.5, -0.5), matchPoint.RotationDegrees, decimationCorrection);
                            for (var i = 0; i < val.ActualValue.TotalEntries; ++i)
                            {
                                // Convert.ToInt16 throws OverflowException for entry coordinates
                                // outside -32768 to 32767.
                                xyTransform.ApplyTransform(Convert.ToInt16(val.ActualValue.Entries[i].X), Convert.ToInt16(val.ActualValue.Entries[i].Y), out transformedPixelX, out transformedPixelY);

                                // add 3x3 pixels around this target point to make it visible due to decimation
                                if (val.Header.decimationLevel >= 1)
                                {
                                    // Each transformed pixel becomes a 3×3 block centred on it;
                                    // for example, (100, 40) adds x 99 to 101 against y 39 to 41.
                                    for (short xx = -1; xx <= 1; ++xx)
                                    {
                                        for (short yy = -1; yy <= 1; ++yy)
                                        {
                                            // save it to match pixel annotation
                                            _PointAnnotationList.AddEntry(Convert.ToInt16(transformedPixelX + xx), Convert.ToInt16(transformedPixelY + yy));
                                        }
                                    }
                                }
                                else
                                {
                                    // save it to match pixel annotation
                                    _PointAnnotationList.AddEntry(Convert.ToInt16(transformedPixelX), Convert.ToInt16(transformedPixelY));
                                }
                            }

                            // save pixel annotation to the bounding rectangle when RWC is off (i.e.
                            // annotation saved will not be rotated inside Segment)
                            var derotatedPixelAnnotations = val.DeRotatedPixelAnnotations;
                            // The trained angle is stored in radians, so it is converted to
                            // degrees before the match rotation is added; for example, 0.5236 rad
                            // (about 30°) plus 10° gives about 40°.
                            var finalRotationAngleDegrees = val.Header.trainedRotationAngleRadians * 180.0 / Math.PI + matchPoint.RotationDegrees;
                            var segment = new XYPoint[4];
                            // Corners use the combined angle and a scale of 1.0, unlike the
                            // decimation-scaled pixel transform above.
                            xyTransform = new XYTransform(matchPoint.Center, new XYPoint(-0.5, -0.5), finalRotationAngleDegrees, 1.0);
                            // The four corners walk the de-rotated target's bounding box relative
                            // to the pattern center, padded by 2 pixels on each side: (minX,
                            // minY), (maxX, minY), (maxX, maxY), (minX, maxY).
                            xyTransform.ApplyTransform(Convert.ToInt16(derotatedPixelAnnotations.MinimumXValue - val.Header.patternCenter_x - 2), Convert.ToInt16(derotatedPixelAnnotations.MinimumYValue - val.Header.patternCenter_y - 2), out transformedPixelX, out transformedPixelY);
                            segment[0] = new XYPoint(transformedPixelX, transformedPixelY);

                            xyTransform.ApplyTransform(Convert.ToInt16(derotatedPixelAnnotations.MaximumXValue - val.Header.patternCenter_x + 2), Convert.ToInt16(derotatedPixelAnnotations.MinimumYValue - val.Header.patternCenter_y - 2), out transformedPixelX, out transformedPixelY);
                            segment[1] = new XYPoint(transformedPixelX, transformedPixelY);

                            xyTransform.ApplyTransform(Convert.ToInt16(derotatedPixelAnnotations.MaximumXValue - val.Header.patternCenter_x + 2), Convert.ToInt16(derotatedPixelAnnotations.MaximumYValue - val.Header.patternCenter_y + 2), out transformedPixelX, out transformedPixelY);
                            segment[2] = new XYPoint(transformedPixelX, transformedPixelY);

                            xyTransform.ApplyTransform(Convert.ToInt16(derotatedPixelAnnotations.MinimumXValue - val.Header.patternCenter_x - 2), Convert.ToInt16(derotatedPixelAnnotations.MaximumYValue - val.Header.patternCenter_y + 2), out transformedPixelX, out transformedPixelY);
                            segment[3] = new XYPoint(transformedPixelX, transformedPixelY);

                            var segmentEntry = new AnnotationEntryPolygon(targetId, shapeState);
                            segmentEntry.SetFromPoints(segment, 4);

                            // add the target reference area to the annotation
                            _VectorAnnotationList.AddEntry(new AnnotationEntryTarget(targetId, shapeState, matchPoint.Center, finalRotationAngleDegrees, val.DeRotatedPixelAnnotations.Width, val.DeRotatedPixelAnnotations.Height, parentName));

                            ++targetId;
                        }

                        // Closes the cloud opened above; Open and Close are paired only inside
                        // this branch.
                        _PointAnnotationList.Close();
                    }
                    else
                    {
                        // A value with the target's TextID that is not a FeatureFindTargetValue
                        // calls Debugger.Break instead of producing annotations.
                        Debugger.Break();
                    }
                }
            } // foreach
        }

        public VectorAnnotationList VectorAnnotations
        {
            get { return _VectorAnnotationList; }
        }

        /// <summary>
        /// Empty after each load until CrossReferenceAnnotations runs again.
        /// </summary>
        public PixelAnnotationList PixelAnnotations
        {
            get { return _PointAnnotationList; }
        }
        
        /// <summary>
        /// Map memberId to AggregateValue for parent's getAggregateFileColumn()
        /// </summary>
        /// <param name="memberId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected override AggregateValue? MemberMapFunction(int memberId, int index)
        {
            // The index is zero-based here; any index at or past the end returns null rather than
            // throwing.
            if (index >= _StoredValues.Count)
            {
                return null;
            }
            var matchpoint = _StoredValues[index];
            var secondaryKey = DictionaryObject.TypeDefs.SecondaryKey(memberId);
            switch (memberId)
            {
                case (int)DefinedMatchPointList.centerX:
                    // Center is read from the stored copy, so for match results these columns hold
                    // transformed coordinates.
                    return AggregateValue.FromFloat((float)matchpoint.Center.X, memberId, secondaryKey, index);
                case (int)DefinedMatchPointList.centerY:
                    return AggregateValue.FromFloat((float)matchpoint.Center.Y, memberId, secondaryKey, index);
                case (int)DefinedMatchPointList.rotationDegrees:
                    return AggregateValue.FromFloat(matchpoint.RotationDegrees, memberId, secondaryKey, index);
                case (int)DefinedMatchPointList.quality:
                    return AggregateValue.FromFloat(matchpoint.Quality, memberId, secondaryKey, index);
                default:
                    Log.ErrorFormat("Unknown member type: {0}", memberId);
                    return null;
            }
        }

        /// <summary>
        /// Formatted Gui Strings
        /// </summary>
        /// <param name="index"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public override string ToString(int index, int member)
        {
            // Index and member are one-based here, and 0 in either returns an empty string.
            if (index == 0 || member == 0)
            {
                return "";
            }
            // With 3 points, index 3 reads element 2, and index 4 returns null.
            if (_StoredValues.Count < index)
            {
                return null;
            }
            var matchpoint = _StoredValues[index - 1];
            switch (member)
            {
                case (int)DefinedMatchPointList.centerX:
                    return matchpoint.Center.X.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                case (int)DefinedMatchPointList.centerY:
                    return matchpoint.Center.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                case (int)DefinedMatchPointList.rotationDegrees:
                    return matchpoint.RotationDegrees.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                case (int)DefinedMatchPointList.quality:
                    return matchpoint.Quality.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                default:
                    Log.ErrorFormat("Unknown member type: {0}", member);
                    return null;
            }
        }
        /// <summary>
        /// Writes three CRLF-terminated lines per point, plus an RWC line when RWC data is present
        /// and the value is RWC-corrected. An empty list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var mp in _StoredValues)
            {
                sb.AppendFormat("Location: {0},{1}\r\n", mp.Center.X, mp.Center.Y);
                sb.AppendFormat("Angle In Degrees:{0}\r\n", mp.RotationDegrees);
                sb.AppendFormat("Quality: {0}\r\n", mp.Quality);
                if (SupportsRWC && IsRWCCorrectedValue)
                {
                    sb.AppendFormat("RWC Location: {0},{1}\r\n", mp.RWC_Center.X, mp.RWC_Center.Y);
                }
            }
            return sb.ToString();
        }

        public override string FriendlyString
        {
            get
            {
                // Same multi-line text as ToString().
                return ToString();
            }
        }
    }
}
