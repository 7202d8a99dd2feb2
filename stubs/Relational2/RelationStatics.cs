// Stand-in for the Relational2 library: subscribing to relations and combining them (only the members DraviDor calls).
using System;
using System.Linq;
using System.Threading;

namespace Relational2
{
    public static class RelationObserver
    {
        /// <summary>
        /// Calls handler with the current rows (as one change of added rows) and then with every
        /// change of the relation, until lifetime is cancelled.
        /// </summary>
        public static void RelationSubscribe(CancellationToken lifetime, Relation relation, Action<RelationChange> handler)
        {
            if (lifetime.IsCancellationRequested)
            {
                return;
            }
            var subscription = relation.Subscribe(new ActionObserver(handler));
            lifetime.Register(subscription.Dispose);
        }
    }

    public static class RelationComposition
    {
        /// <summary>
        /// All rows of the relations, one after the other. Every relation must have the first
        /// one's columns (in any order); rows are put in the first one's column order.
        /// </summary>
        public static Relation Union(params Relation[] relations)
        {
            if (relations == null || relations.Length == 0)
            {
                throw new ArgumentException("Union needs at least one relation.");
            }
            string[] columns = relations[0].Columns;
            int[][] orders = relations.Select(r =>
            {
                if (r.Columns.Length != columns.Length)
                {
                    throw new ArgumentException("Union of relations with different columns: " +
                        string.Join(", ", columns) + " and " + string.Join(", ", r.Columns) + ".");
                }
                return columns.Select(r.IndexOf).ToArray();
            }).ToArray();
            return new DerivedRelation(columns, relations.ToArray(), () => relations
                .SelectMany((r, i) => r.ComputeRows().Select(row => row.Project(orders[i])))
                .ToList());
        }
    }
}
