/*
 * A three-button warning page that forwards the close, negative and positive clicks to actions set
 * by the caller and shows text passed to SetMessage. An unset action makes its button do nothing,
 * and the page never dismisses itself.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// WarningDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WarningDialog : Page
    {
        public Action? PositiveAction { get; set; }

        public Action? NegativeAction { get; set; }

        public Action? CloseAction { get; set; }

        public WarningDialog()
        {
            this.InitializeComponent();
            this.CloseButton.Click += (o, e) =>
            {
                this.CloseAction?.Invoke();
            };

            this.NegativeButton.Click += (o, e) =>
            {
                this.NegativeAction?.Invoke();
            };

            this.PositiveButton.Click += (o, e) =>
            {
                this.PositiveAction?.Invoke();
            };
        }

        /// <summary>
        /// Call this after construction, because InitializeComponent creates MessageText. It
        /// replaces any earlier text.
        /// </summary>
        public void SetMessage(string text)
        {
            this.MessageText.Text = text;
        }
    }
}
