using System.IO;
using System.ServiceProcess;

namespace SOLMEVIKWindowsService
{
    static class Program
    {
        static void Main()
        {
            string path = @"C:\ProgramData\calraRix\DalbeNix";
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            path = @"C:\ProgramData\calraRix\eHVT";
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new SOLMEVIKWindowsService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
