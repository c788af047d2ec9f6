/*
 * Keeps an observable list of inspection records, one per slot, guarded by a lock and refreshed
 * from an ASCII stream. OnSetValueFromStream reads a leading TRUE/FALSE slots flag. ReadEntries
 * then pulls out each <...> group, and VCITypeInspectionInfo.FromString splits each group into 14
 * comma-separated fields. The parsed records are merged into _ActualValue by slot number, and
 * matching records are updated in place, so observers see property changes rather than a rebuilt
 * list. All access to _ActualValue holds _ActualValueLock, and the two copy methods give callers
 * snapshots rather than the live collection. Writing the value back to a stream is refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using BelveTor.Common;
using BelveTor.Common.Collections;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values {
  public class InspectionInfoListValue : DataValue {

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Backing field for SlotsAvailable, set only from the flag that leads each stream.
    /// </summary>
    private bool _SlotsAvailable;
    /// <summary>
    /// Guards _ActualValue. The same object is also handed to CreateDispatchedCopy.
    /// </summary>
    private readonly object _ActualValueLock = new object();
    /// <summary>
    /// Its order follows the merge in OnSetValueFromStream, which matches the incoming slot order
    /// when the stream lists slots in ascending order. Items are reused across updates, so held
    /// references see later changes.
    /// </summary>
    private readonly BulkObservableCollection<VCITypeInspectionInfo> _ActualValue = new BulkObservableCollection<VCITypeInspectionInfo>();

    /// <summary>
    /// Holds one slot's record. Each setter acts only when the value differs, and then raises its
    /// own name and Summary. CRC also raises FormattedCRCValue, and CachePriority also raises
    /// IsActive.
    /// </summary>
    public class VCITypeInspectionInfo : INotifyPropertyChanged {
      private int _SlotNumber;
      private string _Name = "";
      private int _SizeBytes;
      private int _CRC;
      private int _LifeTimeEditCount;
      private int _LifeTimeSaveCount;
      private string _LastChangeSourceID = "";
      private string _LastChangeTimeStamp = "";
      private bool _InCache;
      private int _CachePriority;
      private int _TotalActivations;
      private int _PendingChanges;
      private TransformModeType _TransformMode;
      private UnitsType _UnitsSpatial;

      public VCITypeInspectionInfo() {}

      /// <summary>
      /// Copies through CopyFrom. A new instance has no subscribers yet, so the setters'
      /// notifications reach no one.
      /// </summary>
      public VCITypeInspectionInfo (VCITypeInspectionInfo other) {
        CopyFrom(other);
      }

      /// <summary>
      /// Assigns through the public setters, so on an existing record only the fields that really
      /// differ raise PropertyChanged. This is what lets the merge refresh a shown record without
      /// replacing it.
      /// </summary>
      public void CopyFrom(VCITypeInspectionInfo other) {
        SlotNumber = other._SlotNumber;
        Name = other._Name;
        SizeBytes = other._SizeBytes;
        CRC = other._CRC;
        LifeTimeEditCount = other._LifeTimeEditCount;
        LifeTimeSaveCount = other._LifeTimeSaveCount;
        LastChangeSourceID = other._LastChangeSourceID;
        LastChangeTimeStamp = other._LastChangeTimeStamp;
        InCache = other._InCache;
        CachePriority = other._CachePriority;
        TotalActivations = other._TotalActivations;
        PendingChanges = other._PendingChanges;
        TransformMode = other._TransformMode;
        UnitsSpatial = other._UnitsSpatial;
      }

      /// <summary>
      /// Writes the fields directly, so parsing raises no change events. Returns false and leaves
      /// the record untouched for null input or any field count other than 14. A non-numeric value
      /// in a numeric field makes Convert throw, with the fields before it already overwritten.
      /// </summary>
      public bool FromString(string data) {
        char[] delim1 = new char[] { ',' };
        char[] delim2 = new char[] { '"' };

        if (data == null)
          return false;
        // The split happens at every comma, including commas inside quotes, so text holding a
        // comma gives more than 14 fields and the record is rejected.
        var fields = data.Split(delim1);
        if (fields.Length != 14)
          return false;

        _SlotNumber = Convert.ToInt32(fields[0]);
        // Text fields only lose their surrounding double quotes: a field written as "abc" becomes
        // abc.
        _Name = fields[1].Trim(delim2);
        _SizeBytes = Convert.ToInt32(fields[2]);
        _CRC = Convert.ToInt32( fields[3]);
        _LifeTimeEditCount = Convert.ToInt32(fields[4]);
        _LifeTimeSaveCount = Convert.ToInt32(fields[5]);
        _LastChangeSourceID = fields[6].Trim(delim2);
        _LastChangeTimeStamp = fields[7].Trim(delim2);
        // The check ignores case after the quotes are trimmed: TRUE, true or "True" give true, and
        // any other text gives false.
        _InCache = (fields[8].Trim(delim2).ToUpper() == "TRUE") ? true : false;
        _CachePriority = Convert.ToInt32(fields[9]);
        _TotalActivations = Convert.ToInt32(fields[10]);
        _PendingChanges = Convert.ToInt32(fields[11]);
        // Enum fields arrive as unsigned numbers and are cast without checking that the number
        // names a defined member.
        _TransformMode = (TransformModeType) Convert.ToUInt32(fields[12]);
        _UnitsSpatial = (UnitsType) Convert.ToUInt32(fields[13]);
        return true;
      }

      public int SlotNumber {
        get { return _SlotNumber; }
        set {
          if (_SlotNumber != value) {
            _SlotNumber = value;
            NotifyPropertyChanged("SlotNumber");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public string Name {
        get { return _Name; }
        set {
          if (_Name != value) {
            _Name = value;
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public int SizeBytes {
        get { return _SizeBytes; }
        set {
          if (_SizeBytes != value) {
            _SizeBytes = value;
            NotifyPropertyChanged("SizeBytes");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public int CRC {
        get { return _CRC; }
        set {
          if (_CRC != value) {
            _CRC = value;
            NotifyPropertyChanged("CRC");
            NotifyPropertyChanged("FormattedCRCValue");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      /// <summary>
      /// Formats the CRC in upper-case hexadecimal with at least four digits: CRC 255 gives 0x00FF.
      /// A negative CRC prints all eight digits of its two's-complement form.
      /// </summary>
      public string FormattedCRCValue {
        get { return string.Format("0x{0:X4}",_CRC); }
      }

      public int LifeTimeEditCount {
        get { return _LifeTimeEditCount; }
        set {
          if (_LifeTimeEditCount != value) {
            _LifeTimeEditCount = value;
            NotifyPropertyChanged("LifeTimeEditCount");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public int LifeTimeSaveCount {
        get { return _LifeTimeSaveCount; }
        set {
          if (_LifeTimeSaveCount != value) {
            _LifeTimeSaveCount = value;
            NotifyPropertyChanged("LifeTimeSaveCount");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public string LastChangeSourceID {
        get { return _LastChangeSourceID; }
        set {
          if (_LastChangeSourceID != value) {
            _LastChangeSourceID = value;
            NotifyPropertyChanged("LastChangeSourceID");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public string LastChangeTimeStamp {
        get { return _LastChangeTimeStamp; }
        set {
          if (_LastChangeTimeStamp != value) {
            _LastChangeTimeStamp = value;
            NotifyPropertyChanged("LastChangeTimeStamp");
            NotifyPropertyChanged("Summary");
          }
        }
      }
      public bool InCache {
        get { return _InCache; }
        set {
          if (_InCache != value) {
            _InCache = value;
            NotifyPropertyChanged("InCache");
            NotifyPropertyChanged("IsActive");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public int CachePriority {
        get { return _CachePriority; }
        set {
          if (_CachePriority != value) {
            _CachePriority = value;
            NotifyPropertyChanged("CachePriority");
            NotifyPropertyChanged("IsActive");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public int TotalActivations {
        get { return _TotalActivations; }
        set {
          if (_TotalActivations != value) {
            _TotalActivations = value;
            NotifyPropertyChanged("TotalActivations");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public int PendingChanges {
        get { return _PendingChanges; }
        set {
          if (_PendingChanges != value) {
            _PendingChanges = value;
            NotifyPropertyChanged("PendingChanges");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public TransformModeType TransformMode {
        get { return _TransformMode; }
        set {
          if (_TransformMode != value) {
            _TransformMode = value;
            NotifyPropertyChanged("TransformMode");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      public UnitsType UnitsSpatial {
        get { return _UnitsSpatial; }
        set {
          if (_UnitsSpatial != value) {
            _UnitsSpatial = value;
            NotifyPropertyChanged("UnitsSpatial");
            NotifyPropertyChanged("Summary");
          }
        }
      }

      /// <summary>
      /// True only when CachePriority is exactly 1.
      /// </summary>
      public bool IsActive {
        get { return _CachePriority == 1; }
      }

      /// <summary>
      /// Builds one line of the record's counters, cache state, change source and modes, each
      /// written as Name=value and joined by commas.
      /// </summary>
      public string Summary
      {
        get { return "CRC=" + _CRC.ToString() 
          + ", Size=" + _SizeBytes 
          + ", InCache=" + (_InCache ? "True" : "False")
          + ", CachePriority=" + _CachePriority.ToString()
          + ", TotalActivations=" + _TotalActivations.ToString()
          + ", LifeTimeEditCount=" + _LifeTimeEditCount.ToString()
          + ", LifeTimeSaveCount=" + _LifeTimeSaveCount.ToString()
          + ", LastChangeSource=" + _LastChangeSourceID
          + ", LastChangeTimeStamp=" + _LastChangeTimeStamp
          + ", TransformMode=" + _TransformMode.ToString()
          + ", UnitsSpatial=" + _UnitsSpatial.ToString();
        }
      }

      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raises PropertyChanged with the given name when at least one handler is attached.
      /// </summary>
      protected virtual void NotifyPropertyChanged(string property) {
        if (PropertyChanged != null) {
          PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
      }
      /// <summary>
      /// Drops every subscriber, so later property changes notify no one. The record itself stays
      /// usable.
      /// </summary>
      public void Dispose() {
        PropertyChanged = null;
      }
    }

    /// <summary>
    /// Passes everything to DataValue. The list starts empty and SlotsAvailable starts false until
    /// the first stream is read.
    /// </summary>
    public InspectionInfoListValue(bool isLocked, InspectionInfoListObject listObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
      : base(isLocked, listObject, instanceIndex, instanceLifeTimeID, transformSettings) {
    }

    /// <summary>
    /// Builds the copy while holding the lock and passes that same lock to CreateDispatchedCopy.
    /// </summary>
    public DispatchedBulkObservableCollection<VCITypeInspectionInfo> GetActualValueDispatchedCopy() {
      lock (_ActualValueLock)
        return _ActualValue.CreateDispatchedCopy(_ActualValueLock);
    }

    /// <summary>
    /// Returns the current items as an array. The array does not change with later merges, but its
    /// elements are the same record objects, which CopyFrom keeps updating.
    /// </summary>
    public VCITypeInspectionInfo[] GetActualValueStaticCopy() {
      lock (_ActualValueLock)
        return _ActualValue.ToArray();
    }

    /// <summary>
    /// Set only inside OnSetValueFromStream, while the list lock is held.
    /// </summary>
    public bool SlotsAvailable { 
      get { return _SlotsAvailable; }
      private set { 
        if (_SlotsAvailable != value) {
          _SlotsAvailable = value;
          FirePropertyChanged("SlotsAvailable");
        }
      }
    }

    /// <summary>
    /// Scans the list linearly under the lock. The 16-bit argument is widened to compare against
    /// the int slot numbers.
    /// </summary>
    public bool HasSlotNumber(UInt16 slotNumber) {
      lock (_ActualValueLock)
        foreach (var entry in _ActualValue)
          if (entry.SlotNumber == slotNumber)
            return true;

      return false;
    }

    /// <summary>
    /// Walks exactly streamLengthBytes bytes and yields a record for each &lt;...&gt; group that
    /// FromString accepts. Bytes outside the brackets are dropped, and a '&lt;' restarts the text
    /// even in the middle of a group. The same workingEntry instance is yielded every time and
    /// overwritten by the next group, so callers must copy it before advancing, as the merge does.
    /// </summary>
    static IEnumerable<VCITypeInspectionInfo> ReadEntries(BinaryReader streamReader, int streamLengthBytes) {
      var workingEntry = new VCITypeInspectionInfo();
      string workingString = "";
      bool extracting = false;

      for (int i = 0; i < streamLengthBytes; i++) {
        // Each byte becomes the char with the same code, and no text encoding is applied.
        var c = streamReader.ReadByte();
        if (c == '<') {
          extracting = true;
          workingString = "";
          continue;
        }
        if (c == '>') {
          extracting = false;
          if (workingEntry.FromString(workingString))
            yield return workingEntry;
          continue;
        }
        if (extracting)
          workingString += System.Convert.ToChar(c).ToString();
      }

      yield break;
    }

    /// <summary>
    /// Accepts only the ASCII form: a TRUE/FALSE flag, a comma, then the records. The whole update
    /// runs under the list lock, and the exit debug message is logged on every path, including a
    /// throw.
    /// </summary>
    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary) {
      
      Log.Debug("OnSetValueFromStream.Enter");

      try {
      
        if (isBinary) {
          Log.Error("No Binary channel support for InspectionEventListValue");
          return false;
        }

        lock (_ActualValueLock) {

          VCITypeInspectionInfo workingInfo = new VCITypeInspectionInfo();

          string workingString = "";
          byte workingByte;

          // First entry (SlotsAvailable) is not part of the list.
          workingString = "";
          // i counts the bytes consumed including the comma, so for TRUE,<...> it is 5 after the
          // loop and ReadEntries gets the remaining length. Without a comma, the whole stream is
          // taken as the flag.
          int i = 0;
          while (i < streamLengthBytes) {
            workingByte = streamReader.ReadByte();
            ++i;
            if (workingByte == ',')
              break;
            workingString += System.Convert.ToChar(workingByte).ToString();
          }
          // The comparison ignores case but trims nothing, so a space next to the flag makes the
          // flag invalid.
          if (workingString.ToUpper() == "TRUE")
            SlotsAvailable = true;
          else if (workingString.ToUpper() == "FALSE")
            SlotsAvailable = false;
          else {
            // An invalid flag empties the list and clears SlotsAvailable before throwing, so
            // observers do not keep stale slots.
            _ActualValue.Clear();
            SlotsAvailable = false;
            throw new Exception("Inspection Directory Missing the Slots Available flag");
          }

          // Merges by slot order, with count indexing both the incoming record and the list
          // position it should occupy. Example: list slots 1,3,5 and incoming slots 1,2,5. Slot 1
          // is updated in place. 2 is less than 3, so it is inserted, giving 1,2,3,5. 5 is greater
          // than 3, so 3 is removed and 5 is updated in place. The list ends as 1,2,5.
          int count = 0;
          foreach (var value in ReadEntries(streamReader, streamLengthBytes - i)) {

            // Past the end of the list, the incoming record is appended. The comparison below then
            // finds equal slots, and CopyFrom changes nothing.
            if (count >= _ActualValue.Count)
              _ActualValue.Add(new VCITypeInspectionInfo(value));

            VCITypeInspectionInfo currentValue = _ActualValue[count];

            // Existing slots smaller than the incoming slot were not in the stream, so they are
            // removed until a slot that is not smaller appears. If the list runs out first, the
            // record is appended.
            while (value.SlotNumber > currentValue.SlotNumber) {
              _ActualValue.RemoveAt(count);
              if (count >= _ActualValue.Count)
                _ActualValue.Add(new VCITypeInspectionInfo(value));
              currentValue = _ActualValue[count];
            }

            // A smaller incoming slot is new and is inserted before the current one. Equal slots
            // are refreshed in place.
            if (value.SlotNumber < currentValue.SlotNumber) {
              currentValue = new VCITypeInspectionInfo(value);
              _ActualValue.Insert(count, currentValue);

            } else
              currentValue.CopyFrom(value);

            ++count;
          }

          // Entries beyond the last incoming record belong to slots that are no longer reported.
          if (count < _ActualValue.Count)
            _ActualValue.RemoveRange(count, _ActualValue.Count - count);

          FirePropertyChanged("ActualValue");

          return true;
        }
      } finally {
        Log.Debug("OnSetValueFromStream.Exit");
      }
    }

    [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable")]
    public override bool OnGetValueToStream(BinaryWriter streamWriter) {
      // Always logs and returns false, so this value is never written to a stream.
      Log.Error("No ASCII channel support for InspectionEventListValue");
      return false;
    }

    protected override void OnSynchPendingToActual() {
      // not used.
    }

    protected override void OnSynchActualToPending() {
      // not used.
    }

    /// <summary>
    /// Returns fixed text; the list has no string form here.
    /// </summary>
    public override string ToString() {
      return "Not Supported Yet";
    }
  }
}
