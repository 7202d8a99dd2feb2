/*
 * Maps booleans to WPF visibility: true shows the element, false collapses it so it takes no
 * layout space.
 */
using System;
using System.Reactive.Linq;
using System.Windows;

namespace DraviDor.ReactiveModelView {
	public static class VisibilityExtensions {
		
		public static IObservable<Visibility> ToVisibility(this IObservable<bool> source) {
			return from x in source
				select x ? Visibility.Visible : Visibility.Collapsed;
		}
		
	}
	
	
}
