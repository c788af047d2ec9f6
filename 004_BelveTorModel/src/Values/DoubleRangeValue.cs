/*
 * Holds a range setting as two DoubleRange values, an actual one and a pending one, which start at
 * the dictionary object's default and must stay inside its allowed range. Callers change
 * PendingValue, and the base class's sync hooks copy one value into the other through the
 * validating setters. Both stream hooks return false, so this value type reports no stream
 * support. It also holds an optional histogram overlay and disposes it along with itself.
 */
using System;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values {
  public class DoubleRangeValue : DataValue, IResultOverlay {
    #region Constructors
    public DoubleRangeValue( bool isLocked, DoubleRangeObject numberRangeObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings ) 
      : base( isLocked, numberRangeObject, instanceIndex, instanceLifeTimeID, transformSettings ) {
      if ( numberRangeObject == null ) {
        throw new ArgumentNullException( "numberObject" );
      }

      _DoubleRangeObject = numberRangeObject;
      // Defaults go straight into the fields, so construction makes no range check and raises no
      // change notification.
      _ActualValue = _DoubleRangeObject.DefaultValue;
      _PendingValue = _DoubleRangeObject.DefaultValue;
    }
    #endregion

    #region DoubleRangeValue
    public DoubleRange AllowedRange {
      get { return _DoubleRangeObject.AllowedRange; }
    }

    public DoubleRange DefaultValue {
      get { return _DoubleRangeObject.DefaultValue; }
    }

    public DoubleRange ActualValue {
      get { return _ActualValue; }
      private set {
        // Each endpoint is checked on its own. With an allowed range of 0 to 100, a new range of
        // 10 to 200 throws because 200 is outside, and nothing is stored.
        if ( AllowedRange.DoesContain( value.Lower ) == false || AllowedRange.DoesContain( value.Upper ) == false )
          throw new ArgumentOutOfRangeException( "new range outside allowed range" );
        if ( _ActualValue.Lower != value.Lower || _ActualValue.Upper != value.Upper ) { 
          _ActualValue = value;
          FirePropertyChanged( "ActualValue" );
        }
      }
    }

    public DoubleRange PendingValue {
      get { return _PendingValue; }
      set {
        bool locked = IsLocked;
        if ( AllowedRange.DoesContain( value.Lower ) == false || AllowedRange.DoesContain( value.Upper ) == false )
          throw new ArgumentOutOfRangeException( "new range outside allowed range" );

        // Comparing the endpoints rather than the objects means that assigning an equal range
        // raises no notification.
        if ( _PendingValue.Lower != value.Lower || _PendingValue.Upper != value.Upper ) {
          _PendingValue = value;
          FirePropertyChanged( "PendingValue" );
        }
      }
    }
    #endregion

    #region IResultOverlay
    public HistogramValue HistogramOverlayValue {
      get { return _HistogramOverlayValue; }
      set {
        if ( _HistogramOverlayValue != value ) {
          _HistogramOverlayValue = value;
          FirePropertyChanged( "HistogramOverlayValue" );
        }
      }
    }
    #endregion

    #region Not exposed

    /// <summary>
    /// Returning false from both stream hooks reports that this value cannot be read from or
    /// written to a message stream.
    /// </summary>
    protected override Boolean OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, Boolean isBinary ) { return false; }

    public override Boolean OnGetValueToStream( BinaryWriter streamWriter ) { return false; }

    protected override void OnSynchPendingToActual() { PendingValue = ActualValue; }

    protected override void OnSynchActualToPending() { ActualValue = PendingValue; }

    #endregion
    
    /// <summary>
    /// Cleans up owned references
    /// </summary>
    public override void Dispose() {
      // Dispose disposes whichever histogram is assigned at that moment, before the base class
      // releases its own state.
      if( _HistogramOverlayValue != null )
        _HistogramOverlayValue.Dispose();

      // must be called at end of function
      base.Dispose();
    }

    #region Private data

    private readonly DoubleRangeObject _DoubleRangeObject;
    private DoubleRange _ActualValue;
    private DoubleRange _PendingValue;
    private HistogramValue _HistogramOverlayValue;
    #endregion
  }
}
