/*
 * Turns a stream of model collection changes into a read-only collection of views. A view is built
 * for a model the first time that model passes through, and the pair is cached in two dictionaries
 * so either side can be looked up later. Nothing is ever removed from the dictionaries, so a model
 * that comes back gets the same view object.
 */
using ICanAnimate2.ReactiveModel;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace ICanAnimate2.ReactiveModelView
{
    public class OneWayCollectionMapping<TModel, TView>
    {
        private readonly FRPReadOnlyCollection<TView> viewCollection;
        public FRPReadOnlyCollection<TView> ViewCollection
        {
            get
            {
                return viewCollection;
            }
        }

        private readonly Dictionary<TModel, TView> modelToUI = new Dictionary<TModel, TView>();
        private readonly Dictionary<TView, TModel> uiToModel = new Dictionary<TView, TModel>();

        public OneWayCollectionMapping(IObservable<CollectionChange<TModel>> modelChanges, Func<TModel, TView> viewConstructor)
        {
            // The lambda reuses a cached view when the model has been seen; otherwise it calls
            // viewConstructor once and records the pair in both directions.
            IObservable<CollectionChange<TView>> viewChanges = modelChanges.Transform((model) =>
            {
                if (modelToUI.ContainsKey(model))
                {
                    return modelToUI[model];
                }

                TView view = viewConstructor(model);
                modelToUI[model] = view;
                uiToModel[view] = model;

                return view;
            });

            this.viewCollection = new FRPReadOnlyCollection<TView>(viewChanges);
        }

        /// <summary>
        /// Returns default(TModel), which is null for reference types, when the view was never
        /// produced by this mapping.
        /// </summary>
        public TModel ModelFromView(TView view)
        {
            if (!uiToModel.ContainsKey(view))
            {
                return default(TModel);
            }
            return uiToModel[view];
        }

        public TView ViewFromModel(TModel model)
        {
            if (!modelToUI.ContainsKey(model))
            {
                return default(TView);
            }
            return modelToUI[model];
        }
    }
}
