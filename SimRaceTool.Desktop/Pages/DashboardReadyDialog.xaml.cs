/*
 * Dialog with one confirm button that runs whatever ConfirmAction the caller assigns, or does
 * nothing if none is assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class DashboardReadyDialog : Page
    {
        public Action ConfirmAction { get; set; }

        public DashboardReadyDialog()
        {
            InitializeComponent();

            ConfirmButton.Click += (s, e) =>
            {
                ConfirmAction?.Invoke();
            };
        }
    }
}
