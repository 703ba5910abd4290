using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Brivoto.App.Setup.Infra
{
    /// <summary>
    /// Asks for the installation folder; InstallationPage reads SelectedFolder when the install starts.
    /// The default is a folder under the user's local application data, writable without elevation.
    /// </summary>
    public class FolderSelectPage : InstallerPageBase
    {
        private readonly TextBox tbFolder = new TextBox { Location = new Point(33, 60), Size = new Size(360, 23) };

        public FolderSelectPage()
        {
            var panel1 = new Panel { BackColor = Color.White, Dock = DockStyle.Top, Size = new Size(516, 80) };
            panel1.Controls.Add(new Header { Dock = DockStyle.Fill, Title = "Pasta de Instalação", Description = "Escolha a pasta onde o Pro Racing Software será instalado" });
            var panel2 = new Panel { Dock = DockStyle.Fill };
            var btnBrowse = new Button { Location = new Point(400, 59), Size = new Size(85, 25), Text = "Procurar..." };
            btnBrowse.Click += btnBrowse_Click;
            panel2.Controls.Add(tbFolder);
            panel2.Controls.Add(btnBrowse);
            Controls.Add(panel2);
            Controls.Add(panel1);

            // The default resolves to something like ...\AppData\Local\Brivoto for the current
            // user.
            tbFolder.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brivoto");
            // Next is always enabled here, so any text, including an empty one, can be carried
            // forward.
            Next = true;
            Back = true;
            Dock = DockStyle.Fill;
        }

        public string SelectedFolder
        {
            // Read live from the text box, so whatever is typed after browsing is what the install
            // receives.
            get { return tbFolder.Text; }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current text, and a cancelled dialog leaves the text
            // unchanged.
            using (var dialog = new FolderBrowserDialog { SelectedPath = tbFolder.Text })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    tbFolder.Text = dialog.SelectedPath;
            }
        }
    }
}
