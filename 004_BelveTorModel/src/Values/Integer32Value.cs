/*
 * Holds one Int32 setting as an actual value, filled from the stream, and a pending value, written
 * to it, with min and max limits carried in Rules. Binary input is an Int32; when the base class
 * reports limits, a variable-length rules block follows it and replaces Limits. Text input is
 * parsed as a decimal integer. PendingValue silently ignores values outside Limits, while
 * ActualValue takes whatever arrives.
 */
using System;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values {
  public class Integer32Value : DataValue {
    #region Types
    public struct Rules {
      public ushort Size;
      public ushort Version;
      public int MinValue;
      public int MaxValue;
      public int Step;
      public uint AttributeBits;
      
      /// <summary>
      /// Defaults describe the full 20-byte block: a 4-byte header, three Int32 fields and one
      /// UInt32, with limits spanning all of Int32. Without defaults the limits are zero, but Step
      /// keeps the default step.
      /// </summary>
      public Rules( bool useDefaults ) {
        if ( useDefaults == true ) {
          Size = 20;
          Version = 1;
          MinValue = Int32.MinValue;
          MaxValue = Int32.MaxValue;
          Step = DataValue.DEFAULT_STEP_INT;
          AttributeBits = DataValue.ATTRIBUTE_BIT_NONE;
        }
        else {
          Size = 0;
          Version = 0;
          MinValue = 0;
          MaxValue = 0;
          Step = DataValue.DEFAULT_STEP_INT;
          AttributeBits = DataValue.ATTRIBUTE_BIT_NONE;
        }
      }
      
      public Rules( ushort size, ushort version, int minValue, int maxValue ) {
        Size = size;
        Version = version;
        MinValue = minValue;
        MaxValue = maxValue;
        Step = DataValue.DEFAULT_STEP_INT;
        AttributeBits = DataValue.ATTRIBUTE_BIT_NONE;
      }
      
      public Rules( Rules rules ) {
        Size = rules.Size;
        Version = rules.Version;
        MinValue = rules.MinValue;
        MaxValue = rules.MaxValue;
        Step = rules.Step;
        AttributeBits = rules.AttributeBits;
      }
    };
    #endregion
        
    #region Constructors
    public Integer32Value( bool isLocked, Integer32Object integerObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings )
      : base( isLocked, integerObject, instanceIndex, instanceLifeTimeID, transformSettings ) {
      if ( integerObject == null )
        throw new ArgumentNullException( "integerObject" );

      _IntegerObject = integerObject;
      _ActualValue = _IntegerObject.DefaultValue;
      _PendingValue = _IntegerObject.DefaultValue;

      // Limits start from the object's allowed range, while the field initializer supplies Size,
      // Version, Step and AttributeBits.
      _Limits.MinValue = integerObject.AllowedRange.Lower;
      _Limits.MaxValue = integerObject.AllowedRange.Upper;
    }

    ~Integer32Value() {}

    public override void Dispose() {
      base.Dispose(); 
    }       
    #endregion

    #region DataValue
    public int ActualValue {
      get { return _ActualValue; }
      private set {
        if ( _ActualValue != value ) {
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
        // A zero is announced even when it is unchanged, unless the result is omitted. Moving from
        // 5 to 0 therefore raises ActualValue twice.
        if ( value == 0 && IsResultOmitted == false ) {
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
      }
    }

    public int PendingValue {
      get { return _PendingValue; }
      set {
        bool locked = IsLocked;

        // Out-of-limit values are dropped without an error, so a caller must read PendingValue
        // back to learn whether an assignment took effect.
        if ( _PendingValue != value && WithinLimits( value ) == true ) {
          _PendingValue = value;
          FirePropertyChanged( "PendingValue" );
        }
      }
    }

    /// <summary>
    /// Because the pending setter drops out-of-limit values, an actual value outside Limits leaves
    /// the pending value as it was.
    /// </summary>
    protected override void OnSynchPendingToActual() { PendingValue = ActualValue; }

    protected override void OnSynchActualToPending() { ActualValue = PendingValue; }

    /// <summary>
    /// Raises the ActualValue notification without touching the value.
    /// </summary>
    public override void ForceNotificationActualValue() { FirePropertyChanged( "ActualValue" ); }
    #endregion

    #region Integer32Value
    public Rules Limits {
      get { return _Limits; }      
      private set {
        _Limits.Size = value.Size;
        _Limits.Version = value.Version;
        _Limits.MinValue = value.MinValue;
        _Limits.MaxValue = value.MaxValue;
        _Limits.Step = value.Step;
        _Limits.AttributeBits = value.AttributeBits;
        FirePropertyChanged( "Limits" );
      }
    }

    /// <summary>
    /// Both ends are inclusive: with limits of 0 to 100, 0 and 100 pass and 101 fails.
    /// </summary>
    public bool WithinLimits( int candidate ) { return ( ( candidate <= _Limits.MaxValue ) && ( candidate >= _Limits.MinValue ) ); }
    #endregion

    #region Private - not exposed

    protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary ) {
      if ( isBinary == true ) {
        // At least four bytes are needed for the value; any rules block comes after it.
        if ( streamLengthBytes < 4 )
          throw new Exception( "Not enough streamLengthBytes for Int32" );
        ActualValue = streamReader.ReadInt32();
        Log.DebugFormat( "Binary Int32: {0}", ActualValue );
        // int32 has an optional rules structure at the end and that is what needs to be parsed here
        if ( HasLimits == true ) { // Fill in the limits
          Rules limits = new Rules( true );

          limits.Size = streamReader.ReadUInt16();
          limits.Version = streamReader.ReadUInt16();
          // calc how many bytes are actually left, lengths of ints and uints left in stream
          if ( limits.Size < 4 )
            throw new Exception( string.Format( "Rules size too small: {0}", limits.Size ) );
          // Fields are read while four bytes of the declared Size remain. A Size of 12 fills only
          // MinValue and MaxValue, 20 fills all four fields, and 24 leaves 4 bytes that are
          // skipped below.
          ushort bytesLeft = limits.Size;
          bytesLeft -= 4; // size, version
          ushort sizeofInt = 4;
          if ( bytesLeft >= sizeofInt ) {
            limits.MinValue = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          if ( bytesLeft >= sizeofInt ) {
            limits.MaxValue = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          if ( bytesLeft >= sizeofInt ) {
            limits.Step = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          ushort sizeofUint = 4;
          if ( bytesLeft >= sizeofUint ) {
            limits.AttributeBits = streamReader.ReadUInt32();
            bytesLeft -= sizeofUint;
          }
          if ( bytesLeft > 0 ) { // read the rest
            streamReader.ReadBytes( bytesLeft );
          }
          
          Limits = limits;
        }
      } else {
        string streamString = "";
        if ( streamLengthBytes > 0 ) {
          for ( int i = 0; i < streamLengthBytes; i++ ) {
            streamString += Convert.ToChar( streamReader.ReadByte() ).ToString();
          }
        }

        // The text is parsed with the current culture. An empty stream gives an empty string, and
        // Convert throws a FormatException.
        ActualValue = Convert.ToInt32( streamString );
      }

      return true;
    }

    public override bool OnGetValueToStream( BinaryWriter streamWriter ) {
      // Written char by char with no length prefix, so -42 is sent as the three characters -, 4
      // and 2.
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

    #endregion

    #region Member Variables

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

    private readonly Integer32Object _IntegerObject;
    private int _ActualValue;
    private int _PendingValue;
    private Rules _Limits = new Rules(true);
    #endregion
  }
}
