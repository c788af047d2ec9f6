using System;
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary PATH_ROI Entry Type (PATH_ROI). A PathROIEntry can contain sub-entries but cannot contain sub-nodes.
    /// </summary>
    public class PathROIObject : DictionaryObject
    {
        /// <summary>
        /// No ToString(BinaryReader) override, so values of this type decode through the base
        /// implementation.
        /// </summary>
        public PathROIObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.PATH_ROI, accessType, textID, numericID, resourceID)
        { }
    }
}
