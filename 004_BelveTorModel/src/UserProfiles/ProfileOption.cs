/*
 * Builds the default option sets: for each of the five access levels, a dictionary mapping every
 * feature name to AvailableChecked. ActiveOption starts as null and is chosen by the caller.
 */
using System.Collections.Generic;
using System.Linq;

/* manage the default option set */
namespace BelveTor.Model.UserProfiles
{
    public class ProfileOption
    {
        public ProfileOption(IEnumerable<string> list)
        {
            featureList = list;
            // ToDictionary throws ArgumentException on a duplicate feature name and
            // ArgumentNullException on a null one; the sequence is enumerated once for each of the
            // five dictionaries, so a lazy query runs five times.
            FullOption = featureList.ToDictionary(s => s, s => USER_CLASS_STATE.AvailableChecked);
            HighOption = featureList.ToDictionary(s => s, s => USER_CLASS_STATE.AvailableChecked);
            MediumOption = featureList.ToDictionary(s => s, s => USER_CLASS_STATE.AvailableChecked);
            LowOption = featureList.ToDictionary(s => s, s => USER_CLASS_STATE.AvailableChecked);
            MonitorOption = featureList.ToDictionary(s => s, s => USER_CLASS_STATE.AvailableChecked);
        }

        private IEnumerable<string> featureList;

        public Dictionary<string, USER_CLASS_STATE> FullOption { get; private set; }

        public Dictionary<string, USER_CLASS_STATE> HighOption { get; private set; }

        public Dictionary<string, USER_CLASS_STATE> MediumOption { get; private set; }

        public Dictionary<string, USER_CLASS_STATE> LowOption { get; private set; }

        public Dictionary<string, USER_CLASS_STATE> MonitorOption { get; private set; }

        /// <summary>
        /// Assigning one of the five level dictionaries stores a reference to it, so edits made
        /// through ActiveOption change that level's dictionary as well.
        /// </summary>
        public Dictionary<string, USER_CLASS_STATE> ActiveOption { get; set; }
    }
}
