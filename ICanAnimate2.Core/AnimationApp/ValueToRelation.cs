/*
 * Mirrors a reactive value into a one-column table: every value the subscription delivers is
 * inserted as a row, and the row holding the previously read first cell is then deleted, so the
 * table follows the latest value.
 */
using System;
using Relational2;
using ICanAnimate2.ReactiveModel;

namespace AnimationApp
{
    public static class ValueToRelation
    {
        public static Relation AsRelation<T>(
            this Value<T> value,
            string columnName)
        {
            var result = new Table(new TableDesc().AddColumn<T>(columnName));
            value.Subscribe(
                x =>
                    {
                        object oldValue = result.FirstCell();
                        result.Insert(RTuple.MakeSingle(columnName, x));
                        if (oldValue != null)
                        {
                            result.Delete(
                                tuple => ((RTuple)tuple).Get(columnName).Equals(oldValue));
                        }
                    });
            return result;
        }
    }
}
