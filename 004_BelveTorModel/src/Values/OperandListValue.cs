/*
 * Holds a list-valued operand selection as a data value. Each entry names a tool, an operand on
 * that tool, and optional index, range text and member fields. A binary read replaces the actual
 * list from fixed-size records and may then read a limits block. A write sends the pending list as
 * parenthesized text, and the synch overrides copy entries between the pending and actual lists.
 * Possible entries are injected from other data values, and entries compare by all five fields,
 * with a separate match that ignores the range text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;

namespace BelveTor.Model.Values
{
  [System.Diagnostics.DebuggerDisplay("tool:{ToolId} node:{OperandNumericId} idx:{OptionalIndex} mbr:{OptionalMember} {OptionalRegex}")]
  public class OperandListItem
  {
    public OperandListItem(int operandNumericId, int optionalIndex, string optionalRegex, int optionalMember, ushort toolId)
    {
      OperandNumericId = operandNumericId;
      OptionalIndex = optionalIndex;
      OptionalRegex = optionalRegex;
      OptionalMember = optionalMember;
      ToolId = toolId;
    }

    public int OperandNumericId { get; private set; }
    public int OptionalIndex { get; set; }
    public int OptionalMember { get; set; }
    public string OptionalRegex { get; private set; }
    public ushort ToolId { get; private set; }

    /// <summary>
    /// Equality covers all five fields, so two entries that differ only in range text are unequal;
    /// the list setters rely on this through SequenceEqual.
    /// </summary>
    public override bool Equals(object obj)
    {
      OperandListItem rhs = obj as OperandListItem;
      return rhs != null && OperandNumericId == rhs.OperandNumericId && OptionalIndex == rhs.OptionalIndex && OptionalRegex == rhs.OptionalRegex && OptionalMember == rhs.OptionalMember && ToolId == rhs.ToolId;
    }

    /// <summary>
    /// Combines the same five fields as Equals with the usual multiply-and-add scheme; a null range
    /// text is hashed as an empty string.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = 17;
      hash = hash * 23 + OperandNumericId.GetHashCode();
      hash = hash * 23 + OptionalIndex.GetHashCode();
      hash = hash * 23 + (OptionalRegex ?? string.Empty).GetHashCode();
      hash = hash * 23 + OptionalMember.GetHashCode();
      hash = hash * 23 + ToolId.GetHashCode();
      return hash;
    }

    //match ignoring regex expression
    public bool NodeMatch(OperandListItem other)
    {
      // Returns false for null; otherwise compares every field except OptionalRegex, so an entry
      // with range "1-3" matches one with no range text.
      return other != null &&
        other.OptionalIndex == this.OptionalIndex &&
        other.OperandNumericId == this.OperandNumericId &&
        other.OptionalMember == this.OptionalMember &&
        other.ToolId == this.ToolId;
    }


    public DataValue FindValue(Inspection inspection)
    {
      // An entry whose tool and operand ids are both zero resolves to no value, without any tool
      // lookup.
      if (ToolId == 0 && OperandNumericId == 0) return null;

      // The tool is found by its InstanceLifeTimeID, the same id that InjectPossibleEntries stores
      // in ToolId; a missing tool raises ArgumentException rather than returning null.
      Tool t = inspection.Tools.FirstOrDefault(tt => tt.InstanceLifeTimeID == this.ToolId);
      if (t == null)
      {
        throw new System.ArgumentException("can not find tool with id", "inspection");
      }
      return t.GetDataValue(OperandNumericId);
    }

    /// <summary>
    /// Parses OptionalRegex as comma-separated numbers and inclusive ranges, so "1,3-5" yields 1,
    /// 3, 4, 5. Parts that don't parse are skipped, and a reversed range like "5-3" yields nothing.
    /// In "2-4-9" only the first and last numbers count, giving 2 through 9.
    /// </summary>
    public IEnumerable<int> OptionalRegexIndexes
    {
      get
      {
        if (string.IsNullOrWhiteSpace(OptionalRegex))
        {
          yield break;
        }
        string[] splits = OptionalRegex.Split(new char[] { ',' });
        foreach (string s in splits)
        {
          var ss = s.Split(new char[] { '-' });
          if (ss.Length == 1)
          {
            int i;
            if (int.TryParse(s, out i))
            {
              yield return i;
            }
          }
          else
          {
            int a, b;
            if (int.TryParse(ss[0], out a) && int.TryParse(ss.Last(), out b))
            {
              for (int i = a; i <= b; i++)
              {
                yield return i;
              }
            }
          }
        }
      }
    }
  }
  
/*
 * For this data value, we use the LockableValue PendingValue and ActualValue for different things:
 * Assume a node is locked: IsLocked = false
 * and we drag a node from a previous frame onto the value.
 * 1. We clear the list PossibleValues
 * 2. We change PendingValue to be the copied value.
 *  The UI now grays out all the nodes that aren't a superset of PendingValue
 * 
 * at some point the user hits commit and the list is resent to Tornado. Things
 * are slow, so we'll leave the UI disabled. Later we update actual value with the return value of the send: IsLocked = true
 * we can see the return value is a superset of what we sent, so we unlock and synch the pending value to the actually value.
 * 3. PendingValue = ActualValue (fire the pendingvaluechanged event)
 * and clear the drag/dropped originalvalue.
 * If the UI was updated, the new greyscale may well clear out all the nodes USER nodes but artificial nodes will remain.
 * however if the result is not what we wanted, the user can drag new nodes onto the value and overwrite the pending with new values and go around again.
 * 
 * */

  public class OperandListValue : DataValue
  {
    private readonly OperandListObject _Object;
    private const int MAX_ENUM_RULES = 40;
    public OperandListValue(
        bool isLocked,
        OperandListObject operandListObject,
        uint instanceIndex,
        ushort instanceLifeTimeID,
        TransformSettings transformSettings)
        : base(isLocked, operandListObject, instanceIndex, instanceLifeTimeID, transformSettings)
    {
      if (operandListObject == null)
      {
        throw new ArgumentNullException("operandListObject");
      }
      _Object = operandListObject;
    }

    /// <summary>
    /// Builds each candidate from a data value's NumericID and InstanceLifeTimeID, with index and
    /// member zero and no range text. The new list is built before the old one is cleared, so an
    /// exception while enumerating the input leaves the old candidates in place.
    /// </summary>
    public void InjectPossibleEntries(IEnumerable<DataValue> possibleDataValues)
    {
      List<OperandListItem> dataValues = new List<OperandListItem>();
      foreach (DataValue d in possibleDataValues)
      {
        OperandListItem item = new OperandListItem(d.NumericID, 0, null, 0, d.InstanceLifeTimeID);
        dataValues.Add(item);
      }
      _PossibleEntries.Clear();
      _PossibleEntries.AddRange(dataValues);
      FirePropertyChanged("PossibleEntries");
    }

    readonly List<OperandListItem> _PossibleEntries = new List<OperandListItem>();
    /// <summary>
    /// Yields straight from the backing list rather than a copy, so changing that list during an
    /// enumeration makes the enumerator throw; the same holds for ActualValue and PendingValue.
    /// </summary>
    public IEnumerable<OperandListItem> PossibleEntries
    {
      get
      {
        foreach (OperandListItem d in _PossibleEntries)
        {
          yield return d;
        }
      }
    }

    readonly List<OperandListItem> _ActualValue = new List<OperandListItem>();
    public IEnumerable<OperandListItem> ActualValue
    {
      get
      {
        foreach (OperandListItem d in _ActualValue)
        {
          yield return d;
        }
      }
      // Replaces the list and raises ActualValue only when the new sequence differs by entry
      // Equals in order; the same entries in another order count as a change.
      private set
      {
        if (!value.SequenceEqual(_ActualValue))
        {
          _ActualValue.Clear();
          _ActualValue.AddRange(value);
          FirePropertyChanged("ActualValue");
        }
      }
    }

    readonly List<OperandListItem> _PendingValue = new List<OperandListItem>();
    public IEnumerable<OperandListItem> PendingValue
    {
      get
      {
        foreach (OperandListItem d in _PendingValue)
        {
          yield return d;
        }
      }
      // The incoming sequence is compared and then copied into this list, so assigning another
      // list's live enumeration, as the synch overrides do, leaves the two backing lists separate.
      set
      {
        if (!value.SequenceEqual(_PendingValue))
        {
          _PendingValue.Clear();
          _PendingValue.AddRange(value);
          FirePropertyChanged("PendingValue");
        }
      }
    }

    protected override void OnSynchPendingToActual()
    {
      PendingValue = ActualValue;
    }

    protected override void OnSynchActualToPending()
    {
      ActualValue = PendingValue; //for potentially server side rius
    }

    
    /// <summary>
    /// Starts from the default limits (size 12, version 1, no candidates) until a binary read
    /// supplies a limits block.
    /// </summary>
    Rules _Limits = new Rules(true);
    public Rules Limits
    {
      get
      {
        return _Limits;
      }
      // Copies fields into the existing struct rather than replacing it; the candidate list itself
      // is shared by reference with the value passed in.
      private set
      {
        _Limits.Size = value.Size;
        _Limits.Version = value.Version;
        _Limits.CandidateCount = value.CandidateCount;
        _Limits.Candidates = value.Candidates;
        FirePropertyChanged("Limits");
      }
    }

    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
    {
      if (isBinary)
      {
        // Each record is a fixed 36 bytes: four-byte tool id, numeric id and index, then a 20-byte
        // UTF-8 range field, then a four-byte member.
        int regexFieldBytes = 20;
        int recordCount = streamReader.ReadInt32();
        List<OperandListItem> newActual = new List<OperandListItem>();

        // The list is cleared before ActualValue is assigned, so the setter compares the new
        // entries against an empty list and fires for any non-empty result.
        bool hadActual = _ActualValue.Count > 0;
        _ActualValue.Clear();

        for (int i = 0; i < recordCount; i++)
        {
          OperandObject operandObject = new OperandObject();

          int toolId = streamReader.ReadInt32();
          int numericId = streamReader.ReadInt32();
          int optionalIndex = streamReader.ReadInt32();

          byte[] buf = streamReader.ReadBytes(regexFieldBytes);
          string optionalRegex = Encoding.UTF8.GetString(buf);
          // The range field is cut at its first NUL, so "1-3" followed by padding becomes "1-3".
          // An all-padding field becomes null, which matches entries built with null range text
          // under Equals.
          if (optionalRegex.IndexOf('\0') >= 0)
          {
            optionalRegex = optionalRegex.Substring(0, optionalRegex.IndexOf('\0'));
          }
          if (string.IsNullOrEmpty(optionalRegex))
          {
            optionalRegex = null;
          }

          int optionalMember = streamReader.ReadInt32();

          // Convert.ToUInt16 throws OverflowException for a tool id outside 0 to 65535.
          OperandListItem item = new OperandListItem(numericId, optionalIndex, optionalRegex, optionalMember, Convert.ToUInt16(toolId));
          newActual.Add(item);
        }

        ActualValue = newActual;
        // Going from some entries to none leaves the setter seeing no difference against the
        // already cleared list, so the event is raised here instead.
        if (hadActual && newActual.Count == 0)
        {
          FirePropertyChanged("ActualValue");
        }

        // The limits block follows the records: two-byte size and version, a four-byte candidate
        // count, four reserved bytes, then four bytes per candidate. With 3 candidates it takes 12
        // + 12 = 24 bytes.
        if (HasLimits)
        {
          Rules r = new Rules(true);
          r.Size = (ushort)streamReader.ReadInt16();
          r.Version = (ushort)streamReader.ReadInt16();
          r.CandidateCount = streamReader.ReadUInt32();
          streamReader.ReadInt32(); //reserved
          for (int i = 0; i < r.CandidateCount; i++)
          {
            ushort toolIndex = streamReader.ReadUInt16();
            ushort varId = streamReader.ReadUInt16();
            r.Candidates.Add(new OperandValue.Operand(toolIndex, varId));
          }
          Limits = r;
        }
      }
      else
      {
        string s = "No ASCII channel support for OperandListValue";
        Log.Error(s);
        throw new Exception(s);
      }
      return true;
    }

    public override bool OnGetValueToStream(BinaryWriter streamWriter)
    {

      // Writes the pending list, not the actual one, as text: a count, then one group per entry.
      // Two entries give "(2)(5:7:0::0)(5:8:1:1-3:0)", with null range text left empty. Each char
      // goes through BinaryWriter.Write(char), which encodes it with the writer's encoding.
      StringBuilder builder = new StringBuilder();
      builder.Append(string.Format("({0})", _PendingValue.Count));
      foreach (OperandListItem d in _PendingValue)
      {
        builder.Append(string.Format("({0}:{1}:{2}:{3}:{4})", d.ToolId, d.OperandNumericId, d.OptionalIndex, d.OptionalRegex, d.OptionalMember));
      }
      string s = builder.ToString();
      Log.DebugFormat("ValueToStream:{0}", s);
      foreach (char c in s)
      {
        streamWriter.Write(c);
      }
      return true;
    }

    public override string ToString()
    {
      // Lists at most eleven actual entries, indexes 0 through 10, then appends the remainder
      // count; with 15 entries the tail reads "... and 4 more entries". The member field is not
      // printed.
      StringBuilder builder = new StringBuilder();
      builder.AppendFormat("Operand Count: {0}\r\n", _ActualValue.Count);
      for (int i = 0; i < _ActualValue.Count; i++)
      {
        builder.AppendFormat("{0} {1}:{2}:{3}:{4}\r\n", i, _ActualValue[i].ToolId, _ActualValue[i].OperandNumericId, _ActualValue[i].OptionalIndex, _ActualValue[i].OptionalRegex);
        //return only top entries (Wall Sanity Check!!)
        if (i > 9)
        {
          builder.AppendFormat("... and {0} more entries", _ActualValue.Count - i - 1);
          break;
        }
      }
      return builder.ToString();
    }

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    public string FriendlyString()
    {
      return ToString();
    }
    public struct EnumerationRule
    {
      public EnumerationRule(ushort val, ushort mask)
      {
        enumValue = val;
        enumMask = mask;
      }
      public ushort enumValue;
      public ushort enumMask;
    }

    //we do not need to be able to specify the limits, we don't know them until we receive a return.
    public struct Rules
    {
      /// <summary>
      /// Defaults give size 12, version 1 and an empty candidate list. Without defaults every field
      /// is zero and Candidates is null, so adding to it would throw NullReferenceException.
      /// </summary>
      public Rules(bool useDefaults)
      {
        if (useDefaults)
        {
          this.Size = 12;
          this.Version = 1;
          this.CandidateCount = 0;
          this.Candidates = new List<OperandValue.Operand>();
        }
        else
        {
          this.Size = 0;
          this.Version = 0;
          this.CandidateCount = 0;
          this.Candidates = null;
        }
      }
      public Rules(UInt16 size, UInt16 version, uint candidateCount, List<OperandValue.Operand> candidates)
      {
        this.Size = size;
        this.Version = version;
        this.CandidateCount = candidateCount;
        this.Candidates = candidates;
      }
      /// <summary>
      /// The copy shares the Candidates list with its source, so a candidate added through one
      /// shows in the other.
      /// </summary>
      public Rules(Rules rules)
      {
        this.Size = rules.Size;
        this.Version = rules.Version;
        this.CandidateCount = rules.CandidateCount;
        this.Candidates = rules.Candidates;
      }
      public UInt16 Size;
      public UInt16 Version;
      public uint CandidateCount;
      public List<OperandValue.Operand> Candidates;
    }
  }
}
