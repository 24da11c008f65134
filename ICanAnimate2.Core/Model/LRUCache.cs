/*
 * Size-bounded least-recently-used cache. A dictionary finds each key's node in a linked list
 * ordered from least to most recently used, and a caller-supplied cost function weighs each entry
 * against the capacity. A miss in Get calls the fill function and adds the result. Adding evicts
 * from the front of the list until the new entry fits, and disposes evicted values that implement
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ICanAnimate2.Model
{
    public class LRUCache<K, V>
    {
        private long capacity;
        private long currentSize;
        private FillCacheDelegate<K, V> fillCacheFunc;
        private ItemCostDelegate<K, V> itemCostFunc;

        private Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>> cacheMap =
            new Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>>();
        private LinkedList<LRUCacheItem<K, V>> lruList = new LinkedList<LRUCacheItem<K, V>>();

        public LRUCache(long capacity, FillCacheDelegate<K, V> fillCacheFunc, ItemCostDelegate<K, V> itemCostFunc)
        {
            this.capacity = capacity;
            this.currentSize = 0;
            this.fillCacheFunc = fillCacheFunc;
            this.itemCostFunc = itemCostFunc;
        }

        public void Flush()
        {
            cacheMap.Clear();
            foreach (var i in lruList)
            {
                if (i.value is IDisposable)
                    ((IDisposable)i.value).Dispose();
            }
            lruList.Clear();
            currentSize = 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public V Get(K key)
        {
            LinkedListNode<LRUCacheItem<K, V>> node;
            // A hit moves the node to the end of the list, marking it most recently used.
            if (cacheMap.TryGetValue(key, out node))
            {
                V value = node.Value.value;
                lruList.Remove(node);
                lruList.AddLast(node);
                return value;
            }
            else
            {
                // The fill function runs while the instance lock is held; Add then takes the same
                // lock again on the same thread, which the monitor allows.
                V value = fillCacheFunc(key);
                Add(key, value);
                return value;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Add(K key, V val)
        {
            var valCost = itemCostFunc(key, val);
            // Evicts until the total stays below capacity. With capacity 100, size 70 and cost 30,
            // the check 100 >= 100 evicts. An entry whose cost reaches the capacity empties the
            // cache and is still added.
            while (currentSize + valCost >= capacity && lruList.Count > 0)
            {
                RemoveFirst();
            }
            LinkedListNode<LRUCacheItem<K, V>> node =
                new LinkedListNode<LRUCacheItem<K, V>>(new LRUCacheItem<K, V>(key, val));

            lruList.AddLast(node);
            // Dictionary.Add throws if the key is already present, so callers must add only keys
            // that are missing.
            cacheMap.Add(key, node);
            var newItemCost = itemCostFunc(node.Value.key, node.Value.value);
            currentSize += newItemCost;
        }


        protected void RemoveFirst()
        {
            // remove from LRUPriority
            LinkedListNode<LRUCacheItem<K, V>> node = lruList.First;
            lruList.RemoveFirst();


            // remove from cache
            cacheMap.Remove(node.Value.key);
            var nodeCost = itemCostFunc(node.Value.key, node.Value.value);
            currentSize -= nodeCost;
            if (node.Value.value is IDisposable)
                ((IDisposable)node.Value.value).Dispose();
        }
    }

    class LRUCacheItem<K, V>
    {
        public LRUCacheItem(K k, V v)
        {
            key = k;
            value = v;
        }
        public K key;
        public V value;
    }
}
