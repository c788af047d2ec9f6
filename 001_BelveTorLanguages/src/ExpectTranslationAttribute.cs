using System;

namespace BelveTor.Languages
{
    /// <summary>
    /// Attribute to mark an enumeration before handling or using <see cref="BelveTor.Languages.LocalizationConverter"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class ExpectTranslationAttribute : Attribute
    {
    }
}
