/*
 * Connects the paddles page's controls to the WheelViewModel held in DataContext and to two
 * callbacks that the host sets.
 */
using SimRaceTool.Desktop.ViewModels;
using SimRaceTool.Desktop.UserControls;
using SimRaceTool.Desktop.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class WheelPaddlesPage : Page
    {
        public Action? CalibrateAction
        {
            get; set;
        }

        public Action? CreateAction
        {
            get; set;
        }

        public WheelPaddlesPage()
        {
            InitializeComponent();
            // Both mode buttons share one handler, which writes the paddle data after each click.
            PaddleModeButton.Click += PaddlesButtonClick;
            ClutchModeButton.Click += PaddlesButtonClick;
            // Writing on LostMouseCapture sends the bite point once, when the slider drag ends,
            // not at every step of the drag.
            ClutchBitePointSlider.LostMouseCapture += (o, e) =>
            {
                if (DataContext is WheelViewModel vm)
                {
                    vm.WritePaddlesData();
                }
            };
            CalibrateButton.Click += (o, e) =>
            {
                // If the host never set the callback, the click does nothing.
                CalibrateAction?.Invoke();
            };
            CreateButton.Click += (o, e) =>
            {
                CreateAction?.Invoke();
            };
        }

        private void PaddlesButtonClick(object o, RoutedEventArgs e)
        {
            // When DataContext isn't a WheelViewModel, the click is ignored.
            if (DataContext is WheelViewModel vm)
            {
                vm.WritePaddlesData();
            }
        }
    }
}
