/*
 * Bridges delegate-style code to Relational2's listener-based change notification and builds
 * one-row relations; ValueBuilder.FromSingleRelation subscribes through RelationSubscribe, and the
 * subscription lasts until the lifetime token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ICanAnimate2
{
    public static class RelationObserver
    {
        public static void RelationSubscribe(
            CancellationToken lifetime,
            Relational2.Relation relation, 
            Action<Relational2.RelationChange> handler)
        {
            var listener = new AnonymousRelationChangeListener(handler);
            var disposable = relation.Subscribe(listener);
            // Dispose runs when lifetime is cancelled; if the token is already cancelled, Register
            // runs it at once, so the subscription ends immediately.
            lifetime.Register(disposable.Dispose);
        }

        /// <summary>
        /// Creates a one-column table that holds exactly one tuple, whose column value is value,
        /// and returns it as a Relation.
        /// </summary>
        public static Relational2.Relation MakeSingleRelation<T>(string columnName, T value)
        {
            var table = new Relational2.Table(new Relational2.TableDesc().AddColumn<T>(columnName));
            var tuple = new Relational2.RTuple(new[] { new KeyValuePair<string, object>(columnName, value) });
            table.Insert(tuple);
            return table;
        }

        private class AnonymousRelationChangeListener : Relational2.RelationChangeListener
        {
            private Action<Relational2.RelationChange> onChange;

            public AnonymousRelationChangeListener(Action<Relational2.RelationChange> onChange)
            {
                this.onChange = onChange;            
            }

            public void OnChange(Relational2.RelationChange change)
            {
                onChange(change);
            }
        }
    }    
}
