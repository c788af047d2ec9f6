using System;
using System.Reflection;
using System.Text;
using log4net;

using BelveTor.Common;
using System.IO;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
     /// <summary>
    /// Model class for ImageBMPValue
    /// </summary>
    public class ImageBMPValue : DataValue
    {
        /// <summary>
        /// Logger for debugging purposes
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Private backing store for the ImageBMP Dictionary Object
        /// </summary>
        private readonly ImageBMPObject _ImageBMPObject = null;

        /// <summary>
        /// The actual channel value
        /// </summary>
        private int   _ActualType = 0;
        private byte[] _ActualBuffer = null;
        private uint _ActualLength = 0;

        /// <summary>
        /// The local backing store for the value to send to the drive
        /// </summary>
        private int _PendingType = 0;
        private byte[] _PendingBuffer = null;
        private uint _PendingLength = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isLocked">Specifies hardware write protected</param>
        /// <param name="imageBMPObject">A valid InfoType value</param>
        /// <param name="instanceIndex">A valid Instance ID</param>
        /// <param name="instanceLifeTimeID">A valid Instance Lifetime ID</param>
        /// <param name="transformSettings">A transformation if one is needed</param>
        public ImageBMPValue(bool isLocked, ImageBMPObject imageBMPObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, imageBMPObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (imageBMPObject == null)
                throw new ArgumentNullException("imageBMPObject");
            _ImageBMPObject = imageBMPObject;
        }

        /// <summary>
        /// The Actual current value (updated internally through OnSetValueFromStream)
        /// </summary>
        public int ActualType
        {
            get
            {
                // return the actual value here either stored in the model or potentially even in the drive
                return _ActualType;
            }
            private set
            {
                // modify the data if necessary
                if (_ActualType != value)
                {
                    _ActualType = value;                    
                    FirePropertyChanged("ActualType");
                }
            }
        }
        public byte[] ActualBuffer
        {
            get
            {
                // return the actual value here either stored in the model or potentially even in the drive
                return _ActualBuffer;
            }
            private set
            {
                // modify the data if necessary
                if (_ActualBuffer != value)
                {
                    _ActualBuffer = value;
                    FirePropertyChanged("ActualBuffer");
                }
            }
        }
        public uint ActualLength
        {
            get
            {
                // return the actual value here either stored in the model or potentially even in the drive
                return _ActualLength;
            }
            private set
            {
                // modify the data if necessary
                if (_ActualLength != value)
                {
                    _ActualLength = value;
                    FirePropertyChanged("ActualLength");
                }
            }
        }

        /// <summary>
        /// The PendingValue is used to determine what gets set to the drive when application code demands a new value.
        /// (updated internally through OnSynchPendingToActual)
        /// </summary>
        public int PendingType
        {
            get
            {

                // always return the local value even if its not available from the drive

                return _PendingType;
            }
            private set
            {
                // modify the data if necessary
                if (_PendingType != value)
                {
                    _PendingType = value;
                    FirePropertyChanged("PendingType");
                }
            }
        }
        public byte[] PendingBuffer
        {
            get
            {

                // always return the local value even if its not available from the drive

                return _PendingBuffer;
            }
            private set
            {
                // modify the data if necessary
                if (_PendingBuffer != value)
                {
                    _PendingBuffer = value;
                    FirePropertyChanged("PendingBuffer");
                }
            }
        }
        public uint PendingLength
        {
            get
            {

                // always return the local value even if its not available from the drive

                return _PendingLength;
            }
            private set
            {
                // modify the data if necessary
                if (_PendingLength != value)
                {
                    _PendingLength = value;
                    FirePropertyChanged("PendingLength");
                }
            }
        }

        /// <summary>
        /// When a response is detected, the value needs to be picked out of the stream as an ASCII string or a binary value.
        /// </summary>
        /// <param name="streamReader">Stream that is the response</param>
        /// <param name="streamLengthBytes">Number of bytes available</param>
        /// <param name="isBinary">determine if string or binary data</param>
        /// <returns>true if the value has been fetched and stored, false if there was some problem</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                ActualType = streamReader.ReadInt32();
                uint lLength = streamReader.ReadUInt32();
                // The comparison is done in long so that a uint length near its maximum cannot
                // wrap. The eight-byte header of type and length is excluded from the bytes
                // available.
                if ((long)lLength > (long)streamLengthBytes - (sizeof(int) + sizeof(uint)))
                {
                    throw new Exception(String.Format("ImageBMP length {0} exceeds the available data", lLength));
                }
                byte[] lBuffer = streamReader.ReadBytes((int)lLength);
                // The length is taken from the bytes actually read, which can be fewer than
                // requested if the stream ends early.
                ActualLength = (uint)lBuffer.Length;
                ActualBuffer = lBuffer;
                Log.DebugFormat("Binary ImageBMP: {0}", ActualType);
                return true;
            }
            else
            {
                throw new Exception(String.Format("ASCII access to ImageBMP is undefined"));
            }
        }


        /// <summary>
        /// Writes the type, length and buffer to the stream.
        /// </summary>
        /// <param name="streamWriter">the writer to send the value to</param>
        /// <returns>returns true if there is something available to send, false if not</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {

            // Writes the Actual fields, not the Pending ones.
            streamWriter.Write(ActualType);
            streamWriter.Write(ActualLength);

            streamWriter.Write(ActualBuffer, 0, (int)ActualLength);
            return true;
        }

        /// <summary>
        /// Synchronizes the value to send to the drive with what the drive currently has
        /// </summary>        
        protected override void OnSynchPendingToActual()
        {
            PendingType = ActualType;
            PendingBuffer = ActualBuffer;
            PendingLength = ActualLength;
        }

        /// <summary>
        /// After a write to the drive this updates what we have in memory to the same as what we have in the drive
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            ActualType = PendingType;
            ActualBuffer = PendingBuffer;
            ActualLength = PendingLength;
        }


        public override String ToString()
        {
            String typeStr;
            String dataStr = "No Data";
            // An unknown type shows "No Barcode" and never decodes the buffer.
            if (_ImageBMPObject.EnumerationDictionary.TryGetValue(ActualType, out typeStr))
            {
                if (ActualBuffer != null)
                {
                    dataStr = Encoding.UTF8.GetString(ActualBuffer, 0, (int)ActualLength);
                }
            }
            else
            {
                typeStr = "No Barcode";
            }
            return String.Format("{0} : {1}", typeStr,dataStr);
        }
    }
}
