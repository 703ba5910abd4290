/*
 * A reusable text-prompt page. The caller fills in the title, hint, error, button captions and
 * initial text through the setters, and assigns callbacks that the three buttons invoke. The
 * positive callback gets the dialog itself and the text at click time, so one handler can validate
 * the text, call SetError on the same instance, or close it.
 */
using System;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class InputDialog : Page
    {
        public Action CloseAction { get; set; }

        /// <summary>
        /// The first argument is this dialog instance, so the handler can call SetError or other
        /// setters on it without keeping a separate reference.
        /// </summary>
        public Action<InputDialog, string> PositiveAction { get; set; }

        public Action NegativeAction { get; set; }

        public InputDialog()
        {
            InitializeComponent();
            this.CloseButton.Click += (o, e) => this.CloseAction?.Invoke();
            this.PositiveButton.Click += (o, e) => this.PositiveAction?.Invoke(this, this.InputBox.Text);
            this.NegativeButton.Click += (o, e) => this.NegativeAction?.Invoke();
            // The hint is shown only while the box is empty. This also runs when SetContentText
            // fills the box, so preset content hides the hint straight away.
            this.InputBox.TextChanged += (o, e) => this.HintText.Visibility = string.IsNullOrEmpty(this.InputBox.Text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Space key presses are marked handled before the text box processes them, so a space
            // cannot be typed. Text set through SetContentText or pasted in does not pass through
            // this key filter.
            this.InputBox.PreviewKeyDown += (o, e) => { if (e.Key == System.Windows.Input.Key.Space) { e.Handled = true; } };
        }

        public void SetTitle(string text) => this.TitleText.Text = text;

        public void SetHint(string text) => this.HintText.Text = text;

        public void SetError(string text) => this.ErrorText.Text = text;

        public void SetPositiveText(string text) => this.PositiveText.Text = text;

        public void SetNegativeText(string text) => this.NegativeText.Text = text;

        public void SetReadOnly(bool isReadOnly) => this.InputBox.IsReadOnly = isReadOnly;

        public void SetContentText(string text) => this.InputBox.Text = text;

        /// <summary>
        /// This only ever makes the button visible; no method here hides it again.
        /// </summary>
        public void SetNegativeVisible() => this.NegativeButton.Visibility = System.Windows.Visibility.Visible;

    }
}
