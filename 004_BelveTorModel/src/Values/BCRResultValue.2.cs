/*
 * Holds one barcode result (its type code, raw bytes, byte length and scan grade) and moves it
 * between a binary stream and an actual and a pending copy. BCRResultType is the plain record.
 * BCRResultValue starts both copies as the text None with type 0. It reads and writes the same
 * four fields in the same order and copies them field by field between the two copies.
 * FriendlyString combines the type name, looked up in the dictionary object's enumeration, with
 * the buffer's text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    public class BCRResultType
    {

        private int _Type;

        private byte[] _Buffer;

        private uint _Length;

        private float _ScanGrade;

        public int Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }
        public byte[] Buffer
        {
            get
            {
                return _Buffer;
            }
            set
            {
                _Buffer = value;
            }
        }
        public uint Length
        {
            get
            {
                return _Length;
            }
            set
            {
                _Length = value;
            }
        }
        public float ScanGrade
        {
            get
            {
                return _ScanGrade;
            }
            set
            {
                _ScanGrade = value;
            }
        }

        /// <summary>
        /// scanGrade is a char converted implicitly to float, so '-' is stored as its character
        /// code, 45.0f.
        /// </summary>
        public BCRResultType(int type, byte[] buffer, uint length, char scanGrade)
        {
            _Type = type;
            _Buffer = buffer;
            _Length = length;
            _ScanGrade = scanGrade;
        }

        public BCRResultType()
        {
        }

        /// <summary>
        /// Returns the buffer's text as produced by ByteArrayValue.ToText; Length is not consulted.
        /// </summary>
        public override string ToString()
        {
            return ByteArrayValue.ToText(_Buffer, false);
        }
    }


	public class BCRResultValue : DataValue
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly BCRResultObject _BCRResultObject;

		public BCRResultType ActualValue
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
		public BCRResultType PendingValue 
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
		/// Hidden only when the type code equals 131072. Every other type, including 0, is visible.
		/// </summary>
		public bool Visible
        {
            get
            {
                _Visible = !(131072 == ActualValue.Type);

                return _Visible;
            }
		}

		public Visibility Visibility
		{
			get
			{
				if (!Visible)
					return Visibility.Collapsed;

				return Visibility.Visible;       
			
			}
		}

		private VectorAnnotationList _AnnotationList = new VectorAnnotationList();

		private BCRResultType _ActualValue;

		private BCRResultType _PendingValue;

		private bool _Visible;

		public BCRResultValue(bool isLocked, BCRResultObject bcrResultObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
			: base(isLocked, bcrResultObject, instanceIndex, instanceLifeTimeID, transformSettings)
		{
			if (bcrResultObject == null)
				throw new ArgumentNullException("bCRResultObject");

			_BCRResultObject = bcrResultObject;

            // The starting content is "None" in the UTF-16 form of .NET chars: 4 chars times 2
            // bytes gives an 8-byte buffer and a Length of 8.
            string myType = "None";

            byte[] myBuff = new byte[myType.Length * 2];
            System.Buffer.BlockCopy(myType.ToCharArray(), 0, myBuff, 0, myBuff.Length);

            // Actual and pending are separate BCRResultType objects, but both refer to the same
            // byte array.
            _ActualValue = new BCRResultType(0, myBuff, (uint)myBuff.Length, '-');
            _PendingValue = new BCRResultType(0, myBuff, (uint)myBuff.Length, '-');
		}

		/// <summary>
		/// Binary layout: Int32 type, UInt32 length, that many bytes, then one byte of scan grade,
		/// so grades arrive as whole numbers from 0 to 255. Clearing annotations first ensures none
		/// from the previous result remain.
		/// </summary>
		protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
		{
			if (isBinary)
			{
				_AnnotationList.Clear();

                ActualValue.Type = streamReader.ReadInt32();
                ActualValue.Length = streamReader.ReadUInt32();
                ActualValue.Buffer = streamReader.ReadBytes((Int32)ActualValue.Length);
                ActualValue.ScanGrade = streamReader.ReadByte();

				FirePropertyChanged("ActualValue");

              
              

                Log.DebugFormat("Binary BCRResult: {0}",
                        ActualValue.Type);

                return true;
			}
			else
			{
				throw new Exception("ASCII access to BCRResult is undefined");
			}
        }

        /// <summary>
        /// Writes the read layout field for field, so OnSetValueFromStream can read the result
        /// back. The grade is cast to byte, which drops any fraction. Length must not exceed the
        /// buffer's size or the write throws.
        /// </summary>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            streamWriter.Write(ActualValue.Type);
            streamWriter.Write(ActualValue.Length);
            streamWriter.Write(ActualValue.Buffer, 0, (int)ActualValue.Length);
            streamWriter.Write((byte)ActualValue.ScanGrade);

            return true;
        }


		/// <summary>
		/// Copies Actual's fields into Pending. Buffer is shared by reference, not duplicated.
		/// </summary>
		protected override void OnSynchPendingToActual()
		{
			PendingValue.Type = ActualValue.Type;
			PendingValue.Buffer = ActualValue.Buffer;
			PendingValue.Length = ActualValue.Length;
			PendingValue.ScanGrade = ActualValue.ScanGrade;


		}

		/// <summary>
		/// Copies in the opposite direction to the method above, again sharing the buffer array.
		/// </summary>
		protected override void OnSynchActualToPending()
		{
			ActualValue.Type = PendingValue.Type;
			ActualValue.Buffer = PendingValue.Buffer;
			ActualValue.Length = PendingValue.Length;
			ActualValue.ScanGrade = PendingValue.ScanGrade;
		}

		public override string ToString()
		{
            return ByteArrayValue.ToText(ActualValue.Buffer, false);
		}

		/// <summary>
		/// A type code missing from EnumerationDictionary gives "No Barcode : No Data" whatever the
		/// buffer holds. A known type with a null buffer gives the type name followed by " : No
		/// Data".
		/// </summary>
		public override string FriendlyString
		{
			get
			{
                string type;
                
                string value = "No Data";

                if ( _BCRResultObject.EnumerationDictionary.TryGetValue( ActualValue.Type,
                        out type ))
                {
                    if ( ActualValue.Buffer != null )
                    {
                        value = ToString();
                    }
                }
                else
                {
                    type = "No Barcode";
                }

                return String.Format( "{0} : {1}", type, value );
			}
		}

		public VectorAnnotationList VectorAnnotations
		{
			get { return _AnnotationList; }
		}
	}
}
