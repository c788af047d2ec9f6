/*
 * Holds the raw bytes of an XML file as two byte lists: an actual value received from the stream
 * and a pending value to send. Incoming data fills actual in place, and outgoing writes send
 * pending with an Int32 count before the bytes. The two synchronisation overrides move data
 * between the lists: one copies actual into a new pending list, and the other points actual at the
 * pending list. Property setters raise change notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using System.Reflection;
using BelveTor.Common.Extensions;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using BelveTor.Networking;

namespace BelveTor.Model.Values
{
    public class XMLFileValue : DataValue
    {
        #region Fields

        private readonly XMLFileObject _XMLFileObject;
        /// <summary>
        /// Filled by stream reads and replaced by OnSynchActualToPending.
        /// </summary>
        private List<byte> _ActualValue;
        /// <summary>
        /// The bytes sent by OnGetValueToStream. The public setter or OnSynchPendingToActual
        /// replaces it.
        /// </summary>
        private List<byte> _PendingValue;

        #endregion // Fields

        #region Constructors

        public XMLFileValue( bool isLocked, XMLFileObject xmlFileObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings ) 
            : base( isLocked, xmlFileObject, instanceIndex, instanceLifeTimeID, transformSettings )
        {
            if ( xmlFileObject == null )
            {
                throw new ArgumentNullException( "XMLFileObject" );
            }

            _ActualValue = new List<byte>();
            _PendingValue = new List<byte>();
            _XMLFileObject = xmlFileObject;
        }

        #endregion // Constructors

        #region Public Properties

        public List<byte> ActualValue
        {
            get { return _ActualValue; }
            // Replaces the list reference rather than copying it, then raises ActualValue.
            private set
            {
                _ActualValue = value;
                FirePropertyChanged( "ActualValue" );
            }
        }


        public List<byte> PendingValue
        {
            get { return _PendingValue; }
            // Stores the caller's list itself, so later changes the caller makes to it are sent
            // too.
            set
            {
                _PendingValue = value;
                FirePropertyChanged( "PendingValue" );

                return;
            }
        }

        #endregion // Public Properties

        #region Overrides and Event Handlers

        protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary )
        {
            if ( isBinary )
            {
                // The binary form is an Int32 byte count followed by that many bytes. The total
                // must equal 4 plus the count; for example, 100 data bytes need streamLengthBytes
                // of 104, and any other total throws.
                Int32 DataLength = streamReader.ReadInt32();
                if ( streamLengthBytes != (4 + DataLength) )
                {
                    throw new Exception( "Wrong streamLengthBytes for XMLFileValue" );
                }

                // Refilled in place, so the list instance that holders of ActualValue already have
                // receives the new bytes.
                _ActualValue.Clear();
                for ( int loop = 0; loop < DataLength; ++loop )
                {
                    _ActualValue.Add( streamReader.ReadByte() );
                }
            }
            else
            {
                // In the non-binary form there is no count prefix: every byte of the stream is
                // file data.
                _ActualValue.Clear();
                for ( int loop = 0; loop < streamLengthBytes; ++loop )
                {
                    _ActualValue.Add( streamReader.ReadByte() );
                }
            }
            // The notification is raised once, after the whole stream has been read.
            FirePropertyChanged( "ActualValue" );
            return true;
        }


        public override bool OnGetValueToStream( BinaryWriter streamWriter )
        {
            // BinaryWriter writes the Int32 count as four little-endian bytes and then the raw
            // bytes. This is the same layout the binary branch of OnSetValueFromStream reads.
            streamWriter.Write( _PendingValue.Count );
            streamWriter.Write( _PendingValue.ToArray() );
            return true;
        }


        /// <summary>
        /// After this pending holds its own copy of actual, so edits to pending do not change
        /// actual.
        /// </summary>
        protected override void OnSynchPendingToActual()
        {
            _PendingValue = new List<byte>( ActualValue );
            FirePropertyChanged( "PendingValue" );
        }


        protected override void OnSynchActualToPending()
        {
            // Goes through the private setter, so ActualValue is raised. Afterwards, actual and
            // pending are the same list instance.
            ActualValue = PendingValue;
        }
        #endregion // Overrides and Event Handlers

        #region Data Accessors

        public override string ToString()
        {
            return "XML File Data...";
        }
        #endregion

        #region Logging
        /// <summary>
        /// a static logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
        #endregion // Logging
    }
}
