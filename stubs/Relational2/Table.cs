// Stand-in for the Relational2 library: mutable base tables and their column lists (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relational2
{
    /// <summary>Typed column list of a table, built fluently.</summary>
    public class TableDesc
    {
        private readonly List<string> names = new List<string>();
        private readonly List<Type> types = new List<Type>();

        public TableDesc AddColumn<T>(string name)
        {
            if (names.Contains(name))
            {
                throw new ArgumentException("Column '" + name + "' is already in the table description.");
            }
            names.Add(name);
            types.Add(typeof(T));
            return this;
        }

        internal string[] Names
        {
            get { return names.ToArray(); }
        }

        internal Type[] Types
        {
            get { return types.ToArray(); }
        }
    }

    /// <summary>
    /// A base table: the only relation that changes. Rows keep insertion order; every change is
    /// announced to the observers of the table and of every relation derived from it.
    /// </summary>
    public class Table : Relation
    {
        private readonly Type[] types;
        private readonly List<RTuple> rows = new List<RTuple>();

        public Table(TableDesc desc)
            : base(desc.Names, new Relation[0])
        {
            types = desc.Types;
        }

        internal override List<RTuple> ComputeRows()
        {
            lock (rows)
            {
                return new List<RTuple>(rows);
            }
        }

        /// <summary>
        /// Adds one row from an object's properties or an RTuple's columns. Each value goes to
        /// the column of the same name (case ignored); a value whose name matches no column goes
        /// to the column at its own position; columns given no value hold default(type).
        /// </summary>
        public void Insert(object values)
        {
            var pairs = ColumnValues.Read(values);
            var row = new object[Columns.Length];
            var filled = new bool[Columns.Length];
            var placed = new bool[pairs.Count];
            for (int i = 0; i < pairs.Count; i++)
            {
                int column = ColumnIndex(pairs[i].Key);
                if (column >= 0 && !filled[column])
                {
                    row[column] = ColumnValues.Convert(pairs[i].Value, types[column], Columns[column]);
                    filled[column] = placed[i] = true;
                }
            }
            for (int i = 0; i < pairs.Count && i < Columns.Length; i++)
            {
                if (!placed[i] && !filled[i])
                {
                    row[i] = ColumnValues.Convert(pairs[i].Value, types[i], Columns[i]);
                    filled[i] = true;
                }
            }
            for (int c = 0; c < Columns.Length; c++)
            {
                if (!filled[c])
                {
                    row[c] = ColumnValues.Default(types[c]);
                }
            }
            lock (rows)
            {
                rows.Add(new RTuple(Columns, row));
            }
            Refresh();
        }

        /// <summary>Removes every row the predicate accepts.</summary>
        public void Delete(Func<dynamic, bool> predicate)
        {
            int removed;
            lock (rows)
            {
                removed = rows.RemoveAll(row => predicate(row));
            }
            if (removed > 0)
            {
                Refresh();
            }
        }

        /// <summary>
        /// In every row the predicate accepts, replaces the columns named by newValues (an
        /// object's properties or an RTuple's columns, names matched ignoring case). Observers
        /// see the old rows removed and the new rows added in one change.
        /// </summary>
        public void Update(Func<dynamic, bool> predicate, object newValues)
        {
            var pairs = ColumnValues.Read(newValues);
            var columns = pairs.Select(p => ColumnIndex(p.Key)).ToArray();
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i] < 0)
                {
                    throw new ArgumentException("The table has no column '" + pairs[i].Key + "'.");
                }
            }
            var values = columns.Select((c, i) => ColumnValues.Convert(pairs[i].Value, types[c], Columns[c])).ToArray();
            lock (rows)
            {
                for (int r = 0; r < rows.Count; r++)
                {
                    if (predicate(rows[r]))
                    {
                        var row = rows[r];
                        for (int i = 0; i < columns.Length; i++)
                        {
                            row = row.With(columns[i], Columns[columns[i]], values[i]);
                        }
                        rows[r] = row;
                    }
                }
            }
            Refresh();
        }

        private int ColumnIndex(string name)
        {
            int index = Array.IndexOf(Columns, name);
            return index >= 0 ? index : Array.FindIndex(Columns, c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
