/*
 * Tests weak event subscriptions and the delayed event queue. Source implements its event with
 * explicit add and remove, so HandlerCount shows whether a subscription is still attached. A
 * subscription returns a disposable scope that detaches it. One created on a thread that has ended
 * must not keep its target alive, and it detaches itself on the first event after the target is
 * collected. The last test checks that DelayedEventQueue holds enqueued events for its delay and
 * delivers them together in one DeQueued batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using BelveTor.Common.Collections;
using BelveTor.Common.WeakEvents;
using Xunit;

namespace BelveTor.Tests
{
    public class WeakEventsTests
    {
        private class Source : INotifyPropertyChanged
        {
            private PropertyChangedEventHandler _propertyChanged;
            public int HandlerCount { get { return _propertyChanged == null ? 0 : _propertyChanged.GetInvocationList().Length; } }
            public event PropertyChangedEventHandler PropertyChanged
            {
                add { _propertyChanged += value; }
                remove { _propertyChanged -= value; }
            }
            public void Raise(string name) { _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
        }

        private class Target
        {
            public readonly List<string> Heard = new List<string>();
        }

        [Fact]
        public void WeakSubscriptionEndsWhenItsScopeIsDisposed()
        {
            var source = new Source();
            var target = new Target();
            // The handler receives the target as its first argument, so the lambda needs no
            // captured reference that would keep the target alive.
            var scope = source.PropertyChangedWeakSubscribe(target, (t, s, e) => t.Heard.Add(e.PropertyName));

            source.Raise("A");
            scope.Dispose();
            source.Raise("B");
            // A second Dispose must do nothing and must not throw.
            scope.Dispose();

            Assert.Equal(new[] { "A" }, target.Heard);
            Assert.Equal(0, source.HandlerCount);
        }

        [Fact]
        public void BulkCollectionWeakSubscriptionHearsBulkEvents()
        {
            var source = new BulkObservableCollection<int>();
            var target = new Target();
            // "0:3" means start index 0 and three new items, so the whole AddRange arrives as one
            // event. The Add(4) after the using block is not heard.
            using (source.CollectionChangedBulkWeakSubscribe(target, (t, s, e) => t.Heard.Add(e.NewStartingIndex + ":" + e.NewItems.Count)))
            {
                source.AddRange(new[] { 1, 2, 3 });
            }
            source.Add(4);

            Assert.Equal(new[] { "0:3" }, target.Heard);
        }

        /// <summary>
        /// NoInlining keeps this method's frame separate from the test's, so no local in the test
        /// method holds the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference SubscribeOnOtherThread(Source source)
        {
            WeakReference weak = null;
            // Made on a thread that then ends, so no stack keeps the target.
            var thread = new Thread(() =>
            {
                var target = new Target();
                source.PropertyChangedWeakSubscribe(target, (t, s, e) => t.Heard.Add(e.PropertyName));
                // Only this weak reference leaves the thread.
                weak = new WeakReference(target);
            });
            thread.Start();
            thread.Join();
            return weak;
        }

        [Fact]
        public void SubscriptionDoesNotKeepItsTargetAliveAndDetachesAfterwards()
        {
            var source = new Source();
            var weak = SubscribeOnOtherThread(source);

            // At most ten collect-and-finalize rounds, stopping as soon as the target is gone.
            for (var i = 0; i < 10 && weak.IsAlive; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.False(weak.IsAlive);
            // The handler is still attached after its target is collected. Only the next raise
            // finds the target gone and removes the handler.
            Assert.Equal(1, source.HandlerCount);

            source.Raise("A");
            Assert.Equal(0, source.HandlerCount);
        }

        [Fact]
        public void DelayedEventQueueDeliversQueuedEventsInOneBatch()
        {
            // Events are held for 100 ms before delivery.
            var queue = new DelayedEventQueue("test", TimeSpan.FromMilliseconds(100));
            var batches = new List<object[]>();
            var delivered = new SemaphoreSlim(0);
            queue.DeQueued += (s, e) =>
            {
                lock (batches)
                    batches.Add(((DelayedEventQueue.EventsPurgedArgs)e).Infos.Select(i => i.Sender).ToArray());
                delivered.Release();
            };

            queue.Enqueue("a", EventArgs.Empty);
            queue.Enqueue("b", EventArgs.Empty);
            // The events stay queued until the delay passes.
            Assert.True(queue.HasQueuedItems);
            Assert.True(delivered.Wait(5000));
            Assert.False(queue.HasQueuedItems);

            queue.Enqueue("c", EventArgs.Empty);
            Assert.True(delivered.Wait(5000));

            // a and b were enqueued together and arrive as one batch. c was enqueued after that
            // delivery and arrives in a second batch.
            Assert.Equal(new[] { "a", "b" }, batches[0]);
            Assert.Equal(new[] { "c" }, batches[1]);
        }
    }
}
