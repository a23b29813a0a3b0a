#region Namespaces

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using IxriTec.Core;

#endregion

namespace DalbeNix
{
    /// <summary>
    /// Single worker thread that passes each queued display to the handler in arrival order, one at
    /// a time.
    /// </summary>
    public class NewEventsNotificationThread : IDisposable
    {
        // Event handler
        public delegate void EventHandler(IDisplayDevice display);
        private TraceSource tracer;
        private EventHandler eventHandler;

        // Thread objects
        private Thread thread;
        private Semaphore semaphore;
        private Boolean stopThread;

        // Display queue
        private Queue<IDisplayDevice> displayQueue;
        private Boolean disposed;

        /// <summary>
        /// NewEventsNotificationThread constructor.
        /// 
        /// "eventHandler" is the method of the "callback class" that will respond to new events.
        /// </summary>
        public NewEventsNotificationThread(TraceSource tracer, EventHandler eventHandler)
        {
            this.tracer = tracer;
            this.eventHandler = eventHandler;
            this.displayQueue = new Queue<IDisplayDevice>();
            this.stopThread = false;
            // One release per enqueued display. The count starts at zero so the worker waits for
            // the first Notify.
            this.semaphore = new Semaphore(0, Int32.MaxValue);
            this.thread = new Thread(() => Run());
        }

        // Class destructor
        ~NewEventsNotificationThread()
        {
            // Do Dispose
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Notifies a running display of new events available to be read.
        /// </summary>
        public void Notify(IDisplayDevice display)
        {
            try
            {
                tracer.TraceInformation("NewEventsNotificationThread.Notify: Enqueuing notification...");
                // The lock guards the queue shared with the worker thread. The semaphore release
                // is done outside the lock.
                lock (this.displayQueue)
                {
                    this.displayQueue.Enqueue(display);
                }

                // Release semaphore
                this.semaphore.Release();
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "NewEventsNotificationThread.Notify: Exception={0}", ex.ToString());
            }
        }

        /// <summary>
        /// Start Thread.
        /// </summary>
        public void Start()
        {
            // Start is a no-op unless the thread has never been started.
            if (this.thread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                // A worker: it does not keep the process alive once its host has stopped.
                this.thread.IsBackground = true;
                this.thread.Start();
            }
        }

        /// <summary>
        /// Stop Thread.
        /// </summary>
        public void Stop()
        {
            if (this.stopThread)
                return;

            // The extra release wakes the blocked worker so it can see the stop flag. Displays
            // still queued are not handled.
            this.stopThread = true;
            this.semaphore.Release();

            // Wait until thread is joined, up to 2 seconds; a thread never started has nothing to join.
            if (this.thread.ThreadState != System.Threading.ThreadState.Unstarted)
                this.thread.Join(2000);
        }

        /// <summary>
        /// Main thread method.
        /// </summary>
        private void Run()
        {
            tracer.TraceInformation("NewEventsNotificationThread.Run: Run started.");

            // A handler exception is caught and logged per item, so the loop keeps serving later
            // notifications.
            while (!this.stopThread)
            {
                try
                {
                    tracer.TraceInformation("NewEventsNotificationThread.Run: Waiting notification(time={0})...", DateTime.Now.Ticks);

                    // Wait notification
                    this.semaphore.WaitOne();

                    tracer.TraceInformation("NewEventsNotificationThread.Run: Notification received (mustStop={0}, time={1}).",
                        this.stopThread,
                        DateTime.Now.Ticks);

                    // Must stop?
                    if (this.stopThread)
                    {
                        break;
                    }

                    // Dequeue display
                    IDisplayDevice display;
                    lock (this.displayQueue)
                    {
                        display = this.displayQueue.Dequeue();
                    }

                    // Call event handler
                    this.eventHandler(display);
                }
                catch (Exception ex)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "NewEventsNotificationThread.Run: Exception={0}", ex.ToString());
                }
            }

            tracer.TraceInformation("NewEventsNotificationThread.Run: Run finished.");
        }
        void IDisposable.Dispose()
        {
            if (this.disposed)
                return;

            // Stop is idempotent through the stop flag, and disposed guards against the finalizer
            // running Dispose a second time.
            this.Stop();

            // Dispose objects
            this.semaphore.Close();
            this.semaphore = null;
            this.thread = null;
            this.displayQueue.Clear();
            this.displayQueue = null;

            this.disposed = true;

            // Suppress finalize
            GC.SuppressFinalize(this);
        }
    }
}
