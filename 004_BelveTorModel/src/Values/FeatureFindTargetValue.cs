/*
 * Parses a binary feature-find pattern from a stream into a list of edge points for display, plus
 * a second list with the trained rotation undone. OnSetValueFromStream reads the header field by
 * field and checks its offsets and total size against the stream length. It then fills _Edges
 * either from full gradient records (version 1) or from compact display-edge records after
 * skipping the other sections (version 2 and later). Finally it calls DeRotateTargetValue, which
 * rebuilds _DeRotatedEdges from _Edges and the shared header, so the two lists match only through
 * that call order.
 */
using System;
using System.IO;
using System.Reflection;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Implementation of Feature Find Target which resembles VectorAnnotationValue.
    /// </summary>
    public class FeatureFindTargetValue : DataValue, iPixelAnnotatable
    {
        /// <summary>
        /// One logger shared by all instances, named after this class; it is used only to report
        /// why a stream was rejected.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly FeatureFindTargetObject _FeatureFindTargetObject;

        /// <summary>
        /// Mirrors the pattern header in the order OnSetValueFromStream reads it. The last four
        /// fields come from the stream only for version 2 and later; for older versions the parser
        /// sets the counts to zero and computes the offsets from the section sizes.
        /// </summary>
        public struct FeatureFindHeader
        {
            public uint version;									// version of this structure
            public uint headerSize;								// full header structure size including all fields so unknown versions of structure can be read in correctly
            public uint isValid;									// pattern generation was successful if 1
            public uint decimationLevel;							// decimation level feature generation is based off of
            public short patternCenter_x, patternCenter_y;			// center in X/Y pixels of the full pattern
            public short patternCenterAtBaseLevel_x, patternCenterAtBaseLevel_y;// center in X/Y pixels of the full pattern
            public int indexOfFirstAnchorFeature;
            public int indexOfFirstPrimaryFeature;
            public int indexOfFirstSecondaryFeature;
            public int indexOfFirstTertiaryFeature;
            public float trainedRotationAngleRadians;				// manual rotation to add to the pattern
            public uint isTrained;
            public uint totalEdges;								// number of edge pixels stored in feature find pattern
            public uint totalSymmetries;							// number of symmetry related edge points stored in feature find pattern
            public uint payloadSizeBytes;							// total data size of the feature find pattern
            public uint offsetOfGradientPoints;					// byte offset to edge data in FeatureFind Pattern
            public uint offsetOfSymmetries;						// byte offset to symmetry data in FeatureFind Pattern
            public uint totalFeatureSegmentPoints;
            public uint offsetOfFeatureSegmentPoints;
            public uint totalDisplayEdges;							//total number of edges taking into accound mirror pattern symmetry
            public uint offsetOfDisplayEdges;						//offset to the start of edge data including symms but excluding mirrored ones                                                    
        }
        /// <summary>
        /// Overwritten on every binary read, even one that is later rejected, so
        /// DeRotateTargetValue and ToString see the last header read.
        /// </summary>
        private FeatureFindHeader _FeatureFindHeader;

        /// <summary>
        /// Version is passed as the list version, and ShapeState as the shape state, whenever
        /// either edge list is opened.
        /// </summary>
        public const int
            Version = 1,
            ShapeState = VectorAnnotationList.SHATE_STATE_BRUSH_MATCH;

        /// <summary>
        /// Header version from which the stream carries the four segment and display-edge fields.
        /// </summary>
        public const int FEATUREFINDHEADER_FEATURESEGMENTPOINTS_REVISION = 2;
        public const int FEATUREFINDHEADER_CURRENT_VERSION = 2;
        public const bool DISPLAY_FULL_PATTERN = true;

        /// <summary>
        /// Byte sizes of one record in each payload section: gradient point 8 (x, y, gradient and
        /// padding as 16-bit values), symmetry 20, feature segment 18, display edge 4 (x and y).
        /// They drive the computed offsets, the total-size check and the bytes skipped before the
        /// display edges.
        /// </summary>
        private int GradientPointStructSize = 8;
        private int SymmetryPointStructSize = 20;
        private int FeatureSegmentStructSize = 18;
        private int DisplayEdgesStructSize = 4;

        public FeatureFindTargetValue(bool isLocked, FeatureFindTargetObject featureFindTargetObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, featureFindTargetObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (featureFindTargetObject == null)
            {
                throw new ArgumentNullException("vectorAnnotationObject");
            }
            _FeatureFindTargetObject = featureFindTargetObject;
        }

        /// <summary>
        /// Edges as parsed; ActualValue and PixelAnnotations both return this same instance.
        /// </summary>
        private GradientPointAnnotationList _Edges = new GradientPointAnnotationList();

        /// <summary>
        /// Rebuilt from _Edges by DeRotateTargetValue, its only writer.
        /// </summary>
        private GradientPointAnnotationList _DeRotatedEdges = new GradientPointAnnotationList();

        public FeatureFindHeader Header
        {
            get
            {
                return _FeatureFindHeader;
            }
        }

        /// <summary>
        /// Builds _DeRotatedEdges by passing each entry of _Edges through one XYTransform. It
        /// should run only after _Edges and the header come from the same stream, as
        /// OnSetValueFromStream arranges.
        /// </summary>
        protected void DeRotateTargetValue()
        {
            _DeRotatedEdges.Clear();

            // Check for no Gradient Points
            if (_Edges.TotalEntries <= 0)
            {
                return;
            }
            
            short rotated_x = 0;
            short rotated_y = 0;

            // Any nonzero decimation level scales by 2, not by a power of the level: level 0 gives
            // 1, while levels 1 and 3 both give 2.
            double scale = (_FeatureFindHeader.decimationLevel == 0) ? 1 : (double)2;
            var center = new XYPoint((double)_FeatureFindHeader.patternCenter_x, (double)_FeatureFindHeader.patternCenter_y);
            // Converts radians to degrees; a trained angle of 0.5236 rad gives about 30, so the
            // transform below rotates by about -30.
            double rotDegrees = Convert.ToDouble(_FeatureFindHeader.trainedRotationAngleRadians)*180/Math.PI;
            XYTransform TF = new XYTransform(center, new XYPoint(-0.5, -0.5), rotDegrees*-1, scale);//negative angle because we need the inverse

            //trim the List to contain only edges to be displayed 
            uint segmentPointCount = 0;
            // Sets the count passed to Open. Version 2 and later prefer the display-edge count and
            // fall back to totalEdges when it is zero; for example, totalEdges 500 with
            // totalDisplayEdges 0 gives 500.
            if (_FeatureFindHeader.version >= FEATUREFINDHEADER_FEATURESEGMENTPOINTS_REVISION)
            {
                segmentPointCount = (_FeatureFindHeader.totalDisplayEdges > 0) ? _FeatureFindHeader.totalDisplayEdges : _FeatureFindHeader.totalEdges;
            }
            else
            {
                segmentPointCount = _FeatureFindHeader.totalEdges;
            }
            
            _DeRotatedEdges.Open(Version, BelveTor.Model.Dictionary.ToolType.MATCH_TOOL, ShapeState, VectorAnnotationList.SHAPE_TYPE_POINTS_GRADIENT, segmentPointCount);

            // Iterates the entries actually stored in _Edges; only positions are transformed, and
            // each gradient is copied unchanged.
            for (int i = 0; i < _Edges.TotalEntries; ++i)
            {
                TF.ApplyTransform(_Edges.Entries[i].X, _Edges.Entries[i].Y, out rotated_x, out rotated_y);
                _DeRotatedEdges.AddEntry(rotated_x, rotated_y, _Edges.Entries[i].Gradient);
            }
            _DeRotatedEdges.Close();
        }

        /// <summary>
        /// Empties the parsed edges and raises the ActualValue change so listeners see an empty
        /// list; the header and the derotated list keep their previous contents.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            _Edges.Clear();
            FirePropertyChanged("ActualValue");
        }

        /// <summary>
        /// Reads the header, checks its offsets and sizes, then fills _Edges and _DeRotatedEdges. A
        /// failed check returns false with the header partly updated and both edge lists unchanged.
        /// </summary>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // These 19 fields take 68 bytes with no seeking, so the payload reading below
                // starts right after them, not at headerSize.
                _FeatureFindHeader.version = streamReader.ReadUInt32();
                _FeatureFindHeader.headerSize = streamReader.ReadUInt32();
                _FeatureFindHeader.isValid = streamReader.ReadUInt32();
                _FeatureFindHeader.decimationLevel = streamReader.ReadUInt32();
                _FeatureFindHeader.patternCenter_x = streamReader.ReadInt16();
                _FeatureFindHeader.patternCenter_y = streamReader.ReadInt16();
                _FeatureFindHeader.patternCenterAtBaseLevel_x = streamReader.ReadInt16();
                _FeatureFindHeader.patternCenterAtBaseLevel_y = streamReader.ReadInt16();
                _FeatureFindHeader.indexOfFirstAnchorFeature = streamReader.ReadInt32();
                _FeatureFindHeader.indexOfFirstPrimaryFeature = streamReader.ReadInt32();
                _FeatureFindHeader.indexOfFirstSecondaryFeature = streamReader.ReadInt32();
                _FeatureFindHeader.indexOfFirstTertiaryFeature = streamReader.ReadInt32();
                _FeatureFindHeader.trainedRotationAngleRadians = streamReader.ReadSingle();
                _FeatureFindHeader.isTrained = streamReader.ReadUInt32();
                _FeatureFindHeader.totalEdges = streamReader.ReadUInt32();
                _FeatureFindHeader.totalSymmetries = streamReader.ReadUInt32();
                _FeatureFindHeader.payloadSizeBytes = streamReader.ReadUInt32();
                _FeatureFindHeader.offsetOfGradientPoints = streamReader.ReadUInt32();
                _FeatureFindHeader.offsetOfSymmetries = streamReader.ReadUInt32();

                // For version 2 3.1.0
                // Check structure alignment if we have symmetries in the pattern
                int VisionProHeaderSize = 0;

                // Version 2 and later carry four more 32-bit fields (84 header bytes read in all)
                // and add 16 to the extra header size used in the offset checks.
                if (_FeatureFindHeader.version >= FEATUREFINDHEADER_FEATURESEGMENTPOINTS_REVISION)
                {
                    _FeatureFindHeader.totalFeatureSegmentPoints = streamReader.ReadUInt32();
                    _FeatureFindHeader.offsetOfFeatureSegmentPoints = streamReader.ReadUInt32();
                    _FeatureFindHeader.totalDisplayEdges = streamReader.ReadUInt32();
                    _FeatureFindHeader.offsetOfDisplayEdges = streamReader.ReadUInt32();
                    VisionProHeaderSize += 16;
                }
                else
                {
                    // No Feature Points in this version!
                    _FeatureFindHeader.totalFeatureSegmentPoints = 0;
                    // Older streams have no segment or display sections, so both offsets are
                    // placed after the gradient and symmetry sections; for example, 10 edges and 2
                    // symmetries give 10*8 + 2*20 = 120 for each.
                    _FeatureFindHeader.offsetOfFeatureSegmentPoints = (_FeatureFindHeader.totalEdges * (uint)GradientPointStructSize) +
                        (_FeatureFindHeader.totalSymmetries * (uint)SymmetryPointStructSize);

                    _FeatureFindHeader.totalDisplayEdges = 0;
                    _FeatureFindHeader.offsetOfDisplayEdges = (_FeatureFindHeader.totalEdges * (uint)GradientPointStructSize) + (_FeatureFindHeader.totalSymmetries * (uint)SymmetryPointStructSize) +
                        (_FeatureFindHeader.totalFeatureSegmentPoints * (uint)FeatureSegmentStructSize);
                }

                // Gradient points must start at 8 plus the extra header size: 8 for version 1 and
                // 24 for later versions. Any other value rejects the stream.
                int CalculatedVisionHeaderSize = 8 + VisionProHeaderSize;
                if (_FeatureFindHeader.offsetOfGradientPoints != CalculatedVisionHeaderSize)
                {
                    Log.ErrorFormat("GradientPoints offset {0} is not 2 * sizeof(UInt32)", _FeatureFindHeader.offsetOfGradientPoints);
                    return false;
                }

                // The symmetry offset is checked only when there are edges. The expected value is
                // 4 + totalEdges*8 + the extra header size; for example, version 2 with 10 edges
                // expects 4 + 80 + 16 = 100.
                if (_FeatureFindHeader.totalEdges > 0)
                {
                    // Start of Symmetries is equal to start of gradient points + size of gradient points + size of Vision Pro Header
                    if (_FeatureFindHeader.offsetOfSymmetries < _FeatureFindHeader.offsetOfGradientPoints)
                    {
                        Log.ErrorFormat(
                            "Symmetries offset {0}, is less than GradientPoints offset {1}",
                            _FeatureFindHeader.offsetOfSymmetries, _FeatureFindHeader.offsetOfGradientPoints);
                        return false;
                    }
                    const UInt32 gradSize = 4;
                    const UInt32 symmSize = 8;
                    var calcSymmOffset = gradSize + (_FeatureFindHeader.totalEdges * symmSize) + (uint)VisionProHeaderSize;
                    if (calcSymmOffset != _FeatureFindHeader.offsetOfSymmetries)
                    {
                        Log.ErrorFormat(
                            "Calculated Symmetries offset {0}, is not equal to header value {1}",
                            calcSymmOffset, _FeatureFindHeader.offsetOfSymmetries);
                        return false;
                    }
                }

                // Check Validity with new CVT v3.2 and Vision Pro 3.1.0 data structures
                long calcsize = (long)_FeatureFindHeader.headerSize +
                                ((long)_FeatureFindHeader.totalEdges * GradientPointStructSize) +
                                ((long)_FeatureFindHeader.totalSymmetries * SymmetryPointStructSize) +
                                ((long)_FeatureFindHeader.totalFeatureSegmentPoints * FeatureSegmentStructSize) +
                                ((long)_FeatureFindHeader.totalDisplayEdges * DisplayEdgesStructSize);

                // The minimum length is headerSize plus each section's count times its record
                // size, summed in long so that large counts cannot wrap. For example, headerSize
                // 84, 10 edges, 2 symmetries and 12 display edges need 84 + 80 + 40 + 48 = 252
                // bytes.
                if (streamLengthBytes < calcsize)
                {
                    Log.ErrorFormat("Calculated size {0}, is greater than stream length {1}", calcsize, streamLengthBytes);
                    return false;
                }
                // Version 1 stores full gradient records; each takes 8 bytes, and the gradient
                // value is kept while the last 2 bytes are discarded.
                if (_FeatureFindHeader.version<2)
                {
                    _Edges.Open(Version, BelveTor.Model.Dictionary.ToolType.MATCH_TOOL, ShapeState, VectorAnnotationList.SHAPE_TYPE_POINTS_GRADIENT, _FeatureFindHeader.totalEdges);
                    if (_FeatureFindHeader.totalEdges > 0)
                    {
                        for (int i = 0; i < _FeatureFindHeader.totalEdges; ++i)
                        {
                            short x = streamReader.ReadInt16();
                            short y = streamReader.ReadInt16();
                            ushort gradient = streamReader.ReadUInt16();
                            streamReader.ReadUInt16(); // GradientOrientationPadding
                            _Edges.AddEntry(x, y, gradient);
                        }
                    }
                    _Edges.Close();
                }
                else
                {
                    //read all the data to advance the stream
                    _Edges.Open(Version, BelveTor.Model.Dictionary.ToolType.MATCH_TOOL, ShapeState, VectorAnnotationList.SHAPE_TYPE_POINTS_GRADIENT, _FeatureFindHeader.totalDisplayEdges);
                    // With no display edges the list stays empty and nothing past the header is
                    // read. Otherwise the three earlier sections are skipped by their computed
                    // sizes before the 4-byte display records are read.
                    if (_FeatureFindHeader.totalDisplayEdges > 0)
                    {
                        streamReader.ReadBytes((int)_FeatureFindHeader.totalEdges * GradientPointStructSize);
                        streamReader.ReadBytes((int)_FeatureFindHeader.totalSymmetries * SymmetryPointStructSize);
                        streamReader.ReadBytes((int)_FeatureFindHeader.totalFeatureSegmentPoints * FeatureSegmentStructSize);
                        for (int i = 0; i < _FeatureFindHeader.totalDisplayEdges; ++i)
                        {
                            short x = streamReader.ReadInt16();
                            short y = streamReader.ReadInt16();
                            // Each display point is shifted by the pattern center; for example,
                            // (130, 95) with a center of (100, 80) becomes (30, 15). The gradient
                            // is set to 0 because these records carry none.
                            x -= _FeatureFindHeader.patternCenter_x;
                            y -= _FeatureFindHeader.patternCenter_y;
                            _Edges.AddEntry(x, y, 0);
                        }
                    }
                    _Edges.Close();
                }
                // Derotation must follow the edge fill because it reads _Edges, and the change
                // notice is raised only after both lists are complete.
                DeRotateTargetValue();
                FirePropertyChanged("ActualValue");
                return true;
            }
            else
            {
                // Text-format input raises an exception instead of returning false.
                throw new Exception("ASCII access to VectorAnnotationValue is undefined");
            }
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // Writing this value back to a stream is not supported; every call throws.
            throw new Exception("PixelAnnotationList.OnGetValueToStream is not supported");
        }

        /// <summary>
        /// Both synch directions are empty; the edge lists change only through stream reads and
        /// OnDataUnavailable.
        /// </summary>
        protected override void OnSynchPendingToActual()
        {
            // NOP
        }

        protected override void OnSynchActualToPending()
        {
            // NOP
        }
        
        public GradientPointAnnotationList ActualValue
        {
            get
            {
                return _Edges;
            }
        }


        /// <summary>
        /// Lists the header one field per line with CRLF endings, ending at offsetOfSymmetries; the
        /// four later-version fields are not printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Version:{0}\r\n" +
