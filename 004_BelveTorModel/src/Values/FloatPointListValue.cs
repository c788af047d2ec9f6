using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using BelveTor.Common.Extensions;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values
{

    [System.CodeDom.Compiler.GeneratedCode("CSharpScriptToDataVal.csx", "3.2.3.34447")]
    public class FloatPointListValue : DataValue
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	    public class FloatPoint
	    {
	        public float X { get; set; }
            public float Y { get; set; }
	    }
        private readonly FloatPointListObject _FloatPointListObject;

        private FeatureFlags _FeatureFlags;

        public FeatureFlags DataValueFeatureFlags
	    {
	        get { return _FeatureFlags; }
        }

        public FloatPointListValue(bool isLocked, FloatPointListObject floatPointListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings, FeatureFlags featureFlags)
	        : base(isLocked, floatPointListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (floatPointListObject == null)
            {
                throw new ArgumentNullException("floatPointListObject");
            }
			_FloatPointListObject = floatPointListObject;
			_Limits.MinX = floatPointListObject.AllowedRange.Lower;
			_Limits.MaxX = floatPointListObject.AllowedRange.Upper;
			_Limits.MinY = floatPointListObject.AllowedRange.Lower;
			_Limits.MaxY = floatPointListObject.AllowedRange.Upper;
            _FeatureFlags = featureFlags;
        }

		private readonly List<FloatPoint> _ActualValue = new List<FloatPoint>();
		public List<FloatPoint> ActualValue
        {
            get { return _ActualValue; }
            private set
            {
				_ActualValue.Clear();
				foreach (FloatPoint item in value)
				{
                    _ActualValue.Add(item);
				}
				FirePropertyChanged("ActualValue");
			}
        }

        private readonly List<FloatPoint> _PendingValue = new List<FloatPoint>();
	    public List<FloatPoint> PendingValue
		{
			get { return _PendingValue; }
			set
			{
				bool isLocked = IsLocked;
				// Copied first, so the list taken from the getter can be set back.
				List<FloatPoint> items = value.ToList();
				_PendingValue.Clear();
				foreach (FloatPoint item in items)
				{
					// make sure list won't get too big 
					if (!WithinLimits((uint) (_PendingValue.Count + 1)) || !WithinLimits(item.X, item.Y))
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
			public float MinX;
			public float MaxX;
			public float MinY;
			public float MaxY;

			public Rules(bool useDefaults)
			{
				if (useDefaults)
				{
					Size = 28;
					Version = 1;
					MinListCount = 0;
					MaxListCount = UInt32.MaxValue;
					MinX = float.MinValue;
					MaxX = float.MaxValue;
					MinY = float.MinValue;
					MaxY = float.MaxValue;
				}
				else
				{
					Size = 0;
					Version = 0;
					MinListCount = 0;
					MaxListCount = 0;
					MinX = 0;
					MaxX = 0;
					MinY = 0;
					MaxY = 0;
				}
			}

			public Rules(UInt16 size, UInt16 version, UInt32 minListCount, UInt32 maxListCount, float minX, float maxX, float minY, float maxY)
			{
				Size = size;
				Version = version;
				MinListCount = minListCount;
				MaxListCount = maxListCount;
				MinX = minX;
				MaxX = maxX;
				MinY = minY;
				MaxY = maxY;
			}

			public Rules(Rules rules)
			{
				Size = rules.Size;
				Version = rules.Version;
				MinListCount = rules.MinListCount;
				MaxListCount = rules.MaxListCount;
				MinX = rules.MinX;
				MaxX = rules.MaxX;
				MinY = rules.MinY;
				MaxY = rules.MaxY;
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
				_Limits.MinX = value.MinX;
				_Limits.MaxX = value.MaxX;
				_Limits.MinY = value.MinY;
				_Limits.MaxY = value.MaxY;
				FirePropertyChanged("Limits");
			}
		}

		private Rules _LimitsRaw = new Rules(true);

        public bool WithinLimits(float candidateX, float candidateY)
		{
			if ((candidateX > _Limits.MaxX || candidateX < _Limits.MinX
                || candidateY > _Limits.MaxY || candidateY < _Limits.MinY
                ))
			{
				return false;
			}
			return true;
		}

        public bool WithinXLimits(float candidateX)
        {
            if ((candidateX > _Limits.MaxX || candidateX < _Limits.MinX))
            {
                return false;
            }
            return true;
        }

        public bool WithinYLimits(float candidateY)
        {
            if ((candidateY > _Limits.MaxY || candidateY < _Limits.MinY
                ))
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
				if (IsRWCCorrectedValue)
				{
					_Limits.MinX = _LimitsRaw.MinX;
					_Limits.MaxX = _LimitsRaw.MaxX;
					_Limits.MinY = _LimitsRaw.MinY;
					_Limits.MaxY = _LimitsRaw.MaxY;
				}
				else
				{
					_Limits.MinX = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, _LimitsRaw.MinX);
					_Limits.MaxX = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, _LimitsRaw.MaxX);
					_Limits.MinY = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, _LimitsRaw.MinY);
					_Limits.MaxY = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, _LimitsRaw.MaxY);
				}
				FirePropertyChanged("Limits");
			}
		}

		protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
			if (isBinary)
			{
				int valueCountInList = streamReader.ReadInt32();

				List<FloatPoint> newActualFloatPoints = new List<FloatPoint>();
				for (int valueIndex = 0; valueIndex < valueCountInList; valueIndex++)
				{
					FloatPoint tempFloatPoint = new FloatPoint();
					tempFloatPoint.X = streamReader.ReadSingle();
					tempFloatPoint.Y = streamReader.ReadSingle();
					if (!IsTransformed && !IsRWCCorrectedValue)
					{
						tempFloatPoint.X = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, tempFloatPoint.X);
						tempFloatPoint.Y = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, tempFloatPoint.Y);
					}
					newActualFloatPoints.Add(tempFloatPoint);
				}
				ActualValue = newActualFloatPoints;

				if (HasLimits)
				{
					Rules newLimits = new Rules(true);
					UInt16 realSize = newLimits.Size;
					newLimits.Size = (UInt16)streamReader.ReadInt16();
					if (realSize != newLimits.Size)
					{
						throw new Exception(String.Format("Rules size mismatch, mine:{0}, theirs:{1}", realSize, newLimits.Size));
					}
					newLimits.Version = (UInt16)streamReader.ReadInt16();
					newLimits.MinListCount = streamReader.ReadUInt32();
					newLimits.MaxListCount = streamReader.ReadUInt32();
					newLimits.MinX = streamReader.ReadSingle();
					newLimits.MaxX = streamReader.ReadSingle();
					newLimits.MinY = streamReader.ReadSingle();
					newLimits.MaxY = streamReader.ReadSingle();

					_LimitsRaw = new Rules(newLimits);

					if (!IsRWCCorrectedValue)
					{
						newLimits.MinX = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, newLimits.MinX);
						newLimits.MinY = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, newLimits.MinY);
						newLimits.MaxX = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, newLimits.MaxX);
						newLimits.MaxY = _TransformSettings.ForwardTransform(_FloatPointListObject.Physicality, newLimits.MaxY);
					}

					Limits = newLimits;
				}

				return true;
			}

			throw new Exception("Unsupported ASCII channel get for FloatPointListValue");
        }

		public override bool OnGetValueToStream(BinaryWriter streamWriter)
		{
			StringBuilder sb = new StringBuilder();
            sb.AppendFormat("({0})", _PendingValue.Count);
			foreach (var floatPointValue in _PendingValue)
			{
                sb.AppendFormat(CultureInfo.InvariantCulture, "({0}:{1})", floatPointValue.X, floatPointValue.Y);
			}
			streamWriter.Write(sb.ToString().ToArray());
			return true;
        }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} Values\r\n", ActualValue.Count);
			uint count = 0;
			foreach (var floatPointValue in ActualValue)
			{
			    sb.AppendFormat("{0}:{1}\r\n", floatPointValue.X, floatPointValue.Y);
                count++;
				if (count > 10)
				{
					sb.AppendFormat("... {0} more values...", ActualValue.Count - 10);
					break;
				}
			}
			return sb.ToString();
		}

		public override string FriendlyString
		{
			get
			{
				return ToString();
			}
        }

		private int _cursorIndex;

		public int CursorIndex
		{
			get { return _cursorIndex; }
			set
			{
				if (_cursorIndex == value) return;

				_cursorIndex = value;
				FirePropertyChanged("CursorIndex");
			}
		}
	}
}
