/*
 * Hosts three configuration sub-pages in ContentFrame: buttons at 0, paddles at 1 and RPM at 2,
 * chosen by three toggle buttons. Each sub-page is built on first visit and cached in Pages. A
 * DataContext change passes the new WheelConfigViewModel to cached pages, selects the buttons tab
 * and calls Load. The drag zone moves the main window, and the back button calls BackAction.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using SimRaceTool.Desktop.ViewModels;

    /// <summary>
    /// WheelConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class WheelConfigPage : Page
    {
        /// <summary>
        /// Each slot stays null until its tab is first opened, and is then reused on later visits.
        /// </summary>
        private readonly Page[] Pages = new Page[3];

        public WheelConfigPage()
        {
            this.InitializeComponent();

            this.DragMoveZone.MouseLeftButtonDown += (o, e) =>
            {
                // DragMove needs the left button held down, which this event guarantees.
                Application.Current.MainWindow.DragMove();
            };

            this.BackButton.Click += (o, e) =>
            {
                this.BackAction?.Invoke();
            };

            this.ButtonsButton.Checked += (o, e) =>
            {
                this.Navigate(0);
            };

            this.PaddlesButton.Checked += (o, e) =>
            {
                this.Navigate(1);
            };

            this.RPMButton.Checked += (o, e) =>
            {
                this.Navigate(2);
            };

            this.DataContextChanged += (o, e) =>
            {
                // Checked fires only on a change, so if Buttons is already checked this does not
                // navigate again. Cached pages take the new DataContext here.
                foreach (var page in this.Pages)
                {
                    if (page != null)
                    {
                        // Because of "as", a DataContext of any other type clears the cached
                        // pages' DataContext to null.
                        page.DataContext = this.DataContext as WheelConfigViewModel;
                    }
                }
                this.ButtonsButton.IsChecked = true;
                // Load runs after the cached pages already hold the new view model.
                if (this.DataContext is WheelConfigViewModel vm)
                {
                    vm.Load();
                }
            };
        }

        /// <summary>
        /// Returns the cached page for the tab, or creates and caches one. A new page gets the
        /// DataContext only when it is a WheelConfigViewModel. A page created without it gets it
        /// later from the DataContextChanged handler.
        /// </summary>
        private void Navigate(int index)
        {
            // Only 0 to 2 are valid. Any other index throws at this array access.
            var page = this.Pages[index];
            if (page == null)
            {
                switch (index)
                {
                    case 0:
                        page = new WheelButtonsConfigPage();
                        if (this.DataContext is WheelConfigViewModel vmButtons)
                        {
                            page.DataContext = vmButtons;
                        }
                        break;

                    case 1:
                        page = new WheelPaddlesConfigPage();
                        if (this.DataContext is WheelConfigViewModel vmPaddles)
                        {
                            page.DataContext = vmPaddles;
                        }
                        break;

                    case 2:
                        page = new WheelRpmConfigPage();
                        if (this.DataContext is WheelConfigViewModel vmRpm)
                        {
                            page.DataContext = vmRpm;
                        }
                        break;

                    default: 
                        break;
                }
                this.Pages[index] = page;
            }
            this.ContentFrame.Navigate(page);
        }

        public Action? BackAction { get; set; }
    }
}