"HeaderSize:{1}\r\n" +
"IsValid:{2}\r\n" +
"decimationLevel:{3}\r\n" +
"patternCenter_x:{4}\r\n" +
"patternCenter_y:{5}\r\n" +
"patternCenterAtBaseLevel_x:{6}\r\n" +
"patternCenterAtBaseLevel_y:{7}\r\n" +
"indexOfFirstAnchorFeature:{8}\r\n" +
"indexOfFirstPrimaryFeature:{9}\r\n" +
"indexOfFirstSecondaryFeature:{10}\r\n" +
"indexOfFirstTertiaryFeature:{11}\r\n" +
"trainedRotationAngleRadians:{12}\r\n" +
"isTrained:{13}\r\n" +
"totalEdges:{14}\r\n" +
"totalSymmetries:{15}\r\n" +
"payloadSizeBytes:{16}\r\n" +
"offsetOfGradientPoints:{17}\r\n" +
"offsetOfSymmetries:{18}\r\n",
                _FeatureFindHeader.version,
                _FeatureFindHeader.headerSize,
                _FeatureFindHeader.isValid,
                _FeatureFindHeader.decimationLevel,
                _FeatureFindHeader.patternCenter_x, _FeatureFindHeader.patternCenter_y,
                _FeatureFindHeader.patternCenterAtBaseLevel_x, _FeatureFindHeader.patternCenterAtBaseLevel_y,
                _FeatureFindHeader.indexOfFirstAnchorFeature, _FeatureFindHeader.indexOfFirstPrimaryFeature,
                _FeatureFindHeader.indexOfFirstSecondaryFeature, _FeatureFindHeader.indexOfFirstTertiaryFeature,
                _FeatureFindHeader.trainedRotationAngleRadians, _FeatureFindHeader.isTrained,
                _FeatureFindHeader.totalEdges, _FeatureFindHeader.totalSymmetries,
                _FeatureFindHeader.payloadSizeBytes,
                _FeatureFindHeader.offsetOfGradientPoints, _FeatureFindHeader.offsetOfSymmetries
                );
        }

        /// <summary>
        /// The same list instance as ActualValue, typed for pixel annotation consumers.
        /// </summary>
        public PixelAnnotationList PixelAnnotations
        {
            get
            {
                return _Edges;
            }
        }

        /// <summary>
        /// The edges with the trained rotation removed, as last built by DeRotateTargetValue.
        /// </summary>
        public PixelAnnotationList DeRotatedPixelAnnotations
        {
            get
            {
                return _DeRotatedEdges;
            }
        }
    }
}
