/*
 * Runs a console check of fingerprint scanning: it opens the existing SQLite database, configures
 * a VTImplDP with driver "dp", starts a verification scan, and blocks until the Scanned handler
 * releases the shared semaphore. It then reads and prints the last template.
 */
using System;
using System.IO;
using System.Data.SQLite;

using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTImpl.DP;

namespace IxriTec.Aldario.FENMETRO.VTImpl.DP
{
  class Test
  {
    /// <summary>
    /// Created in TestScanning before the handler is attached, so the handler never sees null.
    /// </summary>
    static System.Threading.Semaphore semCaptured;

    public static void Main()
    {
      TestScanning();
      Console.ReadKey();
    }


    private static void TestScanning()
    {
      SQLiteConnection conn;
      VTInfo vtInfo;
      try
      {
        // The virtual terminal's own database, as its first start created it.
        conn = new SQLiteConnection(string.Format("Data Source={0};FailIfMissing=True;", Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "calraRix\\Data", "vt.db")));
        conn.Open();
        vtInfo = new VTInfo();
        vtInfo.driver = "dp";
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error while creating implementation parameters: {0}", ex.ToString());
        return;
      }

      VTImplDP vtImpl = new VTImplDP();
      if (!vtImpl.Configure(conn, vtInfo))
      {
        Console.WriteLine("Fail to configure");
        vtImpl.Dispose();
        conn.Close();
        return;
      }

      Console.WriteLine("Test scanning...");
      // Initial count zero, maximum one: WaitOne blocks until the first Release.
      semCaptured = new System.Threading.Semaphore(0, 1);
      vtImpl.Scanned += new ScanEventHandler(ScanDevice_Scanned);
      vtImpl.StartScan(ScanMode.Verification);
      // No timeout: this returns only after Scanned fires.
      semCaptured.WaitOne();
      string template = vtImpl.GetLastTemplate();
      vtImpl.CancelScan();
      // Removal works with a new delegate because delegates compare equal by target and method.
      vtImpl.Scanned -= new ScanEventHandler(ScanDevice_Scanned);
      Console.WriteLine("Template: {0}", template);
      vtImpl.Dispose();
    }

    private static void ScanDevice_Scanned(IScannerDevice scanner, string userId)
    {
      Console.WriteLine("Scanned");
      // Runs on the scanner's thread and wakes the main thread waiting in TestScanning.
      semCaptured.Release();
    }

  };



}
