/*
 * Tests translation of text keys, enum values and localization resources to English text through
 * LocalizationConverter. Keys whose resource ids contain lower-case letters must still be found,
 * including under a culture with different casing rules. The default language must hold every
 * TextKey. The converter uses its parameter key before its value, returns English for any culture,
 * and returns values it cannot translate unchanged. A resource falls back to its own text when its
 * key name is unknown, and an undefined TextKey value throws.
 */
using System;
using System.Globalization;
using System.Threading;
using BelveTor.Languages;
using Xunit;

namespace BelveTor.Tests
{
    public class TranslationTests
    {
        private enum Colour { Red }

        [Fact]
        public void TextKeyEnumValueAndResourceTranslate()
        {
            // A TextKey, an enum value and a resource wrapping a key all translate the same way.
            Assert.Equal("Blob", LocalizationConverter.ConvertTextKey(TextKey.TOOL_BLOB_NAME));
            Assert.Equal("Off", LocalizationConverter.ConvertEnum(TextKey.OFF));
            Assert.Equal("On", LocalizationConverter.ConvertResource(LocalizationResource.Create(TextKey.ON, "fallback")));
        }

        [Fact]
        public void MixedCaseKeysAreReadFromTheResource()
        {
            // The resource's ids are upper-cased before they are parsed; keys with lower-case
            // letters must still be found.
            Assert.Equal("The port conflicts with another port in use.",
                LocalizationConverter.ConvertTextKey(TextKey.IDS_SystemSettingsError_ConflictAnotherVS));
            Assert.Equal("{0} ({1})", LocalizationConverter.ConvertTextKey(TextKey.NODE_NAMEOPid));

            // The same names on a machine whose culture upper-cases i to a dotted capital.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under tr-TR, culture-sensitive upper-casing turns i into a dotted capital İ. The
            // expected plain upper-case name passes only if the id conversion does not depend on
            // the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Equal("IDS_SYSTEMSETTINGSERROR_CONFLICTANOTHERVS", Translation.XmlId2TextKeyName("IDS_SystemSettingsError_ConflictAnotherVS"));
            }
            finally
            {
                // Restores the culture so other tests on this thread keep theirs.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EveryTextKeyHasAnEnglishText()
        {
            // The key's name is the assertion message, so a failure names the key that has no
            // English text.
            foreach (TextKey key in Enum.GetValues(typeof(TextKey)))
                Assert.True(Translations.Instance.DefaultLanguage.ContainsKey(key), key.ToString());
        }

        [Fact]
        public void ParameterKeyTakesPrecedenceAndAnyCultureGivesEnglish()
        {
            var converter = new LocalizationConverter();
            // The parameter TextKey.OFF is translated instead of the value TextKey.ON, and the
            // German culture still yields English.
            Assert.Equal("Off", converter.Convert(TextKey.ON, typeof(string), TextKey.OFF, new CultureInfo("de")));
        }

        /// <summary>
        /// An unknown key name or a null one yields the resource's own text. A known name yields
        /// its translation, not the fallback.
        /// </summary>
        [Theory]
        [InlineData("NOT_A_KEY", "fallback", "fallback")]
        [InlineData(null, "literal", "literal")]
        [InlineData("TOOL_EDGE_NAME", "fallback", "Edge")]
        public void ResourceFallsBackToItsTextWhenTheKeyIsUnknown(string keyName, string fallback, string expected)
        {
            Assert.Equal(expected, LocalizationConverter.ConvertResource(new LocalizationResource(keyName, fallback)));
        }

        [Fact]
        public void UntranslatableValuesAreReturnedOrRejected()
        {
            var converter = new LocalizationConverter();
            // A value that is not a TextKey is returned unchanged.
            Assert.Equal(Colour.Red, converter.Convert(Colour.Red, typeof(string), null, CultureInfo.InvariantCulture));
            // A cast number that is not a defined TextKey throws rather than returning text.
            Assert.Throws<ArgumentOutOfRangeException>(() => LocalizationConverter.ConvertTextKey((TextKey)9999));
        }
    }
}
