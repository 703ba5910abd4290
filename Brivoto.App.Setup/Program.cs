using System;
using System.Windows.Forms;
using Brivoto.App.Setup.Infra;
using Brivoto.App.Setup.Presenter;
using PrileVik.V1.Infra;

namespace Brivoto.App.Setup
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms, the folder dialog and the shell link COM object expect a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var folderSelectPage = new FolderSelectPage();
            var installationPage = new InstallationPage(new PackageInstaller(), folderSelectPage);
            var wizard = new WizardForm(new LicensePage(), new LicenseSelectPage(), folderSelectPage, new ReadyPage(), installationPage);
            // Subscribed before Run, so completion re-enables Next as "Concluir" and a click on it
            // closes the wizard. The install page must stay last for that click to close the
            // wizard.
            installationPage.InstallationCompleted += wizard.Finish;

            Application.Run(wizard);
        }
    }
}
