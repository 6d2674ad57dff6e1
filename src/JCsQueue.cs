using System;
using System.Collections.Generic;

namespace ValnoLor.Unity.Collections {

    /// <summary>
    /// First-in-first-out queue that also lets callers look at the last item in line and walk the
    /// items in queue order without removing them.
    /// </summary>
    public class JCsQueue<T> {
        private readonly List<T> items = new List<T>();

        public int Count {
            get { return items.Count; }
        }

        public void Enqueue(T item) {
            items.Add(item);
        }

        /// <summary>
        /// Removes and returns the first item; throws InvalidOperationException when empty.
        /// </summary>
        public T Dequeue() {
            T item = Peek();
            items.RemoveAt(0);
            return item;
        }

        /// <summary>
        /// The first item (next to be dequeued); throws InvalidOperationException when empty.
        /// </summary>
        public T Peek() {
            if (items.Count == 0) {
                throw new InvalidOperationException("JCsQueue is empty");
            }
            return items[0];
        }

        /// <summary>
        /// The item enqueued last; throws InvalidOperationException when empty.
        /// </summary>
        public T PeekLastInLine() {
            if (items.Count == 0) {
                throw new InvalidOperationException("JCsQueue is empty");
            }
            return items[items.Count - 1];
        }

        /// <summary>
        /// A copy of the items from first to last, so callers may change the queue while walking it.
        /// </summary>
        public List<T> QueueOrderedList {
            get { return new List<T>(items); }
        }
    }
}
