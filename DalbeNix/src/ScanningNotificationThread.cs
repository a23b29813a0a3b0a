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
    /// Worker thread that hands each queued scanner to the handler in the order Notify received
    /// them.
    /// </summary>
    public class ScanningNotificationThread : IDisposable
    {
        // Event handler
        public delegate void EventHandler(IScannerDevice scanner, String userId);
        private TraceSource tracer;
        private EventHandler eventHandler;

        // Thread objects
        private Thread thread;
        private Semaphore semaphore;
        private Boolean stopThread;

        // Scanners queue, each with the user id it notified
        private Queue<KeyValuePair<IScannerDevice, String>> scannersQueue;
        private Boolean disposed;

        /// <summary>
        /// ScanningNotificationThread constructor.
        /// 
        /// "eventHandler" is the method of the "callback class" that will respond to scanning events.
        /// </summary>
        public ScanningNotificationThread(TraceSource tracer, EventHandler eventHandler)
        {
            this.tracer = tracer;
            this.eventHandler = eventHandler;
            this.scannersQueue = new Queue<KeyValuePair<IScannerDevice, String>>();
            this.stopThread = false;
            // Count mirrors the queue length. Zero initial count makes WaitOne block until a
            // scanner is queued.
            this.semaphore = new Semaphore(0, Int32.MaxValue);
            this.thread = new Thread(() => Run());
        }

        // Class destructor
        ~ScanningNotificationThread()
        {
            // Do Dispose
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Notifies a running scanner of a user scanning the card before the running scanner.
        /// </summary>
        public void Notify(IScannerDevice scanner, String userId)
        {
            try
            {
                tracer.TraceInformation("ScanningNotificationThread.Notify: Enqueuing notification...");
                // Shared with the worker thread. Both sides lock the same queue object.
                lock (this.scannersQueue)
                {
                    this.scannersQueue.Enqueue(new KeyValuePair<IScannerDevice, String>(scanner, userId));
                }

                // Release semaphore
                this.semaphore.Release();
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "ScanningNotificationThread.Notify: Exception={0}", ex.ToString());
            }
        }

        /// <summary>
        /// Start Thread.
        /// </summary>
        public void Start()
        {
            // A second Start, or a Start after Stop, is ignored because the thread is no longer
            // Unstarted.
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

            // The stop flag is set before releasing, so the worker breaks on waking and does not
            // try to dequeue from a possibly empty queue.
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
            tracer.TraceInformation("ScanningNotificationThread.Run: Run started.");
            
            // Each iteration consumes exactly one semaphore count and one queued scanner. Errors
            // are logged and the loop continues.
            while (!this.stopThread)
            {
                try
                {
                    tracer.TraceInformation("ScanningNotificationThread.Run: Waiting notification(time={0})...", DateTime.Now.Ticks);

                    // Wait notification
                    this.semaphore.WaitOne();

                    tracer.TraceInformation("ScanningNotificationThread.Run: Notification received (mustStop={0}, time={1}).",
                        this.stopThread,
                        DateTime.Now.Ticks);

                    // Must stop?
                    if (this.stopThread)
                    {
                        break;
                    }

                    // Dequeue scanner
                    KeyValuePair<IScannerDevice, String> item;
                    lock (this.scannersQueue)
                    {
                        item = this.scannersQueue.Dequeue();
                    }
                    IScannerDevice scanner = item.Key;

                    tracer.TraceInformation("ScanningNotificationThread.Run: Scanner reference dequeued. Calling event handler(scanner running={0}, time={1})...",
                        scanner.IsRunning(),
                        DateTime.Now.Ticks);

                    // Call event handler
                    this.eventHandler(scanner, item.Value);
                }
                catch (Exception ex)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "ScanningNotificationThread.Run: Exception={0}", ex.ToString());
                }
            }

            tracer.TraceInformation("ScanningNotificationThread.Run: Run finished.");
        }
        void IDisposable.Dispose()
        {
            if (this.disposed)
                return;
            
            // The worker gets up to two seconds to exit before the semaphore and queue are
            // released.
            this.Stop();

            // Dispose objects
            this.semaphore.Close();
            this.semaphore = null;
            this.thread = null;
            this.scannersQueue.Clear();
            this.scannersQueue = null;

            this.disposed = true;

            // Suppress finalize
            GC.SuppressFinalize(this);
        }
    }
}
