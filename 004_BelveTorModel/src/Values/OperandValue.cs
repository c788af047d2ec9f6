/*
 * Holds a single operand selection as a data value, chosen from injected possible entries. A
 * binary read looks up the incoming tool and operand ids among those entries, makes the matching
 * object the actual value, and may then read a limits block. A text read builds a new object from
 * two parsed fields. Writes send the pending value as "(tool:operand)" text, and the synch
 * overrides move objects between pending and actual. The Operand struct here also describes the
 * candidates in the list variant's limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Serializers;

namespace BelveTor.Model.Values
{
  /* For this data value, we use the LockableValue PendingValue and ActualValue for different things:
   * Assume a node is locked: IsLocked = false
   * and we drag a node from a previous frame onto the value.
   * 1. We change PendingValue to be the dragged value.
   * at some point the user hits commit and the node is resent to Tornado. Things
   * are slow, so we'll leave the UI disabled. Later we update actual value with the return value of the send: IsLocked = true
   * 2.PendingValue = ActualValue (fire the pendingvaluechanged event) */
  public class OperandValue : DataValue
  {
    /// <summary>
    /// A 16-bit tool index and operand id pair, read four bytes per candidate from limits blocks.
    /// </summary>
    public struct Operand
    {
      public Operand(ushort index, ushort operandId)
      {
        ToolIndex = index;
        OperandNumericId = operandId;
      }
      public ushort ToolIndex;
      public ushort OperandNumericId;
    }

    //we do not need to be able to specify the limits, we don't know them until we receive a return.
    public struct Rules
    {
      /// <summary>
      /// Defaults give size 16, version 1, a 255 regex character cap and an empty candidate list;
      /// without defaults all fields are zero and Candidates is null.
      /// </summary>
      public Rules(bool useDefaults)
      {
        if (useDefaults)
        {
          this.Size = 16;
          this.Version = 1;
          this.MaxRegexCharCount = 255;
          this.CandidateCount = 0;
          this.Candidates = new List<Operand>();
        }
        else
        {
          this.Size = 0;
          this.Version = 0;
          this.MaxRegexCharCount = 0;
          this.CandidateCount = 0;
          this.Candidates = null;
        }
      }
      public Rules(UInt16 size, UInt16 version, uint maxRegexCharCount, uint candidateCount, List<Operand> candidates)
      {
        this.Size = size;
        this.Version = version;
        this.MaxRegexCharCount = maxRegexCharCount;
        this.CandidateCount = candidateCount;
        this.Candidates = candidates;
      }
      /// <summary>
      /// Copies the fields but shares the Candidates list reference with the source.
      /// </summary>
      public Rules(Rules rules)
      {
        this.Size = rules.Size;
        this.Version = rules.Version;
        this.MaxRegexCharCount = rules.MaxRegexCharCount;
        this.CandidateCount = rules.CandidateCount;
        this.Candidates = rules.Candidates;
      }
      public UInt16 Size;
      public UInt16 Version;
      public UInt32 MaxRegexCharCount;
      public uint CandidateCount;
      public List<OperandValue.Operand> Candidates;
    }

    private readonly OperandObject _Object;
    public OperandValue(
        bool isLocked,
        OperandObject operandObject,
        uint instanceIndex, 
        ushort instanceLifeTimeID,
        TransformSettings transformSettings )
        : base(isLocked, operandObject, instanceIndex, instanceLifeTimeID, transformSettings)
    {
      if (operandObject == null)
      {
        throw new ArgumentNullException("operandObject");
      }
      _Object = operandObject;
    }
    
    IEnumerable<OperandObject> _PossibleEntries;
    /// <summary>
    /// Must be called before any binary read, since PossibleEntries throws while this is unset. The
    /// sequence is stored as given, so a lazy sequence is enumerated again on each lookup.
    /// </summary>
    public void InjectPossibleEntries(IEnumerable<OperandObject> possibleEntries)
    {
      this._PossibleEntries = possibleEntries;
    }
    public IEnumerable<OperandObject> PossibleEntries
    {
      get
      {
        if (_PossibleEntries == null)
        {
          throw new Exception("Possible entries list is null");
        }
        return _PossibleEntries;
      }
    }

    OperandObject _ActualValue = new OperandObject();
    public OperandObject ActualValue
    {
      get
      {
        return _ActualValue;
      }
      private set
      {
        // The event fires only when != reports a difference; the binary read assigns the very
        // object it found in PossibleEntries.
        if (_ActualValue != value)
        {
          _ActualValue = value;
          FirePropertyChanged("ActualValue");
        }
      }
    }

    OperandObject _PendingValue = new OperandObject();
    public OperandObject PendingValue
    {
      get
      {
        return _PendingValue;
      }
      set
      {
        if (_PendingValue != value)
        {
          _PendingValue = value;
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
    /// Holds default limits until a binary read with limits replaces them; the setter copies each
    /// field into the existing struct and shares the candidate list.
    /// </summary>
    Rules _Limits = new Rules(true);
    public Rules Limits
    {
      get
      {
        return _Limits;
      }
      private set
      {
        _Limits.Size = value.Size;
        _Limits.Version = value.Version;
        _Limits.MaxRegexCharCount = value.MaxRegexCharCount;
        _Limits.CandidateCount = value.CandidateCount;
        _Limits.Candidates = value.Candidates;
        FirePropertyChanged("Limits");
      }
    }
    
    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
    {
      bool ret = false;
      if (isBinary)
      {
        // Fewer than eight bytes can't hold the two four-byte ids, so the read is refused.
        if (streamLengthBytes < 8)
        {
          throw new Exception("Not enough streamLengthBytes for OperandObject type");
        }
        Int32 toolId = streamReader.ReadInt32();
        Int32 numericId = streamReader.ReadInt32();

        // Takes the first possible entry whose ToolIndex and OperandNumericId both match. With no
        // match the actual value stays as it was and the method returns false.
        foreach(OperandObject possible in PossibleEntries)
        {
          if (possible.ToolIndex == toolId && possible.OperandNumericId == numericId)
          {
            this.ActualValue = possible;
            Log.DebugFormat("OperandValue::OnSetValueFromStream: {0}", this.ActualValue);
            ret = true;
            break;
          }
        }
        if (!ret)
        {
          Log.DebugFormat("OperandValue::OnSetValueFromStream: not found:  {0}:{1}", toolId, numericId);
        }
        // you can also get the rule sizes...
        if (HasLimits)
        {
          // The limits block is read whether or not a match was found. It adds a four-byte regex
          // character cap after size and version, so its header is 16 bytes before the four-byte
          // candidates.
          Rules r = new Rules(true);
          r.Size = (ushort)streamReader.ReadInt16();
          r.Version = (ushort)streamReader.ReadInt16();
          r.MaxRegexCharCount = streamReader.ReadUInt32();
          r.CandidateCount = streamReader.ReadUInt32();
          streamReader.ReadInt32(); //reserved
          for (int i = 0; i < r.CandidateCount; i++)
          {
            ushort toolIndex = streamReader.ReadUInt16();
            ushort varId = streamReader.ReadUInt16();
            r.Candidates.Add(new Operand(toolIndex, varId));
          }
          Limits = r;
        }
        return ret;
      }
      else
      {
        // Each byte is turned into one char by its numeric value, building the text one byte per
        // character.
        string sVal = "";
        if (streamLengthBytes > 0)
        {
          for (int i = 0; i < streamLengthBytes; i++)
          {
            sVal += Convert.ToChar(streamReader.ReadByte()).ToString();
          }
        }
        string[] parameters = BaseSerializer.ParseSetNotationParameters(sVal);
        if (parameters.Length != 2)
        {
          string err = string.Format("Incorrect number of parameters for OperandObject: {0}", parameters.Length);
          Log.Error(err);
          throw new Exception(err);
        }

        // The text path builds a new actual object and raises the change event, and
        // Convert throws on non-numeric fields.
        OperandObject parsed = new OperandObject();
        parsed.ToolIndex = Convert.ToInt32(parameters[0]);
        parsed.OperandNumericId = Convert.ToInt32(parameters[1]);
        this.ActualValue = parsed;
        Log.DebugFormat("OnSetValueFromStream Stream: {0}", ActualValue);
        ret = true;
      }

      return ret;
    }
    
    public override bool OnGetValueToStream(BinaryWriter streamWriter)
    {
      // Sends the pending choice, not the actual one: tool index 3 and operand id 12 become
      // "(3:12)", each char encoded by the writer.
      string sValue = string.Format("({0}:{1})", _PendingValue.ToolIndex, _PendingValue.OperandNumericId);
      foreach (char c in sValue)
      {
        streamWriter.Write(c);
      }
      return true;
    }

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    public override string ToString()
    {
      return _ActualValue.ToString();
    }

    /// <summary>
    /// Returns the actual value's short text id rather than the full ToString form.
    /// </summary>
    public string FriendlyString()
    {
      return this._ActualValue.ShortTextID;
    }
  }
}
