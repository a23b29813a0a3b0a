/*
 * In-memory matcher: Verify compares two template strings, and Identify searches a template array
 * and returns an int.
 */
namespace IxriTec.Core
{
    public interface IMatcherOnMemory : IDevice
    {
        bool Verify(string template1, string template2);
        int Identify(string templateToIdentify, string[] templateDB);
    }
}
