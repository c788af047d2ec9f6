/*
 * Dictionary object of kind BEAD_ROI with no state beyond what the base class stores.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    public class BeadRoiObject : DictionaryObject
    {
        public BeadRoiObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.BEAD_ROI, accessType, textID, numericID, resourceID)
        {
        }
    }
}
