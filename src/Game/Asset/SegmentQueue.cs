/*
 * Wraps a standard Queue so the loader takes items out in the order they were put in.
 */
using System.Collections.Generic;

namespace Game.Asset
{
	/// <summary>
	/// The loader's first-in first-out queue.
	/// </summary>
	public class SegmentQueue<T>
	{
		private Queue<T> queue = new Queue<T>();

		public void Enqueue(T item)
		{
			queue.Enqueue(item);
		}

		/// <summary>
		/// Throws InvalidOperationException on an empty queue, so check IsEmpty first.
		/// </summary>
		public T Dequeue()
		{
			return queue.Dequeue();
		}

		public bool IsEmpty()
		{
			return queue.Count == 0;
		}
	}
}
