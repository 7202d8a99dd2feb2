using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Collections.Generic;
using DraviDor.ReactiveModel;
using Relational2;

namespace DraviDor.ReactiveModelView {

	/// <summary>
	/// Maps a relation of model items to view items,
	/// keeping them matched up while the model items are kept in the relation.
	/// </summary>
	public class RelationToViewMapping<TView> {
		private readonly Func<RTuple, TView> viewConstructor;
		private readonly Dictionary<RTuple, TView> modelToUI = new Dictionary<RTuple, TView>();
		private readonly Dictionary<TView, RTuple> uiToModel = new Dictionary<TView, RTuple>();

        private readonly FRPReadOnlyCollection<TView> viewCollection;
        public FRPReadOnlyCollection<TView> ViewCollection {
            get { return viewCollection; }
        }
    	
    	
		/// <summary>
		/// viewConstructor takes a model instance and returns a new view instance
		/// </summary>
		public RelationToViewMapping(Relation model, Func<object, TView> viewConstructor) {
			this.viewConstructor = viewConstructor;
			var viewChanges = new Subject<CollectionChange<TView>>();
			viewCollection = new FRPReadOnlyCollection<TView>(viewChanges);
			model.Subscribe(change => {
				// A tuple that is both added and removed in one change counts as unchanged, so its
				// existing view is kept rather than removed and rebuilt.
				var both = change.ItemsAdded.Intersect(change.ItemsRemoved);
				
				foreach (var item in change.ItemsAdded.Except(both)) {
					// New views are always appended, because the insertion index is the current
					// count.
					viewChanges.OnNext(new ItemAdded<TView>(AddMapping(item), viewCollection.Count));
				}
				foreach (var item in change.ItemsRemoved.Except(both)) {
					// For a tuple that was never mapped, removedView is default(TView) and there is no view
					// mapping to remove. The Contains check means only views still in the collection
					// raise a removal.
					var removedView = ViewFromModel(item);
					if (modelToUI.Remove(item)) {
						uiToModel.Remove(removedView);
					}
					if (viewCollection.Contains(removedView)) {
                        viewChanges.OnNext(new ItemRemoved<TView>(removedView, viewCollection.IndexOf(removedView)));
					}
				}
			});
		}

		private TView AddMapping(RTuple model) {
			if (modelToUI.ContainsKey(model)) {
				return modelToUI[model];
			}
			var view = viewConstructor(model);
			modelToUI[model] = view;
			uiToModel[view] = model;
			return view;
		}

		public RTuple ModelFromView(TView view) {
			if (!uiToModel.ContainsKey(view)) {
				return null;
			}
			return uiToModel[view];
		}

		public TView ViewFromModel(RTuple model) {
			if (!modelToUI.ContainsKey(model)) {
				return default(TView);
			}
			return modelToUI[model];
		}
	}
}
