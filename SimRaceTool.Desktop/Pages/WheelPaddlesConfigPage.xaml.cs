/*
 * Paddle configuration page with no logic beyond loading its XAML. WheelConfigPage supplies its
 * view model.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System.Windows.Controls;
    using SimRaceTool.Desktop.ViewModels;

    /// <summary>
    /// WheelPaddlesConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class WheelPaddlesConfigPage : Page
    {
        public WheelPaddlesConfigPage()
        {
            this.InitializeComponent();
        }
    }
}
