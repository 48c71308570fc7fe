/*
 * A dictionary that holds its values weakly, so they can be collected. Collected entries stay
 * until ClearCollected removes them, but Count, TryGetValue and ToArray skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelvodex
{
	/// <summary>
	/// 値を弱参照で保持する辞書。回収された値は無いものとして扱います。
	/// </summary>
	internal class WeakReferenceDictionary<TKey, TValue> where TValue : class
	{
		Dictionary<TKey, WeakReference> items = new Dictionary<TKey, WeakReference>();

		/// <summary>
		/// 生きている値の数
		/// </summary>
		public int Count
		{
			get { return items.Values.Count(r => r.IsAlive); }
		}

		public void Add(TKey key, TValue value)
		{
			// Add replaces an existing key instead of throwing.
			items[key] = new WeakReference(value);
		}

		/// <summary>
		/// 値を返します。無いか回収済みならnullです。
		/// </summary>
		public TValue TryGetValue(TKey key)
		{
			WeakReference reference;
			if (!items.TryGetValue(key, out reference)) return null;
			return reference.Target as TValue;
		}

		/// <summary>
		/// 生きている値の組を配列で返します。
		/// </summary>
		public KeyValuePair<TKey, TValue>[] ToArray()
		{
			return items.Select(p => new KeyValuePair<TKey, TValue>(p.Key, p.Value.Target as TValue)).Where(p => p.Value != null).ToArray();
		}

		/// <summary>
		/// 回収された値の項目を取り除きます。
		/// </summary>
		public void ClearCollected()
		{
			// Keys are copied into an array first, because removing from the dictionary while
			// enumerating it would throw.
			foreach (var key in items.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToArray())
			{
				items.Remove(key);
			}
		}
	}
}
