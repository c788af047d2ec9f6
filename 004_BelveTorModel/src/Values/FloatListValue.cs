using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values
{
    [System.CodeDom.Compiler.GeneratedCode("CSharpScriptToDataVal.csx", "3.2.3.34447")]
    public class FloatListValue : DataValue
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public FloatListValue(bool isLocked, FloatListObject floatListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
	        : base(isLocked, floatListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            IsList = true;

            if (floatListObject == null)
            {
                throw new ArgumentNullException("floatListObject");
            }
            _FloatListObject = floatListObject;
            _Limits.MinListCount = 0;
            _Limits.MaxListCount = 1000;
            _Limits.MinValue = floatListObject.AllowedRange.Lower;
            _Limits.MaxValue = floatListObject.AllowedRange.Upper;
        }

		private readonly FloatListObject _FloatListObject;

		private List<float> _ActualValue = new List<float>();
		public List<float> ActualValue
        {
            get { return _ActualValue; }
            private set
            {
				_ActualValue.Clear();
				foreach (float item in value)
				{
					_ActualValue.Add(item);
				}
				FirePropertyChanged("ActualValue");
			}
        }

		private List<float> _PendingValue = new List<float>();
		public List<float> PendingValue
		{
			get { return _PendingValue; }
			set
			{
				bool isLocked = IsLocked;
				// Copied first, so the list taken from the getter can be set back.
				List<float> items = value.ToList();
				_PendingValue.Clear();
				foreach (float item in items)
				{
					// make sure list won't get too big 
					if (!WithinLimits((uint) (_PendingValue.Count + 1)) || !WithinLimits(item))
					{
						Log.ErrorFormat("Value out of limits for {0}, trying to set: {1}", TextID, value);
					}
					_PendingValue.Add(item);
				}
				FirePropertyChanged("PendingValue");
			}
		}

        protected override void OnSynchPendingToActual()
        {
            PendingValue = ActualValue;
        }

        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }

        protected override void OnDataUnavailable()
        {
			_ActualValue.Clear();
			_PendingValue.Clear();
			FirePropertyChanged("ActualValue");
			FirePropertyChanged("PendingValue");
        }

		public struct Rules
		{
			public UInt16 Size;
			public UInt16 Version;
			public UInt32 MinListCount;
			public UInt32 MaxListCount;
			public float MinValue;
			public float MaxValue;

			public Rules(bool useDefaults)
			{
				if (useDefaults)
				{
					Size = 20;
					Version = 1;
					MinListCount = 0;
					MaxListCount = UInt32.MaxValue;
					MinValue = float.MinValue;
					MaxValue = float.MaxValue;
				}
				else
				{
					Size = 0;
					Version = 0;
					MinListCount = 0;
					MaxListCount = 0;
					MinValue = 0;
					MaxValue = 0;
				}
			}

			public Rules(UInt16 size, UInt16 version, UInt32 minListCount, UInt32 maxListCount, float minValue, float maxValue)
			{
				Size = size;
				Version = version;
				MinListCount = minListCount;
				MaxListCount = maxListCount;
				MinValue = minValue;
				MaxValue = maxValue;
			}

			public Rules(Rules rules)
			{
				Size = rules.Size;
				Version = rules.Version;
				MinListCount = rules.MinListCount;
				MaxListCount = rules.MaxListCount;
				MinValue = rules.MinValue;
				MaxValue = rules.MaxValue;
			}
		}

		private Rules _Limits = new Rules(true);

		public Rules Limits
		{
			get { return _Limits; }
			private set
			{
				_Limits.Size = value.Size;
				_Limits.Version = value.Version;
				_Limits.MinListCount = value.MinListCount;
				_Limits.MaxListCount = value.MaxListCount;
				_Limits.MinValue = value.MinValue;
				_Limits.MaxValue = value.MaxValue;
				FirePropertyChanged("Limits");
			}
		}

		private Rules _LimitsRaw = new Rules(true);

		public bool WithinLimits(float candidateValue)
		{
			if ((candidateValue > _Limits.MaxValue || candidateValue < _Limits.MinValue))
			{
				return false;
			}
			return true;
		}
		public bool WithinLimits(uint candidateCount)
		{
			if ((candidateCount > _Limits.MaxListCount || candidateCount < _Limits.MinListCount))
			{
				return false;
			}
			return true;
		}

		public override void OnUpdateLimits()
		{
			if (HasLimits)
			{
				_Limits.MinValue = _TransformSettings.ForwardTransform(_FloatListObject.Physicality, _LimitsRaw.MinValue);
				_Limits.MaxValue = _TransformSettings.ForwardTransform(_FloatListObject.Physicality, _LimitsRaw.MaxValue);
				FirePropertyChanged("Limits");
			}
		}

		protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
        	float value; // for the float parsing
			if (isBinary)
			{
				int valueCountInList = streamReader.ReadInt32();
                _ActualValue.Clear();
				for (int valueIndex = 0; valueIndex < valueCountInList; valueIndex++)
				{
					value = streamReader.ReadSingle();
					if (!IsTransformed)
					{
						value = _TransformSettings.ForwardTransform(_FloatListObject.Physicality, value);
					}
					_ActualValue.Add(value);
				}

				if (HasLimits)
				{
					Rules newLimits = new Rules(true);
					UInt16 realSize = newLimits.Size;
					newLimits.Size = (UInt16) streamReader.ReadInt16();
					if (realSize != newLimits.Size)
					{
						throw new Exception(String.Format("Rules size mismatch, mine:{0}, theirs:{1}", realSize, newLimits.Size));
					}
					newLimits.Version = (UInt16)streamReader.ReadInt16();
					newLimits.MinListCount = streamReader.ReadUInt32();
					newLimits.MaxListCount = streamReader.ReadUInt32();
					newLimits.MinValue = streamReader.ReadSingle();
					newLimits.MaxValue = streamReader.ReadSingle();

					_LimitsRaw = new Rules(newLimits);

					newLimits.MinValue = _TransformSettings.ForwardTransform(_FloatListObject.Physicality, newLimits.MinValue);
					newLimits.MaxValue = _TransformSettings.ForwardTransform(_FloatListObject.Physicality, newLimits.MaxValue);

					Limits = newLimits;
				}

				FirePropertyChanged("ActualValue");
				return true;
			}
			throw new Exception("Unsupported ASCII channel get for FloatListValue");
        }

		public override bool OnGetValueToStream(BinaryWriter streamWriter)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("({0}", _PendingValue.Count);
			foreach (var value in _PendingValue)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ":{0}", value);
			}
			sb.Append(")");
			streamWriter.Write(sb.ToString().ToArray());
			return true;
        }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} Values\r\n", ActualValue.Count);
			uint count = 0;
			foreach (var value in ActualValue)
			{
				sb.AppendFormat("{0}\r\n", value);

				count++;
				if (count > 10)
				{
					sb.AppendFormat("... {0} more values...", ActualValue.Count - 10);
					break;
				}
			}
			return sb.ToString();
		}

		public override string ToString(int index, int member)
		{
			if (member != 0 || index == 0 || ActualValue.Count < index)
			{
				return null;
			}
			return ActualValue[index - 1].ToStringForDisplay(0, Precision);
		}

		public override string FriendlyString
		{
			get
			{
				return ToString();
            }
        }
	}
}
