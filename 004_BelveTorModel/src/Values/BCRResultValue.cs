/*
 * Keeps the BCR read results of one aggregate value: a read count plus a fixed array of 100
 * entries that is refilled from each binary frame. OnSetValueFromStream reads a version, the read
 * count and a length, then always decodes 100 records. Each record is a 32-byte block, plus a
 * score and an orientation from version 2 on. Member 1, the read text, is always available;
 * members 2 and 3 need version 2 or later. Writing to a stream and text input throw.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using log4net;
using BelveTor.Common.Extensions;
using BelveTor.Languages;
using BelveTor.Model.Annotations;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    public class BCRResultValue : AggregateDataValue, iVectorAnnotatable
    {
        #region Static Constructor and Instance Members

        private static readonly ILog Log =
              LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly BCRResultObject _BCRResultObject;
        private static readonly int MAXIMUM_ANNOTATION_ENTRIES_PER_UPDATE = 50;

        public BCRResultValue(bool isLocked, BCRResultObject BCRResultObject,
            uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, BCRResultObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (BCRResultObject == null)
            {
                throw new ArgumentNullException("BCRResultObject");
            }

            this.IsList = true;
            this._BCRResultObject = BCRResultObject;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Read count from the last frame. It can exceed the 100 slots, and then ToString and
        /// FriendlyString return the unavailable indicator.
        /// </summary>
        private uint _actualCountReads = 0;

        public uint CountReads
        {
            get
            {
                return this._actualCountReads;
            }
        }

        /// <summary>
        /// Set from each frame. Version 2 or later means every record also carries a uint32 score
        /// and a byte orientation.
        /// </summary>
        private int versionNumber;

        private bool HasReadRatingSupport()
        {
            return this.versionNumber >= 2;
        }

        private BCRResultArrayType _BCRResultList = new BCRResultArrayType();

        public BCRResultArrayType BarValue
        {
            get
            {
                return this._BCRResultList;
            }
        }

        private BCRObjectType _barcodeObjectType = new BCRObjectType();

        #endregion

        #region Methods

        /// <summary>
        /// Resets only the count. The array keeps its old entries, but a count of 0 hides them from
        /// ToString, FriendlyString and ToString(index, member). Also sets the base class flag
        /// firePropertyChangedOnActual.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            this._actualCountReads = 0;
            this.firePropertyChangedOnActual = true;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "We need to create a lot of objects when reading the binary stream in.")]
        protected override bool OnSetValueFromStream(System.IO.BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            int structureSize;

            if (isBinary)
            {
                this.versionNumber = streamReader.ReadUInt16();
                this._actualCountReads = streamReader.ReadUInt32();
                // Exactly 100 records are read whatever the read count says. Record bytes
                // therefore total 3,200 for version 1 and 3,700 for version 2 (32 + 4 + 1 per
                // record).
                int codeCount = 100;
                // The uint32 length is consumed here so that the first record starts at the right
                // offset; it replaces the streamLengthBytes argument.
                streamLengthBytes = Convert.ToInt32(BitConverter.ToUInt32(streamReader.ReadBytes(4),0));
                structureSize = streamLengthBytes / codeCount;

                for (int i = 0; i < codeCount; i++)
                {
                    // Each slot gets a new BCRResultType built from the next 32 bytes, replacing
                    // the previous frame's object.
                    this._BCRResultList.Items[i] = new BCRResultType(this._barcodeObjectType.GetBCRObject(), streamReader.ReadBytes(32));

                    if (this.HasReadRatingSupport())
                    {
                        // Convert.ToInt32 throws OverflowException for a score above int.MaxValue.
                        this._BCRResultList.Items[i].base10Score = Convert.ToInt32(streamReader.ReadUInt32());
                        this._BCRResultList.Items[i].orientation = streamReader.ReadByte();
                    }
                }
                this.FirePropertyChanged("ActualValue");
                this.FirePropertyChanged("VectorAnnotations");
                this.OnUpdateUnitsTextKey();
                return true;
            }

            throw new Exception("Set BCRResultsValue via text stream is not supported");
        }

        public override bool OnGetValueToStream(System.IO.BinaryWriter streamWriter)
        {
            throw new Exception("BCRResultsValue.OnGetValueToStream not supported");
        }

        protected override void OnSynchPendingToActual()
        {
            return;
        }

        protected override void OnSynchActualToPending()
        {
            return;
        }

        /// <summary>
        /// Joins the first CountReads entries inside braces, each followed by a comma; reads A and
        /// B give "{A,B,}". A count above 100 returns the unavailable indicator instead.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringValue = new StringBuilder();
            stringValue.Append("{");
            uint i = 0;
            if (this._actualCountReads <= BCRResultArrayType.MaxArraySize)
            {
                for (i = 0; i < this._actualCountReads; ++i)
                {
                    stringValue.Append(this._BCRResultList.Items[i].BCR).Append(',');
                }
                return stringValue.Append("}").ToString();
            }
            else { return UnitConversion.UnavailableIndicator; }
        }

        /// <summary>
        /// Rows are 1-based and must not exceed the read count or the array length; any other row
        /// returns an em dash. Row 0 or member 0 returns the header "Reads".
        /// </summary>
        public override string ToString(int index, int member)
        {
            if (index == 0 || member == 0) { return "Reads"; }
            if (index > this._actualCountReads || index > (this._BCRResultList.Items.Length)) { return "\u2014"; }
            switch (member)
            {
                case 1:
                    return this._BCRResultList.Items[index - 1].BCR;
                default:
                    // Score and orientation were not read from version 1 streams, so those members
                    // show the em dash.
                    if (!this.HasReadRatingSupport()) { return "\u2014"; }

                    switch (member)
                    {
                        case 2:
                            return Convert.ToString(this._BCRResultList.Items[index - 1].base10Score);
                        case 3:
                            return Convert.ToString(this._BCRResultList.Items[index - 1].orientation);
                        default:
                            Log.ErrorFormat("Unknown member type: {0}", member);
                            return null;
                    }
            }
        }

        public override string FriendlyString
        {
            get
            {
                // More than 100 reads cannot be listed from the array, so the indicator is
                // returned instead.
                if (this._actualCountReads > BCRResultArrayType.MaxArraySize)
                {
                    return UnitConversion.UnavailableIndicator;
                }

                StringBuilder sb = new StringBuilder();
                for (uint readIndex = 0; readIndex < this._actualCountReads; ++readIndex)
                {
                    // Lines are numbered from 1, e.g. "Read 1: …".
                    sb.AppendFormat("Read {0}: {1}\r\n", readIndex+1, this._BCRResultList.Items[readIndex].BCR);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Only member 1, the read text, is offered to math, export and protocol consumers.
        /// </summary>
        public override bool MemberSupportedByMathTool(int memberId)
        {
            return memberId == 1 ? true : false;
        }
        public override bool MemberSupportedByDataExport(int memberId)
        {
            return this.MemberSupportedByMathTool(memberId);
        }

        public override bool MemberSupportedByIndustrialProtocols(int memberId)
        {
            return this.MemberSupportedByMathTool(memberId);
        }

        /// <summary>
        /// Rows are 0-based and bounded by the array length (100), not by the read count. Members 2
        /// and 3 return null for version 1 streams; unknown ids are logged and return null.
        /// </summary>
        protected override AggregateValue? MemberMapFunction(int memberId, int index)
        {
            if (index >= this._BCRResultList.Items.Length) return null;

            BCRResultType element = this._BCRResultList.Items[index];

            string memberName = DictionaryObject.TypeDefs.SecondaryKey(memberId);
            switch (memberId)
            {
                case 1:
                    return AggregateValue.FromString(element.BCR, memberId, memberName, index);
                default:
                    if (!this.HasReadRatingSupport()) { return null; }

                    switch (memberId)
                    {
                        case 2:
                            return AggregateValue.FromInteger(element.base10Score, memberId, memberName, index);
                        case 3:
                            return AggregateValue.FromInteger(element.orientation, memberId, memberName, index);
                        default:
                            Log.ErrorFormat("Unknown member type: {0}", memberId);
                            return null;
                    }
            }
        }


        #endregion

        #region Process Vector Annotations

        /// <summary>
        /// Get the annotation list to use the annotation.
        /// </summary>
        public VectorAnnotationList VectorAnnotations
        {
            get { return this._AnnotationList; }
        }

        /// <summary>
        /// Move container of annotations.
        /// </summary>
        private VectorAnnotationList _AnnotationList = new VectorAnnotationList();

        #endregion

    }
}
