/*
 * Button lighting page for a WheelViewModel. The brightness slider and colour ring write lighting
 * to the wheel when they lose mouse capture, so a drag causes one write when it ends rather than
 * one per change. Preset rows map the clicked button to its row index for select and remove.
 * CreateButton calls CreateAction, which the host supplies.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using SimRaceTool.Desktop.ViewModels;
    using SimRaceTool.SDK;

    /// <summary>
    /// WheelButtonsPage.xaml 的交互逻辑
    /// </summary>
    public partial class WheelButtonsPage : Page
    {
        public WheelButtonsPage()
        {
            this.InitializeComponent();

            // LostMouseCapture fires when a slider drag ends, so the final brightness is written
            // once.
            this.BrightnessSlider.LostMouseCapture += (o, e) =>
            {
                if (this.DataContext is WheelViewModel vm)
                {
                    vm.WriteButtonsLighting();
                }
            };

            this.CreateButton.Click += (o, e) =>
            {
                this.CreateAction?.Invoke();
            };

            // 拖动方向盘滑动条时，会发生鼠标移出（这是合理的），会导致无法保存最终的设置，
            // 但不能改为 MouseUp ，在拖动时会自动松开，响应太慢
            this.ColorRing.LostMouseCapture += (o, e) =>
            {
                if (this.DataContext is WheelViewModel vm)
                {
                    vm.WriteButtonsLighting();
                }
            };
        }

        /// <summary>
        /// The clicked row's index, found through its list item container, picks the button colour.
        /// For example, the first row gives 0.
        /// </summary>
        private void PresetItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (this.PresetList.ContainerFromElement(button) is FrameworkElement container)
                {
                    int index = this.PresetList.ItemContainerGenerator.IndexFromContainer(container);
                    if (this.DataContext is WheelViewModel vm)
                    {
                        vm.SelectButtonColor(index);
                    }
                }
            }
        }

        /// <summary>
        /// This removes the preset at the clicked row's index, found the same way.
        /// </summary>
        private void PresetRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (this.PresetList.ContainerFromElement(button) is FrameworkElement container)
                {
                    int index = this.PresetList.ItemContainerGenerator.IndexFromContainer(container);
                    if (this.DataContext is WheelViewModel vm)
                    {
                        vm.RemovePreset(index);
                    }
                }
            }
        }

        /// <summary>
        /// This adds a button colour preset. No row index is involved.
        /// </summary>
        private void PresetAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is WheelViewModel vm)
            {
                vm.InsertButtonColor();
            }
        }

        public Action? CalibrateAction { get; set; }

        /// <summary>
        /// CreateButton invokes this. WheelPage sets it to open the dialog that saves the current
        /// configuration under a name.
        /// </summary>
        public Action? CreateAction { get; set; }
    }
}
