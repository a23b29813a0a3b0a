/*
 * Extends IVT with a Configure step that binds a SQLite connection and terminal info.
 */
using IxriTec.Core;
using System.Data.SQLite;

namespace IxriTec.Aldario.FENMETRO
{
    public interface IVTImpl : IVT
    {
        bool Configure(SQLiteConnection newConn, VTInfo newInfo);
    }

}
