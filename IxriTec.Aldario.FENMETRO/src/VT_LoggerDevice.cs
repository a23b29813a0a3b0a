/*
 * Logger that stores and reads log items through a SQLite controller, scoped to the terminal id in
 * vtInfo.
 */
using System;
using System.Data.SQLite;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public class VT_LoggerDevice : ILoggerDevice
    {
        private VTEventLogCtrl logCtrl;
        private VTInfo vtInfo;

        public VT_LoggerDevice(SQLiteConnection conn, VTInfo vtInfo)
        {
            logCtrl = new VTEventLogCtrl(conn);
            this.vtInfo = vtInfo;
        }

        #region ILoggerDevice
        /// <summary>
        /// Reports the host clock; assigned values are discarded.
        /// </summary>
        public DateTime Time { get { return DateTime.Now; } set { } }

        public LogItem[] GetLog() { return logCtrl.GetAll(vtInfo.id); }

        public void ClearLog() { logCtrl.DeleteAll(vtInfo.id); }

        public void RecordLog(LogItem item) { logCtrl.Create(vtInfo.id, item); }
        #endregion
    }
}
