/*
 * Pairs one background thread with a queue sorted by due time, both guarded by a single lock.
 * Posting computes a due time from a shared monotonic clock, inserts the entry behind every entry
 * due no later, and pulses the worker. The worker sleeps until the head entry is due, removes it
 * and runs it outside the lock. sendAction adds a wait handle on top of the same queue. shutdown
 * clears the queue and lets the worker return.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace VellaLix.Utils.Common
{
    /// <summary>
    /// A named worker thread running posted actions one at a time, in the order they fall due.
    /// Actions posted after shutdown are dropped.
    /// </summary>
    public class Handler
    {
        private static ILog mLogger = LogManager.GetLogger(typeof(Handler).Name);
        /// <summary>
        /// One monotonic clock shared by every Handler; due times are milliseconds since it
        /// started, so wall-clock changes do not move them.
        /// </summary>
        private static readonly Stopwatch mClock = Stopwatch.StartNew();
        private readonly object mLock = new object();
        private readonly List<KeyValuePair<long, Action>> mQueue = new List<KeyValuePair<long, Action>>();
        private readonly Thread mThread;
        /// <summary>
        /// Read and written only under mLock.
        /// </summary>
        private bool mRunning = true;

        public Handler(string name)
        {
            mThread = new Thread(run);
            mThread.Name = name;
            // A background thread, so a handler left running does not keep the process alive.
            mThread.IsBackground = true;
            mThread.Start();
        }

        public void postAction(Action action)
        {
            enqueue(action, 0);
        }

        public void postActionDelay(Action action, long delayMs)
        {
            enqueue(action, delayMs);
        }

        /// <summary>
        /// Runs the action on the worker and returns once it has run. Must not be called from the
        /// worker itself.
        /// </summary>
        public void sendAction(Action action)
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The finally sets the event even when the action throws, so the waiter still
                // wakes; if the handler is already shut down, nothing is queued and there is no
                // wait.
                if (enqueue(() => { try { action(); } finally { done.Set(); } }, 0))
                {
                    done.WaitOne();
                }
            }
        }

        /// <summary>
        /// Drops every pending or delayed entry equal to the given delegate.
        /// </summary>
        public void removeAction(Action action)
        {
            lock (mLock)
            {
                // Delegate equality compares target and method, so pass the same instance or
                // method group that was posted; a freshly written lambda is a new delegate and can
                // fail to match.
                mQueue.RemoveAll(entry => entry.Value.Equals(action));
            }
        }

        public void shutdown()
        {
            lock (mLock)
            {
                mRunning = false;
                // An action already running finishes; only waiting ones are dropped.
                mQueue.Clear();
                Monitor.PulseAll(mLock);
            }
        }

        private bool enqueue(Action action, long delayMs)
        {
            lock (mLock)
            {
                if (!mRunning)
                {
                    mLogger.Warn(mThread.Name + " is shut down, action dropped");
                    return false;
                }
                // Negative delays count as zero.
                long due = mClock.ElapsedMilliseconds + Math.Max(delayMs, 0);
                int index = mQueue.Count;
                // Scans back past entries due strictly later, so entries due at the same moment
                // run in post order. Example: with dues [100, 200, 200], a new 200 goes to index 3
                // and a new 150 to index 1.
                while (index > 0 && mQueue[index - 1].Key > due)
                {
                    index--;
                }
                mQueue.Insert(index, new KeyValuePair<long, Action>(due, action));
                // Wakes the worker so it recomputes its wait when the new entry is now at the
                // head.
                Monitor.PulseAll(mLock);
                return true;
            }
        }

        private void run()
        {
            while (true)
            {
                Action next = null;
                lock (mLock)
                {
                    while (next == null)
                    {
                        if (!mRunning)
                        {
                            return;
                        }
                        if (mQueue.Count == 0)
                        {
                            Monitor.Wait(mLock);
                            continue;
                        }
                        // Example: head due at 5000 with the clock at 4700 gives a 300 ms wait; a
                        // post or shutdown can end it early.
                        long wait = mQueue[0].Key - mClock.ElapsedMilliseconds;
                        if (wait > 0)
                        {
                            // Capped because Monitor.Wait takes an int timeout.
                            Monitor.Wait(mLock, (int)Math.Min(wait, int.MaxValue));
                            continue;
                        }
                        next = mQueue[0].Value;
                        mQueue.RemoveAt(0);
                    }
                }
                try
                {
                    // Runs outside the lock, so the action can post more work without deadlock.
                    next();
                }
                catch (Exception ex)
                {
                    // A failing action is logged and the loop goes on to the next one.
                    mLogger.Error(mThread.Name + " action failed", ex);
                }
            }
        }
    }
}
