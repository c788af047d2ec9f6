/*
 * Checks that bulk observable collections and the views built on them (unions, transforms,
 * filtered copies, read-only wrappers, dispatched copies) stay equal to their sources through bulk
 * and single-item changes. Mirror replays each CollectionChangedBulk event onto a plain list using
 * only the event's indexes and items. Comparing that list with the collection therefore proves the
 * events describe the change exactly. Other tests check that a failed range removal leaves every
 * view untouched, and that Clear reports its old items in the bulk event but a Reset in the
 * standard one. The last test checks that a dispatched copy raises its events on the thread that
 * runs its dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using BelveTor.Common.Collections;
using Xunit;

namespace BelveTor.Tests
{
    public class BulkCollectionTests
    {
        private class Item : INotifyPropertyChanged
        {
            private bool _on;
            public Item(string name, bool on) { Name = name; _on = on; }
            public string Name { get; }
            public bool On
            {
                get { return _on; }
                // The setter raises PropertyChanged on every assignment, even when the value is
                // unchanged, so each assignment in a test reaches every subscriber.
                set { _on = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("On")); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            public override string ToString() { return Name; }
        }

        /// <summary>Applies each bulk event to a plain list by its indexes, as a follower would.</summary>
        private static List<T> Mirror<T>(IBulkObservableCollection<T> source)
        {
            // The snapshot is taken before subscribing. A mirror made after later changes would
            // start from the wrong contents.
            var mirror = source.ToList();
            source.CollectionChangedBulk += (s, e) =>
            {
                // Removal is applied before insertion. An event that carries both old and new
                // items, such as a move or replacement, is then replayed as remove at the old
                // index and insert at the new one.
                if (e.OldItems != null)
                {
                    Assert.True(e.OldStartingIndex >= 0);
                    // A wrong start index or item list fails here, at the event that carries it,
                    // instead of only in the final comparison.
                    Assert.Equal(e.OldItems.Cast<T>(), mirror.Skip(e.OldStartingIndex).Take(e.OldItems.Count));
                    mirror.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                }
                if (e.NewItems != null)
                {
                    Assert.True(e.NewStartingIndex >= 0);
                    mirror.InsertRange(e.NewStartingIndex, e.NewItems.Cast<T>());
                }
            };
            return mirror;
        }

        [Fact]
        public void UnionTransformFilteredAndReadOnlyCopiesFollowTheirSources()
        {
            // The union lists a's items and then b's. Trace: a becomes [1,2,3,4], then b becomes
            // [8,9,10], then a becomes [2,3,4]. That gives [2,3,4,8,9,10] in the union, and the
            // even filter keeps [2,4,8,10].
            var a = new BulkObservableCollection<int>(new[] { 1, 2 });
            var b = new BulkObservableCollection<int>(new[] { 10 });
            var union = new UnionBulkObservableCollection<int>(a, b);
            var text = union.CreateTransform(i => "#" + i);
            var even = union.CreateFilteredCopyEvalOnce(i => i % 2 == 0);
            var readOnly = b.AsReadOnly();

            a.AddRange(new[] { 3, 4 });
            b.InsertRange(0, new[] { 8, 9 });
            a.RemoveRange(0, 1);

            Assert.Equal(new[] { 2, 3, 4, 8, 9, 10 }, union);
            Assert.Equal(new[] { "#2", "#3", "#4", "#8", "#9", "#10" }, text);
            Assert.Equal(new[] { 2, 4, 8, 10 }, even);
            Assert.Equal(new[] { 8, 9, 10 }, readOnly);
            // Repeated AsReadOnly calls must return the same wrapper instance, not a new one.
            Assert.Same(readOnly, b.AsReadOnly());
        }

        [Fact]
        public void BulkEventsCarryRealIndexes()
        {
            var c = new BulkObservableCollection<int>(Enumerable.Range(0, 10));
            var mirror = Mirror(c);
            var events = 0;
            c.CollectionChangedBulk += (s, e) => events++;

            // The three items are inserted at index 3 as one bulk event, not three. The collection
            // becomes [0,1,2,100,101,102,3,...,9].
            c.InsertRange(3, new[] { 100, 101, 102 });
            Assert.Equal(1, events);
            // Removes four items from index 1 (1, 2, 100, 101), leaving [0,102,3,4,5,6,7,8,9].
            c.RemoveRange(1, 4);
            // The values are given out of order, and 42 is not present. Removing 9, 5, 6 and 0
            // leaves [102,3,4,7,8]. The removed items lie in separate runs, so the mirror matches
            // only if every event names the right index.
            c.RemoveRange(new[] { 9, 5, 6, 0, 42 });
            c.Add(7);
            c.Insert(2, 8);
            c.Move(0, 3);
            c[1] = 55;
            c.RemoveAt(2);

            Assert.Equal(c, mirror);
        }

        [Fact]
        public void RemoveRangeThatDoesNotFitChangesNothing()
        {
            var a = new BulkObservableCollection<int>(new[] { 1, 2 });
            var union = new UnionBulkObservableCollection<int>(a);

            // Five items from index 1 do not fit in a two-item list. The call must throw before
            // changing anything, so neither the list nor the union that follows it sees a partial
            // removal.
            Assert.ThrowsAny<ArgumentException>(() => a.RemoveRange(1, 5));

            Assert.Equal(new[] { 1, 2 }, a);
            Assert.Equal(a, union);
        }

        [Fact]
        public void UnionFollowsASourceMovedEarlier()
        {
            var a = new BulkObservableCollection<int>(new[] { 1, 2 });
            var b = new BulkObservableCollection<int>(new[] { 3 });
            var c = new BulkObservableCollection<int>(new[] { 4, 5 });
            var sources = new BulkObservableCollection<IBulkObservableCollection<int>>(new IBulkObservableCollection<int>[] { a, b, c });
            var union = new UnionBulkObservableCollection<int>(sources);

            // The source list becomes [c,a,b], so the union must reorder whole blocks to
            // [4,5,1,2,3].
            sources.Move(2, 0);

            Assert.Equal(new[] { 4, 5, 1, 2, 3 }, union);
        }

        [Fact]
        public void UnionCopiesOutItsItems()
        {
            var union = new UnionBulkObservableCollection<int>(new BulkObservableCollection<int>(new[] { 1, 2 }));
            var copy = new BulkObservableCollection<int>();
            // The union is enumerated both as the input of AddRange and by ToArray. Both must
            // yield its items in order.
            copy.AddRange(union);

            Assert.Equal(new[] { 1, 2 }, union.ToArray());
            Assert.Equal(new[] { 1, 2 }, copy);
        }

        [Fact]
        public void ClearReportsTheOldItems()
        {
            var c = new BulkObservableCollection<string>(new[] { "a", "b", "c" });
            NotifyCollectionChangedEventArgs bulk = null;
            NotifyCollectionChangedEventArgs single = null;
            c.CollectionChangedBulk += (s, e) => bulk = e;
            c.CollectionChanged += (s, e) => single = e;

            c.Clear();

            // The bulk event reports a removal from index 0 with all three old items, so followers
            // know exactly what went. The standard event reports only a Reset.
            Assert.Equal(NotifyCollectionChangedAction.Remove, bulk.Action);
            Assert.Equal(0, bulk.OldStartingIndex);
            Assert.Equal(new[] { "a", "b", "c" }, bulk.OldItems.Cast<string>());
            Assert.Equal(NotifyCollectionChangedAction.Reset, single.Action);
        }

        [Fact]
        public void FilteredCopyFollowsAPropertyChange()
        {
            var x = new Item("x", true);
            var y = new Item("y", false);
            var z = new Item("z", true);
            var source = new BulkObservableCollection<Item>(new[] { x, y, z });
            // This copy re-runs the filter when an item raises PropertyChanged. The once copy
            // evaluates each item only on arrival and on ReapplyFilter.
            var onChanges = source.CreateFilteredCopyOnPropertyChanged(i => i.On);
            var once = source.CreateFilteredCopyEvalOnce(i => i.On);
            var mirror = Mirror(onChanges);

            // y joins the copy between x and z, at index 1, keeping source order. The mirror
            // checks that index.
            y.On = true;
            Assert.Equal(new[] { x, y, z }, onChanges);
            x.On = false;
            Assert.Equal(new[] { y, z }, onChanges);
            Assert.Equal(onChanges, mirror);

            // Evaluated once: only ReapplyFilter sees the changes.
            Assert.Equal(new[] { x, z }, once);
            once.ReapplyFilter();
            Assert.Equal(new[] { y, z }, once);

            // A removed item is no longer watched.
            source.Remove(y);
            y.On = false;
            Assert.Equal(new[] { z }, onChanges);
        }

        [Fact]
        public void TransformFollowsAnItemPropertyChange()
        {
            var x = new Item("x", false);
            var source = new BulkObservableCollection<Item>(new[] { x });
            // The second function recomputes an item's text when the item changes. The transform
            // built with only the first function keeps its original "xFalse".
            var text = source.CreateTransform(i => i.Name + i.On, (i, old) => i.Name + i.On);
            var fixedText = source.CreateTransform(i => i.Name + i.On);

            x.On = true;

            Assert.Equal(new[] { "xTrue" }, text);
            Assert.Equal(new[] { "xFalse" }, fixedText);
        }

        [Fact]
        public void UnionFollowsSourcesAddedAndRemoved()
        {
            var a = new BulkObservableCollection<int>(new[] { 1 });
            var b = new BulkObservableCollection<int>(new[] { 2, 3 });
            var c = new BulkObservableCollection<int>(new[] { 4 });
            var sources = new BulkObservableCollection<IBulkObservableCollection<int>>(new[] { a, c });
            var union = new UnionBulkObservableCollection<int>(sources);

            sources.Insert(1, b);
            Assert.Equal(new[] { 1, 2, 3, 4 }, union);
            sources.RemoveAt(0);
            a.Add(9);
            Assert.Equal(new[] { 2, 3, 4 }, union);
            b.Clear();
            Assert.Equal(new[] { 4 }, union);
        }

        /// <summary>Runs action on the dispatcher's thread and waits for it.</summary>
        private static void OnDispatcher(Dispatcher dispatcher, Action action)
        {
            // The event is set only after action returns. A dispatcher that does not run the
            // action within five seconds fails the assertion instead of hanging the test.
            var done = new ManualResetEventSlim();
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { action(); done.Set(); }));
            Assert.True(done.Wait(5000));
        }

        [Fact]
        public void DispatchedCopyFollowsTheSourceOnItsDispatcher()
        {
            // A thread that runs a dispatcher, as the program's UI thread would.
            Dispatcher dispatcher = null;
            // The thread records its dispatcher, signals started, then runs a message loop in
            // PushFrame until frame.Continue is cleared in the finally block. As a background
            // thread it cannot keep the test process alive.
            var frame = new DispatcherFrame();
            var started = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                started.Set();
                Dispatcher.PushFrame(frame);
            });
            thread.IsBackground = true;
            thread.Start();
            started.Wait();
            try
            {
                var syncLock = new object();
                var source = new BulkObservableCollection<int>(new[] { 1, 2 });
                DispatchedBulkObservableCollection<int> copy = null;
                var copyThreads = new List<int>();
                OnDispatcher(dispatcher, () =>
                {
                    // The copy is created on the dispatcher thread, under the same lock the test
                    // holds while it changes the source.
                    lock (syncLock)
                        copy = source.CreateDispatchedCopy(syncLock);
                    copy.CollectionChangedBulk += (s, e) => copyThreads.Add(Thread.CurrentThread.ManagedThreadId);
                });

                lock (syncLock)
                {
                    // Trace: [1,2,3,4], then [2,3,4], then [], then [5]. That is four changes, so
                    // four bulk events are expected on the copy, each on the dispatcher thread.
                    source.AddRange(new[] { 3, 4 });
                    source.RemoveRange(0, 1);
                    source.Clear();
                    source.Add(5);
                }

                int[] seen = null;
                OnDispatcher(dispatcher, () => seen = copy.ToArray());
                Assert.Equal(new[] { 5 }, seen);
                Assert.Equal(4, copyThreads.Count);
                Assert.All(copyThreads, id => Assert.Equal(thread.ManagedThreadId, id));

                // After Dispose the copy stops following the source, so the 6 added next never
                // appears in it.
                copy.Dispose();
                lock (syncLock)
                    source.Add(6);
                OnDispatcher(dispatcher, () => seen = copy.ToArray());
                Assert.Equal(new[] { 5 }, seen);
            }
            finally
            {
                // Runs in finally so the dispatcher thread's loop ends even when an assertion
                // fails.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
            }
        }
    }
}
