/*
 * Holds an integer range setting in which the lower and upper bounds each have their own limits,
 * carried in the Rules struct. Binary input is two Int32 bounds. When the base class reports
 * limits, a variable-length rules block follows them and replaces Limits. Text input is a
 * two-element set notation. PendingValue accepts only ranges that pass WithinLimits, and outgoing
 * data is the pending range as text such as (3:7). The two bounds are also exposed as members 1
 * and 2 through ToString(index, member) and MemberMapFunction.
 */
using System;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using BelveTor.Model.Serializers;

namespace BelveTor.Model.Values {
  public class Integer32RangeValue : AggregateDataValue {
    #region Types
    /// <summary>
    /// Rules mirrors the binary limits block: a size and version header, then fields that are each
    /// optional and read in declaration order.
    /// </summary>
    public struct Rules {
      public ushort Size;
      public ushort Version;
      public int MinValueMin;
      public int MinValueMax;
      public int MaxValueMin;
      public int MaxValueMax;
      public int Step;
      public uint AttributeBits;
      
      /// <summary>
      /// With defaults, the limits span the whole Int32 range and Size is 28, which is the full
      /// block: a 4-byte header, five Int32 fields and one UInt32. Without defaults every limit is
      /// zero, yet Step still gets the default step.
      /// </summary>
      public Rules( bool useDefaults ) {
        if ( useDefaults ) {
          Size = 28;
          Version = 1;
          MinValueMin = Int32.MinValue;
          MinValueMax = Int32.MaxValue;
          MaxValueMin = Int32.MinValue;
          MaxValueMax = Int32.MaxValue;
          Step = DataValue.DEFAULT_STEP_INT;
          AttributeBits = DataValue.ATTRIBUTE_BIT_NONE;
        }
        else {
          Size = 0;
          Version = 0;
          MinValueMin = 0;
          MinValueMax = 0;
          MaxValueMin = 0;
          MaxValueMax = 0;
          Step = DataValue.DEFAULT_STEP_INT;
          AttributeBits = DataValue.ATTRIBUTE_BIT_NONE;
        }
      }

      public Rules( ushort size, ushort version, int minValueMin, int minValueMax, int maxValueMin, int maxValueMax ) {
        Size = size;
        Version = version;
        MinValueMin = minValueMin;
        MinValueMax = minValueMax;
        MaxValueMin = maxValueMin;
        MaxValueMax = maxValueMax;
        Step = DataValue.DEFAULT_STEP_INT;
        AttributeBits = DataValue.ATTRIBUTE_BIT_NONE;
      }
      
      public Rules( Rules rules ) {
        Size = rules.Size;
        Version = rules.Version;
        MinValueMin = rules.MinValueMin;
        MinValueMax = rules.MinValueMax;
        MaxValueMin = rules.MaxValueMin;
        MaxValueMax = rules.MaxValueMax;
        Step = rules.Step;
        AttributeBits = rules.AttributeBits;
      }
    };
    #endregion
        
    #region Constructors
    public Integer32RangeValue( bool isLocked, Integer32RangeObject intRangeObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings )
      : base( isLocked, intRangeObject, instanceIndex, instanceLifeTimeID, transformSettings ) {
      if ( intRangeObject == null )
        throw new ArgumentNullException( "intRangeObject" );

      // The _Limits field initializer has already set Size, Version, Step and AttributeBits to
      // their defaults. Here both bounds are limited to the object's allowed range, so with an
      // allowed range of 0 to 50 each bound may be anywhere from 0 to 50.
      _IntRangeObject = intRangeObject;

      _Limits.MinValueMin = intRangeObject.AllowedRange.Lower;
      _Limits.MinValueMax = intRangeObject.AllowedRange.Upper;
      _Limits.MaxValueMin = intRangeObject.AllowedRange.Lower;
      _Limits.MaxValueMax = intRangeObject.AllowedRange.Upper;
    }
    #endregion
    #region DataValue
    public Integer32Range ActualValue {
      get { return _ActualValue; }
      private set {
        // The actual range is not checked against Limits, so a range read from the stream is
        // stored as received.
        if ( _ActualValue.Lower != value.Lower || _ActualValue.Upper != value.Upper ) {
          _ActualValue.Lower = value.Lower;
          _ActualValue.Upper = value.Upper;
          FirePropertyChanged( "ActualValue" );
        }
      }
    }

