/*
 * A named, observable group of sensor descriptors. Renaming raises PropertyChanged, and the
 * Sensors collection reports its own additions and removals.
 */
#region [ using(s) ]

using System.Collections.ObjectModel;

using System.ComponentModel;

#endregion

namespace BelveTor.Model
{
    public class SensorFavoriteGroup : INotifyPropertyChanged
    {
        #region [ private variable(s) ]

        /// <summary>
        /// Exposed only through a getter, so callers can change its contents but never replace the
        /// instance.
        /// </summary>
        private ObservableCollection<SensorDescriptor> _Sensors = new ObservableCollection<SensorDescriptor>();
        private string _Name = string.Empty;

        #endregion

        #region [ constructor(s) ]

        public SensorFavoriteGroup(string name = null)
        {
            _Name = name ?? string.Empty;
        }

        #endregion

        #region [ property/properties: public ]

        public ObservableCollection<SensorDescriptor> Sensors
        {
            get { return _Sensors; }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                // Null is stored as empty, matching the constructor, so Name is never null. An
                // equal value returns without notifying.
                if (value == null) value = string.Empty;

                if (_Name == value)
                    return;

                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        #endregion

        #region [ other method(s): INotifyPropertyChanged interface ]
        // http://msdn.microsoft.com/en-us/library/ms743695.aspx
        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify that a property has changed
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
