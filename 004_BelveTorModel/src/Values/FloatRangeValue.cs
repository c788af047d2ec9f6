using System;
using System.Globalization;
using System.Reflection;
using BelveTor.Common;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;
using BelveTor.Model.Serializers;

namespace BelveTor.Model.Values
{

    [System.CodeDom.Compiler.GeneratedCode("CSharpScriptToDataVal.csx", "3.2.3.34447")]
    public class FloatRangeValue : AggregateDataValue,IResultOverlay
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public struct Rules
		{
			public UInt16 Size;
			public UInt16 Version;
			public float MinValueMin;
			public float MinValueMax;
			public float MaxValueMin;
			public float MaxValueMax;
			public float Step;
            public uint AttributeBits;
            public uint Precision;

            public Rules(bool useDefaults)
			{
				if (useDefaults)
				{
					Size = 32;
					Version = 1;
					MinValueMin = float.MinValue;
					MinValueMax = float.MaxValue;
					MaxValueMin = float.MinValue;
					MaxValueMax = float.MaxValue;
					Step = DEFAULT_STEP_FLOAT;
                    AttributeBits = ATTRIBUTE_BIT_NONE;
					Precision = DEFAULT_PRECISION_FLOAT;
				}
				else
				{
					Size = 0;
					Version = 0;
					MinValueMin = 0;
					MinValueMax = 0;
					MaxValueMin = 0;
					MaxValueMax = 0;
					Step = 0;
                    AttributeBits = ATTRIBUTE_BIT_NONE;
					Precision = 0;
				}
			}

			public Rules(UInt16 size, UInt16 version, float minValueMin, float minValueMax, float maxValueMin, float maxValueMax)
			{
				Size = size;
				Version = version;
				MinValueMin = minValueMin;
				MinValueMax = minValueMax;
				MaxValueMin = maxValueMin;
				MaxValueMax = maxValueMax;
				Step = DEFAULT_STEP_FLOAT;
                AttributeBits = ATTRIBUTE_BIT_NONE;
				Precision = DEFAULT_PRECISION_FLOAT;
			}

			public Rules(Rules rules)
			{
				Size = rules.Size;
				Version = rules.Version;
				MinValueMin = rules.MinValueMin;
				MinValueMax = rules.MinValueMax;
				MaxValueMin = rules.MaxValueMin;
				MaxValueMax = rules.MaxValueMax;
				Step = rules.Step;
                AttributeBits = rules.AttributeBits;
                Precision = rules.Precision;
            }
        }

        public FloatRangeValue(bool isLocked, FloatRangeObject floatRangeObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings) : base(isLocked, floatRangeObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
			if (floatRangeObject == null)
			{
				throw new ArgumentNullException("floatObject");
			}
			_FloatRangeObject = floatRangeObject;
            if (transformSettings == null)
            {
                throw new ArgumentNullException("floatRangeObject.TransformSettins");
            }
            _TransformSettings.CopyFrom(transformSettings);

			_Limits.MinValueMin = floatRangeObject.AllowedRange.Lower;
			_Limits.MinValueMax = floatRangeObject.AllowedRange.Upper;
			_Limits.MaxValueMin = floatRangeObject.AllowedRange.Lower;
			_Limits.MaxValueMax = floatRangeObject.AllowedRange.Upper;
		}

		private readonly FloatRangeObject _FloatRangeObject;

		private BelveTor.Model.Common.FloatRange _ActualValue;
		public BelveTor.Model.Common.FloatRange ActualValue
        {
            get { return _ActualValue; }
            private set
            {
                if (_ActualValue.Lower != value.Lower || _ActualValue.Upper != value.Upper)
                {
                    _ActualValue.Lower = value.Lower;
                    _ActualValue.Upper = value.Upper;
                    FirePropertyChanged("ActualValue");
                }
            }
        }

		private BelveTor.Model.Common.FloatRange _PendingValue;
		public BelveTor.Model.Common.FloatRange PendingValue
		{
			get { return _PendingValue; }
			set
			{
				bool isLocked = IsLocked;
				if (_PendingValue.Lower != value.Lower || _PendingValue.Upper != value.Upper)
				{
					if (!WithinLimits(value.Lower, value.Upper))
					{
						Log.ErrorFormat("Value out of limits for {0}, trying to set: {1}", TextID, value);
					}
					_PendingValue.Lower = value.Lower;
					_PendingValue.Upper = value.Upper;
					FirePropertyChanged("PendingValue");
				}
			}
		}

