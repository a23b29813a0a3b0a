namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK {
  using Core;

  internal partial class ZK_StoMatchDev {
    // This store keeps no schedules: the writes do nothing.
    public void CreateSchedule(Schedule _schedule) {
    }

    public void DeleteSchedule(long _id) {
    }

    public void DeleteAllSchedules() {
    }

    public void SetUserSchedule(string _idUser, long _idSchedule) {
    }
  }
}
