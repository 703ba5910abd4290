/*
 * Edits button colour presets on the WheelConfigViewModel taken from DataContext. The save button
 * calls Save. Each row button in PresetList finds its row's position and passes that index to the
 * view model. The add button inserts a new preset. Every handler does nothing when DataContext is
 * not a WheelConfigViewModel.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using SimRaceTool.Desktop.ViewModels;
    using SimRaceTool.SDK;

    /// <summary>
    /// WheelButtonsConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class WheelButtonsConfigPage : Page
    {
        public WheelButtonsConfigPage()
        {
            this.InitializeComponent();

            this.SaveButton.Click += (o, e) =>
            {
                if (this.DataContext is WheelConfigViewModel vm)
                {
                    vm.Save();
                }
            };
        }

        /// <summary>
        /// ContainerFromElement walks up from the clicked button to the list item that holds it,
        /// and IndexFromContainer turns that item into its position. Clicking inside the third row
        /// therefore selects index 2.
        /// </summary>
        private void PresetItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (this.PresetList.ContainerFromElement(button) is FrameworkElement container)
                {
                    int index = this.PresetList.ItemContainerGenerator.IndexFromContainer(container);
                    if (this.DataContext is WheelConfigViewModel vm)
                    {
                        vm.SelectButtonColor(index);
                    }
                }
            }
        }

        /// <summary>
        /// This uses the same lookup from button to row index as PresetItem_Click, but removes that
        /// row's preset.
        /// </summary>
        private void PresetRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (this.PresetList.ContainerFromElement(button) is FrameworkElement container)
                {
                    int index = this.PresetList.ItemContainerGenerator.IndexFromContainer(container);
                    if (this.DataContext is WheelConfigViewModel vm)
                    {
                        vm.RemovePreset(index);
                    }
                }
            }
        }

        /// <summary>
        /// The add button belongs to no row, so no index lookup is needed.
        /// </summary>
        private void PresetAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is WheelConfigViewModel vm)
            {
                vm.InsertButtonColor();
            }
        }
    }
}
