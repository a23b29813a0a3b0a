/*
 * Matcher addressed by user ID: Verify takes an ID and a template, and Identify returns a string
 * for a template.
 */
namespace IxriTec.Core
{
    public interface IMatcherUsingDevice : IDevice
    {
        bool Verify(string userId, string template);
        string Identify(string template);
    }
}
