using System;
using System.IO;
using System.Data.SQLite;

using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTImpl.DP;

namespace IxriTec.Aldario.FENMETRO.VTImpl.DP
{
  class Test
  {
    static System.Threading.Semaphore semCaptured;

    public static void Main()
    {
      Test1();
      Console.ReadKey();
    }


    private static void Test1()
    {
      SQLiteConnection conn;
      VTInfo lvinfo;
      try
      {
        // The virtual terminal's own database, as its first start created it.
        conn = new SQLiteConnection(string.Format("Data Source={0};FailIfMissing=True;", Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "calraRix\\Data", "vt.db")));
        conn.Open();
        lvinfo = new VTInfo();
        lvinfo.driver = "dp";
      }
      catch (Exception lExc)
      {
        Console.WriteLine("Error while creating implementation parameters: {0}", lExc.ToString());
        return;
      }

      VTImplDP lvtImpl = new VTImplDP();
      if (!lvtImpl.Configure(conn, lvinfo))
      {
        Console.WriteLine("Fail to configure");
        lvtImpl.Dispose();
        conn.Close();
        return;
      }

      Console.WriteLine("Test scanning...");
      // Starts at zero with a maximum of one, so WaitOne blocks until the first scan event; a
      // second Release before the wait consumes it would throw SemaphoreFullException.
      semCaptured = new System.Threading.Semaphore(0, 1);
      lvtImpl.Scanned += new ScanEventHandler(ScanDevice_Scanned);
      lvtImpl.StartScan(ScanMode.Verification);
      // Blocks with no timeout, so the test hangs if no finger is scanned.
      semCaptured.WaitOne();
      string ltemplate = lvtImpl.GetLastTemplate();
      // The template is read before cancelling the scan, while the captured result is still held.
      lvtImpl.CancelScan();
      // A new delegate over the same static method compares equal, so this removes the handler
      // added earlier.
      lvtImpl.Scanned -= new ScanEventHandler(ScanDevice_Scanned);
      Console.WriteLine("Template: {0}", ltemplate);
      lvtImpl.Dispose();
    }

    private static void ScanDevice_Scanned(IScannerDevice scanner, string userId)
    {
      Console.WriteLine("Scanned");
      // Runs on the scanner's thread and wakes the main thread waiting in Test1.
      semCaptured.Release();
    }

  };



}
