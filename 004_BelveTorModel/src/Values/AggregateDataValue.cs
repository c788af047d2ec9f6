using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A value made of members that the dictionary's type definition names (the TypeDefs of its
    /// object). Each member of each entry can be mapped to an AggregateValue; the subclasses tell
    /// which members the math tool, data export and industrial protocols may use.
    /// </summary>
    public abstract class AggregateDataValue : DataValue
    {
        protected AggregateDataValue(bool isLocked, DictionaryObject dictionaryObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, dictionaryObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
        }

        public virtual bool MemberSupportedByMathTool(int memberId)
        {
            return false;
        }

        public virtual bool MemberSupportedByDataExport(int memberId)
        {
            return false;
        }

        public virtual bool MemberSupportedByIndustrialProtocols(int memberId)
        {
            return false;
        }

        /// <summary>
        /// The member's value in entry index of the actual value; null when there is none.
        /// </summary>
        protected abstract AggregateValue? MemberMapFunction(int memberId, int index);
    }
}
