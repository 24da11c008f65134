/*
 * Mirrors a Relation's tuples as a read-only collection of views. Each change from the relation
 * becomes ItemAdded and ItemRemoved events on a subject that feeds the FRPReadOnlyCollection. Two
 * dictionaries keep the tuple-to-view pairs for lookups in both directions.
 */
using ICanAnimate2.ReactiveModel;
using Relational2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace ICanAnimate2.ReactiveModelView
{
    public class RelationToViewMapping<TView>
    {
        private readonly Func<RTuple, TView> viewConstructor;
        private readonly FRPReadOnlyCollection<TView> viewCollection;
        public FRPReadOnlyCollection<TView> ViewCollection
        {
            get
            {
                return viewCollection;
            }
        }

        private readonly Dictionary<RTuple, TView> modelToUI = new Dictionary<RTuple, TView>();
        private readonly Dictionary<TView, RTuple> uiToModel = new Dictionary<TView, RTuple>();

        /// <summary>
        /// Delegate contravariance lets the Func&lt;object, TView&gt; be stored as a
        /// Func&lt;RTuple, TView&gt;.
        /// </summary>
        public RelationToViewMapping(Relation model, Func<object, TView> viewConstructor)
        {

            this.viewConstructor = viewConstructor;

            Subject<CollectionChange<TView>> viewChanges = new Subject<CollectionChange<TView>>();
            // The collection is created before the relation is subscribed, so the handler can read
            // its Count and IndexOf.
            viewCollection = new FRPReadOnlyCollection<TView>(viewChanges);

            model.Subscribe((change) =>
            {
                // Tuples that appear in both lists of one change are skipped entirely; e.g. added
                // {a, b} and removed {b, c} only adds a and removes c.
                var same = change.ItemsAdded.Intersect(change.ItemsRemoved);

                foreach (var added in change.ItemsAdded.Except(same))
                {
                    // The index is the collection's current Count, which places the new view at
                    // the end.
                    viewChanges.OnNext(new ItemAdded<TView>(AddMapping(added), viewCollection.Count));
                }

                foreach (var removed in change.ItemsRemoved.Except(same))
                {
                    TView viewToRemove = ViewFromModel(removed);
                    modelToUI.Remove(removed);
                    uiToModel.Remove(viewToRemove);
                    // A removal event is sent only when the view is currently in the collection,
                    // using the view's present index.
                    if (viewCollection.Contains(viewToRemove))
                    {
                        viewChanges.OnNext(new ItemRemoved<TView>(viewToRemove, viewCollection.IndexOf(viewToRemove)));
                    }
                }
            });
        }


        /// <summary>
        /// Returns the cached view if the tuple is already mapped, so a tuple is never given a
        /// second view while its mapping exists.
        /// </summary>
        TView AddMapping(RTuple model)
        {
            if (modelToUI.ContainsKey(model))
            {
                return modelToUI[model];
            }

            TView view = viewConstructor(model);
            modelToUI[model] = view;
            uiToModel[view] = model;

            return view;

        }

        /// <summary>
        /// Returns null when the view has no recorded tuple.
        /// </summary>
        public RTuple ModelFromView(TView view)
        {
            if (!uiToModel.ContainsKey(view))
            {
                return null;
            }
            return uiToModel[view];
        }

        public TView ViewFromModel(RTuple model)
        {
            if (!modelToUI.ContainsKey(model))
            {
                return default(TView);
            }
            return modelToUI[model];
        }

    }
}