        public override void ForceNotificationActualValue()
        {
            FirePropertyChanged("ActualValue");
        }

        protected override void OnSynchPendingToActual()
        {
            PendingValue = ActualValue;
        }

        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }
		private Rules _Limits = new Rules(true);

		public Rules Limits
		{
			get { return _Limits; }
			private set
			{
				_Limits.Size = value.Size;
				_Limits.Version = value.Version;
				_Limits.MinValueMin = value.MinValueMin;
				_Limits.MinValueMax = value.MinValueMax;
				_Limits.MaxValueMin = value.MaxValueMin;
				_Limits.MaxValueMax = value.MaxValueMax;
				_Limits.Step = value.Step;
				_Limits.AttributeBits = value.AttributeBits;
				_Limits.Precision = value.Precision;
				FirePropertyChanged("Limits");
			}
		}
        private Rules _LimitsRaw = new Rules(true);

		public bool WithinLimits(float candidateLower, float candidateUpper)
		{
			if (candidateLower > _Limits.MinValueMax || candidateLower < _Limits.MinValueMin || candidateUpper > _Limits.MaxValueMax || candidateUpper < _Limits.MaxValueMin || candidateUpper < candidateLower)
			{
				return false;
			}
			return true;
		}

		public override void OnUpdateLimits()
		{
			if (HasLimits)
			{
				if (!IsRWCCorrectedValue)
				{
					_Limits.MinValueMin = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, _LimitsRaw.MinValueMin);
					_Limits.MinValueMax = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, _LimitsRaw.MinValueMax);
					_Limits.MaxValueMin = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, _LimitsRaw.MaxValueMin);
					_Limits.MaxValueMax = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, _LimitsRaw.MaxValueMax);
					_Limits.Step = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, _LimitsRaw.Step);
				}
				else
				{
					_Limits.MinValueMin = _LimitsRaw.MinValueMin; 
					_Limits.MinValueMax = _LimitsRaw.MinValueMax; 
					_Limits.MaxValueMin = _LimitsRaw.MaxValueMin; 
					_Limits.MaxValueMax = _LimitsRaw.MaxValueMax; 
					_Limits.Step = _LimitsRaw.Step; 
				}
				FirePropertyChanged("Limits");
			}
		}

		protected override bool OnSetValueFromStream(System.IO.BinaryReader streamReader, int streamLengthBytes, bool isBinary)
		{
			if (isBinary)
			{
				if (streamLengthBytes < 8)
				{
					throw new Exception("Not enough streamLengthBytes for FloatRange");
				}
				float lower = streamReader.ReadSingle();
				float upper = streamReader.ReadSingle();
				if (!IsTransformed && !IsRWCCorrectedValue)
				{
					lower = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, lower);
					upper = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, upper);
				}
				if (HasLimits)
				{
					Rules newLimits = new Rules(true);
					newLimits.Size = streamReader.ReadUInt16();
					UInt16 streamLength = newLimits.Size;
					newLimits.Version = streamReader.ReadUInt16();

					streamLength -= 4;
					
					const UInt16 FLOAT_SIZE = 4;
					if (streamLength >= FLOAT_SIZE)
					{
						newLimits.MinValueMin = streamReader.ReadSingle();
						streamLength -= FLOAT_SIZE;
					}
					if (streamLength >= FLOAT_SIZE)
					{
						newLimits.MinValueMax = streamReader.ReadSingle();
						streamLength -= FLOAT_SIZE;
					}
					if (streamLength >= FLOAT_SIZE)
					{
						newLimits.MaxValueMin = streamReader.ReadSingle();
						streamLength -= FLOAT_SIZE;
					}
					if (streamLength >= FLOAT_SIZE)
					{
						newLimits.MaxValueMax = streamReader.ReadSingle();
						streamLength -= FLOAT_SIZE;
					}
					if (streamLength >= FLOAT_SIZE)
					{
						newLimits.Step = streamReader.ReadSingle();
						streamLength -= FLOAT_SIZE;
					}
					const UInt16 UINT32_SIZE = 4;
					if (streamLength >= UINT32_SIZE)
					{
						newLimits.AttributeBits = streamReader.ReadUInt32();
						streamLength -= UINT32_SIZE;
					}

					if (streamLength >= UINT32_SIZE)
					{
						newLimits.Precision = streamReader.ReadUInt32();
						streamLength -= UINT32_SIZE;
					}

					if (streamLength > 0)
					{
						streamReader.ReadBytes((int) streamLength);
					}


					_LimitsRaw = new Rules(newLimits);
					if (!IsRWCCorrectedValue)
					{
						newLimits.MinValueMin = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, newLimits.MinValueMin);
						newLimits.MinValueMax = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, newLimits.MinValueMax);
						newLimits.MaxValueMin = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, newLimits.MaxValueMin);
						newLimits.MaxValueMax = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, newLimits.MaxValueMax);
						newLimits.Step = _TransformSettings.ForwardTransform(_FloatRangeObject.Physicality, newLimits.Step);
					}
					
					Limits = newLimits;
				}
                ActualValue = new Common.FloatRange(lower, upper);
                Log.DebugFormat("Binary FloatRange: {0} {1}", ActualValue.Lower, ActualValue.Upper);
				OnUpdateUnitsTextKey();
				return true;
			}

			string bufferText = "";
			if (streamLengthBytes > 0)
			{
				for (int i = 0; i < streamLengthBytes; i++)
				{
					bufferText += Convert.ToChar(streamReader.ReadByte()).ToString();
				}
			}

			var parameters = BaseSerializer.ParseSetNotationParameters(bufferText);
			if (parameters.Length != 2)
			{
				string s = $"Incorrect number of parameters for FloatRange: {parameters.Length}";
				Log.Error(s);
				throw new Exception(s);
			}
            ActualValue = new Common.FloatRange(Convert.ToSingle(parameters[0], CultureInfo.InvariantCulture), Convert.ToSingle(parameters[1], CultureInfo.InvariantCulture));

			return true;
		}

		public override bool OnGetValueToStream(System.IO.BinaryWriter streamWriter)
		{
		    string sb = $"({_PendingValue.Lower.ToString("F" + Precision, CultureInfo.InvariantCulture)}:{_PendingValue.Upper.ToString("F" + Precision, CultureInfo.InvariantCulture)})";
		    streamWriter.Write(sb.ToCharArray());
			return true;
        }
		public override string ToString()
        {
			return string.Format("Range: {0} to {1}", ActualValue.Lower, ActualValue.Upper);
        }

		/// Returns string value for indexes 1 and 2
		/// 1: Min
		/// 2: Max
		public override string ToString(int index, int member)
		{
			if (index != 0 || member <= 0 || member > 2)
			{
				return null;
			}
			if (member == 1)
			{
				return ActualValue.Lower.ToStringForDisplay(0, Precision); 
			}
			if (member == 2)
			{
				return ActualValue.Upper.ToStringForDisplay(0, Precision); 
			}
			return null;
        }

        private HistogramValue _HistogramOverlayValue;

        public HistogramValue HistogramOverlayValue
        {
            get { return _HistogramOverlayValue; }
            set
            {
                if (ReferenceEquals(_HistogramOverlayValue, value)) return;

                _HistogramOverlayValue = value;
                FirePropertyChanged("HistogramOverlayValue");
            }
        }

		protected override System.Nullable<AggregateValue> MemberMapFunction(int memberId, int index)
		{
			string memberName = DictionaryObject.TypeDefs.SecondaryKey(memberId);
			switch (memberId)
			{
				case 1:
					return AggregateValue.FromFloat(ActualValue.Lower, memberId, memberName, 0);
				case 2:
					return AggregateValue.FromFloat(ActualValue.Upper, memberId, memberName, 0);
			}
			Log.ErrorFormat("Unknown member type: {0}", memberId);
			return null;
		}

        public override void Dispose()
        {
            if (_HistogramOverlayValue != null)
            {
                _HistogramOverlayValue.Dispose();
            }
            base.Dispose();
        }
    }

}
