using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using DraviDor.ReactiveModel;

namespace DraviDor.ReactiveModelView {
    /// <summary>
    /// Maps an observable collection of model items to view items, keeping them
    /// matched up by reference. This is suitable for read-only view access where
    /// the view items stay around until the model collection is cleared.
    /// </summary>
    public class OneWayCollectionMapping<TModel, TView> {
        /// <summary>
        /// Nothing in this class removes entries from either map, so a model keeps its first view
        /// for the lifetime of the mapping.
        /// </summary>
        private readonly Dictionary<TModel, TView> modelToUI = new Dictionary<TModel, TView>();
        private readonly Dictionary<TView, TModel> uiToModel = new Dictionary<TView, TModel>();

        private readonly FRPReadOnlyCollection<TView> viewCollection;
        public FRPReadOnlyCollection<TView> ViewCollection {
            get { return viewCollection; }
        }

        /// <summary>
        /// viewConstructor takes a model instance and returns a new view instance
        /// </summary>
        public OneWayCollectionMapping(IObservable<CollectionChange<TModel>> modelChanges, Func<TModel, TView> viewConstructor) {
            var viewChanges = modelChanges.Transform(model => {
                // A model that is added again gets its cached view back rather than a second
                // instance, so ModelFromView and ViewFromModel stay consistent.
                if (modelToUI.ContainsKey(model)) {
                    return modelToUI[model];
                } else {
                    var view = viewConstructor(model);
                    modelToUI[model] = view;
                    uiToModel[view] = model;
                    return view;
                }
            });
            viewCollection = new FRPReadOnlyCollection<TView>(viewChanges);
        }

        /// <summary>
        /// An unknown view yields default(TModel), which is null for reference types, rather than
        /// throwing.
        /// </summary>
        public TModel ModelFromView(TView view) {
            if (!uiToModel.ContainsKey(view)) {
				return default(TModel);
            }
            return uiToModel[view];
        }

        public TView ViewFromModel(TModel model) {
            if (!modelToUI.ContainsKey(model)) {
                return default(TView);
            }
            return modelToUI[model];
        }
    }
}
