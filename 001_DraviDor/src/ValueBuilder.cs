/*
 * Creates Value<T> holders that follow a source until the lifetime token is cancelled: an
 * observable, one column of a relation, or two other values combined by a function. Each holder
 * starts from a given or computed value and then overwrites Current on every change.
 */
using Relational2;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using DraviDor.ReactiveModel;

namespace DraviDor
{
    public static class ValueBuilder
    {
        public static Value<T> FromObservable<T>(CancellationToken lifetime, IObservable<T> source, T initialValue)
        {
            var result = new Value<T>(initialValue);
            source.Subscribe(value =>
            {
                result.Current = value;
            }, lifetime);
            return result;
        }

        public static Value<T> FromSingleRelation<T>(CancellationToken lifetime, Relation relation, string column, T initialValue)
        {
            var result = new Value<T>(initialValue);
            if (relation.Tuples.Any())
            {
                // Takes the column from the first tuple, if there is one. The cast must match the
                // stored type or it throws.
                result.Current = (T) relation.Tuples.First().Get(column);
            }
            RelationObserver.RelationSubscribe(
                lifetime,
                relation,
                change =>
                {
                    // Only additions are applied, and removals leave Current as it is. When one
                    // change adds several tuples, the last one wins.
                    foreach (var added in change.ItemsAdded)
                    {
                        result.Current = (T)added.Get(column);
                    }
                }
            );
            return result;
        }

        public static Value<TOut> Merge<T1, T2, TOut>(
            CancellationToken lifetime,
            Value<T1> value1,
            Value<T2> value2,
            Func<T1, T2, TOut> mergeFunc)
        {
            var result = new Value<TOut>(mergeFunc(value1.Current, value2.Current));
            // Both handlers ignore the value passed in and recompute from both Currents, so a
            // change on either side refreshes the result.
            value1.LatestValue(lifetime, a =>
            {
                result.Current = mergeFunc(value1.Current, value2.Current);
            });
            value2.LatestValue(lifetime, a =>
            {
                result.Current = mergeFunc(value1.Current, value2.Current);
            });
            return result;
        }
    }
}
