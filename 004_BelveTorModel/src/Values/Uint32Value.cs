/*
 * Holds one UInt32 setting as an actual value, filled from the stream, and a pending value,
 * written to it, bounded by the min and max in Rules. Binary input is a UInt32. When the base
 * class reports limits, a fixed 12-byte rules block follows, and its size field must equal that
 * length. Text input is a decimal number. Outgoing data is the pending value as text, and
 * FormattedValue shows the actual value as eight hex digits or in decimal.
 */
using System;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values {
  public class Uint32Value : DataValue {
    #region Types
    public struct Rules {
      public ushort Size;
      public ushort Version;
      public uint MinValue;
      public uint MaxValue;

      public Rules( bool useDefaults ) {
        if ( useDefaults == true ) {
          // Size 12 is the whole block: two UInt16 header fields and two UInt32 limits.
          Size = 12;
          Version = 1;
          MinValue = UInt32.MinValue;
          MaxValue = UInt32.MaxValue;
        }
        else {
          Size = 0;
          Version = 0;
          MinValue = 0;
          MaxValue = 0;
        }
      }
      
      public Rules( ushort size, ushort version, uint minValue, uint maxValue ) {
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
    public Uint32Value( bool isLocked, Uint32Object uintObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings )
      : base( isLocked, uintObject, instanceIndex, instanceLifeTimeID, transformSettings ) {
      if ( uintObject == null )
        throw new ArgumentNullException( "uintObject" );

      _UintObject = uintObject;
      _ActualValue = _UintObject.DefaultValue;
      _PendingValue = _UintObject.DefaultValue;

      // Limits start as the object's allowed range, and the other Rules fields keep the defaults
      // set by the field initializer.
      _Limits.MinValue = _UintObject.AllowedRange.Lower;
      _Limits.MaxValue = _UintObject.AllowedRange.Upper;
    }
    #endregion

    #region DataValue
    public uint ActualValue {
      get { return _ActualValue; }
      private set {
        if ( _ActualValue != value ) {
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
        // Zero is announced even when it did not change, unless IsResultOmitted is set, so going
        // from 9 to 0 raises ActualValue twice.
        if ( value == 0 && IsResultOmitted == false ) {
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
      }
    }

    public uint PendingValue {
      get { return _PendingValue; }
      set {
        bool locked = IsLocked;

        // A value outside Limits is dropped silently, leaving the old pending value and raising
        // nothing.
        if ( _PendingValue != value && WithinLimits( value ) == true ) {
          _PendingValue = value;
          FirePropertyChanged( "PendingValue" );
        }
      }
    }

    protected override void OnSynchPendingToActual() { PendingValue = ActualValue; }

    /// <summary>
    /// Copying pending into actual skips Limits, since the actual setter makes no limit check.
    /// </summary>
    protected override void OnSynchActualToPending() { ActualValue = PendingValue; }
    #endregion

    #region Uint32Value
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

    public bool WithinLimits( uint candidate ) { return ( ( candidate <= _Limits.MaxValue ) && ( candidate >= _Limits.MinValue ) ); }
    #endregion

    #region Private - not exposed

    protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary ) {
      if ( isBinary == true ) {
        // Four bytes are the minimum for the value itself; a rules block, if present, follows it.
        if ( streamLengthBytes < 4 )
          throw new Exception( "Not enough streamLengthBytes for UInt32" );
        // uint32 has an optional rules structure at the end and that is what needs to be parsed here
        ActualValue = streamReader.ReadUInt32();
        Log.DebugFormat( "Binary Int32: {0}", ActualValue );
        if ( HasLimits == true ) { // Fill in the limits  
          Rules limits = new Rules( true );
          // The expected length comes from a default Rules, so a declared size other than 12
          // throws before any limit is read.
          ushort byteCount = limits.Size;
          limits.Size = streamReader.ReadUInt16();
          if ( byteCount != limits.Size )
            throw new Exception( string.Format( "Rules size mismatch, mine:{0}, theirs:{1}", byteCount, limits.Size ) );

          limits.Version = streamReader.ReadUInt16();

          // Min comes before max, each a UInt32, and the assembled block replaces Limits in one
          // assignment.
          limits.MinValue = streamReader.ReadUInt32();
          limits.MaxValue = streamReader.ReadUInt32();

          Limits = limits;
        }
      }
      else {
        string streamString = "";
        if ( streamLengthBytes > 0 ) {
          for ( int i = 0; i < streamLengthBytes; i++ ) {
            streamString += Convert.ToChar( streamReader.ReadByte() ).ToString();
          }
        }

        // The text is parsed with the current culture. Empty text throws a FormatException, and
        // text beyond the UInt32 range throws an OverflowException.
        ActualValue = Convert.ToUInt32( streamString );
      }

      return true;
    }

    public override bool OnGetValueToStream( BinaryWriter streamWriter ) {
      // Sent char by char with no length prefix, so 4000000000 goes out as ten digit characters.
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
          return string.Format( "0x{0:X8}", ActualValue );
        return Convert.ToString( ActualValue );
      }
    }
    #endregion

    #region Private data

    private readonly Uint32Object _UintObject;
    private uint _ActualValue;
    private uint _PendingValue;
    private Rules _Limits = new Rules(true);
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
    #endregion
  }
}
