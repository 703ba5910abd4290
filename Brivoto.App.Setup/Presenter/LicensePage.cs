/*
 * Wizard page that shows the Portuguese license text from resources and enables Next only while
 * the acceptance box is checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Brivoto.App.Setup.Infra;
using Brivoto.App.Setup.Properties;

namespace Brivoto.App.Setup.Presenter
{
    public class LicensePage : InstallerPageBase
    {
        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private CheckBox cbAcceptLicense;
        private RichTextBox rtbLicense;
        private Header header1;

        public LicensePage()
        {
            InitializeComponent();

            var rtf = Resources.license_pt_br;
            // LoadFile reads RTF from a stream, so the resource string is turned into bytes. On
            // .NET Framework, Encoding.Default is the ANSI code page (UTF-8 under Mono).
            using (var stream = new MemoryStream(Encoding.Default.GetBytes(rtf)))
            {
                rtbLicense.LoadFile(stream, RichTextBoxStreamType.RichText);
                Back = true;
                // The checkbox starts unchecked, so Next begins disabled, while Back is allowed
                // from the start.
                Next = cbAcceptLicense.Checked;
                Dock = DockStyle.Fill;
            }
        }

        private void cbAcceptLicense_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps Next in step with the box on every toggle, then asks the base to refresh the
            // buttons.
            Next = cbAcceptLicense.Checked;
            UpdateNavigationButtons();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// panel1 is added last, so it docks to the top first, and panel2 gets the remaining
        /// 516x291.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            panel2 = new Panel();
            cbAcceptLicense = new CheckBox();
            rtbLicense = new RichTextBox();
            header1 = new Header();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = Color.White;
            panel1.Controls.Add(header1);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(516, 80);
            panel1.TabIndex = 0;
            // 
            // panel2
            // 
            panel2.Controls.Add(cbAcceptLicense);
            panel2.Controls.Add(rtbLicense);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 80);
            panel2.Name = "panel2";
            panel2.Size = new Size(516, 291);
            panel2.TabIndex = 0;
            // 
            // cbAcceptLicense
            // 
            cbAcceptLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            cbAcceptLicense.AutoSize = true;
            cbAcceptLicense.Location = new Point(26, 260);
            cbAcceptLicense.Name = "cbAcceptLicense";
            cbAcceptLicense.Size = new Size(241, 19);
            cbAcceptLicense.TabIndex = 1;
            cbAcceptLicense.Text = "Aceito os termos do Contrato de Licença";
            cbAcceptLicense.UseVisualStyleBackColor = true;
            cbAcceptLicense.CheckedChanged += cbAcceptLicense_CheckedChanged;
            // 
            // rtbLicense
            // 
            rtbLicense.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            rtbLicense.Location = new Point(21, 20);
            rtbLicense.Name = "rtbLicense";
            rtbLicense.Size = new Size(475, 226);
            rtbLicense.TabIndex = 0;
            rtbLicense.Text = "";
            // 
            // header1
            // 
            header1.BackColor = Color.White;
            header1.Description = "Leia atenciosamente o contrado de licença a seguir";
            header1.Dock = DockStyle.Fill;
            header1.Location = new Point(0, 0);
            header1.Name = "header1";
            header1.Size = new Size(516, 80);
            header1.TabIndex = 5;
            header1.Tag = "";
            header1.Title = "Contrato de Licença de Usuário Final";
            // 
            // LicensePage
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "LicensePage";
            Size = new Size(516, 371);
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
        }
    }
}
