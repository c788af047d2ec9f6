using System.Collections.Generic;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// An ordered list of single-precision points, such as the clicks of a bead region.
    /// </summary>
    public class XYPointFloatList : List<XYPointFloat>
    {
    }
}
