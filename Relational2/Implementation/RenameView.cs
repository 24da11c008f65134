/*
 * Presents a source relation with one column renamed, leaving values and other columns untouched.
 * The renamed column list is built once in the constructor, while tuples and changes pass lazily
 * through the same mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relational2.Implementation
{
    public class RenameView : Relation
    {
        private Relation source;
        private string renameFrom;
        private string renameTo;

        private List<Column> columns;
        private Func<RTuple, RTuple> mapping;
        public RenameView(Relation source, string renameFrom, string renameTo)
        {            
            this.source = source;
            this.renameFrom = renameFrom;
            this.renameTo = renameTo;
            // A renameFrom that matches no column leaves the list identical to the source columns.
            this.columns = source.Columns.Select(x => x.Name == renameFrom ? new Column(x.Type, renameTo) : x).ToList();
            // Only the key changes, and position and value stay, so renaming A to C turns (A=1,
            // B=2) into (C=1, B=2).
            this.mapping = tuple => new RTuple(tuple.Values.Select(x => x.Key == renameFrom ? new KeyValuePair<string, object>(renameTo, x.Value) : x));
        }

        public IDisposable Subscribe(RelationChangeListener listener)
        {
            return source.Subscribe(change =>
                {
                    var converted = 
                        new RelationChange(change.ItemsAdded.Select(mapping), change.ItemsRemoved.Select(mapping));
                    // Changes with nothing added or removed are dropped. Any enumerates the lazy
                    // sequences, so mapping runs again when the listener reads them.
                    if (converted.ItemsAdded.Any() || converted.ItemsRemoved.Any()) listener.OnChange(converted);
                });
        }

        public IEnumerable<Column> Columns
        {
            get { return columns; }
        }

        public IEnumerable<RTuple> Tuples
        {
            get 
            {
                foreach (var item in source.Tuples)
                {
                    yield return mapping(item);
                }
            }
        }
    }
}
