/*
 * Two channel families with explicit values 10 and 20.
 */
using BelveTor.Languages;

namespace BelveTor.Model.MemoryCore
{
    public enum ChannelFamily : int
    {
        INDUSTRIAL_ETHERNET = 10,
        DATA_EXPORT_ASCII = 20
    };
}
