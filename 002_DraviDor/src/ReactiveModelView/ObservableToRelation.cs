/*
 * Exposes the latest value of an observable as a one-column relation with at most one row. The
 * first value inserts the row, and each later value overwrites every existing row with the new
 * tuple. CreateForVm adds the subscription to the view model's dispose list, so the relation stops
 * updating when the view model is disposed.
 */
using System;
using Relational2;
using System.Reactive.Linq;
using System.Reactive;
using System.Linq;

namespace DraviDor.ReactiveModelView {
    public static class ObservableToRelation {
		
		public static Tuple<Relation, IDisposable> Create<T>(IObservable<T> source, string columnName) {
			var table = new Table(new TableDesc().AddColumn<T>(columnName));
			var listener = source.Subscribe(x => {
				var tuple = RTuple.MakeSingle(columnName, x);
				if (table.Tuples.Any()) {
					table.Update(_ => true, tuple);
				} else {
					table.Insert(tuple);
				}
			});
			// The caller owns Item2; disposing it stops updates to the relation.
			return Tuple.Create((Relation)table, listener);
		}
		
		public static Relation CreateForVm<T>(FRPViewModel vm, IObservable<T> source, string columnName) {
			var rel = Create(source, columnName);
			vm.AddToDisposeList(rel.Item2);
			return rel.Item1;
		}
		
    }
}
