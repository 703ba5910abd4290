namespace SimRaceTool.Desktop.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using SimRaceTool.Desktop.UserControls;
    using SimRaceTool.Desktop.ViewModels;
    using SimRaceTool.SDK;
    using MessageBox = UI.MessageBox;

    /// <summary>
    /// WheelRpmConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class WheelRpmConfigPage : Page
    {
        /// <summary>
        /// Has no logic of its own. WheelConfigPage creates it on the first RPM tab visit and
        /// assigns its WheelConfigViewModel.
        /// </summary>
        public WheelRpmConfigPage()
        {
            this.InitializeComponent();
        }
    }
}
