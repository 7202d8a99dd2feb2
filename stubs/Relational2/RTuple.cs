// Stand-in for the Relational2 library: one row of named values, compared by value (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Relational2
{
    /// <summary>
    /// One row: column names with their values, in column order. Columns can be read with Get or
    /// as dynamic members (row.startTime). Two rows are equal when they have the same column
    /// names in the same order and equal values.
    /// </summary>
    public class RTuple : DynamicObject
    {
        private readonly string[] names;
        private readonly object[] values;

        internal RTuple(string[] names, object[] values)
        {
            this.names = names;
            this.values = values;
        }

        /// <summary>
        /// Builds a row from the public properties of an object (an anonymous object gives its
        /// properties in declaration order) or copies another RTuple.
        /// </summary>
        public RTuple(object anonymousValues)
        {
            var pairs = ColumnValues.Read(anonymousValues);
            names = pairs.Select(p => p.Key).ToArray();
            values = pairs.Select(p => p.Value).ToArray();
        }

        public static RTuple MakeSingle(string column, object value)
        {
            return new RTuple(new[] { column }, new[] { value });
        }

        public object Get(string column)
        {
            int index = IndexOf(column, false);
            if (index < 0)
            {
                throw new KeyNotFoundException("The row " + this + " has no column '" + column + "'.");
            }
            return values[index];
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            int index = IndexOf(binder.Name, binder.IgnoreCase);
            result = index >= 0 ? values[index] : null;
            return index >= 0;
        }

        internal int Count
        {
            get { return names.Length; }
        }

        internal string NameAt(int index)
        {
            return names[index];
        }

        internal object ValueAt(int index)
        {
            return values[index];
        }

        internal int IndexOf(string name, bool ignoreCase)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Equals(names[i], name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Same row with one column replaced, or appended when index is Count.</summary>
        internal RTuple With(int index, string name, object value)
        {
            int count = Math.Max(names.Length, index + 1);
            var newNames = new string[count];
            var newValues = new object[count];
            Array.Copy(names, newNames, names.Length);
            Array.Copy(values, newValues, values.Length);
            newNames[index] = name;
            newValues[index] = value;
            return new RTuple(newNames, newValues);
        }

        internal RTuple Project(int[] indexes)
        {
            return new RTuple(indexes.Select(i => names[i]).ToArray(), indexes.Select(i => values[i]).ToArray());
        }

        internal RTuple Concat(RTuple other, int[] otherIndexes)
        {
            return new RTuple(names.Concat(otherIndexes.Select(i => other.names[i])).ToArray(),
                              values.Concat(otherIndexes.Select(i => other.values[i])).ToArray());
        }

        public override bool Equals(object obj)
        {
            var other = obj as RTuple;
            if (other == null || other.names.Length != names.Length)
            {
                return false;
            }
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != other.names[i] || !Equals(values[i], other.values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < names.Length; i++)
            {
                hash = hash * 31 + names[i].GetHashCode();
                hash = hash * 31 + (values[i] == null ? 0 : values[i].GetHashCode());
            }
            return hash;
        }

        public override string ToString()
        {
            var text = new StringBuilder("{");
            for (int i = 0; i < names.Length; i++)
            {
                text.Append(i == 0 ? "" : ", ").Append(names[i]).Append('=').Append(values[i]);
            }
            return text.Append('}').ToString();
        }
    }

    /// <summary>Reads named values from objects and fits values to column types.</summary>
    internal static class ColumnValues
    {
        /// <summary>
        /// The name/value pairs of an RTuple (column order) or of an object's public properties
        /// (for an anonymous object the order of its constructor parameters, which is the order
        /// they were written in).
        /// </summary>
        public static List<KeyValuePair<string, object>> Read(object source)
        {
            var result = new List<KeyValuePair<string, object>>();
            if (source == null)
            {
                return result;
            }
            var tuple = source as RTuple;
            if (tuple != null)
            {
                for (int i = 0; i < tuple.Count; i++)
                {
                    result.Add(new KeyValuePair<string, object>(tuple.NameAt(i), tuple.ValueAt(i)));
                }
                return result;
            }

            var properties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.MetadataToken)
                .ToList();
            var constructor = source.GetType().GetConstructors().FirstOrDefault(c =>
                c.GetParameters().Length == properties.Count &&
                c.GetParameters().All(a => properties.Any(p => p.Name == a.Name)));
            if (constructor != null)
            {
                properties = constructor.GetParameters().Select(a => properties.First(p => p.Name == a.Name)).ToList();
            }
            foreach (var property in properties)
            {
                result.Add(new KeyValuePair<string, object>(property.Name, property.GetValue(source, null)));
            }
            return result;
        }

        public static object Default(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>The value as the given type: kept when it already is one, else converted.</summary>
        public static object Convert(object value, Type type, string column)
        {
            if (value == null)
            {
                return Default(type);
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("Value '" + value + "' does not fit column '" + column + "' of type " + type.Name + ".");
        }
    }
}
