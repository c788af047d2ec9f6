/*
 * Holds one UInt16 setting as an actual value, filled from the stream, and a pending value,
 * written to it, bounded by the min and max in Rules. Binary input is a UInt16. When the base
 * class reports limits, a fixed 8-byte rules block follows, and its declared size must match
 * exactly. Text input is parsed as a decimal number. PendingValue ignores values outside Limits,
 * and FormattedValue shows the actual value in hex or decimal according to IsHexFormat.
 */
using System;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values {
  public class Uint16Value : DataValue {
    #region Types
    public struct Rules {
      public ushort Size;
      public ushort Version;
      public ushort MinValue;
      public ushort MaxValue;

      /// <summary>
      /// The default Size of 8 is the full block: size, version, min and max, two bytes each.
      /// </summary>
      public Rules( bool useDefaults ) {
        if ( useDefaults == true ) {
          Size = 8;
          Version = 1;
          MinValue = UInt16.MinValue;
          MaxValue = UInt16.MaxValue;
        }
        else {
          Size = 0;
          Version = 0;
          MinValue = 0;
          MaxValue = 0;
        }
      }
      
      public Rules( ushort size, ushort version, ushort minValue, ushort maxValue ) {
        Size = size;
        Version = version;
        MinValue = minValue;
        MaxValue = maxValue;
      }
      
      public Rules( Rules rules ) {
        Size = rules.Size;
        Version = rules.Version;
        MinValue = rules.MinValue;
        MaxValue = rules.MaxValue;
      }
    };
    #endregion

    #region Constructors
    public Uint16Value( bool isLocked, Uint16Object uint16Object, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings )
      : base( isLocked, uint16Object, instanceIndex, instanceLifeTimeID, transformSettings ) {
      if ( uint16Object == null )
        throw new ArgumentNullException( "uint16Object" );

      _Uint16Object = uint16Object;

      _ActualValue = _Uint16Object.DefaultValue;
      _PendingValue = _Uint16Object.DefaultValue;

      // Limits start from the object's allowed range, while Size and Version keep the defaults set
      // by the field initializer.
      _Limits.MinValue = _Uint16Object.AllowedRange.Lower;
      _Limits.MaxValue = _Uint16Object.AllowedRange.Upper;
    }
    #endregion

    #region DataValue
    public ushort ActualValue {
      get { return _ActualValue; }
      private set {
        if ( _ActualValue != value ) {
          Log.DebugFormat( "ActualValue {0} => {1}", _ActualValue, value );
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
        // Zero is announced again on every assignment unless IsResultOmitted is set, so a change
        // from 7 to 0 raises the notification twice.
        if ( value == 0 && IsResultOmitted == false ) {
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
      }
    }

    public ushort PendingValue {
      get { return _PendingValue; }
      set {
        bool locked = IsLocked;

        // Values outside Limits are ignored, with no exception and no log entry.
        if ( _PendingValue != value && WithinLimits( value ) == true ) {
          Log.DebugFormat( "PendingValue {0} => {1}", _PendingValue, value );
          _PendingValue = value;
          FirePropertyChanged( "PendingValue" );
        }
      }
    }

    /// <summary>
    /// Copying actual into pending cannot throw; an actual value outside Limits simply leaves the
    /// pending value unchanged.
    /// </summary>
    protected override void OnSynchPendingToActual() { PendingValue = ActualValue; }

    protected override void OnSynchActualToPending() { ActualValue = PendingValue; }
    #endregion

    #region Uint16Value
    public Rules Limits {
      get { return _Limits; }      
      private set {
        _Limits.Size = value.Size;
        _Limits.Version = value.Version;
        _Limits.MinValue = value.MinValue;
        _Limits.MaxValue = value.MaxValue;
        FirePropertyChanged( "Limits" );
      }
    }

    /// <summary>
    /// Inclusive on both ends; with the default limits, every UInt16 passes.
    /// </summary>
    public bool WithinLimits( ushort candidate ) { return ( ( candidate <= _Limits.MaxValue ) && ( candidate >= _Limits.MinValue ) ); }
    #endregion

    #region Private - not exposed

    protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary ) {
      if ( isBinary == true ) {
        if ( streamLengthBytes < 2 )
          throw new Exception( "Not enough streamLengthBytes for UInt16" );
        // uint16 has an optional rules structure at the end and that is what needs to be parsed here
        ActualValue = streamReader.ReadUInt16();
        Log.DebugFormat( "Binary Uint16: {0}", ActualValue );
        if ( HasLimits == true ) { // Fill in the limits  
          Rules limits = new Rules( true );
          // The expected size comes from a fresh default Rules, so any block other than 8 bytes
          // throws before its version is read.
          ushort byteCount = limits.Size;
          limits.Size = streamReader.ReadUInt16();
          if ( byteCount != limits.Size )
            throw new Exception( string.Format( "Rules size mismatch, mine:{0}, theirs:{1}", byteCount, limits.Size ) );

          limits.Version = streamReader.ReadUInt16();

          // Min then max are read as UInt16 values and replace Limits in one assignment.
          limits.MinValue = streamReader.ReadUInt16();
          limits.MaxValue = streamReader.ReadUInt16();

          Limits = limits;
        }
      }
      else {
        string streamString = "";
        if ( streamLengthBytes > 0 ) {
          // One character per byte. The result is parsed with the current culture, and an empty or
          // negative string throws.
          for ( int i = 0; i < streamLengthBytes; i++ ) {
            streamString += Convert.ToChar( streamReader.ReadByte() ).ToString();
          }
        }

        ActualValue = Convert.ToUInt16( streamString );
      }

      return true;
    }

    public override bool OnGetValueToStream( BinaryWriter streamWriter ) {
      // Characters are written individually, so no length prefix precedes the digits.
      string messageValue = _PendingValue.ToString();
      for ( int i = 0; i < messageValue.Length; ++i ) {
        char messageChar = messageValue[i];
        streamWriter.Write( messageChar );
      }
      return true;
    }
    #endregion

    #region System.Object
    public override string ToString() { return ActualValue.ToString(); }

    public override string FriendlyString { get { return ActualValue.ToString(); } }

    public string FormattedValue {
      get {
        if ( IsHexFormat == true )
          return string.Format( "0x{0:X4}", ActualValue );
        return Convert.ToString( ActualValue );
      }
    }
    #endregion

    #region Private data

    private readonly Uint16Object _Uint16Object;
    private ushort _ActualValue;
    private ushort _PendingValue;
    private Rules _Limits = new Rules(true);
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
    #endregion
  }
}
