/*
 * Exit confirmation dialog that preselects its options from the saved ExitMode and ExitRemind
 * settings and, on confirm, hands the hide and never-remind choices to the caller.
 */
using SimRaceTool.Desktop.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class ExitDialog : Page
    {
        public Action<bool, bool> PositiveAction { get; set; }

        public Action CloseAction { get; set; }

        public ExitDialog()
        {
            InitializeComponent();

            CloseButton.Click += (s, e) =>
            {
                CloseAction?.Invoke();
            };

            PositiveButton.Click += (s, e) =>
            {
                // Only the two booleans are passed. Exit mode is derived by the caller from
                // HideButton: false means the exit option, and nothing is saved here.
                PositiveAction?.Invoke(HideButton.IsChecked == true, NeverButton.IsChecked == true);
            };

            // ExitMode 1 selects hide and 0 selects exit. Any other value leaves both unchecked.
            HideButton.IsChecked = Settings.Default.ExitMode == 1;
            ExitButton.IsChecked = Settings.Default.ExitMode == 0;
            // Never-remind is shown checked when reminders are turned off.
            NeverButton.IsChecked = !Settings.Default.ExitRemind;
        }
    }
}
