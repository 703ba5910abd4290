/*
 * The code-behind only loads its XAML markup and adds no behaviour.
 */
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// DashboardConfigDialog.xaml 的交互逻辑
/// </summary>
public partial class DashboardConfigDialog : Page
{
    public DashboardConfigDialog()
    {
        InitializeComponent();
    }
}
