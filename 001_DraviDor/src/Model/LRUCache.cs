/*
 * Caches values up to a total cost and evicts the least recently used entries first. The
 * dictionary finds a key's node in the linked list, where the front holds the oldest entry and the
 * back the newest. Get moves a hit to the back; on a miss it builds the value with the fill
 * delegate and passes it to Add. The cost delegate prices each entry when it is inserted and again
 * when it is removed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DraviDor.Model
{
	public class LRUCache<K, V>
	{
		long capacity, currentSize;
		Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>> cacheMap = new Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>>();
		LinkedList<LRUCacheItem<K, V>> lruList = new LinkedList<LRUCacheItem<K, V>>();

		FillCacheDelegate<K,V> fillCacheFunc;
		ItemCostDelegate<K,V> itemCostFunc;

		public LRUCache(long capacity, FillCacheDelegate<K,V> fillCacheFunc, ItemCostDelegate<K,V> itemCostFunc)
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
				if (i.value is IDisposable)
					((IDisposable)i.value).Dispose();
			lruList.Clear();
			currentSize = 0;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public V Get(K key)
		{
			LinkedListNode<LRUCacheItem<K, V>> node;

			if (cacheMap.TryGetValue(key, out node)) {
				//We already have it
				V val = node.Value.value;
				lruList.Remove(node);
				lruList.AddLast(node);
				return val;
			} else {
				//New item. Fill the cache
				V val = fillCacheFunc(key);
				Add(key, val);
				return val;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Add(K key, V val)
		{
			long thisSize = itemCostFunc(key, val);

			//Make sure there's room
			while ((currentSize + thisSize) >= capacity && lruList.Count > 0) {
				RemoveFirst();
			}

			LinkedListNode<LRUCacheItem<K, V>> node = new LinkedListNode<LRUCacheItem<K, V>>(new LRUCacheItem<K, V>(key, val));
			lruList.AddLast(node);
			// Throws if the key is still present after eviction.
			cacheMap.Add(key, node);
			long cost = itemCostFunc(node.Value.key, node.Value.value);
			currentSize += cost;
		}

		protected void RemoveFirst()
		{
			LinkedListNode<LRUCacheItem<K, V>> node = lruList.First;
			lruList.RemoveFirst();
			cacheMap.Remove(node.Value.key); //We are guaranteed that the key exists
			long cost = itemCostFunc(node.Value.key, node.Value.value);
			currentSize -= cost;
			if (node.Value.value is IDisposable) {
				((IDisposable)node.Value.value).Dispose();
			}
		}
	}

	class LRUCacheItem<K, V>
	{
		public K key;
		public V value;

		public LRUCacheItem(K k, V v)
		{
			key = k;
			value = v;
		}
	}
}
