/*
 * Holds a bead region of interest (a polyline of clicked points, a width and a sample rate) as an
 * actual and a pending copy, plus the rules that limit it. Binary reads fill the actual copy and,
 * when the base reports HasLimits, also overwrite the rules. Writes emit the pending copy as a
 * colon-separated text string. The two copies are never replaced after construction: setters and
 * synchronisation copy contents into them. BeadROI_T reports its own Width changes through
 * FirePropertyChanged(BeadROI_T), which picks the property name by comparing references with the
 * two copies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using BelveTor.Common.Extensions;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
	public class BeadROIValue : DataValue, IROIDataValue
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly BeadRoiObject _BeadRoiObject;

		private BeadROI_T _ActualValue;
		private BeadROI_T _PendingValue;

		/// <summary>
		/// Starts as the rule set from ROIBeadRules.Create2MPRulesDefault. It is later overwritten
		/// in place, either by the BeadRules setter or by a binary read with limits.
		/// </summary>
		private readonly ROIBeadRules _BeadRules = ROIBeadRules.Create2MPRulesDefault();


		/// <summary>
		/// Value record for one region. It keeps a reference to its owner so that a Width change
		/// can raise the owner's notification.
		/// </summary>
		public class BeadROI_T
		{
			private int _Width;

			public EnumerationValue.EnumerationRuleExSingle SampleRate;

			public XYPointFloatList Clicks;

			private BeadROIValue _BeadROIValue;

			public BeadROI_T(BeadROIValue beadROIValue)
			{
				_BeadROIValue = beadROIValue;
			}

			/// <summary>
			/// Clicks must already be set, because the constructor leaves it null; the owner's
			/// constructor supplies a list for both of its copies.
			/// </summary>
			public void Clear()
			{
				Clicks.Clear();
				_Width = 0;
				SampleRate.NumericValue = 0;
				SampleRate.SingleValue = 0;
			}

			/// <summary>
			/// Adds the source's points one by one to this object's own list, so later changes to
			/// the source list do not affect this copy.
			/// </summary>
			public void CopyFrom(BeadROI_T roiSrc)
			{
				this.Clicks.Clear();
				foreach (XYPointFloat t in roiSrc.Clicks)
				{
					this.Clicks.Add(t);
				}

				this._Width = roiSrc._Width;
				this.SampleRate.SingleValue = roiSrc.SampleRate.SingleValue;
				this.SampleRate.NumericValue = roiSrc.SampleRate.NumericValue;
				this.SampleRate.AttributeBits = roiSrc.SampleRate.AttributeBits;
			}

			public int Width
			{
				get
				{
					return _Width;
				}
				set
				{
					_Width = value;
					// Raises ActualValue or PendingValue only when this object is one of the
					// owner's two copies; for any other object nothing is raised.
					_BeadROIValue.FirePropertyChanged(this);
				}
			}
		}

		public BeadROIValue(bool isLocked, BeadRoiObject beadRoiObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings) 
			: base(isLocked, beadRoiObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
			if (beadRoiObject == null)
				throw new ArgumentNullException("beadRoiObject");

			_BeadRoiObject = beadRoiObject;

			_ActualValue = new BeadROI_T(this);
			_PendingValue = new BeadROI_T(this);

			_ActualValue.Clicks = new XYPointFloatList();
			_PendingValue.Clicks = new XYPointFloatList();
		}

		private BeadROI_T MakeBeadROI(List<XYPointFloat> clicks, int width, ushort sampleRate)
		{
			BeadROI_T newROI = new BeadROI_T(this);
			newROI.Clicks.Clear();
			foreach (XYPointFloat item in clicks)
			{
				newROI.Clicks.Add(item);
			}

			newROI.Width = width;
			newROI.SampleRate.NumericValue = sampleRate;
			newROI.SampleRate.AttributeBits = 0;
			newROI.SampleRate.SingleValue = 0.0f;
			return newROI;
		}

		/// <summary>
		/// The setter copies into the existing object rather than replacing it. References held
		/// elsewhere, and the identity checks in FirePropertyChanged(BeadROI_T), therefore stay
		/// valid.
		/// </summary>
		public BeadROI_T ActualValue
		{
			get
			{
				return _ActualValue;
			}
			set
			{
				_ActualValue.CopyFrom(value);
				FirePropertyChanged(_ActualValue);
			}
		}

		public BeadROI_T PendingValue
		{
			get
			{
				return _PendingValue;
			}
			set
			{
				_PendingValue.CopyFrom(value);
				FirePropertyChanged(_PendingValue);
			}
		}


		protected override void OnDataUnavailable()
		{
			// nothing to present when system is not ready
			// no implementation no present data
		}

		/// <summary>
		/// Assigns through the PendingValue setter, which copies Actual's contents into Pending.
		/// </summary>
		protected override void OnSynchPendingToActual()
		{
			PendingValue = ActualValue;
		}

		protected override void OnSynchActualToPending()
		{
			ActualValue = PendingValue;
		}

       	public void FirePropertyChanged(BeadROI_T beadROI)
		{
			if (beadROI == _ActualValue)
				FirePropertyChanged("ActualValue");
			else if (beadROI == _PendingValue)
				FirePropertyChanged("PendingValue");
		}

		public ROIBeadRules BeadRules
		{
			get
			{
				return _BeadRules;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("BeadRules.Set.value");
				}

				_BeadRules.Copy(value);
				FirePropertyChanged("BeadRules");
			}
		}

		/// <summary>
		/// Linear search of the current rules. Returns the first index whose NumericValue matches,
		/// or -1 when none does.
		/// </summary>
		public short GetSampleRateIndex(ushort numericValue)
		{
			for (short i = 0; i < BeadRules.SampleRates.Count; i++)
			{
				if (BeadRules.SampleRates[i].NumericValue == numericValue)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Binary layout: Single width, UInt16 numeric sample rate, UInt16 attribute bits, Single
		/// sample rate, Int32 coordinate count and Int32 reserved. X and Y singles follow for each
		/// click, then the rules block when HasLimits is true. Text input throws.
		/// </summary>
		protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
		{
			if (isBinary)
			{
				// The cast truncates toward zero, so a width of 285.7 becomes 285.
				_ActualValue.Width = (int)streamReader.ReadSingle();
				_ActualValue.SampleRate.NumericValue = streamReader.ReadUInt16();
				_ActualValue.SampleRate.AttributeBits = streamReader.ReadUInt16();
				_ActualValue.SampleRate.SingleValue = streamReader.ReadSingle();

				Int32 streamPointCount = streamReader.ReadInt32();
				streamReader.ReadInt32();	// Reserved

				// The count covers X and Y separately, so 8 means 4 clicks. The list is rebuilt
				// only when the click count differs; otherwise the existing points are overwritten
				// in place.
				if (streamPointCount != 2 * _ActualValue.Clicks.Count)
				{
					_ActualValue.Clicks.Clear();

					for (int i = 0; i < streamPointCount; i += 2)
					{
						XYPointFloat clickIn = new XYPointFloat();
						_ActualValue.Clicks.Add(clickIn);
					}
				}

				for (int i = 0; i < streamPointCount / 2; i++)
				{
					_ActualValue.Clicks[i].X = streamReader.ReadSingle();
					_ActualValue.Clicks[i].Y = streamReader.ReadSingle();
				}

				FirePropertyChanged("ActualValue");

				if (HasLimits)
				{
					_BeadRules.Size = (ushort)streamReader.ReadInt16();
					_BeadRules.Version = (ushort)streamReader.ReadInt16();
					_BeadRules.Availability = (ROIAvailabilityType)streamReader.ReadUInt16();
					_BeadRules.TransrotType = (ROITransrotType)streamReader.ReadUInt16();
					_BeadRules.MinClickCount = streamReader.ReadUInt32();
					_BeadRules.MaxClickCount = streamReader.ReadUInt32();
					_BeadRules.MinWidth = streamReader.ReadSingle();
					_BeadRules.MaxWidth = streamReader.ReadSingle();
					_BeadRules.MinPointDistance = streamReader.ReadSingle();
					_BeadRules.MaxBeadLength = streamReader.ReadSingle();
					_BeadRules.CloseLoopDistance = streamReader.ReadSingle();
					_BeadRules.SampleRatesCount = streamReader.ReadUInt32();
					streamReader.ReadUInt32(); // reserved

					//parse out per-model sample rates
					UInt16 numericValue, attributeBits;
					Single sampleRate;
					_BeadRules.SampleRates = new List<EnumerationValue.EnumerationRuleExSingle>();
					_BeadRules.SampleRates.Clear();
					for (int i = 0; i < _BeadRules.SampleRatesCount; i++)
					{
						numericValue = streamReader.ReadUInt16();
						attributeBits = streamReader.ReadUInt16();
						sampleRate = streamReader.ReadSingle();
						// Entries with nonzero attribute bits are still read, which keeps the
						// stream position right, but they are not kept. SampleRatesCount is then
						// reset to the kept number: reading 5 with 2 flagged leaves 3.
						if (attributeBits == 0)
						{
							_BeadRules.SampleRates.Add(new EnumerationValue.EnumerationRuleExSingle(numericValue, attributeBits, sampleRate));
						}
					}
					_BeadRules.SampleRatesCount = (uint)_BeadRules.SampleRates.Count;

					// Only rule blocks of version 2 or later carry the X and Y bounds. Older
					// blocks leave the current bounds unchanged.
					if (_BeadRules.Version >= 2)
					{
						_BeadRules.MinimumX = streamReader.ReadSingle();
						_BeadRules.MaximumX = streamReader.ReadSingle();
						_BeadRules.MinimumY = streamReader.ReadSingle();
						_BeadRules.MaximumY = streamReader.ReadSingle();
					}
				}
				return true;
			}
			else
			{
				throw new Exception("Unsupported ASCII channel get for BeadRoiValue");
			}
		}

		/// <summary>
		/// Serialises PendingValue, not ActualValue, as text. The chars go out through
		/// BinaryWriter.Write(char[]), which adds no length prefix.
		/// </summary>
		public override bool OnGetValueToStream(BinaryWriter streamWriter)
		{
			// Sample output:
			// Format is: "(width:scanrate:0:srsingle:clicks)"
			// Example: (285.33:730:0:0.0:8)

			StringBuilder roiStr = new StringBuilder();

			roiStr.AppendFormat(CultureInfo.InvariantCulture, "({0}:{1}:{2}:{3}:{4})",
				(float)PendingValue.Width,
				PendingValue.SampleRate.NumericValue,
				PendingValue.SampleRate.AttributeBits,
				PendingValue.SampleRate.SingleValue,
				(PendingValue.Clicks.Count * 2));

			// The point list is appended only when there are clicks. Points (1,2) and (3,4) give
			// (1.00:2.00:3.00:4.00), because F under the invariant culture uses two decimals.
			if (PendingValue.Clicks.Count > 0)
			{
				roiStr.Append("(");

				bool first = true;
				foreach (XYPointFloat pt in PendingValue.Clicks)
				{
					if (first)
					{
						roiStr.AppendFormat(CultureInfo.InvariantCulture, "{0:F}", pt.X);
						first = false;
					}
					else
					{
						roiStr.AppendFormat(CultureInfo.InvariantCulture, ":{0:F}", pt.X);
					}
					roiStr.AppendFormat(CultureInfo.InvariantCulture, ":{0:F}", pt.Y);
				}

				roiStr.Append(")");
			}

			string result = roiStr.ToString();
			streamWriter.Write(result.ToArray());
			return true;
		}

		public override string ToString()
		{
			StringBuilder value = new StringBuilder();

			value.AppendFormat("ROI Width:{0} Sample Rate:{1:F2}\r\n", ActualValue.Width.ToString(), ActualValue.SampleRate);
			value.AppendFormat("{0} clicks\r\n", ActualValue.Clicks.Count);

			uint count = 0;
			foreach (XYPointFloat xy in ActualValue.Clicks)
			{
				value.AppendFormat("{0:s} {1:s}\r\n", xy.X.ToStringForDisplay(default(GroupSeparator), Precision), xy.Y.ToStringForDisplay(default(GroupSeparator), Precision));

				// At most 10 clicks are listed. With 15 clicks, the tenth line is followed by "...
				// 5 more clicks...". Exactly 10 clicks print in full without the suffix.
				if ( ++count >= 10 && ActualValue.Clicks.Count > 10 )
				{
					value.AppendFormat( "... {0} more clicks...", ActualValue.Clicks.Count - 10 );
					break;
				}
			}
			return value.ToString();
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
