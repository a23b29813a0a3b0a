/*
 * Runs a small observer demo: Main attaches one observer to a Subject and calls Notify, which
 * calls Update on each attached observer in attachment order.
 */
using System;
using System.Collections.Generic;
using DesignPatterns.Observer;

namespace DesignPatterns
{
    internal class Subject : ISubject<IMyObserver>
    {
        /// <summary>
        /// Duplicates are kept, so an observer attached twice is updated twice, and Detach removes
        /// one occurrence.
        /// </summary>
        private List<IMyObserver> observers = new List<IMyObserver>();

        public void Attach(IMyObserver observer)
        {
            observers.Add(observer);
        }

        public void Detach(IMyObserver observer)
        {
            observers.Remove(observer);
        }

        public void Notify()
        {
            // Attaching or detaching inside Update changes the list mid-enumeration and throws
            // InvalidOperationException.
            foreach (var observer in observers)
                observer.Update();
        }
    }

    internal class MyObserver : IMyObserver
    {
        public void Update()
        {
            Console.WriteLine("Update called");
        }
    }

    internal class ObserverTest
    {
        public static void Main()
        {
            var subject = new Subject();
            var observer = new MyObserver();

            subject.Attach(observer);
            subject.Notify();

            Console.ReadKey();
        }
    }
}
