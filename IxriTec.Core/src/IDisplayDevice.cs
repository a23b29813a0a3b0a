/*
 * Display device contract covering a background image, per-user info, and events stored under
 * integer keys. GetUserInfo returns its values through ref parameters together with a bool, and
 * handlers of NewEvents receive an IDisplayDevice.
 */
namespace IxriTec.Core
{
    public interface IDisplayDevice : IDevice
    {
        void SetBackground(byte[] _image);
        void SetUserInfo(string _id, string _dept, string _message, int _duration, byte[] _image);
        bool GetUserInfo(string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image);

        void SetEvent(int _key, Event _event);
        void SetEvents(EventRecord[] events);
        bool DeleteEvent(int _key);
        bool DeleteAllEvents();
        Event GetEvent(int _key);
        EventRecord[] GetEvents();

        event NewEventsEventHandler NewEvents;
   }

    public delegate void NewEventsEventHandler(IDisplayDevice display);
}
