/*
 * Parses a layout dictionary from XML and checks the layout set, its pages and its items. It then
 * builds LayoutData nodes from the input items, with a resolver that maps each item's AccessID to
 * a prepared data value. The test owns the values dictionary, so every bound node can be compared
 * by reference to the value it should hold. A second test shows that an unknown element inside a
 * page makes the whole Create call throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Layout XML parsed into layout sets, pages and items; the LayoutData tree built from the
    /// items binds each node to the data value of its AccessId.
    /// </summary>
    public class LayoutTests
    {
        /// <summary>
        /// One set with two pages. Inputs has three top-level items: a single, a group with two
        /// children, and an aggregate with two values. Tests has one item.
        /// </summary>
        private const string LayoutXml =
            "<LayoutDictionary>" +
            "  <LayoutSet Name=\"Blob\" AccessId=\"Sensor.Inspection.Tools.Blob\">" +
            "    <LayoutPage Name=\"Inputs\">" +
            "      <SingleItem AccessId=\"Blob.Name\" TextKey=\"TOOL_NAME\" TextFallback=\"Name\" />" +
            "      <GroupItem AccessId=\"Blob.Enabled\" CheckEnabled=\"true\" Expanded=\"true\">" +
            "        <SingleItem AccessId=\"Blob.Min\" />" +
            "        <SingleItem AccessId=\"Blob.Max\" />" +
            "      </GroupItem>" +
            "      <AggregateItem AccessId=\"Blob.Range\" ViewType=\"Range\">" +
            "        <AggregateValue AccessId=\"Blob.Range.Min\" ValueType=\"Min\" />" +
            "        <AggregateValue AccessId=\"Blob.Range.Max\" ValueType=\"Max\" />" +
            "      </AggregateItem>" +
            "    </LayoutPage>" +
            "    <LayoutPage Name=\"Tests\"><SingleItem AccessId=\"Blob.Count\" /></LayoutPage>" +
            "  </LayoutSet>" +
            "</LayoutDictionary>";

        [Fact]
        public void LayoutXmlBuildsSetsPagesItemsAndTheBoundDataTree()
        {
            LayoutDictionary dictionary = LayoutDictionary.Create(LayoutXml);

            // Sets are found by AccessId without regard to case.
            LayoutSet set = dictionary.LookupLayoutSet("SENSOR.INSPECTION.TOOLS.BLOB");
            Assert.Equal("Blob", set.Name);
            Assert.Equal(new[] { "Inputs", "Tests" }, set.Pages.Select(p => p["Name"]));
            // Children of the group and the aggregate are not counted, so the Inputs page gives 3.
            Assert.Equal(3, set.InputItems.Count);
            Assert.Equal("Blob.Count", Assert.Single(set.TestItems).AccessID);
            Assert.Equal("TOOL_NAME", set.InputItems[0].TextKeyName);
            Assert.Equal("Name", set.InputItems[0].TextFallbackValue);

            var values = new Dictionary<string, DataValue>();
            int numericId = 1;
            // Seven boolean values with numeric IDs 1 to 7, one for each AccessId used on the
            // Inputs page.
            foreach (string id in new[] { "Blob.Name", "Blob.Enabled", "Blob.Min", "Blob.Max", "Blob.Range", "Blob.Range.Min", "Blob.Range.Max" })
                values[id] = new BooleanValue(false, new BooleanObject(AccessType.READ_WRITE, id, numericId++, 0, false), 0, 0, null);

            // Each node's value comes through the callback by AccessID. An ID missing from values
            // would make the dictionary indexer throw KeyNotFoundException.
            List<LayoutData> tree = set.InputItems.Select(item => LayoutData.Create(item, li => values[li.AccessID], null)).ToList();

            var single = Assert.IsType<LayoutDataSingle>(tree[0]);
            Assert.Same(values["Blob.Name"], single.DataValue);

            var group = Assert.IsType<LayoutDataGroup>(tree[1]);
            Assert.Same(values["Blob.Enabled"], group.DataValue);
            Assert.Equal(new[] { values["Blob.Min"], values["Blob.Max"] }, group.DataValues.Select(d => d.DataValue));
            // Without a CheckedAccessId the group's own boolean value is its check box.
            Assert.True(group.IsCheckEnabled);
            Assert.Equal(((BooleanValue)values["Blob.Enabled"]).ActualValue, group.IsChecked);

            var aggregate = Assert.IsType<LayoutDataAggregate>(tree[2]);
            Assert.Equal("Range", aggregate.ViewType);
            Assert.Same(values["Blob.Range"], aggregate.DataValue);
            // The aggregate is indexed by value type: the key max returns the child written with
            // ValueType Max.
            Assert.Same(values["Blob.Range.Max"], aggregate["max"].DataValue);
        }

        [Fact]
        public void UnknownLayoutElementFailsTheWholeLoad()
        {
            // The Unknown element is the only fault in this document, yet Create throws instead of
            // returning a dictionary.
            Assert.Throws<ArgumentException>(() => LayoutDictionary.Create(
                "<LayoutDictionary><LayoutSet Name=\"S\"><LayoutPage Name=\"Inputs\"><Unknown /></LayoutPage></LayoutSet></LayoutDictionary>"));
        }
    }
}
