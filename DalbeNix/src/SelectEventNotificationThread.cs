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
    /// Single worker thread that drains a queue of scanners signalled by Notify. The semaphore
    /// count always matches the number of queued items, plus one extra release from Stop.
    /// </summary>
    public class SelectEventNotificationThread : IDisposable
    {
        // Event handler
        public delegate void EventHandler(IScannerDevice scanner, String idUser, Int32 workCode, DateTime time, Boolean success);
        private TraceSource tracer;
        private EventHandler eventHandler;

        // Thread objects
        private Thread thread;
        private Semaphore semaphore;
        private Boolean stopThread;

        // Display queue: each scanner with the details of its event
        private Queue<Tuple<IScannerDevice, String, Int32, DateTime, Boolean>> eventsQueue;
        private Boolean disposed;

        /// <summary>
        /// SelectEventNotificationThread constructor.
        /// 
        /// "eventHandler" is the method of the "callback class" that will respond to selct events.
        /// </summary>
        public SelectEventNotificationThread(TraceSource tracer, EventHandler eventHandler)
        {
            this.tracer = tracer;
            this.eventHandler = eventHandler;
            this.eventsQueue = new Queue<Tuple<IScannerDevice, String, Int32, DateTime, Boolean>>();
            this.stopThread = false;
            // Starts at zero so the worker blocks until the first Notify. The maximum of
            // Int32.MaxValue lets Release be called once per item without a practical limit.
            this.semaphore = new Semaphore(0, Int32.MaxValue);
            this.thread = new Thread(() => Run());
        }

        // Class destructor
        ~SelectEventNotificationThread()
        {
            // Do Dispose
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Notifies a running scanner of this new event.
        /// </summary>
        public void Notify(IScannerDevice scanner, String idUser, Int32 workCode, DateTime time, Boolean success)
        {
            try
            {
                tracer.TraceInformation("SelectEventNotificationThread.Notify: Enqueuing notification...");
                // Notify and Run are on different threads, and Queue is not thread-safe, so every
                // access locks the queue instance.
                lock (this.eventsQueue)
                {
                    this.eventsQueue.Enqueue(Tuple.Create(scanner, idUser, workCode, time, success));
                }

                // Release semaphore
                this.semaphore.Release();
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "SelectEventNotificationThread.Notify: Exception={0}", ex.ToString());
            }
        }

        /// <summary>
        /// Start Thread.
        /// </summary>
        public void Start()
        {
            // A Thread can be started only once, so repeated Start calls, or calls after it has
            // finished, do nothing.
            if(this.thread.ThreadState == System.Threading.ThreadState.Unstarted)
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

            // The flag is set before the release so the woken worker sees it and exits instead of
            // dequeuing. Items still queued are dropped.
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
            tracer.TraceInformation("SelectEventNotificationThread.Run: Run started.");
            
            // Exceptions are logged inside the loop, so one failed iteration does not end the
            // thread. Only the stop flag ends it.
            while (!this.stopThread)
            {
                try
                {
                    tracer.TraceInformation("SelectEventNotificationThread.Run: Waiting notification(time={0})...", DateTime.Now.Ticks);

                    // Wait notification
                    this.semaphore.WaitOne();

                    tracer.TraceInformation("SelectEventNotificationThread.Run: Notification received (mustStop={0}, time={1}).",
                        this.stopThread,
                        DateTime.Now.Ticks);

                    // Must stop?
                    if (this.stopThread)
                    {
                        break;
                    }

                    // Dequeue display
                    Tuple<IScannerDevice, String, Int32, DateTime, Boolean> item;
                    lock (this.eventsQueue)
                    {
                        item = this.eventsQueue.Dequeue();
                    }

                    tracer.TraceInformation("SelectEventNotificationThread.Run: Scanner reference dequeued. Calling event handler(time={0})...",
                        DateTime.Now.Ticks);

                    // Call event handler
                    this.eventHandler(item.Item1, item.Item2, item.Item3, item.Item4, item.Item5);
                }
                catch (Exception ex)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "SelectEventNotificationThread.Run: Exception={0}", ex.ToString());
                }
            }

            tracer.TraceInformation("SelectEventNotificationThread.Run: Run finished.");
        }
        void IDisposable.Dispose()
        {
            if (this.disposed)
                return;
            
            // Stop waits at most two seconds. The semaphore is closed afterwards even if the
            // worker has not yet exited.
            this.Stop();

            // Dispose objects
            this.semaphore.Close();
            this.semaphore = null;
            this.thread = null;
            this.eventsQueue.Clear();
            this.eventsQueue = null;

            this.disposed = true;

            // Suppress finalize
            GC.SuppressFinalize(this);
        }
    }
}
