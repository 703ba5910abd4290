/*
 * Translates clicks inside the preset list into row indexes and passes them to the
 * WheelConfigViewModel in DataContext; adding a preset and releasing the threshold slider call
 * that view model directly.
 */
using SimRaceTool.Desktop.UserControls;
using SimRaceTool.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimRaceTool.Desktop.Pages
{
    public partial class WheelRpmConfigPage : Page
    {
        public WheelRpmConfigPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button lives inside a list row's template, so its row index is found from its
        /// container, not from the sender.
        /// </summary>
        private void PresetItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // ContainerFromElement walks up from the button to the row container that holds
                // it, and returns null when the button isn't in the list, in which case nothing
                // happens.
                if (PresetList.ContainerFromElement(button) is FrameworkElement listBoxItem)
                {
                    // IndexFromContainer gives -1 for a container this list didn't generate; that
                    // value is passed on unchecked.
                    var index = PresetList.ItemContainerGenerator.IndexFromContainer(listBoxItem);
                    if (DataContext is WheelConfigViewModel vm)
                    {
                        vm.SelectRpmColor(index);
                    }
                }
            }
        }

        private void PresetRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (PresetList.ContainerFromElement(button) is FrameworkElement listBoxItem)
                {
                    var index = PresetList.ItemContainerGenerator.IndexFromContainer(listBoxItem);
                    if (DataContext is WheelConfigViewModel vm)
                    {
                        // Uses the same lookup as PresetItem_Click, so the row that holds the
                        // clicked button is the one removed.
                        vm.RemovePreset(index);
                    }
                }
            }
        }

        private void PresetAdd_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is WheelConfigViewModel vm)
            {
                vm.InsertRpmColor();
            }
        }

        /// <summary>
        /// Marks the configuration as changed only when the slider drag ends, not on each value
        /// change.
        /// </summary>
        private void ThresholdSliderLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (DataContext is WheelConfigViewModel vm)
            {
                vm.IsChanged = true;
            }
        }
    }
}
