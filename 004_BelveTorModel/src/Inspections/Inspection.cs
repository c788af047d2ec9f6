using System;
using System.Collections.ObjectModel;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// The sensor's current inspection: the tools it runs, in order. TempLock and RemoveTempLock
    /// are passed on to every tool; Dispose releases the tools and empties the list.
    /// </summary>
    public class Inspection : IDisposable
    {
        #region Private Member Variables
        private readonly ObservableCollection<Tool> _Tools = new ObservableCollection<Tool>();
        #endregion // Private Member Variables

        #region Construction
        /// <summary>
        /// The inspection starts with no tools; the emulator and input-lock flags the sensor passes
        /// are not kept.
        /// </summary>
        public Inspection(bool isEmulator, bool isLocked)
        {
        }
        #endregion // Construction

        #region Public Interface
        /// <summary>
        /// Return the tools of this inspection, in execution order
        /// </summary>
        public ObservableCollection<Tool> Tools { get { return (_Tools); } }

        /// <summary>
        /// Temporarily locks the inputs of every tool, e.g. while auto exposing
        /// </summary>
        public void TempLock()
        {
            foreach (Tool tool in _Tools)
                tool.TempLock();
        }

        /// <summary>
        /// Ends the temporary lock on every tool
        /// </summary>
        public void RemoveTempLock()
        {
            foreach (Tool tool in _Tools)
                tool.RemoveTempLock();
        }

        /// <summary>
        /// Disposes every tool (and with it its data values), then empties the tool list.
        /// </summary>
        public void Dispose()
        {
            foreach (Tool tool in _Tools)
                tool.Dispose();
            _Tools.Clear();
        }
        #endregion // Public Interface
    }
}
