/*
 * TIMESTAMP dictionary object; reading its value from a binary stream is left to
 * DictionaryObject.ToString(BinaryReader).
 */
using System.IO;

namespace BelveTor.Model.Dictionary
{
    public class TimeStampObject : DictionaryObject
    {
	    public TimeStampObject(AccessType accessType, string textID, int numericID, int resourceID)
		    : base(ObjectType.TIMESTAMP, accessType, textID, numericID, resourceID)
	    { }
		
		public override string ToString(BinaryReader reader)
        {
            return (base.ToString(reader));
        }
    }
}
