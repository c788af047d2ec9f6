/*
 * Event arguments that carry one ROIElementEventType, fixed at construction and read back through
 * EventType.
 */
using System;

using BelveTor.Networking;
using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values {
  public class ROIElementEventArgs : EventArgs {
    #region Constructors
    public ROIElementEventArgs( ROIElementEventType eventType ) {
      _EventType = eventType;
      
    }
    #endregion

    #region ROIElementEventArgs
    public ROIElementEventType EventType { get { return _EventType; } }
    #endregion

    #region Private data

    /// <summary>
    /// The field is readonly, so every handler sees the type the event was raised with.
    /// </summary>
    private readonly ROIElementEventType _EventType;
    #endregion
  }
}
