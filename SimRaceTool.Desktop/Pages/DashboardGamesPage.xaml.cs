/*
 * The code-behind only loads its XAML markup and adds no behaviour.
 */
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// DashboardGamesPage.xaml 的交互逻辑
/// </summary>
public partial class DashboardGamesPage : Page
{
    public DashboardGamesPage()
    {
        InitializeComponent();
    }
}
