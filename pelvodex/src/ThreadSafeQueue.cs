/*
 * Wraps a Queue<T> so each operation locks the inner queue, letting threads pass items to each
 * other.
 */
using System.Collections.Generic;

namespace pelvodex
{
	public class ThreadSafeQueue<T>
    {
		Queue<T> queue = null;
  
		public ThreadSafeQueue()
        {
            queue = new Queue<T>();
        }
  
		public void Enqueue(T item)
        {
			lock (queue)
			{
				queue.Enqueue(item);
			}
        }
  
		public T Dequeue()
        {
			lock (queue)
			{
				return queue.Dequeue();
			}
        }
  
		/// <summary>
		/// Returns default(T) when empty, which cannot be told apart from a stored default value.
		/// </summary>
		public T TryDequeue()
        {
			lock (queue)
			{
				if(queue.Count > 0)
				{
					return queue.Dequeue();
				}
				return default(T);
			}
        }

		public void Clear()
		{
			lock (queue)
			{
				queue.Clear();
			}
		}
  
		public int Count {
			get
			{
				return queue.Count;
			}
		}
    }    
}
