/*
 * Shows a motor configuration screen with two tabs, basic and advanced, each hosted as its own
 * page in ContentFrame. The toggle buttons call Navigate, which builds a tab page on first use,
 * hands it the MotorConfigViewModel from this page's DataContext and caches it in Pages, so later
 * switches reuse the same instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages;

public partial class MotorConfigPage : Page
{
    public Action BackAction { get; set; }

    /// <summary>
    /// Cache indexed by tab: slot 0 holds the basic page and slot 1 the advanced page, and a null
    /// slot means that page is not built yet.
    /// </summary>
    private readonly Page[] Pages = new Page[2];

    public MotorConfigPage()
    {
        InitializeComponent();
        DragMoveZone.MouseLeftButtonDown += (o, e) => { Application.Current.MainWindow.DragMove(); };
        BackButton.Click += (o, e) => { BackAction?.Invoke(); };
        BasicButton.Checked += (o, e) => { Navigate(0); };
        AdvancedButton.Checked += (o, e) => { Navigate(1); };

        // A new DataContext reaches the cached sub-pages, resets to the basic tab and reloads;
        // Checked fires only on a change, so an already checked tab is not navigated again.
        DataContextChanged += (o, e) =>
        {
            foreach (var page in Pages)
            {
                if (page != null)
                    page.DataContext = DataContext as ViewModels.MotorConfigViewModel;
            }
            BasicButton.IsChecked = true;
            (DataContext as ViewModels.MotorConfigViewModel)?.Load();
        };
    }

    /// <summary>
    /// The index matches a Pages slot, 0 for basic and 1 for advanced.
    /// </summary>
    private void Navigate(int index)
    {
        var page = Pages[index];
        if (page == null)
        {
            switch (index)
            {
                case 0:
                    page = new MotorBasicConfigPage();
                    if (DataContext is ViewModels.MotorConfigViewModel basicViewModel)
                        page.DataContext = basicViewModel;
                    break;
                case 1:
                    page = new MotorForceConfigPage();
                    if (DataContext is ViewModels.MotorConfigViewModel forceViewModel)
                        page.DataContext = forceViewModel;
                    break;
            }

            Pages[index] = page;
        }

        // The frame navigates on every call, so returning to a tab shows its cached page, not a
        // new one.
        ContentFrame.Navigate(page);
    }
}
