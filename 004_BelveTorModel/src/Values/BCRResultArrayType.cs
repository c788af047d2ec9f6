/*
 * Holds a fixed array of MaxArraySize (100) BCRResultType slots, allocated once when the holder is
 * constructed.
 */
namespace BelveTor.Model.Values
{
    public class BCRResultArrayType
    {
        public static readonly int MaxArraySize = 100;

        private BCRResultType[] _items;

        public BCRResultType[] Items
        {
            get { return this._items; }
        }


        public BCRResultArrayType()
        {
            this._items = new BCRResultType[MaxArraySize];
        }
    }
}
