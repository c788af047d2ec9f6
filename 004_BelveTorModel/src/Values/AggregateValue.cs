using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One member of one entry of an aggregate value, as the member map gives it: which member
    /// (numeric ID and name from the dictionary's type definition), which entry, and the value as
    /// an integer or a float.
    /// </summary>
    public struct AggregateValue
    {
        private AggregateValue(MemberType memberType, int integerValue, float floatValue, int memberId, string memberName, int index)
        {
            MemberType = memberType;
            IntegerValue = integerValue;
            FloatValue = floatValue;
            MemberId = memberId;
            MemberName = memberName;
            Index = index;
        }

        public static AggregateValue FromInteger(int value, int memberId, string memberName, int index = 0)
        {
            return new AggregateValue(MemberType.INTEGER, value, value, memberId, memberName, index);
        }

        public static AggregateValue FromFloat(float value, int memberId, string memberName, int index = 0)
        {
            return new AggregateValue(MemberType.FLOAT, (int)value, value, memberId, memberName, index);
        }

        public MemberType MemberType { get; }
        public int IntegerValue { get; }
        public float FloatValue { get; }
        public int MemberId { get; }
        public string MemberName { get; }
        public int Index { get; }
    }
}
