using System.IO;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary ROI2D Entry Type (ROI2D). This type is used to represent a two-dimensional ROI.
    /// It can only contain sub-entries and cannot contain sub-nodes.
    /// </summary>
    public class ROI2DObject : DictionaryObject
    {
        /// <summary>
        /// Holds no range or default. The base class handles decoding.
        /// </summary>
        public ROI2DObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.ROI2D, accessType, textID, numericID, resourceID)
        { }

        /// <summary>
        /// Decoding falls through to the base implementation unchanged.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            return (base.ToString(reader));
        }
    }
}
