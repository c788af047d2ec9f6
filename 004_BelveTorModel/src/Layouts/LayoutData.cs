/*
 * Builds a tree of view-model nodes that mirrors a layout item tree, pairing each node with the
 * DataValue that the caller's fnDataValue resolver returns for its layout item. Create is the
 * single entry point: groups and aggregates call it again for their sub items, so one call on a
 * top item builds the whole subtree. Groups and aggregates can also attach to a BooleanValue that
 * backs a check box and an EnumerationValue that holds a test outcome. They forward those values'
 * PropertyChanged events as IsChecked, IsInputInactive and IsTestFailed notifications. Setting
 * IsChecked stores a pending value and pushes it through the BooleanValue, without changing the
 * value the getter reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTor.Model.Values;
using System.Collections.ObjectModel;

namespace BelveTor.Model.Layouts
{
    // ********************************************************************
    /// <summary>
    /// Node of the layout data tree: pairs a layout item with the data value bound to it. Create
    /// picks the node type from the kind of layout item, so a layout page or set builds the same
    /// tree shape as the layout dictionary describes.
    /// </summary>
    public abstract class LayoutData : INotifyPropertyChanged
    {
        /// <summary>
        /// The layout item this node was built from; it is fixed for the node's lifetime.
        /// </summary>
        private readonly LayoutItem _LayoutItem;
        /// <summary>
        /// Value resolved when the node is built; it is null for a group or aggregate whose summary
        /// lookup finds no item to resolve.
        /// </summary>
        private readonly DataValue _DataValue;

        protected LayoutData(LayoutItem layoutItem, DataValue dataValue)
        {
            _LayoutItem = layoutItem;
            _DataValue = dataValue;
        }

        /// <summary>
        /// Builds the node for one layout item; groups and aggregates build their children through
        /// this same method. Items that have no data node (pages, sets) throw, like unknown
        /// elements in LayoutItem.Create.
        /// </summary>
        public static LayoutData Create(LayoutItem layoutItem, Func<LayoutItem, DataValue> fnDataValue, FeatureFlags featureFlags)
        {
            // featureFlags reaches only group nodes; aggregate and value nodes take none. A
            // LayoutPage or LayoutSet matches none of the four tests below and reaches the throw.
            if (layoutItem is LayoutItemGroup)
                return new LayoutDataGroup((LayoutItemGroup)layoutItem, fnDataValue, featureFlags);
            if (layoutItem is LayoutItemAggregate)
                return new LayoutDataAggregate((LayoutItemAggregate)layoutItem, fnDataValue);
            if (layoutItem is LayoutItemAggregateValue)
                return new LayoutDataAggregateValue((LayoutItemAggregateValue)layoutItem, fnDataValue);
            if (layoutItem is LayoutItemSingle)
                return new LayoutDataSingle(layoutItem, fnDataValue);

            throw new ArgumentException("Unsupported LayoutData item type:" + layoutItem.GetType().Name);
        }

        public LayoutItem LayoutItem { get { return _LayoutItem; } }
        public DataValue DataValue { get { return _DataValue; } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    // ********************************************************************
    public class LayoutDataSingle : LayoutData
    {
        /// <summary>
        /// The node's value is whatever fnDataValue returns for this node's own layout item.
        /// </summary>
        public LayoutDataSingle(LayoutItem layoutItem, Func<LayoutItem, DataValue> fnDataValue)
            : base(layoutItem, fnDataValue(layoutItem))
        {
        }
    }
    // ********************************************************************
    public class LayoutDataGroup : LayoutData
    {
        /// <summary>
        /// Holds the children in layout order; the constructor replaces this empty initial
        /// collection with one built from the sub items.
        /// </summary>
        private readonly ObservableCollection<LayoutData> _DataValues = new ObservableCollection<LayoutData>();
        /// <summary>
        /// Source of IsChecked; it is set only when checking is enabled, and the getter returns
        /// false while it is null.
        /// </summary>
        private BooleanValue isCheckedValue = null;
        /// <summary>
        /// Set only when the group layout item names a test outcome item.
        /// </summary>
        private EnumerationValue testOutcomeValue = null;
        private bool isTestFailed = false;

        /// <summary>
        /// The base value is the group summary value, so a group whose summary lookup finds nothing
        /// has a null DataValue.
        /// </summary>
        public LayoutDataGroup(LayoutItemGroup layoutItem, Func<LayoutItem, DataValue> fnDataValue, FeatureFlags featureFlags)
            : base(layoutItem, GetGroupSummaryDataValue(layoutItem, fnDataValue))
        {
            IsCheckEnabled = layoutItem.IsCheckEnabled;

            // Each sub item is built recursively with the same resolver and flags, so nested
            // groups build their own subtrees; a LayoutPage child makes Create throw here.
            IEnumerable<LayoutData> subDataValues = layoutItem.SubItems.Select(li => LayoutData.Create(li, fnDataValue, featureFlags));
            _DataValues = new ObservableCollection<LayoutData>(subDataValues);

            if (IsCheckEnabled == true)
            {
                // Without a dedicated checked item, the summary value doubles as the check box
                // value, and fnDataValue is called for it a second time.
                if (layoutItem.IsCheckedItem == null)
                    isCheckedValue = GetGroupSummaryDataValue(layoutItem, fnDataValue) as BooleanValue;
                else
                    isCheckedValue = fnDataValue(layoutItem.IsCheckedItem) as BooleanValue;

                // Construction stops here when the lookup returns null or returns a value that is
                // not a BooleanValue.
                if (isCheckedValue == null)
                    throw new NullReferenceException("IsCheckedValue");

                IsInputInactive = isCheckedValue.IsInputInactive;
                NotifyPropertyChanged("IsInputInactive");

                // A new ActualValue re-raises IsChecked so bindings read the getter again; a
                // change of IsInputInactive is copied from the sender and then announced.
                isCheckedValue.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                        NotifyPropertyChanged("IsChecked");

                    if (e.PropertyName == "IsInputInactive")
                    {
                        this.IsInputInactive = ((BooleanValue)s).IsInputInactive;
                        NotifyPropertyChanged("IsInputInactive");
                    }
                };
            }

            if (layoutItem.TestOutcomeItem != null)
            {
                // The outcome item must resolve to an EnumerationValue; any other result stops
                // construction with the exception below.
                testOutcomeValue = fnDataValue(layoutItem.TestOutcomeItem) as EnumerationValue;
                if (testOutcomeValue == null)
                    throw new NullReferenceException("TestOutcomeValue");

                // The text is compared in upper case: an empty text counts as not failed,
                // "TestPassed" or "testdisabled" also give false, and any other text, for example
                // "TestFailed", gives true.
                if (testOutcomeValue.ActualValue.TextID.ToUpper() == string.Empty)
                    this.IsTestFailed = false;
                else
                    this.IsTestFailed = !(testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTPASSED" || testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTDISABLED");

                // The flag is recomputed on each ActualValue change; the IsTestFailed setter
                // raises a notification only when the result actually flips.
                testOutcomeValue.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        if (testOutcomeValue.ActualValue.TextID.ToUpper() == string.Empty)
                            this.IsTestFailed = false;
                        else
                            this.IsTestFailed = !(testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTPASSED" || testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTDISABLED");
                    }
                };
            }
        }

        /// <summary>
        /// Precedence: the explicit SummaryItem first, then the first sub item, but only if it
        /// carries an AccessID; otherwise there is no summary and null is returned.
        /// </summary>
        private static DataValue GetGroupSummaryDataValue(LayoutItemGroup layoutItem, Func<LayoutItem, DataValue> fnDataValue)
        {
            if (layoutItem.SummaryItem != null)
                return fnDataValue(layoutItem.SummaryItem);

            if (layoutItem.SubItems.Count <= 0 || layoutItem.SubItems[0].AccessID == null)
                return null;

            return fnDataValue(layoutItem.SubItems[0]);
        }

        public bool IsCheckEnabled { get; set; }
        /// <summary>
        /// Reads the confirmed ActualValue. The setter below changes only PendingValue, so the
        /// getter keeps its old result until the BooleanValue reports a new ActualValue.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                if (isCheckedValue == null)
                    return false;

                return isCheckedValue.ActualValue;
            }
            set
            {
                // Comparing against PendingValue rather than ActualValue skips a second push of a
                // value that is already pending.
                if (isCheckedValue == null || isCheckedValue.PendingValue == value)
                    return;

                // The pending value must be set before the push, because the push is what sends it
                // on.
                isCheckedValue.PendingValue = value;
                isCheckedValue.PushValueToServer();

                NotifyPropertyChanged("IsChecked");
            }
        }
        public bool IsInputInactive { get; private set; }
        public bool IsTestFailed
        {
            get { return isTestFailed; }
            set
            {
                // Equal values return early, so handlers only see real changes.
                if (isTestFailed == value) return;

                isTestFailed = value;
                NotifyPropertyChanged("IsTestFailed");
            }
        }
        /// <summary>
        /// Children built from the group's sub items, one node per sub item.
        /// </summary>
        public ObservableCollection<LayoutData> DataValues { get { return _DataValues; } }
    }
    // ********************************************************************
    public class LayoutDataAggregate:LayoutData
    {
        /// <summary>
        /// Holds only value children; the constructor replaces this empty collection.
        /// </summary>
        private readonly ObservableCollection<LayoutDataAggregateValue> _DataValues = new ObservableCollection<LayoutDataAggregateValue>();
        private BooleanValue isCheckedValue = null;
        private EnumerationValue testOutcomeValue = null;
        private bool isTestFailed = false;

        /// <summary>
        /// Mirrors the group constructor, except that sub items receive no feature flags and only
        /// LayoutDataAggregateValue children are kept.
        /// </summary>
        public LayoutDataAggregate(LayoutItemAggregate layoutItem, Func<LayoutItem, DataValue> fnDataValue)
            : base(layoutItem, GetAggregateSummaryDataValue(layoutItem, fnDataValue))
        {
            IsCheckEnabled = layoutItem.IsCheckEnabled;

            // SubItems of an aggregate item are all LayoutItemAggregateValue, so Create builds
            // value nodes here and the null flags are never read.
            IEnumerable<LayoutData> subDataValues = layoutItem.SubItems.Select(li => LayoutData.Create(li, fnDataValue, null));
            // OfType narrows the element type to LayoutDataAggregateValue for the typed
            // collection.
            _DataValues = new ObservableCollection<LayoutDataAggregateValue>(subDataValues.OfType<LayoutDataAggregateValue>());

            if (IsCheckEnabled == true)
            {
                if (layoutItem.IsCheckedItem == null)
                    isCheckedValue = GetAggregateSummaryDataValue(layoutItem, fnDataValue) as BooleanValue;
                else
                    isCheckedValue = fnDataValue(layoutItem.IsCheckedItem) as BooleanValue;

                if (isCheckedValue == null)
                    throw new NullReferenceException("IsCheckedValue");

                IsInputInactive = isCheckedValue.IsInputInactive;
                NotifyPropertyChanged("IsInputInactive");

                isCheckedValue.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                        NotifyPropertyChanged("IsChecked");

                    if (e.PropertyName == "IsInputInactive")
                    {
                        this.IsInputInactive = ((BooleanValue)s).IsInputInactive;
                        NotifyPropertyChanged("IsInputInactive");
                    }
                };
            }

            if (layoutItem.TestOutcomeItem != null)
            {
                testOutcomeValue = fnDataValue(layoutItem.TestOutcomeItem) as EnumerationValue;
                if (testOutcomeValue == null)
                    throw new NullReferenceException("TestOutcomeValue");

                // The initial state is written to the backing field in the failing branch, so
                // construction raises no IsTestFailed notification in that case.
                if (testOutcomeValue.ActualValue.TextID.ToUpper() == string.Empty)
                    this.IsTestFailed = false;
                else
                    this.isTestFailed = !(testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTPASSED" || testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTDISABLED");

                // Recomputes the flag on each ActualValue change using the same upper-case rules
                // as at construction.
                testOutcomeValue.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ActualValue")
                    {
                        if (testOutcomeValue.ActualValue.TextID.ToUpper() == string.Empty)
                            this.IsTestFailed = false;
                        else
                            this.IsTestFailed = !(testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTPASSED" || testOutcomeValue.ActualValue.TextID.ToUpper() == "TESTDISABLED");
                    }
                };
            }
        }
        /// <summary>
        /// Unlike the group version, the first sub item is used without checking its AccessID, so
        /// an aggregate with any sub item always asks fnDataValue for one.
        /// </summary>
        private static DataValue GetAggregateSummaryDataValue(LayoutItemAggregate layoutItem, Func<LayoutItem, DataValue> fnDataValue)
        {
            if (layoutItem.SummaryItem == null)
            {
                if (layoutItem.SubItems.Count <= 0)
                    return null;

                return fnDataValue(layoutItem.SubItems[0]);
            }
            return fnDataValue(layoutItem.SummaryItem);
        }

        public bool IsCheckEnabled { get; set; }
        public bool IsChecked
        {
            get
            {
                if (isCheckedValue == null)
                    return false;

                return isCheckedValue.ActualValue;
            }
            set
            {
                if (isCheckedValue == null || isCheckedValue.PendingValue == value)
                    return;

                isCheckedValue.PendingValue = value;
                isCheckedValue.PushValueToServer();

                NotifyPropertyChanged("IsChecked");
            }
        }
        public bool IsTestFailed
        {
            get { return isTestFailed; }
            set
            {
                if (isTestFailed == value) return;

                isTestFailed = value;
                NotifyPropertyChanged("IsTestFailed");
            }
        }
        public bool IsInputInactive { get; private set; }

        public ObservableCollection<LayoutDataAggregateValue> DataValues { get { return _DataValues; } }
        /// <summary>
        /// Reads the aggregate item's own ViewType, which is an empty string rather than null when
        /// the attribute is absent.
        /// </summary>
        public string ViewType { get { return (this.LayoutItem as LayoutItemAggregate).ViewType; } }
        /// <summary>
        /// Case-insensitive lookup by value type: this["average"] matches a child whose ValueType
        /// is "AVERAGE". The first match wins, and null is returned when nothing matches.
        /// </summary>
        public LayoutDataAggregateValue this[String valueType]
        {
            get { return DataValues.FirstOrDefault(dv => String.Equals(valueType, dv.ValueType, StringComparison.InvariantCultureIgnoreCase)); }
        }
    }
    // ********************************************************************
    public class LayoutDataAggregateValue : LayoutData
    {
        /// <summary>
        /// The node's value is whatever fnDataValue returns for this aggregate value item.
        /// </summary>
        public LayoutDataAggregateValue(LayoutItemAggregateValue item, Func<LayoutItem, DataValue> fnDataValue) 
            : base(item, fnDataValue(item))
        {
        }
        /// <summary>
        /// The ValueType attribute of the underlying item; it is null when the XML element had
        /// none.
        /// </summary>
        public string ValueType { get { return (this.LayoutItem as LayoutItemAggregateValue).ValueType; } }
    }
}
