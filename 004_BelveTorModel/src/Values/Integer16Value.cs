/*
 * Wraps one 16-bit signed value as two copies: an actual value read from the stream and a pending
 * value that callers edit and write back. Pending edits are checked against Limits. Limits start
 * from the object's allowed range and may be replaced by a rules block that follows the binary
 * value. The two synch methods copy one side to the other through the property setters, so change
 * events and the range check apply.
 */
using System;
using System.IO;
using System.Reflection;

using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values {
  public class Integer16Value : DataValue {
    
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly Integer16Object _Integer16Object;

    private Int16 _ActualValue;
    private Int16 _PendingValue;

    /// <summary>
    /// Range block as it appears in the binary stream. Size is the block length in bytes: 8, for
    /// four 16-bit fields.
    /// </summary>
    public struct Rules {
      public UInt16 Size;
      public UInt16 Version;

      public Int16 MinValue;
      public Int16 MaxValue;

      /// <summary>
      /// Passing true gives the 8-byte, version 1 block spanning the full Int16 range. Passing
      /// false gives all zeros.
      /// </summary>
      public Rules(bool useDefaults) {
        if (useDefaults) {
          this.Size = 8;
          this.Version = 1;
          this.MinValue = Int16.MinValue;
          this.MaxValue = Int16.MaxValue;
        } else {
          this.Size = 0;
          this.Version = 0;
          this.MinValue = 0;
          this.MaxValue = 0;
        }
      }

      public Rules(UInt16 size, UInt16 version, Int16 minValue, Int16 maxValue) {
        this.Size = size;
        this.Version = version;
        this.MinValue = minValue;
        this.MaxValue = maxValue;
      }

      public Rules(Rules rules) {
        Size = rules.Size;
        Version = rules.Version;
        MinValue = rules.MinValue;
        MaxValue = rules.MaxValue;
      }
    };

    /// <summary>
    /// Size and Version keep their defaults until a stream rules block replaces them. The
    /// constructor narrows the range to the object's allowed range.
    /// </summary>
    private Rules _Limits = new Rules(true);

    public Integer16Value(bool isLocked, Integer16Object integer16Object, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
      : base(isLocked, integer16Object, instanceIndex, instanceLifeTimeID, transformSettings) {
      if (integer16Object == null) {
        throw new ArgumentNullException("integer16Object");
      }

      _Integer16Object = integer16Object;
      _ActualValue = _Integer16Object.DefaultValue;
      _PendingValue = _Integer16Object.DefaultValue;
      _Limits.MinValue = integer16Object.AllowedRange.Lower;
      _Limits.MaxValue = integer16Object.AllowedRange.Upper;

    }

    public Int16 ActualValue {
      get { return _ActualValue; }
      private set {
        if (_ActualValue != value) {
          _ActualValue = value;
          FirePropertyChanged("ActualValue");
        }
      }
    }

    /// <summary>
    /// Setting the same value returns early without a range check. A new value outside Limits is
    /// logged and throws, and the pending value stays unchanged.
    /// </summary>
    public Int16 PendingValue {
      get { return _PendingValue; }
      set {
        if (_PendingValue != value) {
          if (WithinLimits(value) == false) {
            Log.ErrorFormat("Value out of range for {0}, trying to set: {1}", TextID, value);
            throw new ArgumentOutOfRangeException("PendingValue");
          }
          _PendingValue = value;
          FirePropertyChanged("PendingValue");
        }
      }
    }

    /// <summary>
    /// Copies the actual value into pending through its setter, so an actual value outside the
    /// current limits throws here.
    /// </summary>
    protected override void OnSynchPendingToActual() {
      PendingValue = ActualValue;
    }

    /// <summary>
    /// Copies the pending value into actual, and fires ActualValue only when the value differs.
    /// </summary>
    protected override void OnSynchActualToPending() {
      ActualValue = PendingValue;
    }

    public Rules Limits {
      get { return _Limits; }
      private set {
        _Limits.Size = value.Size; _Limits.Version = value.Version; _Limits.MinValue = value.MinValue; _Limits.MaxValue = value.MaxValue;
        FirePropertyChanged("Limits");
      }
    }

    /// <summary>
    /// Both ends are inclusive: with limits -10..10, both -10 and 10 pass.
    /// </summary>
    public bool WithinLimits(Int16 candidate) {
      return candidate <= _Limits.MaxValue && candidate >= _Limits.MinValue;

    }

    /// <summary>
    /// In binary form, the value comes first, then the rules block when HasLimits is true. In ASCII
    /// form, the whole payload is decimal text. The value read is not checked against Limits in
    /// either form.
    /// </summary>
    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary) {

      if (isBinary) {
        if (streamLengthBytes < 2) {
          throw new Exception("Not enough streamLengthBytes for Int16");
        }

        // read as binary
        ActualValue = streamReader.ReadInt16();
        Log.DebugFormat("Binary Int16: {0}", ActualValue);

        if (HasLimits) {
          Rules rules = new Rules(true);
          UInt16 myCurrentSize = rules.Size;

          // The block's first field must equal this side's 8-byte size. Otherwise the read stops
          // with an exception after ActualValue has already been set.
          rules.Size = (UInt16) streamReader.ReadInt16();
          if (myCurrentSize != rules.Size) {
            throw new Exception(string.Format("Rules size mismatch, mine:{0}, theirs:{1}", myCurrentSize, rules.Size));
          }
          rules.Version = (UInt16) streamReader.ReadInt16();
          rules.MinValue = streamReader.ReadInt16();
          rules.MaxValue = streamReader.ReadInt16();

          Limits = rules;
        }
        return true;
      }

      // read as ascii
      string data = "";

      // Bytes map to chars with the same code. Convert.ToInt16 then throws on empty or non-numeric
      // text and on numbers outside -32768..32767.
      if (streamLengthBytes > 0) {
        for (int i = 0; i < streamLengthBytes; i++) {
          Char c = System.Convert.ToChar(streamReader.ReadByte());
          data += c.ToString();
        }
      }

      // set the coerced value
      ActualValue = System.Convert.ToInt16(data);
      return true;
    }

    /// <summary>
    /// Writes the pending value as decimal text, one char at a time through the writer's encoding:
    /// -12 becomes the characters -, 1 and 2.
    /// </summary>
    public override bool OnGetValueToStream(BinaryWriter streamWriter) {
      string messageValue = _PendingValue.ToString();

      for (int i = 0; i < messageValue.Length; i++) {
        char c = messageValue[i];
        streamWriter.Write(c);
      }
      return true;
    }

    public override string ToString() {
      return ActualValue.ToString();
    }  
  
    public override string FriendlyString {
      get {
        return ActualValue.ToString();
      }
    }  
  }
}
