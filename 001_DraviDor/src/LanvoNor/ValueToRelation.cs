/*
 * Mirrors a reactive Value into a one-column Table whose single row holds the latest value.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DraviDor.ReactiveModel;
using System.Reactive.Linq;
using Relational2;
using System.Reactive;

namespace LanvoNor
{
	public static class ValueToRelation
	{
		public static Relation AsRelation<T>(this Value<T> value, string columnName)
		{
			var rel = new Table(new TableDesc().AddColumn<T>(columnName));
			value.Subscribe(x =>
			{
				// The old row is deleted by reference only after the new one is inserted, so once
				// a value arrives the table never becomes empty.
				object oldRow = rel.Tuples.FirstOrDefault();

				rel.Insert(RTuple.MakeSingle(columnName, x));
				
				if (oldRow != null)
				{
					rel.Delete(tuple => (object)tuple == oldRow);
				}
			});
			return rel;
		}
	}
}
