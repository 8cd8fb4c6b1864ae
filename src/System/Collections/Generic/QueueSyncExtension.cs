using System.Collections;
using System;

namespace System.Collections.Generic
{
    /// <summary>
    /// Extension class of the queue to add thread safe methods for adding, removing with notification support
    /// </summary>
    public static class QueueSyncExtension
    {
        public static void EnqueueNotify(this Queue<string> queue, string message)
        {
            if (message == null)
            { throw new ArgumentNullException("message"); }

            // Locking on the queue's SyncRoot is the shared rule for every method here, so a
            // waiting reader and an adding writer always see the same monitor.
            ICollection collection = (ICollection)queue;
            lock (collection.SyncRoot)
            {
                queue.Enqueue(message);
                // Notify is called inside the lock so a reader blocked in Wait on the same
                // SyncRoot wakes only after the item is already queued.
                collection.SyncRoot.Notify();
            }
        }

        /// <summary>
        /// if no data is available wait fo the data to appear
        /// </summary>
        /// <param name="queue"></param>
        public static string DequeueBlocking(this Queue<string> queue)
        {
            return DequeueBlocking(queue, -1);
        }
        /// <summary>
        /// if no data is available wait fo the data to appear or till timeout
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="timeOutMilliseconds"></param>
        public static string DequeueBlocking(this Queue<string> queue, int timeOutMilliseconds)
        {
            ICollection collection = (ICollection)queue;
            // Block returns without waiting when the queue already holds an item; otherwise it
            // waits until notified or until the timeout passes, so a timeout of -1 waits with no
            // limit.
            Block(queue, timeOutMilliseconds);

            string message = null;
            // The count is checked again under the lock because another reader may take the item
            // between waking and locking; an untimed dequeue then waits again, and a timed one
            // gives null when nothing is left or the wait timed out.
            if (queue.Count > 0 || timeOutMilliseconds == -1)
            {
                lock (collection.SyncRoot)
                {
                    while (queue.Count == 0 && timeOutMilliseconds == -1)
                    { collection.SyncRoot.Wait(); }
                    if (queue.Count > 0)
                    { message = queue.Dequeue(); }
                }
            }

            return message;
        }


        private static bool Block(Queue<string> syncQueue)
        { return Block(syncQueue, -1); }

        /// <summary>
        /// Wait till object is notified, but no more than timeOutMilliseconds
        /// </summary>
        /// <param name="syncQueue"></param>
        /// <param name="timeOutMilliseconds"></param>
        /// <returns>true if notified; false otherwise</returns>
        private static bool Block(Queue<string> syncQueue, int timeOutMilliseconds)
        {
            bool isNotified = true;
            ICollection collection = (ICollection)syncQueue;
            lock (collection.SyncRoot)
            {
                // Waiting only when empty keeps a reader from sleeping past an item that was added
                // before it arrived.
                if (syncQueue.Count == 0)
                {
                    isNotified = collection.SyncRoot.Wait(timeOutMilliseconds);
                }
            }

            return isNotified;
        }
    }
}
