using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DraviDor.Controllers.ClipsScreenCtrl;
using DraviDor.ReactiveModel;
using DraviDor.ReactiveModelView;
using Xunit;

namespace DraviDor.Tests
{
    public class ReactiveModelTests
    {
        [Fact]
        public void ObservableSetAppliesRemovalsBeforeAdditions()
        {
            var set = new ObservableSet<string>();
            // The set is seeded before the subscription, so the recorded deltas hold only the one
            // that follows.
            set.ChangesIn.OnNext(new SetDelta(new[] { "a", "b" }, null));
            var deltas = new List<SetDelta>();
            set.ChangesOut.Subscribe(deltas.Add);

            // "b" is both removed and added. Removals go first, so "b" stays and the set ends as
            // {b, c}. If additions went first, "b" would be added and then removed, leaving {c}.
            set.ChangesIn.OnNext(new SetDelta(new[] { "b", "c" }, new[] { "a", "b" }));

            Assert.Equal(new[] { "b", "c" }, set.OrderBy(x => x));
            // One incoming delta gives exactly one outgoing delta, even when it both adds and
            // removes.
            Assert.Single(deltas);
        }

        [Fact]
        public void ObservableSetClearReportsTheItemsItHeld()
        {
            var set = new ObservableSet<int>();
            set.Add(1);
            set.Add(2);
            SetDelta cleared = null;
            set.ChangesOut.Subscribe(d => cleared = d);

            set.Clear();

            Assert.Equal(0, set.Count);
            // RemovedItems holds objects, hence the object[] expectation. OrderBy is there because
            // the set keeps no order.
            Assert.Equal(new object[] { 1, 2 }, cleared.RemovedItems.OrderBy(x => x));
            Assert.Empty(cleared.AddedItems);
        }

        [Fact]
        public void AnonymousValueOverValueNotifiesOnlyOnChangeAndDropsHandlerOnCancel()
        {
            var value = new Value<int>(1);
            var anonymous = new AnonymousValue<int>(() => value.Current * 10, value.Listen);
            var lifetime = new CancellationTokenSource();
            var latest = new List<int>();
            var listened = 0;
            anonymous.LatestValue(lifetime.Token, latest.Add);
            anonymous.Listen(lifetime.Token, () => listened++);

            // Setting 1 again changes nothing, so nothing fires. The 10 in latest is the value
            // LatestValue delivers at once on subscribing, and only the step to 2 reaches the
            // listener.
            value.Current = 1;
            value.Current = 2;
            // After the cancel, neither handler sees the step to 3.
            lifetime.Cancel();
            value.Current = 3;

            Assert.Equal(new[] { 10, 20 }, latest);
            Assert.Equal(1, listened);
        }

        [Fact]
        public void ValueSubscribeReplaysTheCurrentValue()
        {
            var value = new Value<string>("first");
            var seen = new List<string>();
            // Subscribe hands over "first" at once, before any change.
            var subscription = value.Subscribe(seen.Add);

            value.Current = "second";
            subscription.Dispose();
            value.Current = "third";

            Assert.Equal(new[] { "first", "second" }, seen);
        }

        [Fact]
        public void PlaybackStopCalledFromItsContinuationRunsTheContinuationOnce()
        {
            var playback = new PlaybackModel();
            var continuations = 0;
            playback.Play(TimeSpan.Zero, () =>
            {
                continuations++;
                if (continuations == 1)
                {
                    playback.Stop();
                }
            });

            // Stop runs the continuation, and the continuation calls Stop again. The count stays
            // at 1 only if the nested call does not run it a second time.
            playback.Stop();

            Assert.Equal(1, continuations);
            Assert.False(playback.IsPlaying);
        }

        [Fact]
        public void ReadOnlyCollectionReportsAnItemChangeAsReplace()
        {
            var changes = new Subject<CollectionChange<string>>();
            var collection = new FRPReadOnlyCollection<string>(changes);
            // The item is added before the handler is attached, so raised captures only the
            // change.
            changes.OnNext(new ItemAdded<string>("a", 0));
            NotifyCollectionChangedEventArgs raised = null;
            collection.CollectionChanged += (s, e) => raised = e;

            // A change at index 0 swaps "a" for "b" and is raised as a Replace that carries the
            // old item.
            changes.OnNext(new ItemChanged<string>("b", 0));

            Assert.Equal(new[] { "b" }, collection);
            Assert.Equal(NotifyCollectionChangedAction.Replace, raised.Action);
            Assert.Equal("a", raised.OldItems[0]);
        }

        [Fact]
        public void ReadWriteCollectionReportsTheIndexItInsertedAt()
        {
            var changes = new Subject<NotifyCollectionChangedEventArgs>();
            var collection = new FRPReadWriteCollection(changes);
            changes.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, "a", 0));
            NotifyCollectionChangedEventArgs raised = null;
            collection.CollectionChanged += (s, e) => raised = e;

            // The event claims index 5, but the collection holds one item. "b" goes in at index 1,
            // and that is the index reported.
            changes.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, "b", 5));

            Assert.Equal(new object[] { "a", "b" }, collection);
            Assert.Equal(1, raised.NewStartingIndex);
        }

        [Fact]
        public void ReadWriteCollectionSkipsRemovalOfAnItemItDoesNotHold()
        {
            var changes = new Subject<NotifyCollectionChangedEventArgs>();
            var collection = new FRPReadWriteCollection(changes);
            changes.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, "a", 0));

            // "x" is not held, so this removal is skipped. It neither throws nor removes whatever
            // sits at index 0.
            changes.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, "x", 0));
            changes.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, "a", 0));

            Assert.Empty(collection);
        }

        [Fact]
        public void DisposingTheViewModelEndsItsReadWriteCollectionSubscription()
        {
            var changes = new Subject<NotifyCollectionChangedEventArgs>();
            var viewModel = new FRPViewModel();
            viewModel.RegisterReadWriteCollection("Items", changes);

            viewModel.Dispose();

            // No observers left means Dispose ended the subscription made by the registration.
            Assert.False(changes.HasObservers);
        }
    }
}
