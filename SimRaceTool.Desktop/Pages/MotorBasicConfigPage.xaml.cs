/*
 * A page whose only behaviour is its save button, which calls Save when the DataContext is a
 * MotorConfigViewModel and otherwise does nothing.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimRaceTool.Desktop.Pages
{
    public partial class MotorBasicConfigPage : Page
    {
        public MotorBasicConfigPage()
        {
            InitializeComponent();
            this.SaveButton.Click += (o, e) => (this.DataContext as MotorConfigViewModel)?.Save();
        }
    }
}
