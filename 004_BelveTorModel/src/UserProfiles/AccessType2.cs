/*
 * Pairs a display name with an EnumerationEntry that stands for a user access level. The string
 * constructor maps five known level names to numeric IDs 1 to 5, all under the parent text ID
 * "UserProfileUserClass", and any other text falls back to ID 1. Equality goes by the Access entry
 * rather than the name, and ToString yields the name. Renaming raises PropertyChanged for both
 * Name and Access.
 */
using System.ComponentModel;
using BelveTor.Model.Dictionary;

/*
Object implementation specific to user profiles: name, access types */

namespace BelveTor.Model.UserProfiles
{
    public class AccessType2 : INotifyPropertyChanged
    {
        private EnumerationEntry _access;
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public AccessType2(EnumerationEntry entry, string name)
        {
            _access = entry;
            _name = name;
        }

        /// <summary>
        /// Given as the parent text ID for every entry made by the string constructor.
        /// </summary>
        private static string PARENT_TEXT_ID = "UserProfileUserClass";

        /// <summary>
        /// Matching is case-sensitive: "Medium" gives ID 3, while "medium", "low" or "Guest" hit
        /// the default and get ID 1 with their own text.
        /// </summary>
        public AccessType2(string text)
        {
            switch (text)
            {
                case "Full":
                    _access = new EnumerationEntry(1, text, PARENT_TEXT_ID);
                    _name = text;
                    break;

                case "High":
                    _access = new EnumerationEntry(2, text, PARENT_TEXT_ID);
                    _name = text;
                    break;

                case "Medium":
                    _access = new EnumerationEntry(3, text, PARENT_TEXT_ID);
                    _name = text;
                    break;

                case "Low":
                    _access = new EnumerationEntry(4, text, PARENT_TEXT_ID);
                    _name = text;
                    break;

                case "Monitor":
                    _access = new EnumerationEntry(5, text, PARENT_TEXT_ID);
                    _name = text;
                    break;

                default:
                    _access = new EnumerationEntry(1, text, PARENT_TEXT_ID);
                    _name = text;
                    break;
            }
        }

        public EnumerationEntry Access
        {
            get { return _access; }
        }

        public string Name
        {
            get { return _name; }
            // Fires on every assignment, even with an unchanged value, and also reports Access
            // although Access itself is not changed.
            set
            {
                _name = value;
                FirePropertyChanged("Name");
                FirePropertyChanged("Access");
            }
        }

        /// <summary>
        /// Null or any other type gives false; otherwise the Access entries are compared with ==,
        /// so two instances built from the same text are equal only if == holds for their
        /// separately created EnumerationEntry objects.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AccessType2)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(obj, this))
                {
                    return true;
                }
                else
                {
                    return ((AccessType2)obj).Access == this.Access;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return _name;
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
