// Stand-in for the LSCollections library's PriorityQueue: the members TrowlLoad calls for its tweet
// notification queue. A binary heap; the item that the comparer sorts first comes out first.
using System;
using System.Collections;
using System.Collections.Generic;

namespace LSCollections
{
    public class PriorityQueue
    {
        private readonly IComparer comparer;
        private readonly List<object> heap = new List<object>();

        public PriorityQueue(IComparer comparer)
        {
            this.comparer = comparer;
        }

        public int Count
        {
            get { return heap.Count; }
        }

        public void Enqueue(object item)
        {
            heap.Add(item);
            int child = heap.Count - 1;
            while (child > 0)
            {
                int parent = (child - 1) / 2;
                if (comparer.Compare(heap[child], heap[parent]) >= 0)
                    break;
                Swap(child, parent);
                child = parent;
            }
        }

        public object Dequeue()
        {
            if (heap.Count == 0)
                throw new InvalidOperationException("The queue is empty.");

            object first = heap[0];
            heap[0] = heap[heap.Count - 1];
            heap.RemoveAt(heap.Count - 1);

            int parent = 0;
            while (true)
            {
                int smallest = parent;
                int left = 2 * parent + 1;
                int right = left + 1;
                if (left < heap.Count && comparer.Compare(heap[left], heap[smallest]) < 0)
                    smallest = left;
                if (right < heap.Count && comparer.Compare(heap[right], heap[smallest]) < 0)
                    smallest = right;
                if (smallest == parent)
                    break;
                Swap(parent, smallest);
                parent = smallest;
            }
            return first;
        }

        private void Swap(int a, int b)
        {
            object item = heap[a];
            heap[a] = heap[b];
            heap[b] = item;
        }
    }
}
