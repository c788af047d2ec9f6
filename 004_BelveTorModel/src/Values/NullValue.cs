using System;
using System.IO;
using System.Reflection;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
/// <summary>
/// Placeholder for an undefined dictionary entry. Stream reads and writes are refused and only the
/// integer state is kept.
/// </summary>
public class NullValue : DataValue
{
    #region Initialization

    public NullValue(bool isLocked,
              NullObject nullObject,
              uint instanceIndex,
              ushort instanceLifeTimeID,
              TransformSettings transformSettings)
        : base(isLocked, nullObject, instanceIndex, instanceLifeTimeID, transformSettings)
    {
        if (nullObject == null)
            throw new ArgumentNullException("nullObject");

        _NullObject = nullObject;
        Log.DebugFormat("Constructing NullValue for:[{0}, {1}]", nullObject.NumericID, nullObject.TextID);
    }

    public override void Dispose()
    {
        base.Dispose();
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Never read from the device. It changes only through synchronisation with the pending value.
    /// </summary>
    public int ActualValue
    {
        get { return _ActualValue; }

        private set
        {
            _ActualValue = value;
        }
    }

    public int PendingValue
    {
        get { return _PendingValue; }

        set
        {
            // does not make sense to support writing to a null data value, but
            //  we still want to keep internal pending in sync
            bool isLocked = IsLocked;  // prevent compiler warnings...

            _PendingValue = value;
        }
    }
    #endregion

    #region DataValue Overrides

    protected override bool OnSetValueFromStream(BinaryReader streamReader,
        int streamLengthBytes, bool isBinary)
    {
        // this kind of data seems to get sent to interface, and subsequent slot data arrival processing attempting
        // to set it, since it *is not* locked, should we make it read-only?
        Log.Debug("Attempt to OnSetValueFromStream on null value...");
        // Returns false instead of throwing, because slot data processing can still target this
        // value even though it carries no data.
        return false;
    }

    public override bool OnGetValueToStream(BinaryWriter streamWriter)
    {
        Log.Error("Attempt to OnGetValueToStream on null value...");
        // Logged as an error because nothing should ever ask a null value to be sent.
        return false;
    }

    // NOTE:  This does not set PendingValue = ActualValue.Clone()...
    protected override void OnSynchPendingToActual()
    {
        PendingValue = ActualValue;
    }

    // OnSlotDataArrival(...) call this function if slot data does not map to DataValue members...
    protected override void OnSynchActualToPending()
    {
        ActualValue = PendingValue;
    }
    #endregion

    #region string overrides

    public override string ToString()
    {
        // The numeric and text IDs identify which dictionary entry has no defined value.
        return (string.Format("Value not defined for:[{0}, {1}]", _NullObject.NumericID, _NullObject.TextID));
    }

    #endregion

    #region Private Fields

    private readonly NullObject _NullObject;
    private int _ActualValue;
    private int _PendingValue;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #endregion
}
}
