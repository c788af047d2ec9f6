/*
 * Keeps a list of (x, y, status) samples as an actual list read from a binary stream and a pending
 * list written out as text. Both lists are created once; the setters and Copy only refill them in
 * place. A cursor index marks one sample: it is reset to -1 when the sample count changes, and
 * SetCursorIndexViaXValue can set it to the sample nearest an x value. ToString shows at most
 * seven samples, followed by a count of the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using log4net;
using System.Reflection;
using BelveTor.Common.Extensions;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using BelveTor.Networking;

namespace BelveTor.Model.Values
{
    public class XYStatusListValue : DataValue
    {
        /// <summary>
        /// One sample: an x and y position as floats and a status word.
        /// </summary>
        public struct XYStatus_T
        {
            public float x;
            public float y;
            public uint status;
        }

        #region Fields

        private readonly XYStatusListObject _XYStatusListObject;
        /// <summary>
        /// Starts at 0 and is set to -1 when there is no valid position.
        /// </summary>
        private int _cursorIndex;

        /// <summary>
        /// Both lists are created here and never reassigned. Setters, Copy and stream reads only
        /// change their contents.
        /// </summary>
        private List<XYStatus_T> _ActualValue = new List<XYStatus_T>();
        private List<XYStatus_T> _PendingValue = new List<XYStatus_T>();
        #endregion // Fields

        #region Constructors

        public XYStatusListValue( bool isLocked, XYStatusListObject xyStatusListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings )
            : base( isLocked, xyStatusListObject, instanceIndex, instanceLifeTimeID, transformSettings )
        {
            if ( xyStatusListObject == null )
            {
                throw new ArgumentNullException( "XYStatusListObject" );
            }

            _XYStatusListObject = xyStatusListObject;

            Clear( _ActualValue );
            Clear( _PendingValue );
        }


        private XYStatus_T MakeXYStatus( float x, float y, uint status )
        {
            XYStatus_T xyStatus;

            xyStatus.x = x;
            xyStatus.y = y;
            xyStatus.status = status;

            return xyStatus;
        }


        private void ClearXYStatus( XYStatus_T xyStatus )
        {
            xyStatus.x = 0.0f;
            xyStatus.y = 0.0f;
            xyStatus.status = 0;
        }


        private void Clear( List<XYStatus_T> list )
        {
            list.Clear();
        }


        private void CopyXYStatus( XYStatus_T xyStatusDest, XYStatus_T xyStatusSrc )
        {
            xyStatusDest.x = xyStatusSrc.x;
            xyStatusDest.y = xyStatusSrc.y;
            xyStatusDest.status = xyStatusSrc.status;

            return;
        }


        /// <summary>
        /// Clears the destination before copying. The source is copied first, so a list can be
        /// copied onto itself.
        /// </summary>
        private void Copy( List<XYStatus_T> xyStatusSrc, List<XYStatus_T> xyStatusDest )
        {
            List<XYStatus_T> entries = xyStatusSrc.ToList();
            xyStatusDest.Clear();
            foreach ( XYStatus_T xyStatus in entries )
            {
                xyStatusDest.Add( xyStatus );
            }

            return;
        }
        #endregion // Constructors

        #region Public Properties

        public List<XYStatus_T> ActualValue
        {
            get { return _ActualValue; }
            private set
            {
                // Copies the contents into the existing list instead of storing the caller's
                // reference, so later changes to the caller's list do not reach this value.
                Copy( value, _ActualValue );
                FirePropertyChanged( "ActualValue" );
            }
        }


        public List<XYStatus_T> PendingValue
        {
            get { return _PendingValue; }
            set
            {
                // Copies the contents into the existing list, as the ActualValue setter does, then
                // raises PendingValue.
                Copy( value, _PendingValue );
                FirePropertyChanged( "PendingValue" );

                return;
            }
        }
        #endregion // Public Properties

        #region Overrides and Event Handlers

        /// <summary>
        /// Empties both lists and raises both notifications. CursorIndex is left unchanged.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            Clear( _ActualValue );
            Clear( _PendingValue );

            FirePropertyChanged( "ActualValue" );
            FirePropertyChanged( "PendingValue" );
        }


        protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary )
        {
            if ( isBinary )
            {
                // The channel and data-type header fields are read only to move past them.
                UInt16 channelID = streamReader.ReadUInt16();

                UInt16 dataType = streamReader.ReadUInt16();

                Int32 numberOfSamples = streamReader.ReadInt32();

                // The expected length is two SIZE_OF_INT header units plus, for each sample, two
                // floats and one int. If both sizes are 4, then 3 samples give 8 + 3 × 12 = 44
                // bytes. A mismatch throws before any sample is read.
                int expectedLength = BinaryConversions.Helpers.BinaryConversionHelper.SIZE_OF_INT + BinaryConversions.Helpers.BinaryConversionHelper.SIZE_OF_INT + (numberOfSamples * ( BinaryConversions.Helpers.BinaryConversionHelper.SIZE_OF_FLOAT * 2 + BinaryConversions.Helpers.BinaryConversionHelper.SIZE_OF_INT ));
                if ( expectedLength != streamLengthBytes )
                {
                    string messageText = String.Format( "XYStatusListValue unexpected stream length: {0}, should be: {1}", streamLengthBytes, expectedLength );
                    throw new Exception( messageText );
                }

                // When the sample count changes, the old cursor position may no longer exist, so
                // the cursor is reset to -1. With an unchanged count it keeps its index.
                if ( numberOfSamples != _ActualValue.Count )
                {
                    CursorIndex = -1;
                }

                // Cleared and refilled in place; each sample is read as float x, float y, then
                // uint status.
                _ActualValue.Clear();
                XYStatus_T xyStatus;
                for ( int loop = 0; loop < numberOfSamples; ++loop )
                {
                    xyStatus = new XYStatus_T();
                    xyStatus.x = streamReader.ReadSingle();
                    xyStatus.y = streamReader.ReadSingle();
                    xyStatus.status = streamReader.ReadUInt32();

                    _ActualValue.Add( xyStatus );
                }

                FirePropertyChanged( "ActualValue" );
                return true;
            }
            else
            {
                // Only the binary form is handled; any other stream throws.
                throw new Exception( "Unsupported ASCII channel get for TransrotValue" );
            }
        }


        /// <summary>
        /// Sends a text form rather than binary, for example "(2)(1.5:2:0)(3:4:1)". The numbers use
        /// the invariant culture's formatting.
        /// </summary>
        public override bool OnGetValueToStream( BinaryWriter streamWriter )
        {
            StringBuilder value = new StringBuilder();

            // The count is written in parentheses first, so a reader knows how many "(x:y:status)"
            // groups follow.
            value.AppendFormat( "({0})", _PendingValue.Count );

            foreach ( XYStatus_T xyStatus in _PendingValue )
            {
                value.AppendFormat( CultureInfo.InvariantCulture, "({0}:{1}:{2})", xyStatus.x, xyStatus.y, xyStatus.status );
            }

            // Writes the text as characters using the writer's encoding, with no length prefix.
            streamWriter.Write( value.ToString().ToCharArray() );

            return true;
        }


        protected override void OnSynchPendingToActual()
        {
            // Goes through the PendingValue setter, so pending gets a copy of actual's contents
            // and remains a separate list.
            PendingValue = ActualValue;
        }


        protected override void OnSynchActualToPending()
        {
            // Goes through the ActualValue setter, so actual gets a copy of pending's contents and
            // raises ActualValue.
            ActualValue = PendingValue;
        }
        #endregion // Overrides and Event Handlers

        #region Data Accessors

        public override string ToString()
        {
            StringBuilder value = new StringBuilder();

            // The header always gives the full count, even when only part of the list is printed
            // below it.
            value.AppendFormat( "XYStatus List:{0} values\r\n", ActualValue.Count );

            ushort limit = 6;
            uint count = 0;

            foreach ( XYStatus_T xyStatus in ActualValue )
            {
                value.AppendFormat( "X:{0:s} Y:{1:s} Status:{2}\r\n", xyStatus.x.ToStringForDisplay( BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision ), xyStatus.y.ToStringForDisplay( BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision ), xyStatus.status );
                ++count;
                // A sample is printed before the limit is tested, so up to seven are shown. With
                // 10 samples, 7 lines are followed by "... 3 more". With exactly 7, all are
                // printed and no suffix is added.
                if ( count > limit && count < ActualValue.Count )
                {
                    value.AppendFormat( "... {0} more xySatus...", ActualValue.Count - count );
                    break;
                }
            }

            return value.ToString();
        }


        public override string FriendlyString
        {
            get { return ToString(); }
        }


        public int CursorIndex
        {
            get { return _cursorIndex; }
            set
            {
                // Setting the same value again returns early, so no CursorIndex notification is
                // raised.
                if ( _cursorIndex == value )
                {
                    return;
                }

                _cursorIndex = value;
                FirePropertyChanged( "CursorIndex" );
            }
        }


        public void SetCursorIndexViaXValue( double searchXValue )
        {
            XYStatus_T current;
            XYStatus_T next;
            double threshold = 0.0;

            // At least two samples are needed, because the search compares neighbouring pairs.
            if ( _ActualValue.Count < 2 )
            {
                CursorIndex = -1;
                return;
            }

            current = _ActualValue[0];
            for ( int loop = 1; loop < _ActualValue.Count; ++loop )
            {
                next = _ActualValue[loop];
                // Each step compares the pair (current, next). An exact match on either x picks
                // that sample's index. A value strictly between the two picks the nearer one. The
                // midpoint itself goes to the later sample: with x values 0, 10, 20, a search for
                // 4 gives index 0, and a search for 5 gives index 1.
                if ( searchXValue == current.x )
                {
                    CursorIndex = loop - 1;
                    return;
                }
                else if ( searchXValue == next.x )
                {
                    CursorIndex = loop;
                    return;
                }
                else if ( (searchXValue > current.x) && (searchXValue < next.x) )
                {
                    threshold = (current.x + next.x) / 2.0;
                    if ( searchXValue < threshold )
                    {
                        CursorIndex = loop - 1;
                        return;
                    }
                    else
                    {
                        CursorIndex = loop;
                        return;
                    }
                }

                current = next;
            }

            // Reached when no pair matched; for example, a value below the first x or above the
            // last sets the cursor to -1.
            CursorIndex = -1;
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
