/*
 * Home page that starts its HomeViewModel when loaded and stops it when unloaded, tying the view
 * model's activity to the page's time on screen.
 */
using SimRaceTool.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class HomePage : Page
    {
        public HomePage()
        {
            InitializeComponent();

            // The type check makes both handlers do nothing if the DataContext is missing or of
            // another type.
            Loaded += (o, e) =>
            {
                if (DataContext is HomeViewModel vm)
                {
                    vm.OnStart();
                }
            };

            Unloaded += (o, e) =>
            {
                if (DataContext is HomeViewModel vm)
                {
                    vm.OnStop();
                }
            };
        }
    }
}
