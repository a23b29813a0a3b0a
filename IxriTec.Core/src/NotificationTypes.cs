/*
 * Two notification kinds, Identify and Incidency, numbered 0 and 1.
 */
namespace IxriTec.Core
{
    public enum NotificationTypes
    {
        Identify = 0,
        Incidency = 1
    }
}
