using System;
using System.Windows.Forms;

namespace Brivoto.App.Setup.Infra
{
    /// <summary>
    /// Base of the wizard pages. Next and Back enable the wizard's buttons and NextButtonText is the
    /// Next caption. The wizard raises StateChanged when it shows the page and then re-reads them.
    /// </summary>
    public class InstallerPageBase : UserControl
    {
        public bool Next { get; set; }
        public bool Back { get; set; }
        public string NextButtonText { get; set; } = "Avançar >";

        public event EventHandler StateChanged;

        /// <summary>
        /// Raises StateChanged, on which the wizard re-reads Next, Back and NextButtonText.
        /// </summary>
        public void UpdateNavigationButtons()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
