/*
 * Holds the barcode results of one inspection as a list of entries and exposes each entry's
 * members to the surrounding data framework by index. A binary stream read fills the reused
 * ActualValue.Items array and sets ArraySize. ArraySize then bounds every per-index lookup in
 * MemberMapFunction, ToString(index, member) and CrossReferenceAnnotations. Barcode type codes are
 * translated through BarcodeTypeToInt16Index before they are reported, and negative scan grades
 * are treated as absent. Each stream read clears the annotation list, and
 * CrossReferenceAnnotations appends to it, so annotations added before a read are lost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
	public class BCRResultArrayValue : AggregateDataValue, iVectorAnnotatable
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly BCRResultArrayObject _BCRResultArrayObject;
		/// <summary>
		/// The setter is private, so only this class replaces the array object. Stream reads change
		/// its items in place and raise the notification themselves.
		/// </summary>
		public BCRResultArrayType ActualValue
		{
			get
			{
				return _ActualValue;
			}
			private set
			{
				_ActualValue = value;
				FirePropertyChanged("ActualValue");
			}
		}
		public BCRResultArrayType PendingValue 
		{ 
			get
			{
				return _PendingValue;
			}
			set
			{
				_PendingValue = value;
				FirePropertyChanged("PendingValue");
			}
		}

		/// <summary>
		/// Always true, so Visibility below always yields Visible.
		/// </summary>
		public bool Visible {  get {  return true;  } }

		public System.Windows.Visibility Visibility
		{
			get
			{
				if (!Visible)
					return System.Windows.Visibility.Collapsed;

				return System.Windows.Visibility.Visible;       
			
			}
		}

		private VectorAnnotationList _AnnotationList = new VectorAnnotationList();

		private BCRResultArrayType _ActualValue;

		private BCRResultArrayType _PendingValue;

		private bool _Visible;

		private int _ArraySize;

		private int _Version;

		private int _Type;

        private FeatureFlags _FeatureFlags;

		/// <summary>
		/// Throws ArgumentNullException when the dictionary object is null. Both value objects
		/// start empty and ArraySize is 0, so every per-index lookup returns null until the first
		/// binary read.
		/// </summary>
		public BCRResultArrayValue(bool isLocked, BCRResultArrayObject BCRResultArrayObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings, FeatureFlags FeatureFlags)
			: base(isLocked, BCRResultArrayObject, instanceIndex, instanceLifeTimeID, transformSettings)
		{
			if (BCRResultArrayObject == null)
				throw new ArgumentNullException("BCRResultArrayObject");

			_BCRResultArrayObject = BCRResultArrayObject;

            _FeatureFlags = FeatureFlags;

			IsList = true;


			_ActualValue = new BCRResultArrayType();
			_PendingValue = new BCRResultArrayType();
			_ArraySize = 0;

		}

		public int ArraySize
		{
			get
			{
				return _ArraySize;
			}
		}

		/// <summary>
		/// Binary layout: Int16 version, Int16 type, Int32 entry count, then for each entry a
		/// UInt16 byte length, that many bytes, an Int32 barcode type and a Single scan grade. Text
		/// input is rejected with an exception.
		/// </summary>
		protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
		{
			if (isBinary)
			{
				_Version = streamReader.ReadInt16();
				_Type = streamReader.ReadInt16();
				int arraySize = streamReader.ReadInt32();
				// The count must fit the existing Items array. A negative count, or one larger
				// than Items.Length, throws before any entry is touched, so the previous entries
				// and ArraySize stay unchanged.
				if ((arraySize < 0) || (arraySize > ActualValue.Items.Length))
				{
					throw new Exception("Wrong array size for BCRResultArray");
				}
				_ArraySize = arraySize;


				int i = 0;
				for (; i < _ArraySize; i++)
				{
					// Existing entry objects are reused and overwritten. A new entry is created
					// only when its slot is null, for example after an earlier, shorter read
					// emptied it.
					if (ActualValue.Items[i] == null) ActualValue.Items[i] = new BCRResultType();
					ActualValue.Items[i].Length = streamReader.ReadUInt16();
					ActualValue.Items[i].Buffer = streamReader.ReadBytes((int)ActualValue.Items[i].Length);
					ActualValue.Items[i].Type = streamReader.ReadInt32();
					ActualValue.Items[i].ScanGrade = streamReader.ReadSingle();
				}
				// Slots past the new count, up to MaxArraySize, are set to null. For example,
				// reading 3 entries after a read of 5 empties slots 3 and 4.
				for (; i < BCRResultArrayType.MaxArraySize; i++)
				{
					if (ActualValue.Items[i] != null)
					{
						ActualValue.Items[i] = null;
					}

				}
				// Old annotations refer to the previous entries, so they are dropped here.
				// CrossReferenceAnnotations adds the new ones.
				_AnnotationList.Clear();
				FirePropertyChanged("ActualValue");

                Log.DebugFormat("Binary BCRResultArray: {0}",
                        ActualValue.Items.Length);

                return true;
			}
			else
			{
				throw new Exception("ASCII access to BCRResultArray is undefined");
			}
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            return true;
        }

		protected override void OnSynchPendingToActual()
		{
		}

		protected override void OnSynchActualToPending()
		{
		}


		/// <summary>
		/// Only the Length, ScanGrade and Type members report true. Every other id returns false.
		/// </summary>
		public override bool MemberSupportedByMathTool(int memberId)
		{
			switch (memberId)
			{
				case (int)AggregateMemberId.Length:
				case (int)AggregateMemberId.ScanGrade:
				case (int)AggregateMemberId.Type:
					return true;
			}
			return false;
		}

		public override bool MemberSupportedByDataExport(int memberId)
		{
			// Inclusive range: ids 1 through 5 return true, while 0 and 6 return false.
			return (memberId >= 1) && (memberId <= 5);
		}

		public override bool MemberSupportedByIndustrialProtocols(int memberId)
		{
			// Inclusive range: ids 9 through 15 return true.
			return (memberId >= 9) && (memberId <= 15);
		}

		/// <summary>
		/// Returns null for an index at or beyond ArraySize, or for an entry whose Length is 0.
		/// Length and Type are reported as integers, with Type first translated through
		/// BarcodeTypeToInt16Index. ScanGrade is reported as a float unless it is negative. Any
		/// other member id is logged and yields null.
		/// </summary>
		protected override AggregateValue? MemberMapFunction(int memberId, int index)
		{
			if ((index >= _ArraySize) || (_ActualValue.Items[index].Length == 0))
            {
				return null;
            }

			BCRResultType myValue = _ActualValue.Items[index];

			// Key for this member, passed to each AggregateValue built below.
			string keyFromMember = DictionaryObject.TypeDefs.SecondaryKey(memberId);

			switch (memberId)
			{
				case (int)AggregateMemberId.Length:
					// map length
					return AggregateValue.FromInteger((Int32)myValue.Length, memberId, keyFromMember, index);

				case (int)AggregateMemberId.Type:
					// map type
					return AggregateValue.FromInteger(BarcodeTypeToInt16Index(myValue.Type), memberId, keyFromMember, index);
	
				case (int)AggregateMemberId.ScanGrade:
					// map scan grade
					if (myValue.ScanGrade < 0)
					{
						return null;
					}
					else
					{
						return AggregateValue.FromFloat(myValue.ScanGrade, memberId, keyFromMember, index);
					}

				default:
					Log.ErrorFormat("Unknown member type: {0}", memberId);
					return null;
			}
		}

        public override string ToString()
        {
            return ActualValue.Items.Length.ToString();
        }


        /// <summary>
        /// Uses the same index and empty-entry checks as MemberMapFunction, so both report nothing
        /// for the same entries. ScanGrade is formatted to one decimal (3.46 gives 3.5), and a
        /// negative grade shows a dash instead.
        /// </summary>
        public override string ToString(int index, int member)
        {
            if ((index >= _ArraySize) || (_ActualValue.Items[index].Length == 0))
            {
                return null;
            }
            BCRResultType myValue = _ActualValue.Items[index];

            switch (member)
            {
                case (int)AggregateMemberId.Length:
                    return myValue.Length.ToString();
                case (int)AggregateMemberId.Type:
                    return BarcodeTypeToInt16Index(myValue.Type).ToString();
                case (int)AggregateMemberId.ScanGrade:
                    // This is float value "normalize grade"
                    if (myValue.ScanGrade < 0)
                    {
                        return "—";
                    }
                    else
                    {
                        return myValue.ScanGrade.ToString("0.0");
                    }
                default:
                    Log.ErrorFormat("Unknown member type: {0}", member);
                    return null;
            }
        }

		public override string FriendlyString
		{
			get
			{
				return ActualValue.Items.Length.ToString();
			}
		}


		public VectorAnnotationList VectorAnnotations
		{
			get { return _AnnotationList; }
		}


		/// <summary>
		/// For each entry index below ArraySize, finds the related annotation value with the
		/// barcode-result text id and takes its polygon at the same index. That polygon becomes a
		/// target annotation placed at its bottommost segment and labelled with the entry's buffer
		/// text. Each return ends the whole method, not only the current index. A missing polygon,
		/// a non-polygon entry, or a shape state other than pass or fail at index i therefore adds
		/// nothing for i or any later index.
		/// </summary>
		public override void
		CrossReferenceAnnotations( IEnumerable<DataValue> relatedValues, bool parentPassFailFlag, string parentName )
		{
			for ( int i = 0 ; i < this._ArraySize ; ++i )
			{
				foreach ( DataValue relatedValue in relatedValues )
				{
                    if ((relatedValue.TextID == "Sensor.Inspection.Tools.Barcode.Results.Annotation") && (relatedValue is VectorAnnotationValue))
					{
						VectorAnnotationValue annotationValue = relatedValue as VectorAnnotationValue;

						if ( i >= annotationValue.VectorAnnotations.Count )
						{
							return;
						}
                        
					    AnnotationEntry annotationEntry = annotationValue.VectorAnnotations.Entries[ i ];
                        
						if ( !( annotationEntry is AnnotationEntryPolygon ) )
						{
							return;
						}

						AnnotationEntryPolygon annotationEntryPolygon = annotationEntry as AnnotationEntryPolygon;

                        if ( (annotationEntryPolygon.ShapeState != VectorAnnotationList.SHAPE_STATE_FAIL) &&
                             (annotationEntryPolygon.ShapeState != VectorAnnotationList.SHAPE_STATE_PASS))
                        {
                            return;
                        }

						// The shape state is passed straight through. The label comes from
						// BCRResultType.ToString, which is the entry's buffer as text.
						_AnnotationList.AddEntry( new AnnotationEntryTarget(
							Convert.ToUInt16( i ),
							annotationEntryPolygon.ShapeState,
							annotationEntryPolygon.BottommostSegmentCenterPoint,
							annotationEntryPolygon.BottommostSegmentAngleDegrees,
							0.0d,
							0.0d,

							this.ActualValue.Items[i].ToString()));
					}
				}
			}
		}

		/// <summary>
		/// Translates a single-bit barcode type code into the small integer reported for Type:
		/// 0x00000004 gives 10 and 0x00400000 gives 91. Codes not in the table, including 0 and
		/// codes with several bits set, give 0.
		/// </summary>
		private static int BarcodeTypeToInt16Index(int barcodeType)
		{
			int typeInt16 = 0;

			switch (barcodeType)
			{
				case 0x00000001:
					typeInt16 = 1;
					break;
				case 0x00000004:
					typeInt16 = 10;
					break;
				case 0x00400000:
					typeInt16 = 91;
					break;
				case 0x00000002:
					typeInt16 = 11;
					break;
				case 0x00000008:
					typeInt16 = 20;
					break;
				case 0x00000010:
					typeInt16 = 40;
					break;
				case 0x00000040:
					typeInt16 = 30;
					break;
				case 0x00000020:
					typeInt16 = 31;
					break;
				case 0x00008000:
					typeInt16 = 32;
					break;
				case 0x00000080:
					typeInt16 = 50;
					break;
				case 0x00100000:
					typeInt16 = 51;
					break;
				case 0x00000100:
					typeInt16 = 60;
					break;
				case 0x00000200:
					typeInt16 = 80;
					break;
				case 0x00000400:
					typeInt16 = 70;
					break;
				case 0x00001000:
					typeInt16 = 92;
					break;
				case 0x00002000:
					typeInt16 = 93;
					break;
				case 0x00004000:
					typeInt16 = 94;
					break;
				case 0x00000800:
					typeInt16 = 90;
					break;
				case 0x00200000:
					typeInt16 = 95;
					break;
			}

			return typeInt16;
		}
	}
}
