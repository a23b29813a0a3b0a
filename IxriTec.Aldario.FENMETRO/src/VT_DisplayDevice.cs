/*
 * Display device backed by SQLite. Background, per-user display info and keyed events are stored
 * through controller objects, each scoped to the terminal id in vt. Event writes raise NewEvents
 * once per call, and VTImplBase re-raises it.
 */
using System.Data.SQLite;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public class VT_DisplayDevice : IDisplayDevice, IDevice
    {
        /// <summary>
        /// Shared reference: SetBackground changes it, so the caller's VTInfo sees the new image
        /// too.
        /// </summary>
        private VTInfo vt;
        private VTInfoCtrl vtCtrl;
        private VTUserCtrl vtUserCtrl;
        private VTEventCtrl vtEventCtrl;

        public VT_DisplayDevice(SQLiteConnection conn, VTInfo vt)
        {
            this.vt = vt;
            vtCtrl = new VTInfoCtrl(conn);
            vtUserCtrl = new VTUserCtrl(conn);
            vtEventCtrl = new VTEventCtrl(conn);
        }

        /// <summary>
        /// Updates the in-memory info first, then persists the whole record.
        /// </summary>
        public void SetBackground(byte[] _image)
        {
            vt.bgImage = _image;
            vtCtrl.CreateOrUpdate(vt);
        }

        public void SetUserInfo(string _id, string _dept, string _message, int _duration, byte[] _image)
        {
            vtUserCtrl.CreateOrUpdate(new VTUser(vt.id, _id, _dept, _message, _duration, _image));
        }

        /// <summary>
        /// Returns false and leaves every ref argument untouched when no record exists for this
        /// terminal and user.
        /// </summary>
        public bool GetUserInfo(string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image)
        {
            VTUser user = vtUserCtrl.Get(vt.id, _id);
            if (user != null)
            {
                _dept = user.Departament;
                _message = user.Message;
                _duration = user.Duration;
                _image = user.UserImage;
                return true;
            }
            else return false;
        }

        #region IDisplayDevice
        public void SetEvent(int _key, Event _event)
        {
            vtEventCtrl.CreateOrUpdate(vt.id, _key, _event);
            NotifyNewEvents();
        }

        /// <summary>
        /// Writes each record, then notifies once; an empty array still raises NewEvents, and a
        /// null array throws before any write.
        /// </summary>
        public void SetEvents(EventRecord[] events)
        {
            for (int i = 0; i < events.Length; i++)
            {
                EventRecord ev = events[i];
                vtEventCtrl.CreateOrUpdate(vt.id, ev.Key, ev.Event);
            }
            NotifyNewEvents();
        }

        public Event GetEvent(int _key) { return vtEventCtrl.Get(vt.id, _key); }

        public EventRecord[] GetEvents() { return vtEventCtrl.GetAll(vt.id); }

        /// <summary>
        /// Deletions do not raise NewEvents.
        /// </summary>
        public virtual bool DeleteEvent(int _key) { return vtEventCtrl.DeleteEvent(vt.id, _key); }

        public virtual bool DeleteAllEvents() { return vtEventCtrl.DeleteAllEvents(vt.id); }
        #endregion


        public event NewEventsEventHandler NewEvents;
        protected virtual void NotifyNewEvents()
        {
            if (NewEvents != null) NewEvents(this);
        }
    }
}