    public Integer32Range PendingValue {
      get { return _PendingValue; }
      set {
        bool locked = IsLocked;

        if ( _PendingValue.Lower != value.Lower || _PendingValue.Upper != value.Upper ) {
          // if not valid, dont set value and throw an exception
          if ( WithinLimits( value.Lower, value.Upper ) == false ) {
            // The message records which setting and which value were rejected; the old pending
            // range is kept.
            Log.ErrorFormat( "Value out of limits for {0}, trying to set: {1}", TextID, value );
            throw new ArgumentOutOfRangeException( "PendingValue" );
          }
          _PendingValue.Lower = value.Lower;
          _PendingValue.Upper = value.Upper;
          FirePropertyChanged( "PendingValue" );
        }
      }
    }

    /// <summary>
    /// Copying actual into pending goes through the limit check, so an actual range outside Limits
    /// makes this throw.
    /// </summary>
    protected override void OnSynchPendingToActual() { PendingValue = ActualValue; }

    protected override void OnSynchActualToPending() { ActualValue = PendingValue; }
    #endregion
    #region Integer32RangeValue
    public Rules Limits {
      get { return _Limits; }      
      // Fields are copied one by one, and Limits is announced on every assignment, even when
      // nothing changed.
      private set {
        _Limits.Size = value.Size;
        _Limits.Version = value.Version;
        _Limits.MinValueMin = value.MinValueMin;
        _Limits.MinValueMax = value.MinValueMax;
        _Limits.MaxValueMin = value.MaxValueMin;
        _Limits.MaxValueMax = value.MaxValueMax;
        _Limits.Step = value.Step;
        _Limits.AttributeBits = value.AttributeBits;
        FirePropertyChanged( "Limits" );
      }
    }

    /// <summary>
    /// Checks both candidates against their limits and that min &lt;= max.
    /// </summary>
    public bool WithinLimits( int minCandidate, int maxCandidate ) {
      // With both bounds limited to 0 to 10, (3, 7) passes, while (7, 3) fails only on the final
      // test that max is at least min.
      return  ( ( minCandidate <= _Limits.MinValueMax ) &&
                ( minCandidate >= _Limits.MinValueMin ) &&
                ( maxCandidate <= _Limits.MaxValueMax ) &&
                ( maxCandidate >= _Limits.MaxValueMin ) &&
                ( maxCandidate >= minCandidate ) );
    }
    #endregion

    #region Private - not exposed

    protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary ) {
      if ( isBinary == true ) { // Derived class specific implementation
        // Eight bytes, lower then upper, are required. The length is only a minimum because a
        // rules block may follow.
        if ( streamLengthBytes < 8 )
          throw new Exception( "Not enough streamLengthBytes for Integer32Range" );
        Int32 lower = streamReader.ReadInt32();
        Int32 upper = streamReader.ReadInt32();
        ActualValue = new Integer32Range( lower, upper);
        OnUpdateUnitsTextKey();
        Log.DebugFormat( "Binary Integer32Range: {0} {1}", ActualValue.Lower, ActualValue.Upper );
        // HasLimits comes from the base class and decides whether a rules block follows the two
        // bounds.
        if ( HasLimits == true ) { // Fill in the limits  
          Rules limits = new Rules( true );
          limits.Size = streamReader.ReadUInt16();
          limits.Version = streamReader.ReadUInt16();
          // calc how many bytes are actually left, lengths of ints and uints left in stream
          if ( limits.Size < 4 )
            throw new Exception( string.Format( "Rules size too small: {0}", limits.Size ) );
          // bytesLeft counts the block's bytes after its 4-byte header, and each field is read
          // only while four bytes remain. A shorter block therefore leaves later fields at their
          // defaults; a Size of 12, for example, fills only MinValueMin and MinValueMax.
          UInt16 bytesLeft = limits.Size;
          bytesLeft -= 4; // size, version
          UInt16 sizeofInt = 4;
          if ( bytesLeft >= sizeofInt ) {
            limits.MinValueMin = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          if ( bytesLeft >= sizeofInt ) {
            limits.MinValueMax = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          if ( bytesLeft >= sizeofInt ) {
            limits.MaxValueMin = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          if ( bytesLeft >= sizeofInt ) {
            limits.MaxValueMax = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          if ( bytesLeft >= sizeofInt ) {
            limits.Step = streamReader.ReadInt32();
            bytesLeft -= sizeofInt;
          }
          UInt16 sizeofUint = 4;
          if ( bytesLeft >= sizeofUint ) {
            limits.AttributeBits = streamReader.ReadUInt32();
            bytesLeft -= sizeofUint;
          }
          // Bytes beyond the known fields are skipped, so the stream ends up after the whole
          // block. A Size of 32, for example, leaves 4 bytes to skip.
          if ( bytesLeft > 0 ) { // read the rest
            streamReader.ReadBytes( bytesLeft );
          }
          // The parsed block replaces Limits in one assignment, which raises a single Limits
          // notification.
          Limits = limits;
        }
      }
      else { // Probably never come from MCP
        string streamString = "";
        if ( streamLengthBytes > 0 ) {
          for ( int i = 0; i < streamLengthBytes; i++ ) {
            streamString += Convert.ToChar( streamReader.ReadByte() ).ToString();
          }
        }

        // The serializer's set-notation parser splits the text, and it must give exactly two
        // parameters. They are parsed as lower then upper, using the current culture.
        string[] parameters = BaseSerializer.ParseSetNotationParameters( streamString );
        if ( parameters.Length != 2 ) {
          string errMsg = string.Format( "Incorrect number of parameters for Integer32Range: {0}", parameters.Length );
          Log.Error( errMsg );
          throw new Exception( errMsg );
        }
        ActualValue = new Integer32Range( Convert.ToInt32( parameters[0] ), Convert.ToInt32( parameters[1] ) );
      }

      return true;
    }

    public override bool OnGetValueToStream( BinaryWriter streamWriter ) {
      // The char-array overload of BinaryWriter writes only the characters, with no length prefix.
      // A pending range of 3 to 7 is sent as (3:7).
      string messageValues = string.Format( "({0}:{1})", _PendingValue.Lower, _PendingValue.Upper );
      streamWriter.Write( messageValues.ToCharArray() );
      return true;
    }
    #endregion
    #region System.Object
    public override string ToString() {
      return string.Format( "Range: {0} to {1}", ActualValue.Lower, ActualValue.Upper );
    }

    public override string ToString( int index, int member ) {
      // Only index 0 with member 1 (lower) or member 2 (upper) gives text; any other combination
      // returns null.
      if ( index != 0 || member == 0 || member > 2 )
        return null;
      if ( member == 1 )
        return ActualValue.Lower.ToString();
      else if ( member == 2 )
        return ActualValue.Upper.ToString();
      else
        return null;
    }

    public override string FriendlyString { get { return ToString(); } }

    #endregion

    #region Private data

    private readonly Integer32RangeObject _IntRangeObject;
    private Integer32Range _ActualValue;
    private Integer32Range _PendingValue;
    private Rules _Limits = new Rules(true);
    #endregion

    #region Member Map

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

    protected override AggregateValue? MemberMapFunction( int memberId, int index ) {
      // The description is looked up for every memberId, including ids the switch then rejects.
      string memberDesc = DictionaryObject.TypeDefs.SecondaryKey( memberId );

      Integer32Range val;

      // Member ids match ToString(index, member): 1 is the lower bound and 2 is the upper, both
      // taken from the actual range. Other ids are logged and yield null.
      switch ( memberId ) {
        case 1:
          val = ActualValue;
          return AggregateValue.FromInteger( val.Lower, memberId, memberDesc );
        case 2:
          val = ActualValue;
          return AggregateValue.FromInteger( val.Upper, memberId, memberDesc );
        default:
          Log.ErrorFormat( "Unknown member type: {0}", memberId );
          return null;
      }
    }
    #endregion
  }
}
