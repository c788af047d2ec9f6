/*
 * Describes one tool offered in an inspection toolbox: its category, licensing flag, text and
 * numeric identifiers, and the text keys for its default title and description. All of these are
 * fixed at construction, and only the add rule can change afterwards. Setting AddRule raises
 * PropertyChanged so that listeners can refresh. IsLicensed and AvailabilityDescriptionID are
 * worked out from the current rule on every read, so they follow each change without storing
 * anything.
 */
using System.ComponentModel;
using BelveTor.Languages;

namespace BelveTor.Model.Inspections
{
    public class ToolBoxEntry : INotifyPropertyChanged
    {
        public readonly ToolCategoryType _ToolCategory;
        public readonly bool _LicensedTool;
        public readonly string _TextID;
        public readonly int _NumericID;
        public readonly TextKey _DefaultTitleID;
        public readonly TextKey _DefaultDescriptionID;
        /// <summary>
        /// This is the only field that is not readonly, and the AddRule property is the route that
        /// notifies listeners when it changes.
        /// </summary>
        public AddToolRuleType _AddRule;

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a subscriber that removes itself between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public ToolBoxEntry(     
                            ToolCategoryType toolCategory,
                            bool licensedTool,
                            AddToolRuleType addRule,
                            string textID, 
                            int numericID,
                            TextKey defaultTitleID,
                            TextKey defaultDescriptionID)
        {
            _ToolCategory = toolCategory;
            _LicensedTool = licensedTool;
            _AddRule = addRule;
            _TextID = textID;
            _NumericID = numericID;
            _DefaultTitleID = defaultTitleID;
            _DefaultDescriptionID = defaultDescriptionID;                                              
        }

        public ToolCategoryType ToolCategory { get { return _ToolCategory; } }

        public bool LicensedTool { get { return _LicensedTool;} }

        public string TextID { get { return _TextID;} }      

        public int NumericID { get { return _NumericID;} }

        public TextKey DefaultTitleID { get { return _DefaultTitleID;} }

        public TextKey DefaultDescriptionID { get { return _DefaultDescriptionID; } }        

        /// <summary>
        /// Depends only on the add rule, not on _LicensedTool. Every rule except
        /// NOT_ALLOWED_LICENSE_REQUIRED counts as licensed, including other refusals such as
        /// NOT_ALLOWED_SINGLETON.
        /// </summary>
        public bool IsLicensed { get { return _AddRule != AddToolRuleType.NOT_ALLOWED_LICENSE_REQUIRED; } }

        /// <summary>
        /// Assigning the value already held raises no event, so repeating the same rule causes no
        /// extra refreshes.
        /// </summary>
        public AddToolRuleType AddRule { get { return _AddRule; } set { if(_AddRule != value) { _AddRule = value; FirePropertyChanged("AddRule"); } } }

        /// <summary>
        /// Maps the current add rule to the text key that says whether the tool can be added and
        /// why. For example, NOT_ALLOWED_LOW_SENSOR_MEMORY gives the not-enough-sensor-memory key.
        /// </summary>
        public TextKey AvailabilityDescriptionID
        {
            get
            {
                TextKey availabilityDescription;

                switch (_AddRule)
                {
                    case AddToolRuleType.ALLOWED:
                        availabilityDescription = TextKey.TEXT_TOOLBOX_ALLOWED_ID;
                        break;
                    case AddToolRuleType.NOT_ALLOWED_SINGLETON:
                        availabilityDescription = TextKey.TEXT_TOOLBOX_NOT_ALLOWED_SINGLETON_ID;
                        break;
                    case AddToolRuleType.NOT_ALLOWED_LICENSE_REQUIRED:
                        availabilityDescription = TextKey.TEXT_TOOLBOX_NOT_ALLOWED_LICENSE_REQUIRED_ID;
                        break;
                    case AddToolRuleType.NOT_ALLOWED_MAX_INSTANCES_REACHED:
                        availabilityDescription = TextKey.TEXT_TOOLBOX_NOT_ALLOWED_MAX_INSTANCES_REACHED_ID;
                        break;
                    case AddToolRuleType.NOT_ALLOWED_MAX_TOOLS_REACHED:
                        availabilityDescription = TextKey.TEXT_TOOLBOX_NOT_ALLOWED_MAX_TOOLS_REACHED_ID;
                        break;
                    case AddToolRuleType.NOT_ALLOWED_LOW_SENSOR_MEMORY:
                        availabilityDescription = TextKey.TEXT_TOOLBOX_NOT_ALLOWED_NOT_ENOUGH_SENSOR_MEMORY_ID;
                        break;
                    default:
                        // Any rule value without its own case, such as one cast from an undefined
                        // integer, falls back to the unknown-availability key.
                        availabilityDescription = TextKey.TEXT_TOOLBOX_UNKONOWN_ID;
                        break;
                }

                return availabilityDescription;
            }
        }


    }
}
