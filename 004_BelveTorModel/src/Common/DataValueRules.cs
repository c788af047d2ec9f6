/*
 * Base class for three public rule fields, availability, meaning and transform type, with a change
 * event that subclasses raise through FirePropertyChanged.
 */
using System.ComponentModel;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Description:	Data Value Rules
    /// </summary>
    public class DataValueRules : INotifyPropertyChanged
    {
        #region Protected and Private Fields

        public ROIAvailabilityType Availability;
        /// <summary>
        /// Meaning defaults to SEARCH and TransrotType to TRANSLATE_AND_ROTATE, while Availability
        /// keeps its enum default. Assigning these public fields raises no event.
        /// </summary>
        public ROIMeaningType Meaning = ROIMeaningType.SEARCH;
        public ROITransrotType TransrotType = ROITransrotType.TRANSLATE_AND_ROTATE;

        #endregion Protected and Private Fields
        #region Protected Constructors

        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected DataValueRules()
        {
        }

        #endregion Protected Constructors
        #region PropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyID)
        {
            var handlers = PropertyChanged;
            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyID));
            }
        }

        #endregion PropertyChanged Event
    }
}
