using System;
using System.Collections.Generic;

namespace ValnoLor.Unity.Collections {

    /// <summary>
    /// Last-in-first-out stack. The capacity given to the constructor is the initial size; the
    /// stack grows beyond it when needed.
    /// </summary>
    public class JCsStack<T> {
        private readonly List<T> items;

        public JCsStack(int capacity) {
            items = new List<T>(capacity);
        }

        public void Push(T item) {
            items.Add(item);
        }

        /// <summary>
        /// Removes and returns the item pushed last; throws InvalidOperationException when empty.
        /// </summary>
        public T Pop() {
            if (items.Count == 0) {
                throw new InvalidOperationException("JCsStack is empty");
            }
            T item = items[items.Count - 1];
            items.RemoveAt(items.Count - 1);
            return item;
        }
    }
}
