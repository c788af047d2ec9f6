/*
 * Holds a histogram of byte-sized bins read from a binary stream, passing each bin to a
 * StatisticsEntry, and renders the bins one character each. Only binary input is read: ASCII input
 * throws, and writing always returns false.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values {
  public class Int32StatisticsValue : DataValue {

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly Int32StatisticsObject _Int32StatisticsObject;

    /// <summary>
    /// Rebuilt only when the bin count changes. Otherwise the existing entries are updated in
    /// place, so bindings to them remain valid.
    /// </summary>
    private readonly ObservableCollection<StatisticsEntry> _ActualValue = new ObservableCollection<StatisticsEntry>();

    public Int32StatisticsValue(bool isLocked, Int32StatisticsObject int32StatisticsObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
      : base(isLocked, int32StatisticsObject, instanceIndex, instanceLifeTimeID, transformSettings) {
      if (int32StatisticsObject == null) {
        throw new ArgumentNullException("int32StatisticsObject");
      }
      _Int32StatisticsObject = int32StatisticsObject;
    }

    public ObservableCollection<StatisticsEntry> ActualValue {
      get {
        return _ActualValue;
      }
    }

    public string Scale {
      get { return _Int32StatisticsObject.Scale; }
    }

    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary) {

      if (isBinary) {
        // The fixed header is 28 bytes: two UInt16, a UInt32, two UInt16, two UInt32 and two
        // floats, read in that order below.
        if (streamLengthBytes < ((sizeof(UInt16) * 2) + (sizeof(UInt32) * 3) + (sizeof(UInt16) * 2) + (sizeof(float) * 2))) {
          return false;
        }

        UInt16 rulesSize = streamReader.ReadUInt16();
        UInt16 rulesVersion = streamReader.ReadUInt16();
        UInt32 minPopulation = streamReader.ReadUInt32();
        UInt16 minPopulationPercentage = streamReader.ReadUInt16();
        UInt16 maxOverflowPercentage = streamReader.ReadUInt16();
        UInt32 reserved = streamReader.ReadUInt32();
        UInt32 size = streamReader.ReadUInt32();
        float lowerLimit = streamReader.ReadSingle();
        float upperLimit = streamReader.ReadSingle();

        // Each bin is one byte after the header, so 100 bins need 128 bytes. Because size is
        // unsigned, the sum is computed as a long and cannot wrap.
        if (streamLengthBytes < (sizeof(UInt16) * 2) + (sizeof(UInt32) * 3) + (sizeof(UInt16) * 2) + size + (sizeof(float) * 2)) {
          return false;
        }

        if (_ActualValue.Count != size) {
          _ActualValue.Clear();
          for (int i = 0; i < size; ++i) {
            _ActualValue.Add(new StatisticsEntry());
          }
        }

        for (int i = 0; i < size; ++i) {
          // Every bin byte, 0 to 255, is passed to Update as an int.
          _ActualValue[i].Update((int) streamReader.ReadByte());
        }

        FirePropertyChanged("ActualValue");
        return true;
      }

      throw new Exception("Unsupported ASCII channel get for Int32StatisticsValue");
    }

    public override bool OnGetValueToStream(BinaryWriter streamWriter) {
      return false;
    }

    protected override void OnSynchPendingToActual() {
    }

    protected override void OnSynchActualToPending() {
    }

    /// <summary>
    /// The first line gives the bin count. Below 512 bins, a second part shows one character per
    /// bin, checked in this order: &lt; for a history minimum, &gt; for a history maximum, # for
    /// active, _ otherwise. For example, four bins that are minimum, active, idle and maximum give
    /// &lt;#_&gt;.
    /// </summary>
    public override string ToString() {
      var sb = new StringBuilder();
      sb.Clear();
      sb.AppendLine(String.Format("Bins:{0}", ActualValue.Count));

      if (ActualValue.Count < 512) {
        foreach (var element in ActualValue) {
          if (element.IsHistoryMinimum)
            sb.Append("<");
          else if (element.IsHistoryMaximum)
            sb.Append(">");
          else if (element.IsActive)
            sb.Append("#");
          else
            sb.Append("_");
        }
      }
      return sb.ToString();

    }

    public override string FriendlyString {
      get {
        return ToString();
      }
    }
  }
}
