/*
 * Holds one double setting as an actual value, filled from the stream, and a pending value,
 * written to the stream, and keeps both inside the dictionary object's allowed range. Incoming
 * binary data must be exactly eight bytes; incoming text is parsed with the invariant culture.
 * Outgoing data is always the pending value as invariant-culture text. The sync hooks copy one
 * value into the other through the range-checking setters.
 */
using System;
using System.Globalization;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values {
  public class DoubleValue : DataValue {
    #region Constructors
    public DoubleValue( bool isLocked, DoubleObject doubleObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings ) 
      : base( isLocked, doubleObject, instanceIndex, instanceLifeTimeID, transformSettings ) {
      if ( doubleObject == null )
        throw new ArgumentNullException( "doubleObject" );

      _DoubleObject = doubleObject;
      _ActualValue = _DoubleObject.DefaultValue;
      _PendingValue = _DoubleObject.DefaultValue;
    }
    #endregion

    #region DoubleValue
    public DoubleRange AllowedRange {
      get { return _DoubleObject.AllowedRange; }
    }

    public double DefaultValue {
      get { return _DoubleObject.DefaultValue; }
    }

    public double Precision {
      get { return _DoubleObject.Precision; }
    }

    public double ActualValue {
      get { return _ActualValue; }
      private set {
        // The range check sits inside the change test, so assigning the value already held never
        // throws.
        if ( _ActualValue != value ) {
          if ( AllowedRange.DoesContain( value ) == false )
            throw new ArgumentOutOfRangeException( "ActualValue" );
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
      }
    }

    public double PendingValue {
      get { return _PendingValue; }
      set {
        bool locked = IsLocked;

        if ( _PendingValue != value ) {
          if ( AllowedRange.DoesContain( value ) == false )
            throw new ArgumentOutOfRangeException( "PendingValue" );
          _PendingValue = value;
          FirePropertyChanged( "PendingValue" );
        }
      }
    }
    #endregion

    #region Not exposed

    protected override Boolean OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, Boolean isBinary ) {
      if ( isBinary == true ) {
        // A binary double must be exactly eight bytes. Any other length throws before a byte is
        // read.
        if( streamLengthBytes != 8 )
          throw new Exception( "Wrong streamLengthBytes for Double" );
        ActualValue = streamReader.ReadDouble();
      } else { // Probably never come from MCP
        string streamString = "";
        if ( streamLengthBytes > 0 ) {
          for ( int i = 0; i < streamLengthBytes; i++ ) {
            streamString += Convert.ToChar( streamReader.ReadByte() ).ToString();
          }
        }

        ActualValue = Convert.ToDouble( streamString, CultureInfo.InvariantCulture );
      }

      return true;
    }

    public override Boolean OnGetValueToStream( BinaryWriter streamWriter ) {
      // ToString uses the invariant culture, so the text sent does not depend on the machine's regional
      // settings.
      string messageValue = _PendingValue.ToString( CultureInfo.InvariantCulture );
      // Characters are written one at a time rather than as a string, which keeps BinaryWriter
      // from adding a length prefix. For example, 2.5 goes out as the three characters 2, . and 5.
      for ( int i = 0; i < messageValue.Length; ++i ) {
        char messageChar = messageValue[i];
        streamWriter.Write( messageChar );
      }
      return true;
    }

    protected override void OnSynchPendingToActual() { PendingValue = ActualValue; }

    protected override void OnSynchActualToPending() { ActualValue = PendingValue; }
    #endregion

    #region Private data

    private readonly DoubleObject _DoubleObject;
    private double _ActualValue;
    private double _PendingValue;
    #endregion
  }
}
