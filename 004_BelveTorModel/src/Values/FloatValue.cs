using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds a Float Object's Data.
    /// </summary>
    public class FloatValue : DataValue
    {
        /// <summary>
        /// Standard Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Limits Definition

    /// <summary>
    /// Holds the Node Limits. 
    /// <remarks>size, version, minValue, maxValue, step, attributeBits, precision</remarks>
    /// </summary>
        public struct Rules
        {
            public ushort Size;

            public ushort Version;

            public float MinValue;

            public float MaxValue;

            public float Step;

            public uint AttributeBits;

            public uint Precision;

            /// <summary>
            /// Standard Ctor that sets the struct to default/invalid values.
            /// </summary>
            public Rules(bool useDefaults)
            {
                if (useDefaults)
                {
                    // 24 bytes is the full block: two 16-bit fields, three floats and two 32-bit
                    // fields (4 + 12 + 8).
                    Size = 24;
                    Version = 1;
                    // The widest float range, so every finite value passes WithinLimits until real
                    // limits arrive.
                    MinValue = float.MinValue;
                    MaxValue = float.MaxValue;
                    Step = DEFAULT_STEP_FLOAT;
                    AttributeBits = ATTRIBUTE_BIT_NONE;
                    Precision = DEFAULT_PRECISION_FLOAT;
                }
                else
                {
                    // All-zero bounds, under which WithinLimits accepts only zero.
                    Size = 0;
                    Version = 0;
                    MinValue = 0;
                    MaxValue = 0;
                    Step = 0;
                    AttributeBits = ATTRIBUTE_BIT_NONE;
                    Precision = 0;
                }
            }

            /// <summary>
            /// Basic Ctor.
            /// </summary>
            /// <param name="size">Reported Size of the Structure in bytes.</param>
            /// <param name="version">Version of the Structure.</param>
            public Rules(ushort size, ushort version, float minValue, float maxValue)
            {
                Size = size;
                Version = version;
                MinValue = minValue;
                MaxValue = maxValue;
                Step = DEFAULT_STEP_FLOAT;
                AttributeBits = ATTRIBUTE_BIT_NONE;
                Precision = DEFAULT_PRECISION_FLOAT;
            }

            /// <summary>
            /// Copy Ctor.
            /// </summary>
            /// <param name="rules">The Rules to create a new set for.</param>
            public Rules(Rules rules)
            {
                Size = rules.Size;
                Version = rules.Version;
                MinValue = rules.MinValue;
                MaxValue = rules.MaxValue;
                Step = rules.Step;
                AttributeBits = rules.AttributeBits;
                Precision = rules.Precision;
            }
        }

        #endregion

        #region Standard Members

        /// <summary>
        /// The Dictionary Object that is the View's Model Source.
        /// </summary>
        private readonly FloatObject _NumberObject;

        public float DefaultValue 
        {
            get { return _NumberObject.DefaultValue; }
        }

        #endregion

        #region Actual Value

        /// <summary>
        /// Actual Value. Backing variable.
        /// </summary>
        private float _ActualValue;

        #endregion

        #region Pending Value

        /// <summary>
        /// Pending Value. Backing variable.
        /// </summary>
        private float _PendingValue;
        #endregion


        #region Ctor

        /// <summary>
        /// Standard Ctor.
        /// </summary>
        /// <param name="isLocked">Determines if the value can be considered locked from external updates (i.e. the user is in the process of editing the value.</param>
        /// <param name="floatObject">Object via which the raw and/or physical forms of data can be presented.</param>
        /// <param name="instanceIndex">Index of the instance that will be conveyed in the wrapper</param>
        /// <param name="instanceLifeTimeID">The ID of a life time of that insatnce.</param>
        /// <param name="transformSettings">Transform Settings For The Float Channel.</param>
        public FloatValue(bool isLocked, FloatObject floatObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings) : base(isLocked, floatObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (floatObject == null)
            {
                throw new ArgumentNullException("floatObject");
            }
            _NumberObject = floatObject;
            _TransformSettings.CopyFrom(transformSettings);
            _ActualValue = _NumberObject.DefaultValue;
            _PendingValue = _NumberObject.DefaultValue;
            // Limits start from the dictionary's allowed range. The raw limits stay at their
            // defaults until a stream supplies them, so calling OnUpdateLimits before that
            // replaces this range.
            _Limits.MinValue = floatObject.AllowedRange.Lower;
            _Limits.MaxValue = floatObject.AllowedRange.Upper;

        }

        #endregion


        /// <summary>
        /// float Actual Value Accessor.
        /// </summary>
        public float ActualValue
        {
            get
            {
                return _ActualValue;
            }

            private set
            {
                // The notification fires only when the value actually changes.
                if (_ActualValue != value)
                {
                    _ActualValue = value;
                    FirePropertyChanged("ActualValue");
                }
            }
        }

        /// <summary>
        /// float Pending Value Accessor.
        /// </summary>
        public float PendingValue
        {
            get
            {
                return _PendingValue;
            }

            set
            {
                if (_PendingValue != value)
                {
                    // Values outside the limits are dropped without an error and without a
                    // notification. NaN fails both comparisons, so it is dropped as well.
                    if (WithinLimits(value))
                    {
                        _PendingValue = value;
                        FirePropertyChanged("PendingValue");
                    }
                }
            }
        }

        /// <summary>
        /// Synchs the pending value out to the actual value.
        /// </summary>
        protected override void OnSynchPendingToActual() 
        {
            // Copies the actual value into the pending value through the checked setter, so an
            // actual value outside the limits leaves the pending value unchanged.
            PendingValue = ActualValue;
        }

        /// <summary>
        /// Synchs the actual value out to the pending value.
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            // Copies the pending value into the actual value; the actual setter does no limit
            // check.
            ActualValue = PendingValue;
        }

        #region Accessors

        /// <summary>
        /// Allows overriders to trigger a notification propagate of actual value.
        /// </summary>
        public override void ForceNotificationActualValue()
        {
            FirePropertyChanged("ActualValue");
        }


        /// <summary>
        /// Node Limit Data. Backing Field.
        /// </summary>
        private Rules _Limits = new Rules(true);

        /// <summary>
        /// Node Limit Data Accessor.
        /// </summary>
        public Rules Limits
        {
            get
            {
                return _Limits;
            }
            // Fields are copied into the backing struct one by one, and "Limits" is raised every
            // time, even when nothing differs. The getter returns a copy, so changing the returned
            // struct does not change these limits.
            private set
            {
                _Limits.Size = value.Size;
                _Limits.Version = value.Version;
                _Limits.MinValue = value.MinValue;
                _Limits.MaxValue = value.MaxValue;
                _Limits.Step = value.Step;
                _Limits.AttributeBits = value.AttributeBits;
                _Limits.Precision = value.Precision;
                FirePropertyChanged("Limits");
            }
        }

        #endregion

        /// <summary>
        /// Checks if a candidate value is within the limits for this Float Number.
        /// </summary>
        /// <param name="candidate">New Value to be tested.</param>
        /// <returns>true if the limits are satisfied.</returns>
        public bool WithinLimits(float candidate)
        {
            // Both bounds are inclusive.
            return (candidate <= _Limits.MaxValue && candidate >= _Limits.MinValue);
        }

        /// <summary>
        /// Node Limit Data Raw. Backing Field.
        /// </summary>
        private Rules _LimitsRaw = new Rules(true);

        /// <summary>
        /// Called when units are changed and the limits need to be updated appropriately.
        /// </summary>
        public override void OnUpdateLimits()
        {
            // Only MinValue, MaxValue and Step are recomputed from the raw limits. Size, Version,
            // AttributeBits and Precision keep what the last stream set.
            if (IsRWCCorrectedValue)
            {
                _Limits.MinValue = _LimitsRaw.MinValue;
                _Limits.MaxValue = _LimitsRaw.MaxValue;
                _Limits.Step = _LimitsRaw.Step;
            }
            else
            { 
                _Limits.MinValue = _TransformSettings.ForwardTransform(_NumberObject.Physicality, _LimitsRaw.MinValue);
                _Limits.MaxValue = _TransformSettings.ForwardTransform(_NumberObject.Physicality, _LimitsRaw.MaxValue);
                // Step goes through the same forward transform as the bounds.
                _Limits.Step = _TransformSettings.ForwardTransform(_NumberObject.Physicality, _LimitsRaw.Step);
            }
            FirePropertyChanged("Limits");
        }

        /// <summary>
        /// Update method that is typically used when data comes from network/file.
        /// </summary>
        /// <param name="streamReader">streamReader for the network binary stream.</param>
        /// <param name="streamLengthBytes">length of the byte array that holds the value.</param>
        /// <param name="isBinary">If operations can be conducted in a binary mode.</param>
        /// <returns>true if the value is successfully "gotten" from the raw source.</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // A short binary value throws rather than returning false.
                if (streamLengthBytes < 4)
                {
                    throw new Exception("Not enough streamLengthBytes for float");
                }
                float readValue = streamReader.ReadSingle();
                Log.DebugFormat("Binary Float: {0}", readValue);
                if (!IsTransformed && !IsRWCCorrectedValue) 
                {
                    // The capture source expects Physical Values but we have plumbed to the end of that potentially in Raw.
                    readValue = CalibrationSettings.ForwardTransform(DictionaryObject.Physicality, readValue);
                }
                // The actual value is stored before the limits are read and is not checked against
                // any limits.
                ActualValue = readValue;
                if (HasLimits)
                {
                    // Starting from the defaults means fields beyond the reported Size keep their
                    // default values. With Size 12 only MinValue and MaxValue are read, and Step,
                    // AttributeBits and Precision stay at their defaults.
                    Rules l = new Rules(true);
                    l.Size = streamReader.ReadUInt16();
                    ushort remain = l.Size;
                    l.Version = streamReader.ReadUInt16();
                    // Size counts the whole block, including the 4 bytes of Size and Version, so
                    // only the remainder holds fields. A Size below 4 leaves no fields to read.
                    remain = remain >= 4 ? (ushort)(remain - 4) : (ushort)0;

                    ushort checkSize = 4;
                    if (remain >= checkSize)
                    {
                        l.MinValue = streamReader.ReadSingle();
                        remain -= checkSize;
                    }
                    if (remain >= checkSize)
                    {
                        l.MaxValue = streamReader.ReadSingle();
                        remain -= checkSize;
                    }
                    if (remain >= checkSize)
                    {
                        l.Step = streamReader.ReadSingle();
                        remain -= checkSize;
                    }
                    checkSize = 4;
                    if (remain >= checkSize)
                    {
                        l.AttributeBits = streamReader.ReadUInt32();
                        remain -= checkSize;
                    }
                    if (remain >= checkSize)
                    {
                        l.Precision = streamReader.ReadUInt32();
                        remain -= checkSize;
                    }
                    // Bytes beyond the known fields are skipped so the reader ends just after the
                    // block. Size 28 skips 4 bytes; Size 10 reads MinValue and skips the remaining
                    // 2.
                    if (remain > 0)
                    {
                        streamReader.ReadBytes(remain); // Consume any data that is expected.
                    }

                    // The untransformed limits are kept so OnUpdateLimits can convert them again
                    // when the units change.
                    _LimitsRaw = new Rules(l);               
                    if (!IsRWCCorrectedValue)
                    {
                        l.MinValue = _TransformSettings.ForwardTransform(_NumberObject.Physicality, l.MinValue);
                        l.MaxValue = _TransformSettings.ForwardTransform(_NumberObject.Physicality, l.MaxValue);
                        l.Step = _TransformSettings.ForwardTransform(_NumberObject.Physicality, l.Step);
                    }
                    Limits = l;
                }

                OnUpdateUnitsTextKey();

                return true;
            }
            // For the ASCII cases
            var strTemp = "";
            if (streamLengthBytes > 0)
            {
                for (int byteID = 0; byteID < streamLengthBytes; byteID++)
                {
                    // Each byte becomes one character, so the text is read one byte per character.
                    strTemp += (Convert.ToChar(streamReader.ReadByte())).ToString();
                }
            }

            ActualValue = (float)Convert.ToDouble(strTemp, CultureInfo.InvariantCulture);
            Log.DebugFormat("OnSetValueFromStream Stream: {0}", ActualValue);
            return true;
        }

        /// <summary>
        /// Get a value out to a stream.
        /// </summary>
        /// <param name="streamWriter">streamWriter for the binary stream.</param>
        /// <returns>true if the state can be completely represented by the stream.</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // The pending value is written here, not the actual value. It is formatted with
            // Precision and without group separators.
            string strTemp = _PendingValue.ToString("F" + Precision, CultureInfo.InvariantCulture);
            // our assumption is that we are going to ascii mode
            for (int byteID = 0; byteID < strTemp.Length; byteID++)
            {
                char nextByte = strTemp[byteID];
                streamWriter.Write(nextByte);
            }

            return true;
        }

        /// <summary>
        /// X.ToString()
        /// </summary>
        public override string ToString()
        {
            return ActualValue.ToStringForDisplay(GroupSeparator.OMIT, Precision);
        }
    }
}
