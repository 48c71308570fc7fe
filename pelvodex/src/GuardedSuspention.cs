/*
 * A queue whose Dequeue waits until an item is there, so one thread can hand work to another that
 * blocks until it arrives.
 */
using System.Collections.Generic;
using System.Threading;

namespace pelvodex
{
	public class GuardedSuspention<T>
	{
		Queue<T> queue = new Queue<T>();

		public void Enqueue(T item)
		{
			lock (queue)
			{
				queue.Enqueue(item);
				Monitor.PulseAll(queue);
			}
		}

		public T Dequeue()
		{
			lock (queue)
			{
				while (queue.Count == 0)
				{
					Monitor.Wait(queue);
				}
				return queue.Dequeue();
			}
		}
	}
}
