using System.Collections.Generic;
using BelveTor.Languages;
using BelveTor.Model.Inspections;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// A tool box entry's add rule decides its availability text and licence state, and a rule
    /// change is announced once.
    /// </summary>
    public class ToolBoxEntryTests
    {
        private static ToolBoxEntry NewBlobEntry()
        {
            // As the session builds its catalogue entries: every tool starts as ALLOWED.
            return new ToolBoxEntry(ToolCategoryType.IMAGE, false, AddToolRuleType.ALLOWED, "Blob", 10,
                                    TextKey.TOOL_BLOB_NAME, TextKey.TOOL_BLOB_DESCRIPTION);
        }

        [Theory]
        [InlineData(AddToolRuleType.ALLOWED, TextKey.TEXT_TOOLBOX_ALLOWED_ID, true)]
        [InlineData(AddToolRuleType.NOT_ALLOWED_SINGLETON, TextKey.TEXT_TOOLBOX_NOT_ALLOWED_SINGLETON_ID, true)]
        [InlineData(AddToolRuleType.NOT_ALLOWED_LICENSE_REQUIRED, TextKey.TEXT_TOOLBOX_NOT_ALLOWED_LICENSE_REQUIRED_ID, false)]
        [InlineData(AddToolRuleType.NOT_ALLOWED_MAX_INSTANCES_REACHED, TextKey.TEXT_TOOLBOX_NOT_ALLOWED_MAX_INSTANCES_REACHED_ID, true)]
        [InlineData(AddToolRuleType.NOT_ALLOWED_MAX_TOOLS_REACHED, TextKey.TEXT_TOOLBOX_NOT_ALLOWED_MAX_TOOLS_REACHED_ID, true)]
        [InlineData(AddToolRuleType.NOT_ALLOWED_LOW_SENSOR_MEMORY, TextKey.TEXT_TOOLBOX_NOT_ALLOWED_NOT_ENOUGH_SENSOR_MEMORY_ID, true)]
        [InlineData(AddToolRuleType.NOT_AVAILABLE, TextKey.TEXT_TOOLBOX_UNKONOWN_ID, true)]
        public void AddRuleGivesAvailabilityTextAndLicenceState(AddToolRuleType rule, TextKey expectedText, bool expectedLicensed)
        {
            ToolBoxEntry entry = NewBlobEntry();
            var changes = new List<string>();
            entry.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            entry.AddRule = rule;

            Assert.Equal(expectedText, entry.AvailabilityDescriptionID);
            Assert.Equal(expectedLicensed, entry.IsLicensed);
            // Only a real change is announced, and only under "AddRule".
            Assert.Equal(rule == AddToolRuleType.ALLOWED ? new string[0] : new[] { "AddRule" }, changes);
        }
    }
}
