using System.Reflection;
using log4net;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary NULL Entry Type (NULL). This type is simply a place holder. A NullEntry
    /// cannot contain sub-entries and cannot contain sub-nodes.
    /// NULL's are used to hold the place for Parameters that we do not currently support.
    /// </summary>
    public class NullObject : DictionaryObject
    {
        /// <summary>
        /// Logged at error level so that every placeholder in a loaded dictionary is visible in the
        /// log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Constructor
        /// </summary>
        public NullObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.NULL, accessType, textID, numericID, resourceID)
        {
            Log.ErrorFormat("Constructing a NullObject for [{0}, {1}]", numericID, textID);
        }
    }
}
