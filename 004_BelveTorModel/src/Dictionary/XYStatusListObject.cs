/*
 * A dictionary object fixed to the XYSTATUS_LIST object type. Its ToString override only hands the
 * reader to the base formatting.
 */
namespace BelveTor.Model.Dictionary
{
    using System.IO;

    public class XYStatusListObject : DictionaryObject
    {
        public XYStatusListObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.XYSTATUS_LIST, accessType, textID, numericID, resourceID)
        {
        }

        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }
    }
}
