/*
 * Holds one anchor point (x, y, angle and an optional RWC triple) as two copies: an actual value
 * filled from binary streams and a pending value written back out as text. OnSetValueFromStream
 * reads an optional version header, chosen by the calibration feature flag, and decides from it
 * whether RWC floats follow. For reference-anchor inputs it then rebuilds a single vector
 * annotation before applying the forward coordinate transform. OnGetValueToStream formats the
 * pending value, the synch overrides move values between the two copies, and each change raises a
 * property-changed notification.
 */
namespace BelveTor.Model.Values
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Common;

    using log4net;

    using BelveTor.Common.Extensions;
    using BelveTor.Model.Annotations;
    using BelveTor.Model.Common;
    using BelveTor.Model.Dictionary;

    public class AnchorPointValue: AggregateDataValue,iVectorAnnotatable
    {
        /// <summary>
        /// Plain value type of six floats: the main position and angle, plus an RWC position and
        /// angle that are only read from the stream when SupportsRWC is set.
        /// </summary>
        public struct AnchorPoint_T {
            public float x;
            public float y;
            public float theta;
            public float RWC_x;
            public float RWC_y;
            public float RWC_theta;
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly VectorAnnotationList _AnnotationList = new VectorAnnotationList();
        private readonly AnchorPointObject _AnchorPointObject;
        /// <summary>
        /// Captured once at construction; its SupportsFeatureCalibration flag decides whether
        /// incoming streams start with an eight-byte header.
        /// </summary>
        private FeatureFlags _FeatureFlags;
        private AnchorPoint_T _ActualValue;
        private AnchorPoint_T _PendingValue;

        public AnchorPointValue(
            bool isLocked, AnchorPointObject anchorPointObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings, FeatureFlags FeatureFlags) :
            base(isLocked, anchorPointObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            // Rejects a null object before any field is set, so _AnchorPointObject is never null
            // afterwards.
            if (anchorPointObject == null)
            {
                throw new ArgumentNullException("AnchorPointValue");
            }
            _AnchorPointObject = anchorPointObject;

            Clear(ref _ActualValue);
            Clear(ref _PendingValue);
            _FeatureFlags = FeatureFlags;
        }

        private AnchorPoint_T MakeAnchorPoint(float x, float y, float theta)
        {
            // The RWC fields start at zero; only x, y and theta come from the arguments.
            AnchorPoint_T anchorPoint = new AnchorPoint_T { x=x, y=y, theta=theta, RWC_x = 0, RWC_y = 0, RWC_theta=0 };
            return anchorPoint;
        }

        private void Clear(ref AnchorPoint_T anchorPoint) {
            anchorPoint.x = 0;
            anchorPoint.y = 0;
            anchorPoint.theta = 0;
            anchorPoint.RWC_x = 0;
            anchorPoint.RWC_y = 0;
            anchorPoint.RWC_theta = 0;
        }

        private void Copy(AnchorPoint_T anchorSrc, ref AnchorPoint_T anchorDest)
        {
            anchorDest.x = anchorSrc.x;
            anchorDest.y = anchorSrc.y;
            anchorDest.theta = anchorSrc.theta;

            anchorDest.RWC_x = anchorSrc.RWC_x;
            anchorDest.RWC_y = anchorSrc.RWC_y;
            anchorDest.RWC_theta = anchorSrc.RWC_theta;
        }

        public AnchorPoint_T ActualValue
        {
            get {return _ActualValue; }
            // All six fields are copied into the backing field before listeners are notified, so
            // they always see the complete new value.
            private set {Copy(value, ref _ActualValue); FirePropertyChanged("ActualValue");}
        }

        public AnchorPoint_T PendingValue
        {
            get { return _PendingValue; }
            set
            {
                // Commit new value to storage
                Copy(value, ref _PendingValue);

                FirePropertyChanged("PendingValue");
            }
        }

        /// <summary>
        /// Both copies are zeroed, and a notification is raised for each so listeners drop any
        /// stale coordinates.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            Clear(ref _ActualValue);
            Clear(ref _PendingValue);
            FirePropertyChanged("ActualValue");
            FirePropertyChanged("PendingValue");
        }

        public bool UseRWCValues()
        {
			// True only when all three conditions hold; if any one is false, the RWC fields should
			// not be relied on.
			if (_FeatureFlags.SupportsFeatureCalibration && SupportsRWC && IsRWCCorrectedValue)
			{
				return true;
			} else {
				return false;
			}
            
        }
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (!isBinary)
            {
                // Text parsing wasn't implemented when this driver was written.
                throw new Exception("Unsupported ASCII channel get for AnchorPointValue");
            }

            // Read the undocumented first 8 bytes of stream
            if (_FeatureFlags.SupportsFeatureCalibration)
            {
                // Only the first two header bytes matter: the version word. The next six bytes are
                // read and discarded so the reader lands on the first float.
                UInt16 versionIdentifier = streamReader.ReadUInt16();
                streamReader.ReadUInt16();
                streamReader.ReadUInt32();

                // Version 1 or 0 carries only three floats; version 2 or higher carries six,
                // making the payload 8 + 24 = 32 bytes.
                SupportsRWC = (versionIdentifier > 1);
            }
            else
            {
                // Flag that we don't have RWC data, since we don't have the documented 4-word variant version word.
                SupportsRWC = false;
                // Without a header the payload must be exactly three 4-byte floats, so 12 bytes;
                // any other length throws before anything is read. The header path makes no such
                // length check.
                int expectedLengthBytes = (3*sizeof(float));
                if (expectedLengthBytes != streamLengthBytes)
                {
                    throw new Exception(string.Format("AnchorPointValue unexpected stream length: {0}, should be: {1}", streamLengthBytes, expectedLengthBytes));
                }
            }

            // Read the main AnchorPoint(x, y, theta) values
            _ActualValue.x = streamReader.ReadSingle();
            _ActualValue.y = streamReader.ReadSingle();
            _ActualValue.theta = streamReader.ReadSingle();

            // Read the RWC positions if present
            if (SupportsRWC)
            {
                // When SupportsRWC is false these three fields are not read here and keep whatever
                // values they held before.
                _ActualValue.RWC_x = streamReader.ReadSingle();
                _ActualValue.RWC_y = streamReader.ReadSingle();
                _ActualValue.RWC_theta = streamReader.ReadSingle();
            }

            // The suffix test is case-insensitive because TextID is upper-cased first. The
            // annotation is rebuilt from scratch, so the list always holds exactly one entry
            // afterwards.
            if (TextID.ToUpper().EndsWith(".INPUTS.REFERENCEANCHOR"))
            {
                _AnnotationList.Clear();
                AnchorPoint_T anchor = new AnchorPoint_T();
                anchor.x = _ActualValue.x;
                anchor.y = _ActualValue.y;
                
                // This runs before the forward transform below, so x and y are still raw stream
                // values; the copy is inverse-transformed unless the value is already RWC
                // corrected. Theta is passed on unchanged.
                if (!IsRWCCorrectedValue)
                {
                    Transform(ref anchor, TransformSettings.Direction.INVERSE);
                }
                
                XYPoint annotationAnchor = new XYPoint(anchor.x,anchor.y);
                _AnnotationList.AddEntry(new AnnotationEntryAnchorPoint(annotationAnchor,_ActualValue.theta,IsInputInactive));
                FirePropertyChanged("VectorAnnotations");
            }


            // Skipped when the base class reports the value as already transformed, or when it is
            // RWC corrected, so the stored value is never transformed twice.
            if (!IsTransformed && !IsRWCCorrectedValue)
            {
                Transform(ref _ActualValue, TransformSettings.Direction.FORWARD);
            }




            FirePropertyChanged("ActualValue");

            return true;
        }

        // Usually called from OnSetValueFromStream.
        private void Transform(ref AnchorPoint_T anchorPoint, TransformSettings.Direction direction)
        {
            // Only anchor-point physicality is converted; x and y are mapped together as a
            // distance pair and theta is left alone.
            if (Physicality == PhysicalityType.AGGREGATE_ANCHOR_POINT)
            {

                // The source values are passed by value before the destinations are written, so
                // overwriting x and y in place is fine.
                _TransformSettings.Transform(PhysicalityType.DISTANCE,
                    anchorPoint.x, anchorPoint.y, // (x,y) source
                    ref anchorPoint.x, ref anchorPoint.y, // (x,y) destination
                    direction
                                          );
            }
        }


        /// <summary>
        /// Get/retrieve a value from the value store onto a network stream.
        /// </summary>
        /// <param name="streamWriter">Writer onto which the pending value is written</param>
        /// <returns>True if all ok.</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            string asByteString;
            
            // Only the SupportsRWC flag affects the formatting of the bytes written to the stream
            if (SupportsRWC)
            {
                // With x=1.5, y=2 and theta=90 (no RWC), this writes "(1.5:2:90)". Numbers use the
                // invariant culture, so the decimal separator is always a dot.
                asByteString = String.Format(CultureInfo.InvariantCulture, "({0}:{1}:{2}:{3}:{4}:{5})",
                    _PendingValue.x, _PendingValue.y, _PendingValue.theta,
                    _PendingValue.RWC_x, _PendingValue.RWC_y, _PendingValue.RWC_theta);
            } else {
                // With x=0.25, y=-3 and theta=45, this writes "(0.25:-3:45)".
                asByteString = String.Format(CultureInfo.InvariantCulture, "({0}:{1}:{2})",
                    _PendingValue.x, _PendingValue.y, _PendingValue.theta);
            }
            // ToArray turns the string into a char array, so the writer emits the encoded
            // characters without the length prefix that Write(string) would add.
            streamWriter.Write(asByteString.ToArray());

            return true;
        }

        // Synch operations

        protected override void OnSynchPendingToActual()
        {
            // The actual value is copied into pending, and the PendingValue setter raises its
            // notification.
            PendingValue = ActualValue;
        }

        protected override void OnSynchActualToPending()
        {
            // Assigning through the private setter copies all six fields and raises the
            // ActualValue notification.
            ActualValue = PendingValue;
        }

        public VectorAnnotationList VectorAnnotations
        {
            get { return _AnnotationList; }
        }

        public override string ToString()
        {
            string retVal;
            // The RWC fields are shown only when the last stream said they were present.
            if (SupportsRWC)
            {
                retVal = String.Format("AnchorPoint x:{0} y:{1} theta:{2} RWC_x:{3} RWC_y:{4} RWC_theta:{5}",
                    _ActualValue.x, _ActualValue.y, _ActualValue.theta,
                    _ActualValue.RWC_x, _ActualValue.RWC_y, _ActualValue.RWC_theta);
            } else {
                retVal =String.Format("AnchorPoint x:{0} y:{1} theta:{2}",
                    _ActualValue.x, _ActualValue.y, _ActualValue.theta);
            }
            return retVal;
        }

        public override string ToString(int index, int member)
        {
            // The index argument is ignored; members 1 to 3 are formatted with the base Precision
            // and no group separator, and any other member gives null.
            switch (member)
            {
                case 1: // x position
                    return ActualValue.x.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                case 2: // y position
                    return ActualValue.y.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                case 3: // anchor angle
                    return ActualValue.theta.ToStringForDisplay(GroupSeparator.OMIT, Precision);
                default:
                    return null;
            }
        }

        public override string FriendlyString
        {
            get { return ToString(); }
        }

        protected override AggregateValue? MemberMapFunction(int memberId, int index)
        {
            // The label is looked up before the member id is checked, so the lookup also runs for
            // ids that end in the default branch.
            string memberLabel = DictionaryObject.TypeDefs.SecondaryKey(memberId);
            switch (memberId)
            {
                case 1: // x position. AP_MEMBER_ID_POINTX
                    return AggregateValue.FromFloat(ActualValue.x, memberId, memberLabel, 0);

                case 2: // y position. AP_MEMBER_ID_POINTY
                    return AggregateValue.FromFloat(ActualValue.y, memberId, memberLabel, 0);

                case 3: // anchor angle. AP_MEMBER_ID_ANCHOR
                    return AggregateValue.FromFloat(ActualValue.theta, memberId, memberLabel, 0);

                default:
                    // Unknown ids are logged and mapped to null rather than throwing, so callers
                    // must handle a missing member.
                    Log.ErrorFormat("Unknown member type: {0}", memberId);
                    return null;
            }
        }
    }
}
