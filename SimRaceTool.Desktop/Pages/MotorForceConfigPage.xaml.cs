/*
 * Code-behind for the advanced motor page; it only loads its markup.
 */
using System.Windows;

namespace SimRaceTool.Desktop.Pages;

public partial class MotorForceConfigPage : Page
{
    public MotorForceConfigPage()
    {
        InitializeComponent();
    }
}
