namespace DesignPatterns.Observer
{
    /// <summary>
    ///     The observer that the sample Subject takes.
    /// </summary>
    public interface IMyObserver : IObserver
    {
    }
}
