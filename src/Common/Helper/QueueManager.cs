/*
 * Runs a producer-consumer queue: Enqueue and Clear lock the item queue, and a worker thread
 * started in the constructor waits on that same lock until an item arrives, removes it, raises
 * OnDequeue with it outside the lock, then sleeps. The worker loops for the object's whole life
 * and has no stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Common.Helper
{
    public class DequeueEventArgs<T> : EventArgs
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// Hands its items one at a time, in the order they were enqueued, to OnDequeue on its own
    /// worker thread, resting the given milliseconds after each.
    /// </summary>
    public class QueueManager<T>
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly int _sleepMilliseconds;

        public event EventHandler<DequeueEventArgs<T>> OnDequeue;

        public QueueManager(string name, bool isBackground, int sleepMilliseconds)
        {
            _sleepMilliseconds = sleepMilliseconds;
            // The worker starts before any handler can subscribe, so an item dequeued while
            // OnDequeue is still null is dropped.
            new Thread(run) { Name = name, IsBackground = isBackground }.Start();
        }

        public void Enqueue(T item)
        {
            lock (_items)
            {
                _items.Enqueue(item);
                Monitor.Pulse(_items);
            }
        }

        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }

        private void run()
        {
            while (true)
            {
                T item;
                lock (_items)
                {
                    while (_items.Count == 0)
                    {
                        Monitor.Wait(_items);
                    }
                    item = _items.Dequeue();
                }

                // Raised outside the lock, so Enqueue and Clear are not held up while a handler
                // runs.
                OnDequeue?.Invoke(this, new DequeueEventArgs<T> { Data = item });
                Thread.Sleep(_sleepMilliseconds);
            }
        }
    }
}
