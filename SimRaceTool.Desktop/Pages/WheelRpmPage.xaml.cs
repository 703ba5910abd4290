/*
 * RPM indicator page for a WheelViewModel. The colour ring and brightness slider write RPM
 * lighting when their drag ends. Both mode buttons, and the threshold slider when its capture is
 * lost, write threshold data. Preset rows map the clicked button to a row index for select and
 * remove, and the add button inserts an RPM colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimRaceTool.Desktop.ViewModels;
using SimRaceTool.Desktop.UserControls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class WheelRpmPage : Page
    {
        public WheelRpmPage()
        {
            InitializeComponent();
            // Writing on capture loss sends one update per drag instead of one per colour change.
            ColorRing.LostMouseCapture += (o, e) =>
            {
                if (DataContext is WheelViewModel vm)
                {
                    vm.WriteRpmLighting();
                }
            };
            // Both mode buttons share one handler, because either choice is sent by the same
            // threshold write.
            StaticModeButton.Click += ModeClick;
            TelemetryModeButton.Click += ModeClick;
            BrightnessSlider.LostMouseCapture += (o, e) =>
            {
                if (DataContext is WheelViewModel vm)
                {
                    vm.WriteRpmLighting();
                }
            };
        }

        /// <summary>
        /// A mode change reaches the wheel through WriteThresholdData, not through a separate mode
        /// call.
        /// </summary>
        private void ModeClick(object o, RoutedEventArgs e)
        {
            if (DataContext is WheelViewModel vm)
            {
                vm.WriteThresholdData();
            }
        }

        /// <summary>
        /// This is not subscribed in the constructor. It runs the same threshold write when a
        /// threshold slider drag ends.
        /// </summary>
        private void ThresholdSliderLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (DataContext is WheelViewModel vm)
            {
                vm.WriteThresholdData();
            }
        }

        /// <summary>
        /// The clicked row's index, found through its list item container, selects the RPM colour.
        /// For example, the second row gives 1.
        /// </summary>
        private void PresetItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (PresetList.ContainerFromElement(button) is FrameworkElement listBoxItem)
                {
                    var index = PresetList.ItemContainerGenerator.IndexFromContainer(listBoxItem);
                    if (DataContext is WheelViewModel vm)
                    {
                        vm.SelectRpmColor(index);
                    }
                }
            }
        }

        /// <summary>
        /// This removes the preset at the clicked row's index, found the same way as in
        /// PresetItem_Click.
        /// </summary>
        private void PresetRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (PresetList.ContainerFromElement(button) is FrameworkElement listBoxItem)
                {
                    var index = PresetList.ItemContainerGenerator.IndexFromContainer(listBoxItem);
                    if (DataContext is WheelViewModel vm)
                    {
                        vm.RemovePreset(index);
                    }
                }
            }
        }

        /// <summary>
        /// This adds an RPM colour preset. No row index is needed.
        /// </summary>
        private void PresetAdd_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is WheelViewModel vm)
            {
                vm.InsertRpmColor();
            }
        }
    }
}
