namespace DesignPatterns.Observer
{
    /// <summary>
    ///     Observer pattern for subjects
    /// </summary>
    public interface ISubject<T> where T : IObserver
    {
        /// <summary>
        ///     Attaches the specified observer. Shows interest of observer to be updated of subject changes.
        /// </summary>
        /// <param name="observer">The observer object.</param>
        void Attach(T observer);

        /// <summary>
        ///     Detaches the specified observer. Observer wont be updated about subject changes.
        /// </summary>
        /// <param name="observer">The observer object.</param>
        void Detach(T observer);

        /// <summary>
        ///     Notifies and updates all of the observers.
        /// </summary>
        void Notify();
    }
}
