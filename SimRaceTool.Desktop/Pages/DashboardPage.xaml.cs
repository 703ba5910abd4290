/*
 * Runs a three-step wizard in one frame: pick a game, pick a style, then launch. Every step change
 * goes through the Step setter, which updates the Prev/Next buttons and step checkboxes, starts or
 * stops the server, and then calls Navigate. Navigate creates each step's page on first visit and
 * caches it in Pages, so all three pages share the one view model. The launch step's action either
 * stops a running receiver, or checks the connection, starts the receiver and offers to launch the
 * game through a chain of dialogs.
 */
using SimRaceTool.Desktop.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class DashboardPage : Page
    {
        /// <summary>
        /// Read once from the DataContext in the constructor and handed to every child page; a
        /// later DataContext change on this page is not picked up.
        /// </summary>
        readonly DashboardViewModel ViewModel;

        /// <summary>
        /// Every use goes through ?., so if this is never set, no dialog appears and the
        /// disconnected and ready paths show nothing.
        /// </summary>
        public IDialogController DialogController { get; set; }

        #region Navigation

        int _Step;

        /// <summary>
        /// There is no range check here, so the button visibility is what keeps Step inside 0..2.
        /// Prev is hidden at 0, and Next is hidden at 2 (Pages.Length - 1).
        /// </summary>
        public int Step
        {
            get => _Step;
            set
            {
                _Step = value;
                PrevButton.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
                NextButton.Visibility = value < Pages.Length - 1 ? Visibility.Visible : Visibility.Collapsed;
                // Next is enabled only when the current step's choice is made. At step 2 it is
                // hidden, so leaving it disabled there has no effect.
                NextButton.IsEnabled = (value == 0 && ViewModel.SelectedGame != null) ||
                    (value == 1 && ViewModel.SelectedStyle != null);

                // For example, Step = 1 ticks Step2Cb and clears Step3Cb, and Step = 2 ticks both.
                Step2Cb.IsChecked = value > 0;
                Step3Cb.IsChecked = value > 1;
                // The server runs from step 1 onward and stops only on a return to step 0.
                // Stepping back from 2 to 1 calls StartServer again.
                if (value == 0) ViewModel.StopServer();
                if (value == 1) ViewModel.StartServer();
                Navigate();
            }
        }

        /// <summary>
        /// Indexed by Step; a slot stays null until Navigate first visits that step.
        /// </summary>
        readonly Page[] Pages = new Page[3];

        #endregion

        public DashboardPage()
        {
            InitializeComponent();
            ViewModel = (DashboardViewModel)DataContext;
            // Keeps Next in sync when a selection changes while the user stays on a step, because
            // the setter only evaluates this on navigation.
            ViewModel.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(ViewModel.SelectedGame))
                {
                    NextButton.IsEnabled = Step == 0 && ViewModel.SelectedGame != null;
                }
                if (e.PropertyName == nameof(ViewModel.SelectedStyle))
                {
                    NextButton.IsEnabled = Step == 1 && ViewModel.SelectedStyle != null;
                }
            };

            PrevButton.Click += (o, e) => Step--;
            NextButton.Click += (o, e) => Step++;
            // Called directly instead of through the setter, so at startup the buttons, the
            // checkboxes and StopServer are left untouched.
            Navigate();
        }

        /// <summary>
        /// Shows the page for the current Step, building it on first use so that each step's page
        /// state survives back-and-forth navigation.
        /// </summary>
        void Navigate()
        {
            var page = Pages[Step];
            if (page == null)
            {
                switch (Step)
                {
                    case 0:
                        page = new DashboardGamesPage()
                        {
                            DataContext = ViewModel,
                        };
                        break;

                    case 1:
                        page = new DashboardStylesPage()
                        {
                            DataContext = ViewModel,
                        };
                        break;

                    case 2:
                        page = new DashboardLaunchPage()
                        {
                            DataContext = ViewModel,
                            LaunchAction = async () =>
                            {
                                // Acts as a toggle: while the receiver runs, the same action stops
                                // it.
                                if (ViewModel.IsRunning)
                                {
                                    ViewModel.StopReceiver();
                                }
                                else
                                {
                                    // When not connected, this shows a dialog that can only be
                                    // dismissed and returns before the receiver is started.
                                    if (!ViewModel.IsConnected)
                                    {
                                        DialogController?.Show(new DashboardDisableDialog()
                                        {
                                            ConfirmAction = () =>
                                            {
                                                DialogController?.Dismiss();
                                            }
                                        });
                                        return;
                                    }

                                    // Shown first so it stays visible while StartReceiver is
                                    // awaited.
                                    DialogController?.Show(new DashboardConfigDialog());

                                    await ViewModel.StartReceiver();
                                    // Reached only after StartReceiver completes; the game is
                                    // launched only when the user confirms.
                                    DialogController?.Show(new DashboardReadyDialog()
                                    {
                                        ConfirmAction = () =>
                                        {
                                            ViewModel.LaunchGame();
                                            DialogController?.Dismiss();
                                        }
                                    });
                                }
                            },
                        };
                        break;
                }
                Pages[Step] = page;
            }
            ContentFrame.Content = page;
        }
    }
}
