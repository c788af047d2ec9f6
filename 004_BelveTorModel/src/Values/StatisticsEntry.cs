using System.ComponentModel;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One bin of a statistics value. The sensor sends a byte of flags per bin: bit 0 the bin
    /// holds the current result, bit 1 the lowest result in the history, bit 2 the highest.
    /// </summary>
    public class StatisticsEntry : INotifyPropertyChanged
    {
        private const int FLAG_ACTIVE = 0x01;
        private const int FLAG_HISTORY_MINIMUM = 0x02;
        private const int FLAG_HISTORY_MAXIMUM = 0x04;

        private int _Flags;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsActive { get { return (_Flags & FLAG_ACTIVE) != 0; } }
        public bool IsHistoryMinimum { get { return (_Flags & FLAG_HISTORY_MINIMUM) != 0; } }
        public bool IsHistoryMaximum { get { return (_Flags & FLAG_HISTORY_MAXIMUM) != 0; } }

        /// <summary>
        /// Takes the bin's flags; changed flags are announced.
        /// </summary>
        public void Update(int flags)
        {
            int changed = _Flags ^ flags;
            _Flags = flags;
            if ((changed & FLAG_ACTIVE) != 0) FirePropertyChanged("IsActive");
            if ((changed & FLAG_HISTORY_MINIMUM) != 0) FirePropertyChanged("IsHistoryMinimum");
            if ((changed & FLAG_HISTORY_MAXIMUM) != 0) FirePropertyChanged("IsHistoryMaximum");
        }

        private void FirePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
