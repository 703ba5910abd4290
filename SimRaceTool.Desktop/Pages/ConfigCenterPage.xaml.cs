/*
 * Hosts two list pages, for component and combo configs, in ContentFrame, and both share one
 * ConfigsViewModel. The list pages are created on first selection and cached in Pages. Combo
 * details open in a sliding sidebar, while motor, wheel and pedals details are pushed onto
 * RootNavigationService. Rename, delete and share run through dialogs shown by DialogController,
 * and each successful change refreshes the affected list. The owner must set DialogController and
 * RootNavigationService; while either is null, the related dialogs or navigation do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.ViewModels;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// ConfigCenterPage.xaml 的交互逻辑
/// </summary>
public partial class ConfigCenterPage : Page
{
    public IDialogController DialogController { get; set; }

    public NavigationService RootNavigationService { get; set; }

    /// <summary>
    /// Slot 0 holds the component list and slot 1 the combo list. Each slot stays null until
    /// Navigate first fills it.
    /// </summary>
    private readonly Page[] Pages = new Page[2];

    private readonly ConfigsViewModel ViewModel;

    public ConfigCenterPage()
    {
        InitializeComponent();
        // This single view model serves this page and both list pages, so one Refresh updates
        // whichever list is shown.
        ViewModel = new ConfigsViewModel();
        // A device event reloads the bound combo list on the SDK's read thread; this lets WPF take
        // that change instead of throwing.
        BindingOperations.EnableCollectionSynchronization(ViewModel.ComboConfigs, ViewModel.ComboConfigs);
        DataContext = ViewModel;
        Loaded += (o, e) =>
        {
            ViewModel.OnStart();
        };
        Unloaded += (o, e) =>
        {
            ViewModel.OnStop();
        };
        ComponentButton.Checked += (o, e) =>
        {
            Navigate(0);
        };
        ComboButton.Checked += (o, e) =>
        {
            Navigate(1);
        };
        // Set only after the Checked handlers are attached, so the Checked event runs Navigate(0)
        // and the component list appears at once.
        ComponentButton.IsChecked = true;
        AddButton.Click += (o, e) =>
        {
            // A new combo gets a fresh ComboConfigViewModel with no ComboConfig. Components opened
            // from it are shown read-only (isEditable false).
            var page = new ComboConfigPage
            {
                DataContext = new ComboConfigViewModel(),
                DetailAction = it => ShowDetail(it, false),
                SaveAction = () =>
                {
                    ViewModel.Refresh((int)ConfigType.Combo);
                    HideSidebar();
                }
            };
            ShowSidebar(page);
        };
    }

    /// <summary>
    /// The first check of ComboButton builds a ComboConfigsPage and stores it in Pages[1]. Later
    /// checks reuse it, so scroll and selection state survive switching tabs. Only indexes 0 and 1
    /// are valid, because Pages has two slots.
    /// </summary>
    private void Navigate(int index)
    {
        var page = Pages[index];
        if (page == null)
        {
            switch (index)
            {
                case 0:
                    page = new ComponentConfigsPage
                    {
                        DataContext = ViewModel,
                        DetailAction = it => ShowDetail(it),
                        RemoveAction = RemoveConfig,
                        ShareAction = ShareConfig,
                        RenameAction = RenameConfig,
                        UseAction = it => ViewModel.WriteConfig(it)
                    };
                    break;
                case 1:
                    page = new ComboConfigsPage
                    {
                        DataContext = ViewModel,
                        DetailAction = it => ShowDetail(it),
                        RemoveAction = RemoveConfig,
                        ShareAction = ShareConfig,
                        RenameAction = RenameConfig,
                        UseAction = it =>
                        {
                            // A combo with HasError is never written. A ConfigDisableDialog is
                            // shown instead, and its button only dismisses it.
                            if (it.HasError)
                            {
                                var dialog = new ConfigDisableDialog
                                {
                                    PositiveAction = () => DialogController?.Dismiss()
                                };
                                DialogController?.Show(dialog);
                            }
                            else
                            {
                                ViewModel.WriteConfig(it);
                            }
                        }
                    };
                    break;
            }
            Pages[index] = page;
        }
        ContentFrame.Content = page;
    }

    private void Mask_MouseDown(object sender, MouseButtonEventArgs e)
    {
        HideSidebar();
    }

    /// <summary>
    /// Slides SideFrame from X 509 to -1 over 300 ms. The mask becomes visible only when the
    /// animation completes, so Mask_MouseDown cannot hide the sidebar while it is still sliding in.
    /// These offsets must match the ones in HideSidebar.
    /// </summary>
    public void ShowSidebar(Page page)
    {
        SideFrame.Content = page;
        var animation = new DoubleAnimation
        {
            From = 509,
            To = -1,
            Duration = TimeSpan.FromMilliseconds(300),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        animation.Completed += (o, e) => MaskLayer.Visibility = Visibility.Visible;
        SideFrameTransform.BeginAnimation(TranslateTransform.XProperty, animation);
    }

    /// <summary>
    /// Reverses ShowSidebar. The content is cleared and the mask collapsed only after the animation
    /// completes, so the page stays visible while it slides out.
    /// </summary>
    public void HideSidebar()
    {
        var animation = new DoubleAnimation
        {
            From = -1,
            To = 509,
            Duration = TimeSpan.FromMilliseconds(300),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        animation.Completed += (o, e) =>
        {
            MaskLayer.Visibility = Visibility.Collapsed;
            SideFrame.Content = null;
        };
        SideFrameTransform.BeginAnimation(TranslateTransform.XProperty, animation);
    }

    /// <summary>
    /// RenameConfig returns a status. 0 refreshes that type's list and closes the dialog, while 1
    /// and 2 show different name errors and keep the dialog open for another try. Any other value
    /// leaves the dialog as it is.
    /// </summary>
    private void RenameConfig(ConfigItem item)
    {
        var dialog = new InputDialog
        {
            CloseAction = () => DialogController?.Dismiss(),
            NegativeAction = () => DialogController?.Dismiss(),
            PositiveAction = (dialog, content) =>
            {
                switch (ViewModel.RenameConfig(item, content))
                {
                    case 0:
                        ViewModel.Refresh(item.Type);
                        DialogController?.Dismiss();
                        break;
                    case 1: dialog.SetError(Properties.Resources.config_name_error_1); break;
                    case 2: dialog.SetError(Properties.Resources.config_name_error_2); break;
                }
            }
        };
        // Prefills the field with the current name.
        dialog.SetContentText(item.Name);
        dialog.SetPositiveText(Properties.Resources.complete);
        dialog.SetNegativeVisible();
        DialogController?.Show(dialog);
    }

    private void RemoveConfig(ConfigItem item)
    {
        var dialog = new WarningDialog
        {
            CloseAction = () => DialogController?.Dismiss(),
            NegativeAction = () => DialogController?.Dismiss(),
            PositiveAction = () =>
            {
                // If the result is nonzero, the dialog stays open and nothing is refreshed.
                ViewModel.DeleteConfig(item, result =>
                {
                    if (result == 0)
                    {
                        // Dispatcher.Invoke runs the refresh and dismissal on the UI thread,
                        // whichever thread delivers the callback.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ViewModel.Refresh(item.Type);
                            // For any type above zero, the combo list is reloaded too, as well as
                            // the item's own list.
                            if (item.Type > 0)
                            {
                                ViewModel.Refresh((int)ConfigType.Combo);
                            }
                            DialogController?.Dismiss();
                        });
                    }
                });
            }
        };
        // When ExistComboBind finds a combo using this item, the warning text is replaced with
        // config_delete_msg2. Otherwise the dialog keeps its default message.
        if (ViewModel.ExistComboBind(item))
        {
            dialog.SetMessage(Properties.Resources.config_delete_msg2);
        }
        DialogController?.Show(dialog);
    }

    /// <summary>
    /// Values of Type that match no case do nothing. isEditable reaches only the motor, wheel and
    /// pedals pages. Calls made from inside a combo page pass false, so components opened there are
    /// read-only. Each BackAction goes back first and then refreshes that type's list.
    /// </summary>
    public void ShowDetail(ConfigItem item, bool isEditable = true)
    {
        switch (item.Type)
        {
            case (int)ConfigType.Combo:
                {
                    var page = new ComboConfigPage
                    {
                        DataContext = new ComboConfigViewModel
                        {
                            ComboConfig = item
                        },
                        DetailAction = it => ShowDetail(it, false),
                        SaveAction = () =>
                        {
                            ViewModel.Refresh(item.Type);
                            HideSidebar();
                        }
                    };
                    ShowSidebar(page);
                }
                break;
            case (int)ConfigType.MotorConfig:
                {
                    var page = new MotorConfigPage
                    {
                        DataContext = new MotorConfigViewModel
                        {
                            Config = item,
                            IsEditable = isEditable
                        },
                        BackAction = () =>
                        {
                            RootNavigationService?.GoBack();
                            ViewModel.Refresh(item.Type);
                        }
                    };
                    RootNavigationService?.Navigate(page);
                }
                break;
            case (int)ConfigType.WheelConfig:
                {
                    var page = new WheelConfigPage
                    {
                        DataContext = new WheelConfigViewModel
                        {
                            Config = item,
                            IsEditable = isEditable
                        },
                        BackAction = () =>
                        {
                            RootNavigationService?.GoBack();
                            ViewModel.Refresh(item.Type);
                        }
                    };
                    RootNavigationService?.Navigate(page);
                }
                break;
            case (int)ConfigType.PedalsConfig:
                {
                    var page = new PedalsConfigPage
                    {
                        DataContext = new PedalsConfigViewModel
                        {
                            Config = item,
                            IsEditable = isEditable
                        },
                        BackAction = () =>
                        {
                            RootNavigationService?.GoBack();
                            ViewModel.Refresh(item.Type);
                        }
                    };
                    RootNavigationService?.Navigate(page);
                }
                break;
        }
    }

    /// <summary>
    /// Shows a read-only InputDialog with fixed title and button texts. Any of its three buttons
    /// only closes it.
    /// </summary>
    private void ShareConfig(ConfigItem item)
    {
        var dialog = new InputDialog
        {
            CloseAction = () => DialogController?.Dismiss(),
            NegativeAction = () => DialogController?.Dismiss(),
            PositiveAction = (dialog, content) =>
            {
                DialogController?.Dismiss();
            }
        };
        dialog.SetTitle("配置分享");
        dialog.SetPositiveText("复制");
        dialog.SetReadOnly(true);
        dialog.SetNegativeVisible();
        DialogController?.Show(dialog);
    }
}
