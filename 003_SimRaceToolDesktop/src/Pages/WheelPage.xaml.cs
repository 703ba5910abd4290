namespace SimRaceTool.Desktop.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// WheelPage.xaml 的交互逻辑
    /// </summary>
    public partial class WheelPage : Page
    {
        public WheelPage()
        {
            this.InitializeComponent();

            this.ModeOption.SelectionChanged += (o, e) =>
            {
                // A fresh args object carries the same removed and added items, so a handler
                // marking it handled does not affect the original selection event.
                var args = new SelectionChangedEventArgs(e.RoutedEvent, e.RemovedItems, e.AddedItems);
                this.ModeChanged?.Invoke(this, args);
            };
        }

        public event SelectionChangedEventHandler? ModeChanged;

        public Action? CalibrateAction { get; set; }

        public Action? CloseAction { get; set; }
    }
}
