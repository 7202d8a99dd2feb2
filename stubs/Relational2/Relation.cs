// Stand-in for the Relational2 library: live read-only relations and their operators (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relational2
{
    /// <summary>
    /// A live, read-only list of rows. Every operator returns a new relation that is computed
    /// from its inputs whenever it is read, so it always reflects the current tables. A
    /// subscriber first gets the current rows as one change, then the rows added and removed by
    /// every later change of the inputs, synchronously on the thread that made the change.
    /// </summary>
    public abstract class Relation : IObservable<RelationChange>
    {
        private readonly object gate = new object();
        private readonly Relation[] inputs;
        private readonly List<IObserver<RelationChange>> observers = new List<IObserver<RelationChange>>();
        private readonly List<IDisposable> inputLinks = new List<IDisposable>();
        // The rows last announced to observers; null while nobody observes this relation.
        private List<RTuple> published;

        internal Relation(string[] columns, Relation[] inputs)
        {
            Columns = columns;
            this.inputs = inputs;
        }

        internal string[] Columns { get; private set; }

        /// <summary>The current rows, worked out afresh from the tables.</summary>
        internal abstract List<RTuple> ComputeRows();

        /// <summary>Snapshot of the rows, in insertion order.</summary>
        public IEnumerable<dynamic> Tuples
        {
            get { return ComputeRows(); }
        }

        public Relation Where(Func<dynamic, bool> predicate)
        {
            return new DerivedRelation(Columns, new[] { this },
                () => ComputeRows().Where(row => predicate(row)).ToList());
        }

        /// <summary>Only the named columns, in the order given.</summary>
        public Relation Select(params string[] columns)
        {
            int[] indexes = columns.Select(IndexOf).ToArray();
            return new DerivedRelation(columns.ToArray(), new[] { this },
                () => ComputeRows().Select(row => row.Project(indexes)).ToList());
        }

        /// <summary>Adds the column (or replaces it, if it exists) with f(row) for every row.</summary>
        public Relation Calculate<T>(string column, Func<dynamic, T> f)
        {
            int index = Array.IndexOf(Columns, column);
            if (index < 0)
            {
                index = Columns.Length;
            }
            string[] columns = Columns.Take(index).Concat(new[] { column }).Concat(Columns.Skip(index + 1)).ToArray();
            return new DerivedRelation(columns, new[] { this },
                () => ComputeRows().Select(row => row.With(index, column, (object)f(row))).ToList());
        }

        /// <summary>
        /// Natural inner join: pairs of rows that agree on every column both sides have; the
        /// result has this relation's columns followed by the other's remaining columns.
        /// </summary>
        public Relation Join(Relation other)
        {
            string[] common = Columns.Where(c => other.Columns.Contains(c)).ToArray();
            int[] leftKeys = common.Select(IndexOf).ToArray();
            int[] rightKeys = common.Select(other.IndexOf).ToArray();
            int[] rightRest = Enumerable.Range(0, other.Columns.Length).Where(i => !common.Contains(other.Columns[i])).ToArray();
            string[] columns = Columns.Concat(rightRest.Select(i => other.Columns[i])).ToArray();
            return new DerivedRelation(columns, new[] { this, other }, () =>
            {
                var right = other.ComputeRows();
                var result = new List<RTuple>();
                foreach (var l in ComputeRows())
                {
                    foreach (var r in right)
                    {
                        bool match = true;
                        for (int k = 0; k < leftKeys.Length && match; k++)
                        {
                            match = Equals(l.ValueAt(leftKeys[k]), r.ValueAt(rightKeys[k]));
                        }
                        if (match)
                        {
                            result.Add(l.Concat(r, rightRest));
                        }
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// One row with the single column: the fold of all rows, starting at seed (the seed
        /// itself when there are no rows).
        /// </summary>
        public Relation Aggregate<T>(string column, T seed, Func<T, dynamic, T> f)
        {
            return new DerivedRelation(new[] { column }, new[] { this }, () =>
            {
                T acc = seed;
                foreach (var row in ComputeRows())
                {
                    acc = f(acc, row);
                }
                return new List<RTuple> { RTuple.MakeSingle(column, acc) };
            });
        }

        /// <summary>First column of the first row, or default(T) when there is no row.</summary>
        public T FirstCellOrDefault<T>()
        {
            object value = FirstCell();
            return value == null ? default(T) : (T)ColumnValues.Convert(value, typeof(T), Columns.FirstOrDefault());
        }

        /// <summary>First column of the first row, or null when there is no row.</summary>
        public object FirstCell()
        {
            var rows = ComputeRows();
            return rows.Count == 0 || rows[0].Count == 0 ? null : rows[0].ValueAt(0);
        }

        public IDisposable Subscribe(IObserver<RelationChange> observer)
        {
            List<RTuple> current;
            lock (gate)
            {
                if (observers.Count == 0)
                {
                    // Changes of the inputs arriving while linking are ignored (published is
                    // still null); the rows are read once everything is linked.
                    foreach (var input in inputs)
                    {
                        inputLinks.Add(input.Subscribe(new ActionObserver(change => Refresh())));
                    }
                    published = ComputeRows();
                }
                observers.Add(observer);
                current = published;
            }
            observer.OnNext(new RelationChange(current, new List<RTuple>()));
            return new Unsubscriber(this, observer);
        }

        /// <summary>
        /// Recomputes the rows and tells the observers what was added and removed, if anything.
        /// </summary>
        internal void Refresh()
        {
            RelationChange change;
            IObserver<RelationChange>[] targets;
            lock (gate)
            {
                if (published == null)
                {
                    return;
                }
                var rows = ComputeRows();
                change = Difference(published, rows);
                published = rows;
                targets = observers.ToArray();
            }
            if (change != null)
            {
                foreach (var target in targets)
                {
                    target.OnNext(change);
                }
            }
        }

        internal int IndexOf(string column)
        {
            int index = Array.IndexOf(Columns, column);
            if (index < 0)
            {
                throw new ArgumentException("The relation has no column '" + column + "' (columns: " + string.Join(", ", Columns) + ").");
            }
            return index;
        }

        private void Unsubscribe(IObserver<RelationChange> observer)
        {
            lock (gate)
            {
                if (!observers.Remove(observer) || observers.Count > 0)
                {
                    return;
                }
                foreach (var link in inputLinks)
                {
                    link.Dispose();
                }
                inputLinks.Clear();
                published = null;
            }
        }

        /// <summary>Multiset difference of two row lists, or null when they hold the same rows.</summary>
        private static RelationChange Difference(List<RTuple> before, List<RTuple> after)
        {
            var counts = new Dictionary<RTuple, int>();
            foreach (var row in before)
            {
                int n;
                counts.TryGetValue(row, out n);
                counts[row] = n + 1;
            }
            var added = new List<RTuple>();
            foreach (var row in after)
            {
                int n;
                if (counts.TryGetValue(row, out n) && n > 0)
                {
                    counts[row] = n - 1;
                }
                else
                {
                    added.Add(row);
                }
            }
            var removed = new List<RTuple>();
            foreach (var row in before)
            {
                int n = counts[row];
                if (n > 0)
                {
                    counts[row] = n - 1;
                    removed.Add(row);
                }
            }
            return added.Count == 0 && removed.Count == 0 ? null : new RelationChange(added, removed);
        }

        private class Unsubscriber : IDisposable
        {
            private Relation relation;
            private readonly IObserver<RelationChange> observer;

            public Unsubscriber(Relation relation, IObserver<RelationChange> observer)
            {
                this.relation = relation;
                this.observer = observer;
            }

            public void Dispose()
            {
                var r = System.Threading.Interlocked.Exchange(ref relation, null);
                if (r != null)
                {
                    r.Unsubscribe(observer);
                }
            }
        }
    }

    /// <summary>A relation computed by an operator from its inputs.</summary>
    internal class DerivedRelation : Relation
    {
        private readonly Func<List<RTuple>> compute;

        public DerivedRelation(string[] columns, Relation[] inputs, Func<List<RTuple>> compute)
            : base(columns, inputs)
        {
            this.compute = compute;
        }

        internal override List<RTuple> ComputeRows()
        {
            return compute();
        }
    }

    /// <summary>The rows one change added to and removed from a relation.</summary>
    public class RelationChange
    {
        internal RelationChange(List<RTuple> added, List<RTuple> removed)
        {
            ItemsAdded = added.AsReadOnly();
            ItemsRemoved = removed.AsReadOnly();
        }

        public IEnumerable<RTuple> ItemsAdded { get; private set; }

        public IEnumerable<RTuple> ItemsRemoved { get; private set; }
    }

    internal class ActionObserver : IObserver<RelationChange>
    {
        private readonly Action<RelationChange> handler;

        public ActionObserver(Action<RelationChange> handler)
        {
            this.handler = handler;
        }

        public void OnNext(RelationChange value)
        {
            handler(value);
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
