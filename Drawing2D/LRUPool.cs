/*
 * Lends objects by key and takes them back for reuse. Alloc hands out a free object made for an
 * equal key, the one freed last, or makes a new one; Free takes the object alone, so the pool
 * remembers the key each lent object was made for. Objects lent and free together may cost up to
 * the capacity: past it, the free objects used least recently are dropped, and disposed when they
 * are IDisposable. Objects still lent are never dropped, so a caller holding more than the capacity
 * goes over it.
 */
using System;
using System.Collections.Generic;

namespace Drawing2D;

public class LRUPool<K, V>
{
    private readonly long capacity;
    private readonly Func<K, V> create;
    private readonly Func<K, long> cost;
    private readonly Dictionary<V, K> lent = new Dictionary<V, K>();
    // The object freed last is at the front.
    private readonly LinkedList<KeyValuePair<K, V>> free = new LinkedList<KeyValuePair<K, V>>();
    private long totalCost;

    public LRUPool(long capacity, Func<K, V> create, Func<K, long> cost)
    {
        this.capacity = capacity;
        this.create = create;
        this.cost = cost;
    }

    public V Alloc(K key)
    {
        for (var node = free.First; node != null; node = node.Next)
        {
            if (EqualityComparer<K>.Default.Equals(node.Value.Key, key))
            {
                free.Remove(node);
                lent.Add(node.Value.Value, key);
                return node.Value.Value;
            }
        }

        long itemCost = cost(key);
        Drop(capacity - itemCost);
        var value = create(key);
        totalCost += itemCost;
        lent.Add(value, key);
        return value;
    }

    public void Free(V value)
    {
        var key = lent[value];
        lent.Remove(value);
        free.AddFirst(new KeyValuePair<K, V>(key, value));
        Drop(capacity);
    }

    private void Drop(long limit)
    {
        while (totalCost > limit && free.Last != null)
        {
            var item = free.Last.Value;
            free.RemoveLast();
            totalCost -= cost(item.Key);
            (item.Value as IDisposable)?.Dispose();
        }
    }
}
