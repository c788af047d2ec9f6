/*
 * Holds one row of the user profile table: a function inside a group, each with a numeric ID, plus
 * a USER_CLASS_STATE for each of the five access levels (Full, High, Medium, Low, Monitor). Only
 * the five state setters raise PropertyChanged, and only when the value actually changes; Group
 * and Function can be replaced silently, and the two IDs are fixed at construction. IsChecked
 * reduces any state to a checked flag.
 */
using System.ComponentModel;
using BelveTor.Model.Dictionary;

/*
Object implementation specific to user profiles: Function, state
 */

namespace BelveTor.Model.UserProfiles
{
    /// <summary>
    /// Represents a Features or Function within the User Profile display
    /// </summary>
    public class Profile : INotifyPropertyChanged
    {
        private EnumerationEntry _group;
        private int _groupid;
        private EnumerationEntry _function;
        private int _functionid;
        /// <summary>
        /// One state per access level, matching the level names AccessType2 knows.
        /// </summary>
        private USER_CLASS_STATE _fullstate;
        private USER_CLASS_STATE _highstate;
        private USER_CLASS_STATE _mediumstate;
        private USER_CLASS_STATE _lowstate;
        private USER_CLASS_STATE _monitorstate;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves both entries null, both IDs 0 and every state at the enum's default value.
        /// </summary>
        public Profile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Profile"/> class.
        /// </summary>
        public Profile(EnumerationEntry function, int functionid, USER_CLASS_STATE full, USER_CLASS_STATE high, USER_CLASS_STATE medium,
                USER_CLASS_STATE low, USER_CLASS_STATE monitor, EnumerationEntry group, int groupid)
        {
            // The constructor takes function first and group last, which is the reverse of the
            // field order here.
            _group = group;
            _groupid = groupid;
            _function = function;
            _functionid = functionid;
            _fullstate = full;
            _highstate = high;
            _mediumstate = medium;
            _lowstate = low;
            _monitorstate = monitor;
        }

        /// <summary>
        /// Raises no PropertyChanged, so bound views do not see a replaced group, and GroupId is
        /// not updated to match it.
        /// </summary>
        public EnumerationEntry Group
        {
            get { return _group; }
            set { _group = value; }
        }

        public int GroupId
        {
            get { return _groupid; }
        }

        public EnumerationEntry Function
        {
            get { return _function; }
            set { _function = value; }
        }

        /// <summary>
        /// Set only by the full constructor; changing Function leaves it as it was.
        /// </summary>
        public int FunctionId
        {
            get { return _functionid; }
        }

        /// <summary>
        /// Comparing first means setting the same state again raises nothing; each state setter
        /// follows this pattern.
        /// </summary>
        public USER_CLASS_STATE FullState
        {
            get { return _fullstate; }
            set
            {
                if (_fullstate != value)
                {
                    _fullstate = value;
                    FirePropertyChanged("FullState");
                }
            }
        }

        public USER_CLASS_STATE HighState
        {
            get { return _highstate; }
            set
            {
                if (_highstate != value)
                {
                    _highstate = value;
                    FirePropertyChanged("HighState");
                }
            }
        }

        public USER_CLASS_STATE MediumState
        {
            get { return _mediumstate; }
            set
            {
                if (_mediumstate != value)
                {
                    _mediumstate = value;
                    FirePropertyChanged("MediumState");
                }
            }
        }

        public USER_CLASS_STATE LowState
        {
            get { return _lowstate; }
            set
            {
                if (_lowstate != value)
                {
                    _lowstate = value;
                    FirePropertyChanged("LowState");
                }
            }
        }

        public USER_CLASS_STATE MonitorState
        {
            get { return _monitorstate; }
            set
            {
                if (_monitorstate != value)
                {
                    _monitorstate = value;
                    FirePropertyChanged("MonitorState");
                }
            }
        }

        /// <summary>
        /// AvailableChecked and ConstChecked give true; the unchecked states and any other value
        /// give false.
        /// </summary>
        public static bool IsChecked(USER_CLASS_STATE state)
        {
            switch (state)
            {
                case USER_CLASS_STATE.AvailableChecked:
                    return true;

                case USER_CLASS_STATE.AvailableUnchecked:
                    return false;

                case USER_CLASS_STATE.ConstChecked:
                    return true;

                case USER_CLASS_STATE.ConstUnchecked:
                    return false;

                case USER_CLASS_STATE.UnavailableUnchecked:
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Copying the delegate first keeps the null check and the call on the same handler list.
        /// </summary>
        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler eventHandler = PropertyChanged;

            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
