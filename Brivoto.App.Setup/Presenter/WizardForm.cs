using System;
using System.Drawing;
using System.Windows.Forms;
using Brivoto.App.Setup.Infra;

namespace Brivoto.App.Setup.Presenter
{
    /// <summary>
    /// The wizard window: shows the pages in order with Back, Next and Cancel. Showing a page raises
    /// its StateChanged; on each StateChanged the buttons follow the page's Next, Back and
    /// NextButtonText. After the last page's Finish, Next reads "Concluir" and closes the wizard.
    /// </summary>
    public class WizardForm : Form
    {
        private readonly InstallerPageBase[] pages;
        private int index;
        private readonly Panel panelPage = new Panel { Dock = DockStyle.Fill };
        private readonly Button btnBack = new Button { Location = new Point(250, 10), Size = new Size(80, 25), Text = "< Voltar" };
        private readonly Button btnNext = new Button { Location = new Point(335, 10), Size = new Size(80, 25) };
        private readonly Button btnCancel = new Button { Location = new Point(425, 10), Size = new Size(80, 25), Text = "Cancelar" };

        public WizardForm(params InstallerPageBase[] pages)
        {
            this.pages = pages;
            Text = "Instalação do Pro Racing Software";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            ClientSize = new Size(516, 430);

            var panelButtons = new Panel { Dock = DockStyle.Bottom, Size = new Size(516, 45) };
            panelButtons.Controls.AddRange(new Control[] { btnBack, btnNext, btnCancel });
            Controls.Add(panelPage);
            Controls.Add(panelButtons);

            btnBack.Click += (s, e) => ShowPage(index - 1);
            btnNext.Click += (s, e) =>
            {
                if (index == pages.Length - 1)
                    Close();
                else
                    ShowPage(index + 1);
            };
            btnCancel.Click += (s, e) => Close();
            foreach (var page in pages)
                page.StateChanged += (s, e) => UpdateButtons();

            ShowPage(0);
        }

        /// <summary>
        /// Called when the last page's work is done, possibly from another thread.
        /// </summary>
        public void Finish(object sender, EventArgs e)
        {
            btnNext.Call(() =>
            {
                btnNext.Text = "Concluir";
                btnNext.Enabled = true;
            });
        }

        private void ShowPage(int newIndex)
        {
            index = newIndex;
            panelPage.Controls.Clear();
            panelPage.Controls.Add(pages[index]);
            pages[index].UpdateNavigationButtons();
        }

        private void UpdateButtons()
        {
            var page = pages[index];
            btnBack.Enabled = index > 0 && page.Back;
            btnNext.Enabled = page.Next;
            btnNext.Text = page.NextButtonText;
        }
    }
}
