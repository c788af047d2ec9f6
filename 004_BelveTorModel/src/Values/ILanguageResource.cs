/*
 * Exposes a text key name and a fallback text value.
 */
using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    public interface ILanguageResource
    {
        string TextKeyName { get; }
        string TextFallbackValue { get; }
    }
}
