/*
 * Filters strings down to those double.TryParse accepts, emitting each as a double and silently
 * dropping the rest.
 */
using System;
using System.Reactive.Linq;

namespace DraviDor.ReactiveModelView {
	public static class ParsingExtensions {
	
		public static IObservable<double> ToDoubleWhereValid (this IObservable<string> source) {
			double val;
			return from x in source
				where double.TryParse(x, out val) 
				select double.Parse(x);
		}
		
	
	}
}
