#region Namespaces

using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.ServiceProcess;

#endregion

namespace TelveMex
{
    /// <summary>
    /// Marked for discovery by installer tools, which create this class and run its BeforeInstall
    /// handler.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        public ProjectInstaller()
        {
            InitializeComponent();

            //Add some custom installation steps
            this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(ProjectInstaller_BeforeInstall);
        }

        /// <summary>
        /// Runs before the install actions, so the script has run (or failed silently) before the
        /// service is registered.
        /// </summary>
        private void ProjectInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            //Disable DEP
            DisableDEP();
        }

        public void DisableDEP()
        {
            // FileName is relative and UseShellExecute is false, so the script must be found next
            // to the service assembly rather than in the installer's own directory.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.FileName = "CmdDEP.cmd";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                // Blocks until the script ends. Any start failure, such as a missing script, is
                // swallowed so that installation continues.
                Process exeProcess = Process.Start(startInfo);
                exeProcess.WaitForExit();
                exeProcess.Close();
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
