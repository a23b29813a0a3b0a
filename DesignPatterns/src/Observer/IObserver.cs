namespace DesignPatterns.Observer
{
    /// <summary>
    ///     Observer pattern for observers
    /// </summary>
    public interface IObserver
    {
        /// <summary>
        ///     Updates this instance of the Observer.
        /// </summary>
        void Update();
    }
}
