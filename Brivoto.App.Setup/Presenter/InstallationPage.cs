/*
 * Wizard page that runs the package install and reports its progress. When the base page raises
 * StateChanged, it stops the service process, copies the folder selected on FolderSelectPage, and
 * starts IPackageInstaller.Install on a pool thread. The installer's StateChanged and
 * ProgressChanged events then drive the status label and progress bar, and SetStatus hands the
 * change to the UI thread when needed. On the Done state it creates shortcuts under the chosen
 * folder and raises InstallationCompleted. Once Install returns, its InstallResult is shown as a
 * status or as an error box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows.Forms;
using PrileVik.V1.Domain.Interfaces;
using Brivoto.App.Setup.Infra;

namespace Brivoto.App.Setup.Presenter
{
    public class InstallationPage : InstallerPageBase
    {
        private IPackageInstaller brivotoAppInstaller;
        private FolderSelectPage selectFolderPage;
        /// <summary>
        /// Chosen install folder. It is set just before Install starts and read again by the Done
        /// handler to build shortcut targets.
        /// </summary>
        private string destiny = "";
        InstallResult result;

        private IContainer components;
        private Panel panel2;
        private Label label1;
        private Panel panel1;
        private Header header1;
        private ProgressBar progressBar;
        private Label labelStatus;
        private Label label2;

        public event EventHandler InstallationCompleted;

        public InstallationPage(IPackageInstaller packageInstaller, FolderSelectPage selectFolderPage)
        {
            InitializeComponent();

            NextButtonText = "Instalar";

            // Nothing in this page turns navigation back on, so the user cannot leave while
            // installing.
            Next = false;
            Back = false;

            // Inscreve-se no evento StateChanged base
            StateChanged += InstallationPage_StateChanged;

            packageInstaller.StateChanged += PackageInstaller_StateChanged;

            packageInstaller.ProgressChanged += (s, e) =>
            {
                // e is the percentage, passed straight to the progress bar.
                SetProgressBar(e);
            };

            this.selectFolderPage = selectFolderPage;
            brivotoAppInstaller = packageInstaller;

            Dock = DockStyle.Fill;
        }

        private void InstallationPage_StateChanged(object sender, EventArgs e)
        {
            // The running service process is stopped before Install starts. Whether one was found
            // is ignored, so the install goes ahead either way.
            KillProcessByName(Config.BrivotoServiceProcessName);

            // This must be assigned before Task.Run, because the Done handler reads this field to
            // create the shortcuts.
            this.destiny = selectFolderPage.SelectedFolder;

            SetStatus("Baixando manifesto do pacote...");

            // Install blocks until it finishes, so it runs here on a pool thread and is not
            // awaited.
            Task.Run(() =>
            {
                // Returns only after the whole install; the state and progress events fire during
                // this call.
                result = brivotoAppInstaller.Install(Config.GihubPackageUrl, destiny);
                ShowResultMessage(result);
            });
        }

        private void PackageInstaller_StateChanged(object sender, PackageInstallerState e)
        {
            switch (e)
            {
                case PackageInstallerState.Error: SetStatus("Erro durante a instalação do software."); break;
                case PackageInstallerState.Downloading: SetStatus("Baixando pacote de instalação..."); break;
                case PackageInstallerState.Extracting: SetStatus("Extraindo pacote de instalação..."); break;
                case PackageInstallerState.Done:
                    {
                        // Shortcuts are written before the completion event is raised, so
                        // listeners find them already saved.
                        CreateShortcuts(destiny);

                        SetStatus("Instalação concluída!");
                        InstallationCompleted?.Invoke(this, EventArgs.Empty);
                        break;
                    }
            }
        }

        private void SetStatus(string text)
        {
            // Install runs on a pool thread, so this may be called off the UI thread. Invoke
            // blocks until the UI thread has set the text.
            if (labelStatus.InvokeRequired)
                labelStatus.Invoke(new MethodInvoker(() => labelStatus.Text = text));
            else
                labelStatus.Text = text;
        }

        private void SetProgressBar(int value)
        {
            // The bar keeps its default 0–100 range, so a value outside it makes setting Value
            // throw. A value of 42 shows as "Baixando... (42%)" and replaces the last state text.
            progressBar.Call(() =>
            {
                progressBar.Value = value;
            });

            labelStatus.Call(() =>
            {
                labelStatus.Text = $"Baixando... ({value}%)";
            });
        }

        private void ShowResultMessage(InstallResult result)
        {
            switch (result)
            {
                // Success only sets the status. The other results add the installer's ErrorMessage
                // to an error box, which is shown from the pool thread.
                case InstallResult.Success: SetStatus("Instalação concluída!"); break;
                case InstallResult.DownloadFailed: MessageBox.Show("Falha ao baixar o pacote! " + brivotoAppInstaller.ErrorMessage, "Instalação finalizada", MessageBoxButtons.OK, MessageBoxIcon.Error); break;
                case InstallResult.ExtractFailed: MessageBox.Show("Falha ao extrair o pacote! " + brivotoAppInstaller.ErrorMessage, "Instalação finalizada", MessageBoxButtons.OK, MessageBoxIcon.Error); break;
                default: MessageBox.Show("Erro na instalação do pacote! " + brivotoAppInstaller.ErrorMessage, "Instalação finalizada", MessageBoxButtons.OK, MessageBoxIcon.Error); break;
            }
        }

        /// <summary>
        /// The application link goes to the desktop. The other two go to the Startup folder, so
        /// they launch at logon. A destiny of "C:\Brivoto" gives targets like "C:\Brivoto\" + file name.
        /// </summary>
        private static void CreateShortcuts(string destiny)
        {
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Pro Racing Software", $"{destiny}\\{Config.AppFileName}", "Atalho para a aplicação do Pro Racing Software");
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Direct Drive Reset", $"{destiny}\\{Config.DirectDriveResetFileName}", "Atalho para a inicialização do Direct Drive Reset");
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "BRIVOTO Service", $"{destiny}\\{Config.BrivotoServiceFileName}", "Atalho para a inicialização do BRIVOTO Service");
        }

        private static void CreateShortcut(string shortcutFolder, string shortcutName, string target, string descr)
        {
            var link = (IShellLink)new ShellLink();

            var file = new FileInfo(target);
            link.SetDescription(descr);
            link.SetPath(target);
            // For a target of "C:\Brivoto\app.exe", DirectoryName is "C:\Brivoto", so the program
            // starts in the install folder.
            link.SetWorkingDirectory(file.DirectoryName!);

            IPersistFile persist = (IPersistFile)link;
            // The shortcut name plus ".lnk" inside the given folder, for example Desktop\Pro
            // Racing Software.lnk.
            var path = Path.Combine(shortcutFolder, shortcutName + ".lnk");
            persist.Save(path, false);
        }

        private static void CopyEmbeddedResourceToFile(byte[] data, string outputPath)
        {
            using (var memory = new MemoryStream(data))
            {
                using (var outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    memory.CopyTo(outputStream);
                }
            }
        }

        private static bool KillProcessByName(string processName)
        {
            bool found = false;
            try
            {
                // The name is matched without the ".exe" extension, and an empty array means
                // nothing is running.
                Process[] processes = Process.GetProcessesByName(processName);

                if (!processes.Any())
                {
                    Console.WriteLine($"Nenhum processo com o nome '{processName}' está em execução.");
                    return false;
                }

                foreach (Process proc in processes)
                {
                    try
                    {
                        Console.WriteLine($"Encerrando processo PID {proc.Id}...");
                        // WaitForExit blocks until the process is gone. A failure on one process
                        // is logged, and the loop moves on to the next.
                        proc.Kill();
                        proc.WaitForExit();
                        Console.WriteLine($"Processo {proc.Id} encerrado com sucesso.");
                        found = true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Erro ao encerrar o processo {proc.Id}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erro geral ao tentar encerrar os processos: {ex.Message}");
            }

            // True when at least one process was ended; false when none was running or every kill
            // failed.
            return found;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// panel1 is added last, so it docks first and takes the top 80 pixels. panel2 then fills
        /// the remaining 516x305 of the 516x385 page.
        /// </summary>
        private void InitializeComponent()
        {
            panel2 = new Panel();
            label2 = new Label();
            labelStatus = new Label();
            label1 = new Label();
            progressBar = new ProgressBar();
            panel1 = new Panel();
            header1 = new Header();
            panel2.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.Controls.Add(progressBar);
            panel2.Controls.Add(labelStatus);
            panel2.Controls.Add(label2);
            panel2.Controls.Add(label1);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 80);
            panel2.Name = "panel2";
            panel2.Size = new Size(516, 305);
            panel2.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(33, 57);
            label2.Name = "label2";
            label2.Size = new Size(42, 15);
            label2.TabIndex = 1;
            label2.Text = "Status:";
            // 
            // labelStatus
            // 
            labelStatus.AutoSize = true;
            labelStatus.Location = new Point(81, 57);
            labelStatus.Name = "labelStatus";
            labelStatus.Size = new Size(129, 15);
            labelStatus.TabIndex = 1;
            labelStatus.Text = "Inicializando instalação";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(33, 31);
            label1.Name = "label1";
            label1.Size = new Size(405, 15);
            label1.TabIndex = 0;
            label1.Text = "Aguarde enquanto o Assitente para Instalação instala o Pro Racing Software";
            // 
            // progressBar
            // 
            progressBar.Location = new Point(34, 89);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(450, 23);
            progressBar.TabIndex = 2;
            // 
            // panel1
            // 
            panel1.BackColor = Color.White;
            panel1.Controls.Add(header1);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(516, 80);
            panel1.TabIndex = 2;
            // 
            // header1
            // 
            header1.BackColor = Color.White;
            header1.Description = "";
            header1.Dock = DockStyle.Fill;
            header1.Location = new Point(0, 0);
            header1.Name = "header1";
            header1.Size = new Size(516, 80);
            header1.TabIndex = 7;
            header1.Tag = "";
            header1.Title = "Instalando o Pro Racing Software";
            // 
            // InstallationPage
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "InstallationPage";
            Size = new Size(516, 385);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
