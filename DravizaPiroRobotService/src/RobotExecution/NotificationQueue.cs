/*
 * A list-backed queue of reference-type items that several threads can share, where Dequeue blocks
 * the caller until an item is present. Every change to the list happens under _lockObject. A
 * ManualResetEvent signals consumers: each enqueue method sets it after adding, and Dequeue or
 * Clear resets it when the list is empty. Items normally leave from the front, but callers can
 * also push to the front, insert at an index or remove a given item. Dispose marks the queue as
 * disposing and sets the event, so a consumer blocked in Dequeue wakes and throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Draviza.Common.Utils;
using System.Collections.ObjectModel;


namespace Draviza.Piro.RobotService.RobotExecution
{
    /// <summary>
    /// T is limited to reference types so First and Last can return null for an empty queue.
    /// </summary>
    public class NotificationQueue<T> : IDisposable where T : class
    {
        /// <summary>
        /// Manual-reset, so once set it stays signalled and lets every waiting Dequeue through
        /// until something resets it; Dequeue rechecks the list under the lock to cope with the
        /// extra wakeups.
        /// </summary>
        private ManualResetEvent _resetEvent;
        /// <summary>
        /// Index 0 is the head that Dequeue and First read; read or change it only under
        /// _lockObject.
        /// </summary>
        private List<T> _queuedItems;
        private Logger _logger;
        /// <summary>
        /// Set at the start of Dispose and read by Dequeue to tell a disposal wakeup from a wakeup
        /// that found nothing.
        /// </summary>
        private bool _isDisposing;
        private bool _isDisposed;
        private object _lockObject = new object();

        /// <summary>
        /// Copies items into a new list, so later changes to the source sequence do not reach the
        /// queue; the event starts unsignalled even when items are given, and Dequeue handles that
        /// by setting the event itself when the list is non-empty.
        /// </summary>
        public NotificationQueue(object owner, IEnumerable<T> items)
        {
            // owner must not be null, since its runtime type is read here.
            _logger = new Logger(owner, owner.GetType().ToString());

            lock (_lockObject)
            {
                _queuedItems = new List<T>(items);
            }

            _resetEvent = new ManualResetEvent(false);
        }

        public NotificationQueue(object owner)
        {
            _logger = new Logger(owner, owner.GetType().ToString());

            lock (_lockObject)
            {
                _queuedItems = new List<T>();
            }

            _resetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Appends at the tail, then signals waiting consumers after the item is already in the
        /// list.
        /// </summary>
        public void Enqueue(T item)
        {
            _logger.Debug("NotificationQueue.Enqueue.");

            lock (_lockObject)
            {
                _queuedItems.Add(item);
            }

            _logger.Debug("NotificationQueue: Unblocking waiting thread.");

            _resetEvent.Set();

            _logger.Debug("NotificationQueue: After unblocking waiting thread.");
        }

        /// <summary>
        /// Inserting at index 0 makes this the next item Dequeue returns, ahead of everything
        /// already queued.
        /// </summary>
        public void EnqueueOnTop(T item)
        {
            _logger.Debug("NotificationQueue.EnqueueOnTop.");

            lock (_lockObject)
            {
                _queuedItems.Insert(0, item);
            }

            _logger.Debug("NotificationQueue: Unblocking waiting thread.");

            _resetEvent.Set();

            _logger.Debug("NotificationQueue: After unblocking waiting thread.");
        }

        /// <summary>
        /// Insert item at specified position. For example if we want something executed before
        /// last step is executed
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void EnqueueAtIndex(int index, T item)
        {
            _logger.Debug("NotificationQueue.EnqueueAtIndex.");

            lock (_lockObject)
            {
                // An index equal to Count means append; with three items, index 3 adds at the end
                // and index 2 places the item before the current last one. An index below zero or
                // above Count makes List.Insert throw ArgumentOutOfRangeException.
                if (_queuedItems.Count == index)
                {
                    _queuedItems.Add(item);
                }
                else
                {
                    _queuedItems.Insert(index, item);
                }

                _logger.Debug("NotificationQueue: Unblocking waiting thread.");

                // Unlike the other enqueue methods, the event is set while the lock is still held.
                _resetEvent.Set();

                _logger.Debug("NotificationQueue: After unblocking waiting thread.");
            }
        }

        /// <summary>
        /// List.Remove drops only the first element equal to item and leaves the event alone; if
        /// this empties the queue, a woken consumer finds nothing and waits again.
        /// </summary>
        public void RemoveFromQueue(T item)
        {
            _logger.Debug("NotificationQueue.RemoveFromQueue.");

            lock (_lockObject)
            {
                _queuedItems.Remove(item);
            }

            _logger.Debug("NotificationQueue: Item removed.");
        }

        public T Dequeue()
        {
            _logger.Debug("NotificationQueue.Dequeue.");

            lock (_lockObject)
            {
                // Primes the event from the current count: reset so WaitOne blocks on an empty
                // queue, set so a non-empty queue is taken without waiting.
                if (_queuedItems.Count == 0)
                {
                    _logger.Debug("NotificationQueue: Nothing in queue, now we wait until something comes in...");

                    _resetEvent.Reset(); // WaitOne() will block everything now
                }
                else
                {
                    _logger.Debug("NotificationQueue: There is an event in the queue, do not wait in .Dequeue...");
                    _resetEvent.Set();
                }
            }

            while (true)
            {
                // Waits at most 20000 ms, which is 20 seconds, per round; a timeout is not an
                // error and only triggers a recheck of the list.
                bool isSuccessfulWaitResult = _resetEvent.WaitOne(20000);
                if (!isSuccessfulWaitResult) // Timeout happened.
                {
                    _logger.Debug("NotificationQueue: Timeout happened. If there is nothing in the queue, wait again...");

                    lock (_lockObject)
                    {
                        // On a timeout with items present, for example one added while another
                        // consumer had reset the event, control falls through to take the head.
                        if (_queuedItems.Count == 0)
                        {
                            _logger.Debug("NotificationQueue: Nothing in the queue, so wait again.");
                            continue;
                        }
                        else
                        {
                            _logger.Debug("NotificationQueue: We have something in the queue, continue.");
                        }
                    }
                }
                else
                {
                    _logger.Debug("NotificationQueue: After_resetEvent.WaitOne()...");
                }

                lock (_lockObject)
                {
                    // A manual-reset event releases all waiters, so another consumer may have
                    // taken the item before this lock; resetting and looping makes this thread
                    // block again.
                    if (_queuedItems.Count == 0 && !_isDisposing)
                    {
                        // Someone else woke us up and stole the item in the queue (probably),
                        // so just go back, reset the event, to make .Dequeue() wait again.
                        _logger.Debug("NotificationQueue: WaitOne() was unblocked but there is nothing in the queue. Wait again...");
                        _resetEvent.Reset();
                        continue;
                    }
                    else if (_queuedItems.Count == 0 && _isDisposing)
                    {
                        // Empty during disposal means Dispose set the event to release this
                        // thread, so it fails instead of looping.
                        throw new InvalidOperationException("Reset event was unblocked while queue is empty.");
                    }
                    else
                    {
                        // Remove finds index 0 first, so this drops exactly the head even when
                        // equal items are queued.
                        T item = _queuedItems[0];

                        _queuedItems.Remove(item);
                        return item;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the head without removing it; returns null when the queue is empty.
        /// </summary>
        public T First()
        {
            lock (_lockObject)
            {
                if (_queuedItems.Count == 0)
                {
                    return null;
                }

                return _queuedItems[0];
            }
        }

        public T Last()
        {
            lock (_lockObject)
            {
                if (_queuedItems.Count == 0)
                {
                    return null;
                }
                else
                {
                    int count = _queuedItems.Count;
                    return _queuedItems[count - 1];
                }
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while other threads keep
        /// changing the queue.
        /// </summary>
        public ReadOnlyCollection<T> QueuedNotifications
        {
            get
            {
                List<T> queuedNotifications;

                lock (_lockObject)
                {
                    queuedNotifications = new List<T>(_queuedItems);
                }

                return queuedNotifications.AsReadOnly();
            }
        }

        /// <summary>
        /// Resetting the event along with emptying the list makes the next Dequeue block until a
        /// new item arrives.
        /// </summary>
        public void Clear()
        {
            lock (_lockObject)
            {
                _queuedItems.Clear();
                _resetEvent.Reset();
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_lockObject)
                {
                    // The answer can be out of date as soon as the lock is released.
                    if (_queuedItems.Count == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            _logger.Debug("NotificationQueue.Dispose called...");

            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool isCalledExplicitely) executes in two distinct scenarios.
        // If isCalledExplicitely is true, the method was called directly or indirectly by a
        // user's code. Managed and unmanaged resources can be disposed.
        // If isCalledExplicitely is false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected void Dispose(bool isCalledExplicitely)
        {
            // Check to see if Dispose has already been called.
            if (!_isDisposed)
            {
                // Set before the event is signalled so a woken Dequeue sees it and throws instead
                // of resetting and waiting again.
                _isDisposing = true;

                // If isCalledExplicitely is true, dispose all managed 
                // and unmanaged resources.
                if (isCalledExplicitely)
                {
                    try
                    {
                        // Wakes any thread blocked in Dequeue; an exception from Set is swallowed
                        // so the event is still disposed and the list cleared.
                        _resetEvent.Set();
                    }
                    catch (Exception)
                    {
                    }

                    _resetEvent.Dispose();

                    if (_queuedItems != null)
                    {
                        _queuedItems.Clear();
                    }
                }

                // Set whichever way Dispose was called, so a later call does nothing.
                _isDisposed = true;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
