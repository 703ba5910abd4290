/*
 * Wizard page that offers a choice between a private and a commercial license, with the private
 * one preselected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Brivoto.App.Setup.Infra;

namespace Brivoto.App.Setup.Presenter
{
    public class LicenseSelectPage : InstallerPageBase
    {
        private IContainer components;
        private Panel panel2;
        private Panel panel1;
        private Header header1;
        private GroupBox groupBox1;
        private RadioButton rbCommercialLic;
        private RadioButton rbPrivateLic;

        public LicenseSelectPage()
        {
            InitializeComponent();

            // Setting this raises rbPrivateLic_CheckedChanged, which InitializeComponent has
            // already wired, so UpdateNavigationButtons runs during construction.
            rbPrivateLic.Checked = true;

            // Both buttons share groupBox1, so checking one unchecks the other. Because one is
            // preselected, Next stays true.
            Next = rbCommercialLic.Checked || rbPrivateLic.Checked;
            Back = true;
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// A switch raises CheckedChanged on both buttons, one unchecking and one checking, and
        /// each handler works out the same Next value.
        /// </summary>
        private void rbPrivateLic_CheckedChanged(object sender, EventArgs e)
        {
            Next = rbCommercialLic.Checked || rbPrivateLic.Checked;
            UpdateNavigationButtons();
        }

        private void rbCommercialLic_CheckedChanged(object sender, EventArgs e)
        {
            Next = rbCommercialLic.Checked || rbPrivateLic.Checked;
            UpdateNavigationButtons();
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
            panel1 = new Panel();
            header1 = new Header();
            rbPrivateLic = new RadioButton();
            rbCommercialLic = new RadioButton();
            groupBox1 = new GroupBox();
            panel2.SuspendLayout();
            panel1.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.Controls.Add(groupBox1);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 80);
            panel2.Name = "panel2";
            panel2.Size = new Size(516, 305);
            panel2.TabIndex = 0;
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
            // header1
            // 
            header1.BackColor = Color.White;
            header1.Description = "Por favor, selecione o tipo da licença";
            header1.Dock = DockStyle.Fill;
            header1.Location = new Point(0, 0);
            header1.Name = "header1";
            header1.Size = new Size(516, 80);
            header1.TabIndex = 7;
            header1.Tag = "";
            header1.Title = "Seleção da Licença";
            // 
            // rbPrivateLic
            // 
            rbPrivateLic.AutoSize = true;
            rbPrivateLic.Location = new Point(29, 43);
            rbPrivateLic.Name = "rbPrivateLic";
            rbPrivateLic.Size = new Size(107, 19);
            rbPrivateLic.TabIndex = 0;
            rbPrivateLic.TabStop = true;
            rbPrivateLic.Text = "Licença Privada";
            rbPrivateLic.UseVisualStyleBackColor = true;
            rbPrivateLic.CheckedChanged += rbPrivateLic_CheckedChanged;
            // 
            // rbCommercialLic
            // 
            rbCommercialLic.AutoSize = true;
            rbCommercialLic.Location = new Point(29, 82);
            rbCommercialLic.Name = "rbCommercialLic";
            rbCommercialLic.Size = new Size(122, 19);
            rbCommercialLic.TabIndex = 0;
            rbCommercialLic.TabStop = true;
            rbCommercialLic.Text = "Licença Comercial";
            rbCommercialLic.UseVisualStyleBackColor = true;
            rbCommercialLic.CheckedChanged += rbCommercialLic_CheckedChanged;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(rbCommercialLic);
            groupBox1.Controls.Add(rbPrivateLic);
            groupBox1.Location = new Point(21, 22);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(475, 260);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Tipo da Licença";
            // 
            // LicenseSelectPage
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "LicenseSelectPage";
            Size = new Size(516, 385);
            panel2.ResumeLayout(false);
            panel1.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
