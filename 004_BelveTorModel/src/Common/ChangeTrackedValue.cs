/*
 * Pairs a fixed identifier with a changed flag. The int and string subclasses set the flag
 * whenever their value is assigned something different, and callers clear it by setting Changed to
 * false.
 */
namespace BelveTor.Model.Common
{
    public class ChangeTrackedValue
    {
        private readonly string _ValueID;
        private bool _Changed;

        protected ChangeTrackedValue(string valueID)
        {
            _ValueID = valueID;
        }

        public string ValueID
        {
            get { return _ValueID; }
        }

        /// <summary>
        /// Subclasses only ever set this to true, and only on a real change; nothing here resets
        /// it, so callers must clear it once they have handled the change.
        /// </summary>
        public bool Changed
        {
            get { return _Changed; }
            set
            {
                if (value != _Changed)
                {
                    _Changed = value;
                }
            }
        }
    }


    public class ChangeTrackedInt : ChangeTrackedValue
    {
        private int _Value;

        public ChangeTrackedInt(string valueID, int initialValue = 0)
            : base(valueID)
        {
            _Value = initialValue;
        }

        public int Value
        {
            get { return _Value; }
            set
            {
                // Assigning the current value again leaves Changed untouched.
                if (value != _Value)
                {
                    _Value = value;
                    Changed = true;
                }
            }
        }
    }

    public class ChangeTrackedString : ChangeTrackedValue
    {
        private string _Value;

        public ChangeTrackedString(string valueID, string initialValue = "")
            : base(valueID)
        {
            _Value = initialValue;
        }

        public string Value
        {
            get { return _Value; }
            set
            {
                // String != compares contents, so an equal string held in a separate object does
                // not count as a change, while null versus empty does.
                if (value != _Value)
                {
                    _Value = value;
                    Changed = true;
                }
            }
        }
    }
}
