/*
 * Holds a settable histogram value for an overlay.
 */
using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    public interface IResultOverlay
    {
        HistogramValue HistogramOverlayValue { get; set; }
    }
}
