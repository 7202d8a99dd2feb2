using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DraviDor.ReactiveModel;
using Xunit;

namespace DraviDor.Tests
{
    public class ReactiveModelTests
    {
        [Fact]
        public void ObservableSetAppliesRemovalsBeforeAdditions()
        {
            var set = new ObservableSet<string>();
            set.ChangesIn.OnNext(new SetDelta(new[] { "a", "b" }, null));
            var deltas = new List<SetDelta>();
            set.ChangesOut.Subscribe(deltas.Add);

            set.ChangesIn.OnNext(new SetDelta(new[] { "b", "c" }, new[] { "a", "b" }));

            Assert.Equal(new[] { "b", "c" }, set.OrderBy(x => x));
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

            value.Current = 1;
            value.Current = 2;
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
            var subscription = value.Subscribe(seen.Add);

            value.Current = "second";
            subscription.Dispose();
            value.Current = "third";

            Assert.Equal(new[] { "first", "second" }, seen);
        }
    }
}
