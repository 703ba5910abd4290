using System.Drawing;
using System.Windows.Forms;

namespace Brivoto.App.Setup.Infra
{
    /// <summary>
    /// The white band at the top of each wizard page: a bold title over a description.
    /// </summary>
    public class Header : UserControl
    {
        private readonly Label labelTitle = new Label { AutoSize = true, Location = new Point(20, 18) };
        private readonly Label labelDescription = new Label { AutoSize = true, Location = new Point(35, 45) };

        public Header()
        {
            labelTitle.Font = new Font(Font, FontStyle.Bold);
            Controls.Add(labelTitle);
            Controls.Add(labelDescription);
        }

        public string Title
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }

        public string Description
        {
            get { return labelDescription.Text; }
            set { labelDescription.Text = value; }
        }
    }
}
