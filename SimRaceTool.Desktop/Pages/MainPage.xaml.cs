/*
 * The app shell. Window chrome controls move, minimise or close the main window. Nine toggle
 * buttons map to indices 0–8, and each index lazily creates one cached page and shows it in
 * ContentFrame. After every navigation, the Navigated handler re-checks the matching button and
 * hands this instance to the page as its IDialogController. Child pages then use Show and Dismiss
 * to put a page into OverlayFrame above the content and take it away again.
 */
using SimRaceTool.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SimRaceTool.Desktop.Pages
{
    public partial class MainPage : Page, IDialogController
    {
        /// <summary>
        /// This holds one cached page per button index, and the slot number is the index passed to
        /// Navigate. The array length sets the clamp in Navigate, so it must stay in step with the
        /// switch cases.
        /// </summary>
        private readonly Page[] Pages = new Page[9];

        public MainPage()
        {
            InitializeComponent();
            this.DragMoveZone.MouseLeftButtonDown += (o, e) => App.Current.MainWindow.DragMove();
            this.CloseButton.Click += (o, e) => App.Current.MainWindow.Close();
            this.MinimizeButton.Click += (o, e) => App.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
            this.HomeButton.Checked += (o, e) => this.Navigate(0);
            this.MotorButton.Checked += (o, e) => this.Navigate(1);
            this.WheelButton.Checked += (o, e) => this.Navigate(2);
            this.PedalsButton.Checked += (o, e) => this.Navigate(3);
            this.DashboardButton.Checked += (o, e) => this.Navigate(4);
            this.SettingsButton.Checked += (o, e) => this.Navigate(5);
            this.ShiftButton.Checked += (o, e) => this.Navigate(6);
            this.HandbrakeButton.Checked += (o, e) => this.Navigate(7);
            this.ConfigButton.Checked += (o, e) => this.Navigate(8);
            // This is set only after all Checked handlers are attached, so it raises Checked and
            // the home page is created and shown during construction. If it moved above the
            // handlers, nothing would be shown at first.
            this.HomeButton.IsChecked = true;
            // Setting IsChecked on a button that is already checked raises no Checked event, so a
            // navigation started by a button does not loop back into Navigate. DialogController is
            // set again on every visit to the same cached page.
            this.ContentFrame.Navigated += (o, e) =>
            {
                if (e.Content is HomePage)
                {
                    this.HomeButton.IsChecked = true;
                }
                if (e.Content is MotorPage motorPage)
                {
                    this.MotorButton.IsChecked = true;
                    motorPage.DialogController = this;
                }
                if (e.Content is WheelPage wheelPage)
                {
                    this.WheelButton.IsChecked = true;
                    wheelPage.DialogController = this;
                }
                if (e.Content is PedalsPage pedalsPage)
                {
                    this.PedalsButton.IsChecked = true;
                    pedalsPage.DialogController = this;
                }
                if (e.Content is DashboardPage dashboardPage)
                {
                    this.DashboardButton.IsChecked = true;
                    dashboardPage.DialogController = this;
                }
                if (e.Content is SettingsPage settingsPage)
                {
                    this.SettingsButton.IsChecked = true;
                    settingsPage.DialogController = this;
                }
                if (e.Content is ShiftPage shiftPage)
                {
                    this.ShiftButton.IsChecked = true;
                    shiftPage.DialogController = this;
                }
                if (e.Content is HandbrakePage handbrakePage)
                {
                    this.HandbrakeButton.IsChecked = true;
                    handbrakePage.DialogController = this;
                }
                if (e.Content is ConfigCenterPage configPage)
                {
                    this.ConfigButton.IsChecked = true;
                    // This hands over the navigation service of the host that MainPage itself
                    // lives in, not ContentFrame's. The config page can therefore navigate away
                    // from the whole shell.
                    configPage.RootNavigationService = this.NavigationService;
                    configPage.DialogController = this;
                }
            };
        }

        /// <summary>
        /// Only one overlay page exists at a time; showing a new page replaces any page already in
        /// the overlay.
        /// </summary>
        public void Show(Page page)
        {
            this.OverlayFrame.Content = page;
            this.OverlayFrame.Visibility = Visibility.Visible;
        }

        public void Dismiss()
        {
            // Clearing Content means the frame stops holding the dismissed page, rather than
            // leaving it hidden behind a collapsed frame.
            this.OverlayFrame.Content = null;
            this.OverlayFrame.Visibility = Visibility.Collapsed;
        }

        private void Navigate(int index)
        {
            // The index is clamped to 0–8. For example, 12 becomes 8 and -1 becomes 0, so a bad
            // index shows the config or home page instead of throwing.
            index = System.Math.Max(0, System.Math.Min(this.Pages.Length - 1, index));
            var page = this.Pages[index];
            // A page is built on its first visit only; later visits reuse the same instance, so
            // its state carries over between tab switches.
            if (page == null)
            {
                switch (index)
                {
                    case 0: page = new HomePage(); break;
                    case 1: page = new MotorPage(); break;
                    case 2: page = new WheelPage(); break;
                    case 3: page = new PedalsPage(); break;
                    case 4: page = new DashboardPage(); break;
                    case 5: page = new SettingsPage(); break;
                    // Only the Shift and Handbrake pages get a DataContext here. Because the pages
                    // are cached, each keeps that one view model for the life of this MainPage.
                    case 6: page = new ShiftPage() { DataContext = new ShiftViewModel() }; break;
                    case 7: page = new HandbrakePage() { DataContext = new HandbrakeViewModel() }; break;
                    case 8: page = new ConfigCenterPage(); break;
                }
                this.Pages[index] = page;
            }
            this.ContentFrame.Navigate(page);
        }

    }
}
