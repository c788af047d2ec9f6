using System.IO;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary ROI2D List Entry Type (ROI2D_LIST). This type is used to represent Lists of 2D ROIs.
    /// </summary>
    public class ROI2DListObject : DictionaryObject
    {
        public ROI2DListObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.ROI2D_LIST, accessType, textID, numericID, resourceID)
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
