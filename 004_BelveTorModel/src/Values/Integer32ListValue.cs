/*
 * Holds a list of 32-bit signed integers as two lists: an actual list read from a binary stream
 * and a pending list that callers set and write back as text. Pending lists are checked against
 * Limits, both by entry value and by count. The value range in Limits starts from the object's
 * allowed range and may be replaced by a rules block after the binary list. Both lists are reused
 * in place, so references taken from the getters see later changes, and OnDataUnavailable empties
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values {
  public class Integer32ListValue : DataValue {

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly Integer32ListObject _IntegerListObject;

    private List<int> _ActualValue = new List<int>();
    private List<int> _PendingValue = new List<int>();

    /// <summary>
    /// Range block as read from the stream. Size is its length in bytes: 20, for two UInt16, two
    /// UInt32 and two Int32 fields.
    /// </summary>
    public struct Rules {
      public UInt16 Size;
      public UInt16 Version;

      public UInt32 MinListCount;
      public UInt32 MaxListCount;
      public Int32 MinValue;
      public Int32 MaxValue;

      public Rules(bool useDefaults) {
        if (useDefaults) {
          this.Size = 20;
          this.Version = 1;
          this.MinListCount = 0;
          this.MaxListCount = UInt32.MaxValue;
          this.MinValue = Int32.MinValue;
          this.MaxValue = Int32.MaxValue;
        } else {
          this.Size = 0;
          this.Version = 0;
          this.MinListCount = 0;
          this.MaxListCount = 0;
          this.MinValue = 0;
          this.MaxValue = 0;
        }
      }
      public Rules(UInt16 size, UInt16 version, UInt32 minListCount, UInt32 maxListCount, Int32 minValue, Int32 maxValue) {
        this.Size = size;
        this.Version = version;
        this.MinListCount = minListCount;
        this.MaxListCount = maxListCount;
        this.MinValue = minValue;
        this.MaxValue = maxValue;
      }

      public Rules(Rules rules) {
        Size = rules.Size;
        Version = rules.Version;
        MinListCount = rules.MinListCount;
        MaxListCount = rules.MaxListCount;
        MinValue = rules.MinValue;
        MaxValue = rules.MaxValue;
      }
    }

    /// <summary>
    /// The constructor then lowers MaxListCount to 1000 and takes the entry range from the object.
    /// </summary>
    private Rules _Limits = new Rules(true);

    public Integer32ListValue(bool isLocked, Integer32ListObject integer32ListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings) :
      base(isLocked, integer32ListObject, instanceIndex, instanceLifeTimeID, transformSettings) {
      IsList = true;
      if (integer32ListObject == null) {
        throw new ArgumentNullException("integer32ListObject");
      }

      _IntegerListObject = integer32ListObject;

      _Limits.MinListCount = 0;
      _Limits.MaxListCount = 1000;
      _Limits.MinValue = integer32ListObject.AllowedRange.Lower;
      _Limits.MaxValue = integer32ListObject.AllowedRange.Upper;
    }

    /// <summary>
    /// Clears the list before copying, so passing this same list as value would leave it empty. The
    /// synch methods pass the pending list, which is a separate object.
    /// </summary>
    public List<int> ActualValue {
      get { return _ActualValue; }
      private set {
        _ActualValue.Clear();

        foreach (int entry in value) {
          _ActualValue.Add(entry);
        }
        FirePropertyChanged("ActualValue");
      }
    }

    public List<int> PendingValue {
      get { return _PendingValue; }
      set {
        List<int> entries = new List<int>();


        foreach (int entry in value) {
          // The count is checked for each entry as it is added, so a list with more than
          // MaxListCount entries fails when the next entry arrives. The entries are gathered
          // apart first, so a rejected input leaves the pending list as it was.
          if (WithinLimits((UInt32) (entries.Count + 1)) == false 
            || WithinLimits(entry) == false) {
            Log.ErrorFormat("Value out of range for {0}, trying to set: {1}", TextID, value);
            throw new ArgumentOutOfRangeException("PendingValue");
          }
          entries.Add(entry);
        }
        // The entries go into the existing list, so references obtained from the getter see them.
        _PendingValue.Clear();
        _PendingValue.AddRange(entries);
        FirePropertyChanged("PendingValue");
      }
    }

    /// <summary>
    /// Copies the actual list into pending through the checked setter. Any actual entry or count
    /// outside Limits throws, and pending stays as it was.
    /// </summary>
    protected override void OnSynchPendingToActual() {
      PendingValue = ActualValue;
    }

    protected override void OnSynchActualToPending() {
      ActualValue = PendingValue;
    }

    /// <summary>
    /// Empties both lists in place and announces both, so bound views show no data.
    /// </summary>
    protected override void OnDataUnavailable() {
      _ActualValue.Clear();
      _PendingValue.Clear();
      FirePropertyChanged("ActualValue");
      FirePropertyChanged("PendingValue");
    }

    /// <summary>
    /// Only Size, Version and the entry range are copied; MinListCount and MaxListCount keep their
    /// earlier values.
    /// </summary>
    public Rules Limits {
      get { return _Limits; }
      private set {
        _Limits.Size = value.Size; _Limits.Version = value.Version;
        _Limits.MinValue = value.MinValue; _Limits.MaxValue = value.MaxValue;
        FirePropertyChanged("Limits");
      }
    }

    public bool WithinLimits(int candidateListEntry) {
      return candidateListEntry <= _Limits.MaxValue && candidateListEntry >= _Limits.MinValue;

    }

    /// <summary>
    /// Both count bounds are inclusive: with the constructor's 0..1000, a 1000-entry list passes
    /// and the 1001st entry fails.
    /// </summary>
    public bool WithinLimits(UInt32 candidateListCount) {
      return candidateListCount <= _Limits.MaxListCount && candidateListCount >= _Limits.MinListCount;

    }

    /// <summary>
    /// Binary only: an Int32 count, then that many Int32 entries, then the 20-byte rules block when
    /// HasLimits is true. Entries are stored without a range check.
    /// </summary>
    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary) {
      if (isBinary) {

        if (streamLengthBytes < sizeof(Int32)) {
          return false;
        }

        int listCount = streamReader.ReadInt32();

        // The count must fit in the bytes that follow it: a 44-byte stream allows at most 10
        // entries. A negative count is also refused.
        if (listCount < 0 || listCount > (streamLengthBytes - sizeof(Int32)) / sizeof(Int32)) {
          Log.ErrorFormat("List count {0} does not fit stream length {1} for {2}", listCount, streamLengthBytes, TextID);
          return false;
        }

        // The list is cleared only after the count is accepted, so a refused stream keeps the
        // previous list.
        _ActualValue.Clear();
        int current;
        for (int i = 0; i < listCount; i++) {
          current = streamReader.ReadInt32();

          _ActualValue.Add(current);
        }
        FirePropertyChanged("ActualValue");

        if (HasLimits) {
          Rules rules = new Rules(true);
          UInt16 myCurrentSize = rules.Size;

          // The block size must be 20. A mismatch throws after the new list has already been
          // stored and announced.
          rules.Size = (UInt16) streamReader.ReadInt16();
          if (myCurrentSize != rules.Size) {
            throw new Exception(string.Format("Rules size mismatch, mine:{0}, theirs:{1}", myCurrentSize, rules.Size));
          }
          rules.Version = (UInt16) streamReader.ReadInt16();
          rules.MinListCount = streamReader.ReadUInt32();
          rules.MaxListCount = streamReader.ReadUInt32();
          rules.MinValue = streamReader.ReadInt32();
          rules.MaxValue = streamReader.ReadInt32();

          Limits = rules;
        }
        return true;
      }

      throw new Exception("Unsupported ASCII channel get for Integer32List");
    }
    /// <summary>
    /// Writes the pending list as text: an opening parenthesis, the count, each entry after a
    /// colon, then a closing parenthesis. For example, [5, -2] becomes (2:5:-2). The chars are
    /// written with no length prefix.
    /// </summary>
    public override bool OnGetValueToStream(BinaryWriter streamWriter) {
      StringBuilder sb = new StringBuilder();

      sb.AppendFormat("({0}", _PendingValue.Count);
      foreach (int i in _PendingValue) {
        sb.AppendFormat(":{0}", i);
      }
      sb.Append(")");

      streamWriter.Write(sb.ToString().ToArray());
      return true;
    }

    /// <summary>
    /// Lists at most ten values, one per line. With 12 values it prints 10 lines and then "... 2
    /// more values...".
    /// </summary>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0} Values\r\n", this.ActualValue.Count);
      uint printedCount = 0;
      foreach (int i in this.ActualValue) {
        sb.AppendFormat("{0}\r\n", i);
        if (++printedCount >= 10 && this.ActualValue.Count > 10) {
          sb.AppendFormat("... {0} more values...", this.ActualValue.Count - 10);
          break;
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// index is 1-based and member must be 0. Index 0, or any index past the count, returns null,
    /// so for three values only indexes 1 to 3 are valid.
    /// </summary>
    public override string ToString(int index, int member) {
      if (member != 0) {
        // only one member for now.
        return null;
      }

      if (index == 0 || ActualValue.Count < index) {
        return null;
      }

      return ActualValue[index - 1 /* 1 based index*/].ToString();
    }

    public override string FriendlyString {
      get {
        return ToString();
      }
    }
  }
}
