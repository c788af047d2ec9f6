/*
 * Models the layout XML as typed items: single values, groups, aggregates with typed values,
 * pages, and sets of pages. Create maps each element name to its class, and groups, aggregates and
 * pages call it for their child elements, so one element yields its whole subtree. Every XML-built
 * item copies all of its attributes into a dictionary for lookup by name and reads common flags
 * such as Expanded, CheckEnabled, Inverted and ShowSummary. Groups and aggregates also derive
 * extra single items from their own attributes for the summary, check box and test outcome values,
 * which the layout data nodes later resolve to data values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Values;

using System.Xml.Linq;

namespace BelveTor.Model.Layouts
{
    // ********************************************************************
    public abstract class LayoutItem : ILanguageResource
    {
        /// <summary>
        /// Copy of every attribute of the source element keyed by name; items built from strings
        /// get an empty dictionary.
        /// </summary>
        readonly protected Dictionary<string,string> _xmlAttributes;

        /// <summary>
        /// Items built from strings require a non-empty access ID. Items built from XML do not, so
        /// their AccessID may be null.
        /// </summary>
        protected LayoutItem(String remoteAccessName, String remoteAccessID)
        {
            if (remoteAccessName == null) throw new ArgumentNullException("remoteAccessName");
            if (remoteAccessID == null) throw new ArgumentNullException("remoteAccessID");
            if (remoteAccessID.Length <= 0) throw new ArgumentOutOfRangeException("remoteAccessID", "remoteAccessID.Length <= 0");

            _TextFallback = remoteAccessName;
            _AccessID = remoteAccessID;
            _xmlAttributes = new Dictionary<string, string>();
        }
        protected LayoutItem(String remoteAccessName, String remoteAccessID, String textKeyName)
            : this(remoteAccessName, remoteAccessID)
        {
            _TextKeyName = textKeyName;
        }
        protected LayoutItem(XElement xmlEle)
        {
            if (xmlEle == null) throw new ArgumentNullException("xmlEle");

            // A namespaced attribute keeps its "{namespace}local" form as the key.
            _xmlAttributes = xmlEle.Attributes().ToDictionary(x => x.Name.ToString(), x => x.Value);

            if (xmlEle.Attribute("TextFallback") != null)
                _TextFallback = xmlEle.Attribute("TextFallback").Value; 

            if (xmlEle.Attribute("ViewType") != null)
                _ViewType = xmlEle.Attribute("ViewType").Value; 

            if (xmlEle.Attribute("AccessId") != null)
                _AccessID = xmlEle.Attribute("AccessId").Value; 

            if (xmlEle.Attribute("TextKey") != null)
                _TextKeyName = xmlEle.Attribute("TextKey").Value; 
            
            bool isExpanded;

            // A value that TryParse rejects, such as "yes", leaves the flag at its default of
            // false.
            if (xmlEle.Attribute("Expanded") != null)
            {
                if (Boolean.TryParse(xmlEle.Attribute("Expanded").Value, out isExpanded))
                    _IsExpanded = isExpanded;
            }

            bool isEnabled;

            // Only the flag is read here; whether a checked item exists is decided by the group
            // and aggregate constructors.
            if (xmlEle.Attribute("CheckEnabled") != null && Boolean.TryParse(xmlEle.Attribute("CheckEnabled").Value, out isEnabled))
                _IsCheckEnabled = isEnabled;

            // Absent and unparsable values both end up as false.
            if (xmlEle.Attribute("Inverted") != null)
            {
                bool _inverted;
                if (Boolean.TryParse(xmlEle.Attribute("Inverted").Value, out _inverted))
                IsInverted = _inverted;
            }
            else
            {
                IsInverted = false;
            }

            // An absent attribute means true, but a present value that fails to parse leaves the
            // default false; for example, ShowSummary="yes" hides the summary.
            if (xmlEle.Attribute("ShowSummary") != null)
            {
                bool _showSummary;
                if (Boolean.TryParse(xmlEle.Attribute("ShowSummary").Value, out _showSummary))
                    IsShowSummary = _showSummary;
            }
            else
            {
                IsShowSummary = true;
            }
        }

        /// <summary>
        /// Dispatches on the local element name only. LayoutSet is not listed, so it can only be
        /// built directly, and any other name throws.
        /// </summary>
        public static LayoutItem Create(XElement ele)
        {
            var eleName = ele.Name.LocalName;
            switch (eleName)
            {
                case LayoutItemSingle.NODE_TYPE:
                    return new LayoutItemSingle(ele);
                case LayoutItemGroup.NODE_TYPE:
                    return new LayoutItemGroup(ele);
                case LayoutItemAggregate.NODE_TYPE:
                    return new LayoutItemAggregate(ele);
                case LayoutPage.NODE_TYPE:
                    return new LayoutPage(ele);
                case LayoutItemAggregateValue.NODE_TYPE:
                    return new LayoutItemAggregateValue(ele);
                default:
                    throw new ArgumentException("Unsupported LayoutDictionary element type:" + eleName);
            }
        }

        private  readonly string _ViewType;
        private  readonly string _AccessID;
        private  readonly string _TextFallback;
        private  readonly string _TextKeyName;
        private  readonly bool   _IsExpanded;
        private  readonly bool _IsCheckEnabled;
        
        public string ViewType { get { return _ViewType;} }
        public string AccessID { get { return _AccessID;} }
        public bool IsExpanded { get { return _IsExpanded; } }
        public bool IsCheckEnabled { get { return _IsCheckEnabled;  } }

        public bool IsInverted { get; private set; }
        public bool IsShowSummary { get; private set; }

        /// <summary>
        /// Yields the attribute names lazily each time it is enumerated.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get
            {
                foreach (var key in _xmlAttributes.Keys)
                    yield return key;

                yield break;
            }
        }
        /// <summary>
        /// Returns null for a missing key instead of throwing.
        /// </summary>
        public string this [ string attributeKey ]
        {
            get
            {
                if (_xmlAttributes.ContainsKey(attributeKey))
                    return _xmlAttributes[attributeKey];
                else
                    return null;
            }
        }

        public string TextKeyName { get { return _TextKeyName; } }
        public string TextFallbackValue { get { return _TextFallback;} }
    }

    // ********************************************************************
    public class LayoutItemSingle : LayoutItem
    {
        public const string NODE_TYPE = "SingleItem";

        public LayoutItemSingle(String remoteAccessName, String remoteAccessID)
            : base(remoteAccessName, remoteAccessID )
        {
        }
        public LayoutItemSingle(String remoteAccessName, String remoteAccessID, String textKeyName)
            : base(remoteAccessName, remoteAccessID, textKeyName)
        {
        }
        public LayoutItemSingle(XElement ele)
            : base(ele)
        {
        }
    }
    // ********************************************************************
    public class LayoutItemGroup : LayoutItem
    {
        public const string NODE_TYPE = "GroupItem";

        protected readonly List<LayoutItem> _SubItems = new List<LayoutItem>();

        public LayoutItemGroup(XElement ele) : base(ele) 
        {
            // The summary item is built from the same element, so it shares the group's AccessId,
            // TextKey and other attributes.
            if (ele.Attribute("AccessId") != null)
                this.SummaryItem = new LayoutItemSingle(ele);

            // The checked item exists only when CheckEnabled is present, whatever its value; an
            // empty CheckedAccessId throws in the string constructor.
            if (ele.Attribute("CheckEnabled") != null && ele.Attribute("CheckedAccessId") != null)
                this.IsCheckedItem = new LayoutItemSingle(string.Empty, ele.Attribute("CheckedAccessId").Value);

            if (ele.Attribute("TestOutcome") != null)
                this.TestOutcomeItem = new LayoutItemSingle(string.Empty, ele.Attribute("TestOutcome").Value);

            // Children are parsed only when the element really is a GroupItem; each child goes
            // through Create, so an unknown child name throws.
            if (ele.Name.LocalName == NODE_TYPE)
                _SubItems = ele.Elements().Select(e => LayoutItem.Create(e)).ToList();
        }

        public LayoutItemSingle TestOutcomeItem { get; set; }
        public LayoutItemSingle IsCheckedItem { get; set; }
        public LayoutItemSingle SummaryItem { get; set; }

        public List<LayoutItem> SubItems { get { return _SubItems; } }
    }
    // ********************************************************************
    public class LayoutItemAggregate : LayoutItem
    {
        public const string NODE_TYPE = "AggregateItem";

        private readonly string _ViewType;
        protected readonly List<LayoutItemAggregateValue> _SubItems = new List<LayoutItemAggregateValue>();

        public LayoutItemAggregate(XElement ele)
            : base(ele)
        {
            // Falls back to an empty string, whereas the base ViewType stays null when the
            // attribute is absent.
            _ViewType = ele.Attribute("ViewType") != null ? ele.Attribute("ViewType").Value : "";

            if (ele.Attribute("AccessId") != null)
                this.SummaryItem = new LayoutItemSingle(ele);
            if (ele.Attribute("CheckEnabled") != null && ele.Attribute("CheckedAccessId") != null)
                this.IsCheckedItem = new LayoutItemSingle(string.Empty, ele.Attribute("CheckedAccessId").Value);

            if (ele.Attribute("TestOutcome") != null)
                this.TestOutcomeItem = new LayoutItemSingle(string.Empty, ele.Attribute("TestOutcome").Value);

            if (ele.Name.LocalName == NODE_TYPE)
                _SubItems = ele.Elements().Select(e => LayoutItem.Create(e)).OfType<LayoutItemAggregateValue>().ToList();
        }

        /// <summary>
        /// Hides the base property, so a caller holding a LayoutItem reference reads the base value
        /// instead.
        /// </summary>
        public new string ViewType { get { return _ViewType; } }

        public LayoutItemSingle TestOutcomeItem { get; set; }
        public LayoutItemSingle IsCheckedItem { get; set; }
        public LayoutItemSingle SummaryItem { get; set; }

        public List<LayoutItemAggregateValue> SubItems { get { return _SubItems; } }
    }
    // ********************************************************************
    public class LayoutItemAggregateValue : LayoutItem
    {
        public const string NODE_TYPE = "AggregateValue";

        public string ValueType { get; private set; }
        public LayoutItemAggregateValue(XElement ele)
            : base(ele)
        {
            if (ele.Attribute("ValueType") != null)
                ValueType = ele.Attribute("ValueType").Value; 
        }
    }
    // ********************************************************************
    public class LayoutPage : LayoutItem
    {
        public const string NODE_TYPE = "LayoutPage";

        protected readonly List<LayoutItem> _SubItems = new List<LayoutItem>();

        public LayoutPage(XElement ele) : base(ele) 
        {
            // Child elements of a page become its sub items through Create.
            if (ele.Name.LocalName == NODE_TYPE)
                _SubItems = ele.Elements().Select(e => LayoutItem.Create(e)).ToList();
        }
        public List<LayoutItem> SubItems { get { return _SubItems; } }
    }
    // ********************************************************************
    public class LayoutSet : LayoutItem
    {
        private List<LayoutPage> _Pages;
        private List<LayoutItem> _InputItems = new List<LayoutItem>();
        private List<LayoutItem> _TestItems = new List<LayoutItem>();

        public LayoutSet(XElement ele) : base(ele)
        {
            // Name is required; a missing attribute makes .Value throw here.
            Name = ele.Attribute("Name").Value;

            // Every LayoutPage child becomes a page together with its full item tree.
            _Pages = ele.Elements("LayoutPage").Select(pageEle => new LayoutPage(pageEle)).ToList();

            // Pages named exactly "Inputs" or "Tests" (case-sensitive) are parsed a second time,
            // so these lists hold objects separate from those in Pages. A page without a Name
            // attribute throws during this filter.
            var inputItems = ele.Elements("LayoutPage").Where(p => p.Attribute("Name").Value == "Inputs").SelectMany(p => p.Elements()).Select(e => LayoutItem.Create(e));
            var testItems = ele.Elements("LayoutPage").Where(p => p.Attribute("Name").Value == "Tests").SelectMany(p => p.Elements()).Select(e => LayoutItem.Create(e));

            // The queries above are lazy and run here, so parsing errors in these pages surface at
            // this point.
            _InputItems.AddRange(inputItems);
            _TestItems.AddRange(testItems);
        }

        public List<LayoutItem> InputItems { get { return _InputItems; } }
        public List<LayoutItem> TestItems { get { return _TestItems; } }
        public List<LayoutPage> Pages { get { return _Pages; } }
        public String Name { get; private set; }
    }
}
