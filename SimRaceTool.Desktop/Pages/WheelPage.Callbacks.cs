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
        public event SelectionChangedEventHandler? ModeChanged;

        /// <summary>
        /// Both actions are optional and may stay null. Nothing on this page requires them to be
        /// set.
        /// </summary>
        public Action? CalibrateAction { get; set; }

        public Action? CloseAction { get; set; }
    }
}
