/*
 * Keeps the area results that one aggregate value receives from a binary stream, as one AreaResult
 * per entry, and reuses existing entries in place when a new frame arrives. OnSetValueFromStream
 * reads a version and a statistics flag from the frame header, and together they decide which
 * fields each record carries. Transform converts each entry to the configured units, and after
 * that the entries with the smallest and largest pixel areas are flagged. ToString(index, member),
 * MemberMapFunction and the MemberSupportedBy methods expose the stored fields by member id 1–22
 * to display, math, export and protocol consumers. Writing to a stream and text input both throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Common.Extensions;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Rows are 1-based in ToString(index, member) and 0-based in MemberMapFunction, so the same
    /// entry has different row numbers in the two methods.
    /// </summary>
    public class AreaResultValue : AggregateDataValue, iVectorAnnotatable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly AreaResultObject _AreaResultObject;
        private static readonly int MAXIMUM_ANNOTATION_ENTRIES_PER_UPDATE = 50;

        /// <summary>
        /// Stream format version, overwritten by every binary read: 2 or more adds the RWC point
        /// fields and 3 or more adds bounding boxes. Transform reads it through SupportRWC, so it
        /// must be set before any entry of a frame is transformed.
        /// </summary>
        private int version;
        /// <summary>
        /// True when the last frame was version 2 or later; before the first read the version is 0,
        /// so this returns false.
        /// </summary>
        public bool SupportRWC()
        {
            return this.version >= 2;
        }

        /// <summary>
        /// True for version 3 or later, when each statistics record also carries four bounding box
        /// points (eight floats).
        /// </summary>
        private bool HasBlobExtendsSupport()
        {
            return this.version >= 3;
        }

        public AreaResultValue(bool isLocked, AreaResultObject areaResultObject, uint instanceIndex,
            ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, areaResultObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (areaResultObject == null)
            {
                throw new ArgumentNullException("areaResultObject");
            }
            IsList = true;
            this._AreaResultObject = areaResultObject;
        }

        /// <summary>
        /// One list backs both ActualValue and PendingValue. Entries are overwritten in place and
        /// the list is only grown or trimmed at its end, so AreaResult objects up to the shorter of
        /// two frame lengths stay the same references across frames.
        /// </summary>
        private List<AreaResult> _StoredValues = new List<AreaResult>();
        public List<AreaResult> ActualValue
        {
            get
            {
                return _StoredValues;
            }
        }

        private readonly VectorAnnotationList _AnnotationList = new VectorAnnotationList();

        /// <summary>
        /// Returns the same list object as ActualValue, so pending and actual contents cannot
        /// differ.
        /// </summary>
        public List<AreaResult> PendingValue
        {
            get { return _StoredValues; }
        }

        /// <summary>
        /// Empties both the results and the annotations and notifies ActualValue listeners, so
        /// bound views show an empty list instead of the last frame.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            this._StoredValues.Clear();
            this._AnnotationList.Clear();
            this.FirePropertyChanged("ActualValue");
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "We need to deal with a lot of details when reading a binary stream in.")]
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // Entry count before this frame. Entries below the smaller of the old and new
                // counts are overwritten in place; the rest are appended or removed afterwards.
                int originalLength = this._StoredValues.Count;
                // Frame header: uint16 version, uint16 statistics flag, uint32 entry count,
                // followed by one record per entry in the exact order the reads below consume it.
                this.version = streamReader.ReadUInt16();
                // Any nonzero uint16 counts as true. The flag applies to every record in this
                // frame, not to single entries.
                bool hasStatistics = Convert.ToBoolean(streamReader.ReadUInt16());
                uint currentLength = streamReader.ReadUInt32();
                // Both indices start at 0 and are updated after each entry is transformed.
                // Smallest uses <= so ties go to the later entry; largest uses > so ties stay with
                // the earlier one. For areas 5, 3, 3, 9 the smallest ends at index 2 and the
                // largest at index 3.
                int largestIndex = 0;
                int smallestIndex = 0;
                // Math.Min receives an int and a uint, so both are widened to long. This loop
                // touches only entries that exist in both the old and the new frame.
                for (int index = 0; index < Math.Min(originalLength, currentLength); index++)
                {
                    // A statistics record is 72 bytes at version 1, 96 at version 2 and 128 at
                    // version 3: three uint32 values, then floats. Nothing in the stream marks
                    // field boundaries, so the reads must stay in exactly this order.
                    if (hasStatistics)
                    {
                        this._StoredValues[index].HasStatistics = hasStatistics;
                        // Adds 1 to the index read from the stream, so a 0 on the wire is stored
                        // and shown as area index 1.
                        this._StoredValues[index].AreaIndex = streamReader.ReadUInt32()+1;
                        this._StoredValues[index].StreakStartIndex = streamReader.ReadUInt32();
                        this._StoredValues[index].StreakCount = streamReader.ReadUInt32();
                        this._StoredValues[index].Centroid.X = streamReader.ReadSingle();
                        this._StoredValues[index].Centroid.Y = streamReader.ReadSingle();

                        if (this.SupportRWC())
                        {
                            this._StoredValues[index].CentroidRWC.X = streamReader.ReadSingle();
                            this._StoredValues[index].CentroidRWC.Y = streamReader.ReadSingle();
                        }

                        this._StoredValues[index].PixelArea = streamReader.ReadSingle();
                        this._StoredValues[index].Perimeter = streamReader.ReadSingle();
                        this._StoredValues[index].Eccentricity = streamReader.ReadSingle();
                        this._StoredValues[index].Compactness = streamReader.ReadSingle();

                        this._StoredValues[index].MinorAxisLength = streamReader.ReadSingle();
                        this._StoredValues[index].MajorAxisLength = streamReader.ReadSingle();
                        this._StoredValues[index].MajorAxisAngle = streamReader.ReadSingle();

                        this._StoredValues[index].RadiusRangeLower = streamReader.ReadSingle();
                        this._StoredValues[index].RadiusRangeUpper = streamReader.ReadSingle();
                        this._StoredValues[index].MinimumRadiusCenter.X = streamReader.ReadSingle();
                        this._StoredValues[index].MinimumRadiusCenter.Y = streamReader.ReadSingle();
                        this._StoredValues[index].MaximumRadiusCenter.X = streamReader.ReadSingle();
                        this._StoredValues[index].MaximumRadiusCenter.Y = streamReader.ReadSingle();

                        if (this.SupportRWC())
                        {
                            this._StoredValues[index].MinimumRadiusCenterRWC.X = streamReader.ReadSingle();
                            this._StoredValues[index].MinimumRadiusCenterRWC.Y = streamReader.ReadSingle();
                            this._StoredValues[index].MaximumRadiusCenterRWC.X = streamReader.ReadSingle();
                            this._StoredValues[index].MaximumRadiusCenterRWC.Y = streamReader.ReadSingle();
                        }


                        if (this.HasBlobExtendsSupport())
                        {
                            this._StoredValues[index].BoundingBoxTopLeft.X = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxTopLeft.Y = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxBottomRight.X = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxBottomRight.Y = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxTopLeftRWC.X = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxTopLeftRWC.Y = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxBottomRightRWC.X = streamReader.ReadSingle();
                            this._StoredValues[index].BoundingBoxBottomRightRWC.Y = streamReader.ReadSingle();
                        }
                       
                        // Clears any smallest or largest flag left from the previous frame; the
                        // flags are set again once all entries are read.
                        this._StoredValues[index].SetSmallestLargestFalse();
                    }
                    else
                    {
                        // A record without statistics is 24 bytes at version 1 and 32 bytes from
                        // version 2 on: index, streak start, streak count, centroid, CentroidRWC
                        // when supported, and pixel area.
                        this._StoredValues[index].HasStatistics = hasStatistics;
                        this._StoredValues[index].AreaIndex = streamReader.ReadUInt32()+1;
                        this._StoredValues[index].StreakStartIndex = streamReader.ReadUInt32();
                        this._StoredValues[index].StreakCount = streamReader.ReadUInt32();
                        this._StoredValues[index].Centroid.X = streamReader.ReadSingle();
                        this._StoredValues[index].Centroid.Y = streamReader.ReadSingle();

                        if (this.SupportRWC())
                        {
                            this._StoredValues[index].CentroidRWC.X = streamReader.ReadSingle();
                            this._StoredValues[index].CentroidRWC.Y = streamReader.ReadSingle();
                        }

                        this._StoredValues[index].PixelArea = streamReader.ReadSingle();
                        this._StoredValues[index].SetSmallestLargestFalse();
                    }
                    // The conversion runs before the comparisons below, so smallest and largest
                    // are judged on the converted PixelArea.
                    this.Transform(this._StoredValues[index]);

                    if (this._StoredValues[index].PixelArea <= this._StoredValues[smallestIndex].PixelArea) smallestIndex = index;
                    if (this._StoredValues[index].PixelArea > this._StoredValues[largestIndex].PixelArea) largestIndex = index;
                }
                // Entries beyond the old count are built new. Reading continues in the stream from
                // where the in-place loop stopped.
                if (currentLength > originalLength)
                {
                    for (int index = originalLength; index < currentLength; index++)
                    {
                        AreaResult temporaryResult = null;
                        if (hasStatistics)
                        {
                            // Like the in-place update above, this branch reads the four bounding
                            // box points only when HasBlobExtendsSupport allows it, and fills them
                            // with 0s otherwise.
                            if (this.SupportRWC())
                            {
                                // C# evaluates constructor arguments left to right, so the
                                // argument order here is the stream order. Reordering arguments
                                // would misread this field and every later one.
                                temporaryResult = new AreaResult(
                                        streamReader.ReadUInt32()+1, // area index
                                        streamReader.ReadUInt32(), // streak start index
                                        streamReader.ReadUInt32(), // streak count
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Centroid
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Centroid RWC
                                        streamReader.ReadSingle(), // Pixel Area
                                        streamReader.ReadSingle(), // Perimeter
                                        streamReader.ReadSingle(), // Eccenticity
                                        streamReader.ReadSingle(), // Compactness
                                        streamReader.ReadSingle(), // Minor Axis
                                        streamReader.ReadSingle(), // Major Axis
                                        streamReader.ReadSingle(), // Major Axis Angle
                                        streamReader.ReadSingle(), // RRL
                                        streamReader.ReadSingle(), // RRU
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Min Radius Center
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Max Radius Center
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Min Radius Center RWC
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()),  // Max Radius Center RWC
                                        this.HasBlobExtendsSupport() ? new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()) : new XYPoint(0, 0), // Top Left
                                        this.HasBlobExtendsSupport() ? new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()) : new XYPoint(0, 0), // Bottom Right
                                        this.HasBlobExtendsSupport() ? new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()) : new XYPoint(0, 0), // Top Left RWC
                                        this.HasBlobExtendsSupport() ? new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()) : new XYPoint(0, 0) // Bottom Right RWC
                                    );
                            }
                            else
                            {
                                // This branch runs only for versions below 2, so
                                // HasBlobExtendsSupport is false as well and no bounding box bytes
                                // are consumed.
                                temporaryResult = new AreaResult(
                                        streamReader.ReadUInt32() + 1, // area index
                                        streamReader.ReadUInt32(), // streak start index
                                        streamReader.ReadUInt32(), // streak count
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Centroid
                                        new XYPoint(0, 0), // Centroid RWC does not exist, populate with 0s.
                                        streamReader.ReadSingle(), // Pixel Area
                                        streamReader.ReadSingle(), // Perimeter
                                        streamReader.ReadSingle(), // Eccenticity
                                        streamReader.ReadSingle(), // Compactness
                                        streamReader.ReadSingle(), // Minor Axis
                                        streamReader.ReadSingle(), // Major Axis
                                        streamReader.ReadSingle(), // Major Axis Angle
                                        streamReader.ReadSingle(), // RRL
                                        streamReader.ReadSingle(), // RRU
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Min Radius Center
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Max Radius Center
                                        new XYPoint(0, 0), // Min Radius Center RWC does not exist, populate with 0s.
                                        new XYPoint(0, 0),  // Max Radius Center RWC does not exist, populate with 0s.
                                        new XYPoint(0, 0), // Top Left does not exist, populate with 0s.
                                        new XYPoint(0, 0), // Bottom Right does not exist, populate with 0s.
                                        new XYPoint(0, 0), // Top Left RWC does not exist, populate with 0s.
                                        new XYPoint(0, 0) // Bottom Right RWC does not exist, populate with 0s.
                                    );
                            }
                        }
                        else
                        {
                            if (this.SupportRWC())
                            {
                                // Records without statistics use the six-argument constructor,
                                // which takes only index, streak, centroid, CentroidRWC and area.
                                temporaryResult = new AreaResult(
                                        streamReader.ReadUInt32() + 1, // area index
                                        streamReader.ReadUInt32(), // streak start index
                                        streamReader.ReadUInt32(), // streak count
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Centroid
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Centroid RWC
                                        streamReader.ReadSingle() // Pixel Area
                                    );
                            }
                            else
                            {
                                // Read Only Centroid, Pixel Area
                                temporaryResult = new AreaResult(
                                        streamReader.ReadUInt32() + 1, // area index
                                        streamReader.ReadUInt32(), // streak start index
                                        streamReader.ReadUInt32(), // streak count
                                        new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()), // Centroid
                                        new XYPoint(0, 0), // Centroid RWC does not exist, populate with 0s.
                                        streamReader.ReadSingle() // Pixel Area
                                    );
                            }
                        }
                        // Converted before it is added, in the same order as the in-place entries.
                        this.Transform(temporaryResult);
                        this._StoredValues.Add(temporaryResult);

                        // The entry is already in the list at this point. For a frame that starts
                        // from an empty list, entry 0 is compared with itself and becomes both
                        // smallest and largest.
                        if (temporaryResult.PixelArea <= this._StoredValues[smallestIndex].PixelArea) smallestIndex = index;
                        if (temporaryResult.PixelArea > this._StoredValues[largestIndex].PixelArea) largestIndex = index;
                    }
                }
                else if (currentLength < originalLength)
                {
                    // Trims the surplus entries from the end. Both casts stay in range because
                    // currentLength is below originalLength, which is an int.
                    this._StoredValues.RemoveRange((int)currentLength, (int)(originalLength - currentLength));
                }

                // now after added the new results and set all other results false for smallest/largest, set smallest and largest
                if (currentLength > 0)
                {
                    this._StoredValues[smallestIndex].SetSmallest();
                    this._StoredValues[largestIndex].SetLargest();
                }

                // Notifications fire only after the whole list is consistent, then the units text
                // is refreshed.
                this.FirePropertyChanged("ActualValue");
                this.FirePropertyChanged("VectorAnnotations");
                this.OnUpdateUnitsTextKey();
                return true;
            }
            else
            {
                // Only binary input is accepted; any text stream throws.
                throw new Exception("Set AreaResultsValue via text stream is not supported");
            }
        }

        /// <summary>
        /// Converts one freshly read entry in place, only for AGGREGATE_AREAS or AGGREGATE_BLOBS
        /// physicality and only while IsTransformed is false. With IsRWCCorrectedValue on a version
        /// 2+ stream, positions are replaced by their RWC copies and the lengths and area go
        /// through ForwardTransform. Otherwise positions go through ForwardTransformPosition.
        /// Eccentricity, Compactness and MajorAxisAngle are left unchanged in every branch.
        /// </summary>
        private void Transform(AreaResult areaResult)
        {
            if (Physicality != PhysicalityType.AGGREGATE_AREAS && Physicality != PhysicalityType.AGGREGATE_BLOBS) return;

            if (!IsTransformed)
            {
                // The RWC points are used as they were read, with no further position transform.
                // Only the scalar lengths and the area are converted.
                if (IsRWCCorrectedValue && SupportRWC())
                {
                    areaResult.Centroid = areaResult.CentroidRWC;
                    areaResult.PixelArea = _TransformSettings.ForwardTransform(PhysicalityType.AREA, areaResult.PixelArea);
                    // Only statistics entries have radius centres, bounding boxes and axis lengths
                    // to replace or convert.
                    if (areaResult.HasStatistics)
                    {
                        areaResult.MinimumRadiusCenter = areaResult.MinimumRadiusCenterRWC;
                        areaResult.MaximumRadiusCenter = areaResult.MaximumRadiusCenterRWC;
                        areaResult.BoundingBoxTopLeft = areaResult.BoundingBoxTopLeftRWC;
                        areaResult.BoundingBoxBottomRight = areaResult.BoundingBoxBottomRightRWC;
                        areaResult.MajorAxisLength = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.MajorAxisLength);
                        areaResult.RadiusRangeLower = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.RadiusRangeLower);
                        areaResult.RadiusRangeUpper = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.RadiusRangeUpper);
                        areaResult.MinorAxisLength = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.MinorAxisLength);
                        areaResult.Perimeter = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.Perimeter);
                    }
                }
                else
                {
                    // Without RWC input, the pixel positions themselves are converted, bounding
                    // box corners included.
                    if (areaResult.HasStatistics)
                    {
                        areaResult.Centroid = this._TransformSettings.ForwardTransformPosition(areaResult.Centroid);
                        areaResult.MajorAxisLength = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.MajorAxisLength);
                        areaResult.MaximumRadiusCenter = this._TransformSettings.ForwardTransformPosition(areaResult.MaximumRadiusCenter);
                        areaResult.MinimumRadiusCenter = this._TransformSettings.ForwardTransformPosition(areaResult.MinimumRadiusCenter);
                        areaResult.RadiusRangeLower = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.RadiusRangeLower); 
                        areaResult.RadiusRangeUpper = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.RadiusRangeUpper);
                        areaResult.MinorAxisLength = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.MinorAxisLength);
                        areaResult.Perimeter = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, areaResult.Perimeter);
                        areaResult.PixelArea = _TransformSettings.ForwardTransform(PhysicalityType.AREA, areaResult.PixelArea);
                        areaResult.BoundingBoxTopLeft = this._TransformSettings.ForwardTransformPosition(areaResult.BoundingBoxTopLeft);
                        areaResult.BoundingBoxBottomRight = this._TransformSettings.ForwardTransformPosition(areaResult.BoundingBoxBottomRight);
                    }
                    else
                    {
                        // An entry without statistics has only its centroid and area to convert.
                        areaResult.Centroid = _TransformSettings.ForwardTransformPosition(areaResult.Centroid);
                        areaResult.PixelArea = _TransformSettings.ForwardTransform(PhysicalityType.AREA, areaResult.PixelArea);
                    }
                }
            }
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // Serialising this value is not supported; every call throws.
            throw new Exception("AreaResultsValue.OnGetValueToStream not supported");
        }

        /// <summary>
        /// Left empty because actual and pending share one list, so there is nothing to copy.
        /// </summary>
        protected override void OnSynchPendingToActual()
        {
            return;
        }

        /// <summary>
        /// Empty for the same reason as OnSynchPendingToActual.
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            return;
        }

        /// <summary>
        /// The 'VectorAnnotations' notification sent after each read refers to this property;
        /// OnDataUnavailable empties the list.
        /// </summary>
        public VectorAnnotationList VectorAnnotations
        {
            get { return this._AnnotationList; }
        }

        /// <summary>
        /// Row 0 or member 0 returns the header text AreaResult.AREA_INDEX. Rows are 1-based, so
        /// index 1 reads _StoredValues[0].
        /// </summary>
        public override string ToString(int index, int member)
        {
            if (index == 0 || member == 0) { return AreaResult.AREA_INDEX; }

            // Count < index still lets index equal Count. With 3 entries, index 3 reads element 2
            // and index 4 returns the em dash.
            if (this._StoredValues.Count < index) return "\u2014";

            AreaResult temp = this._StoredValues[index - 1];

            switch (member)
            {
                case 1: //AREA_INDEX
                    return temp.AreaIndex.ToString();
                case 2://STREAK_START
                    return temp.StreakStartIndex.ToString();
                case 3://STREAK_COUNT
                    return temp.StreakCount.ToString();
                case 4://AREA_CENTROID_X
                    // Float members use the value's Precision with no group separator, as do all
                    // float members below.
                    return temp.Centroid.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                case 5://AREA_CENTROID_Y
                    return temp.Centroid.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                case 6://AREA_PIXEL
                    return temp.PixelArea.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                default:
                    // Members 7–22 exist only when the entry carries statistics; otherwise the em
                    // dash is shown.
                    if (!temp.HasStatistics) { return "\u2014"; }
                    switch (member)
                    {
                        case 7: //AREA_STATISTICS_PERIMETER
                            return temp.Perimeter.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 8://AREA_STATISTICS_ECCENTRICITY
                            return temp.Eccentricity.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 9://AREA_STATISTICS_COMPACTNESS
                            return temp.Compactness.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 10://AREA_STATISTICS_MINOR_AXIS_LENGTH
                            return temp.MinorAxisLength.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 11://AREA_STATISTICS_MAJOR_AXIS_LENGTH
                            return temp.MajorAxisLength.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 12://AREA_STATISTICS_MAJOR_AXIS_ANGLE
                            return temp.MajorAxisAngle.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 13://AREA_STATISTICS_RADIUS_RANGE_LOWER
                            return temp.RadiusRangeLower.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 14://AREA_STATISTICS_RADIUS_RANGE_UPPER
                            return temp.RadiusRangeUpper.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 15://AREA_STATISTICS_RADIUS_RANGE_CENTROID_X
                            return temp.MinimumRadiusCenter.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 16://AREA_STATISTICS_RADIUS_RANGE_CENTROID_Y
                            return temp.MinimumRadiusCenter.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 17://AREA_STATISTICS_OUT_RANGE_CENTROID_X
                            return temp.MaximumRadiusCenter.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 18://AREA_STATISTICS_OUT_RANGE_CENTROID_Y
                            return temp.MaximumRadiusCenter.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 19://AREA_STATISTICS_BOUNDING_BOX_TOP_LEFT_X
                            return temp.BoundingBoxTopLeft.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 20://AREA_STATISTICS_BOUNDING_BOX_TOP_LEFT_Y
                            return temp.BoundingBoxTopLeft.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 21://AREA_STATISTICS_BOUNDING_BOX_BOTTOM_RIGHT_X
                            return temp.BoundingBoxBottomRight.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        case 22://AREA_STATISTICS_BOUNDING_BOX_BOTTOM_RIGHT_Y
                            return temp.BoundingBoxBottomRight.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision);
                        default:
                            {
                                // Unknown member ids are logged and return null instead of
                                // throwing.
                                Log.ErrorFormat("Unknown member type: {0}", member);
                                return null;
                            }
                    }
            }
        }

        /// <summary>
        /// Summarises at most ten entries. When an entry with statistics is reached at position 3
        /// or later, the text stops after that entry's first line with a count of Count − 3. For
        /// example, five entries that all have statistics print entries 0–2 in full, then the first
        /// line of entry 3, then '... and 2 more values'.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int index = 0;
            foreach (AreaResult result in _StoredValues)
            {
                if (index >= 10)
                {
                    sb.AppendFormat("\r\n ... and {0} more values", _StoredValues.Count - 10);
                    break;
                }
                sb.AppendFormat("Area Index:{0} ", result.AreaIndex);
                sb.AppendFormat("  Centroid: {0},{1} ", result.Centroid.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision), result.Centroid.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                sb.AppendFormat("  Pixel Area: {0}\r\n", result.PixelArea.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                if (result.HasStatistics)
                {
                    if (index >= 3)
                    {
                        sb.AppendFormat("\r\n ... and {0} more values", _StoredValues.Count - 3);
                        break;
                    }
                    // This text has no line break, so the Perimeter line continues on the same
                    // line.
                    sb.Append("    Statistics");
                    sb.AppendFormat("      Perimeter: {0}\r\n", result.Perimeter.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      Eccentricity: {0}\r\n", result.Eccentricity.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      Compactness: {0}\r\n", result.Compactness.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      MinorAxisLength: {0}\r\n", result.MinorAxisLength.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      MajorAxisLength: {0}\r\n", result.MajorAxisLength.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      MajorAxisAngle: {0}\r\n", result.MajorAxisAngle.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      RadiusRangeLower: {0}\r\n", result.RadiusRangeLower.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      RadiusRangeUpper: {0}\r\n", result.RadiusRangeUpper.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      MinimumRadiusCenter: {0},{1}\r\n", result.MinimumRadiusCenter.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision), result.MinimumRadiusCenter.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      MaximumRadiusCenter: {0},{1}\r\n", result.MaximumRadiusCenter.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision), result.MaximumRadiusCenter.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      BoundingBoxTopLeft: {0},{1}\r\n", result.BoundingBoxTopLeft.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision), result.BoundingBoxTopLeft.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                    sb.AppendFormat("      BoundingBoxBottomRight: {0},{1}\r\n", result.BoundingBoxBottomRight.X.ToStringForDisplay(GroupSeparator.OMIT, this.Precision), result.BoundingBoxBottomRight.Y.ToStringForDisplay(GroupSeparator.OMIT, this.Precision));
                }
                index++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the same text as ToString(), so the same entry limits apply.
        /// </summary>
        public override string FriendlyString
        {
            get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Index and streak members (1–3) are excluded. Every other id, unknown ones included,
        /// reports true.
        /// </summary>
        public override bool MemberSupportedByMathTool(int memberId)
        {
            switch (memberId)
            {
                case 1: //AREA_INDEX
                case 2://STREAK_START
                case 3://STREAK_COUNT
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Export uses the same member rule as the math tool.
        /// </summary>
        public override bool MemberSupportedByDataExport(int memberId)
        {
            return this.MemberSupportedByMathTool(memberId);
        }

        /// <summary>
        /// Industrial protocols use the same member rule as well.
        /// </summary>
        public override bool MemberSupportedByIndustrialProtocols(int memberId)
        {
            return this.MemberSupportedByMathTool(memberId);
        }

        /// <summary>
        /// Maps a 0-based row and a member id to an AggregateValue. It returns null for a row at or
        /// past the list end and for unknown ids, which are also logged. The member name is the
        /// dictionary's secondary key for the id.
        /// </summary>
        protected override AggregateValue? MemberMapFunction(int memberId, int index)
        {
            if (index >= _StoredValues.Count) return null;

            AreaResult element = this._StoredValues[index];

            String memberName = DictionaryObject.TypeDefs.SecondaryKey(memberId);
            switch (memberId)
            {
                case 1: //AREA_INDEX
                    // The unsigned index and streak fields are cast to int for FromInteger.
                    return AggregateValue.FromInteger((int)element.AreaIndex, memberId, memberName, index);
                case 2://STREAK_START
                    return AggregateValue.FromInteger((int)element.StreakStartIndex, memberId, memberName, index);
                case 3://STREAK_COUNT
                    return AggregateValue.FromInteger((int)element.StreakCount, memberId, memberName, index);
                case 4://AREA_CENTROID_X
                    return AggregateValue.FromFloat((float)element.Centroid.X, memberId, memberName, index);
                case 5://AREA_CENTROID_Y
                    return AggregateValue.FromFloat((float)element.Centroid.Y, memberId, memberName, index);
                case 6://AREA_PIXEL
                    return AggregateValue.FromFloat(element.PixelArea, memberId, memberName, index);
                case 7: //AREA_STATISTICS_PERIMETER
                    return AggregateValue.FromFloat(element.Perimeter, memberId, memberName, index);
                case 8://AREA_STATISTICS_ECCENTRICITY
                    return AggregateValue.FromFloat(element.Eccentricity, memberId, memberName, index);
                case 9://AREA_STATISTICS_COMPACTNESS
                    return AggregateValue.FromFloat(element.Compactness, memberId, memberName, index);
                case 10://AREA_STATISTICS_MINOR_AXIS_LENGTH
                    return AggregateValue.FromFloat(element.MinorAxisLength, memberId, memberName, index);
                case 11://AREA_STATISTICS_MAJOR_AXIS_LENGTH
                    return AggregateValue.FromFloat(element.MajorAxisLength, memberId, memberName, index);
                case 12://AREA_STATISTICS_MAJOR_AXIS_ANGLE
                    return AggregateValue.FromFloat(element.MajorAxisAngle, memberId, memberName, index);
                case 13://AREA_STATISTICS_RADIUS_RANGE_LOWER
                    return AggregateValue.FromFloat(element.RadiusRangeLower, memberId, memberName, index);
                case 14://AREA_STATISTICS_RADIUS_RANGE_UPPER
                    return AggregateValue.FromFloat(element.RadiusRangeUpper, memberId, memberName, index);
                case 15://AREA_STATISTICS_RADIUS_RANGE_CENTROID_X
                    // The point coordinates go through Convert.ToSingle before they reach
                    // FromFloat.
                    return AggregateValue.FromFloat(Convert.ToSingle(element.MinimumRadiusCenter.X), memberId, memberName, index);
                case 16://AREA_STATISTICS_RADIUS_RANGE_CENTROID_Y
                    return AggregateValue.FromFloat(Convert.ToSingle(element.MinimumRadiusCenter.Y), memberId, memberName, index);
                case 17://AREA_STATISTICS_OUT_RANGE_CENTROID_X
                    return AggregateValue.FromFloat(Convert.ToSingle(element.MaximumRadiusCenter.X), memberId, memberName, index);
                case 18://AREA_STATISTICS_OUT_RANGE_CENTROID_Y
                    return AggregateValue.FromFloat(Convert.ToSingle(element.MaximumRadiusCenter.Y), memberId, memberName, index);
                case 19://AREA_STATISTICS_BOUNDING_BOX_TOP_LEFT_X
                    return AggregateValue.FromFloat(Convert.ToSingle(element.BoundingBoxTopLeft.X), memberId, memberName, index);
                case 20://AREA_STATISTICS_BOUNDING_BOX_TOP_LEFT_Y
                    return AggregateValue.FromFloat(Convert.ToSingle(element.BoundingBoxTopLeft.Y), memberId, memberName, index);
                case 21://AREA_STATISTICS_BOUNDING_BOX_BOTTOM_RIGHT_X
                    return AggregateValue.FromFloat(Convert.ToSingle(element.BoundingBoxBottomRight.X), memberId, memberName, index);
                case 22://AREA_STATISTICS_BOUNDING_BOX_BOTTOM_RIGHT_Y
                    return AggregateValue.FromFloat(Convert.ToSingle(element.BoundingBoxBottomRight.Y), memberId, memberName, index);
                default:
                    Log.ErrorFormat("Unknown member type: {0}", memberId);
                    return null;
            }
        }
    }
}
