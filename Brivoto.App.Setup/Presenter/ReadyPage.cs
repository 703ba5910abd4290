/*
 * Confirmation page shown before installing: it only shows instructions and relabels Next as
 * "Instalar", with both Next and Back enabled.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Brivoto.App.Setup.Infra;

namespace Brivoto.App.Setup.Presenter
{
    public class ReadyPage : InstallerPageBase
    {
        private IContainer components;
        private Panel panel2;
        private Label label1;
        private Panel panel1;
        private Header header1;

        public ReadyPage()
        {
            InitializeComponent();

            NextButtonText = "Instalar";

            // Nothing here changes these flags, so the user can go on or go back at any time.
            Next = true;
            Back = true;
            Dock = DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panel2 = new Panel();
            label1 = new Label();
            panel1 = new Panel();
            header1 = new Header();
            panel2.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.Controls.Add(label1);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 80);
            panel2.Name = "panel2";
            panel2.Size = new Size(516, 305);
            panel2.TabIndex = 1;
            // 
            // label1
            // 
            label1.Location = new Point(33, 31);
            label1.Name = "label1";
            label1.Size = new Size(453, 69);
            label1.TabIndex = 0;
            label1.Text = "Clique em Instalar para iniciar a instalação. Clique em Voltar para rever ou alterar as configurações de instalação. Clique em Cancelar para sair do assistente.";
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
            header1.Title = "Pronto para instalar o Pro Racing Software";
            // 
            // ReadyPage
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "ReadyPage";
            Size = new Size(516, 385);
            panel2.ResumeLayout(false);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
