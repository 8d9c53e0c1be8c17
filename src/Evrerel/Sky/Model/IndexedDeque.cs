/*
 * A growable circular buffer in which each item keeps a logical index: head is the array slot of
 * FirstIndex, and Slot maps any logical index to its array slot. Adding at the front lowers
 * firstIndex, which may go negative, and removing from the front raises it, so the indexes of the
 * remaining items never change.
 */
using System.Collections.Generic;

namespace Evrerel.Sky {
    // A double-ended queue whose items keep their index while items are added or removed at
    // either end: the valid indices run from FirstIndex to LastIndex.
    public class IndexedDeque<T> {
        private T[] items = new T[16];
        private int head;
        private int firstIndex;

        public int Count { get; private set; }

        public int FirstIndex {
            get { return firstIndex; }
        }

        public int LastIndex {
            get { return firstIndex + Count - 1; }
        }

        public T First {
            get { return this[FirstIndex]; }
        }

        public T Last {
            get { return this[LastIndex]; }
        }

        public T this[int index] {
            get {
                CheckIndex(index);
                return items[Slot(index)];
            }
            set {
                CheckIndex(index);
                items[Slot(index)] = value;
            }
        }

        public void AddLast(T item) {
            Grow();
            Count++;
            items[Slot(LastIndex)] = item;
        }

        public void AddFirst(T item) {
            Grow();
            // Example on an empty deque of 16: head becomes 15 and firstIndex -1, and Slot(-1) is
            // (15 - 1 + 1) % 16 = 15.
            head = (head - 1 + items.Length) % items.Length;
            firstIndex--;
            Count++;
            items[head] = item;
        }

        public void RemoveFirst() {
            CheckIndex(FirstIndex);
            // Clearing the slot drops the reference so the removed item can be collected.
            items[head] = default(T);
            head = (head + 1) % items.Length;
            firstIndex++;
            Count--;
        }

        public void RemoveLast() {
            CheckIndex(LastIndex);
            items[Slot(LastIndex)] = default(T);
            Count--;
        }

        public void Clear() {
            items = new T[16];
            head = 0;
            firstIndex = 0;
            Count = 0;
        }

        private int Slot(int index) {
            // For a checked index, index - firstIndex is never negative, so the sum never wraps
            // below zero.
            return (head + index - firstIndex) % items.Length;
        }

        private void CheckIndex(int index) {
            if (index < firstIndex || index >= firstIndex + Count)
                throw new System.ArgumentOutOfRangeException("index");
        }

        private void Grow() {
            if (Count < items.Length)
                return;
            // Doubling copies the items in order starting at slot 0, so head resets to 0 while
            // firstIndex, and with it every index, stays the same.
            T[] larger = new T[items.Length * 2];
            for (int i = 0; i < Count; i++)
                larger[i] = items[(head + i) % items.Length];
            items = larger;
            head = 0;
        }
    }
}
