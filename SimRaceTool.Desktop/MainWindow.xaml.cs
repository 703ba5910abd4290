/*
 * Hosts the main window chrome and tray behaviour, and starts USB device discovery. The
 * constructor wires a custom maximize toggle and a close flow driven by the ExitRemind and
 * ExitMode settings. It also sets up a tray icon that brings the window back on double click. Once
 * the native handle exists, OnSourceInitialized initializes the database, hooks the window
 * procedure and registers vendor/product filters with DeviceManager. Each later device-node change
 * message reruns discovery through DeviceManager, the shifter and the handbrake.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Device;
using SimRaceTool.Desktop.Pages;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.SDK;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace SimRaceTool.Desktop
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and disposed on application exit, so the tray icon stays
        /// available while the window is hidden.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _NotifyIcon;
        public MainWindow()
        {
            InitializeComponent();
            InitNotifyIcon();
            // One routed handler on the window catches clicks bubbling up from any Button named
            // MaximizeButton, including one defined inside a template.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((o, e) =>
            {
                if (e.OriginalSource is Button button && button.Name.Equals("MaximizeButton"))
                {
                    Maximize();
                }
            }));
            // A native maximize, such as a title-bar double click, is turned back into Normal and
            // replaced by the custom sizing. IsMaximize is cleared first so Maximize takes its
            // fill-the-work-area branch. Setting Normal raises StateChanged again, but that does
            // not loop because the state is no longer Maximized.
            StateChanged += (o, e) =>
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                    IsMaximize = false;
                    Maximize();
                }
            };
            Closing += (o, e) =>
            {
                // With ExitRemind on, every close is cancelled and the choice goes to an
                // ExitDialog; if the frame content does not implement IDialogController, the close
                // is cancelled without a dialog.
                if (Properties.Settings.Default.ExitRemind)
                {
                    e.Cancel = true;
                    if (ContentFrame.Content is IDialogController controller)
                    {
                        controller.Show(new ExitDialog
                        {
                            PositiveAction = (isHide, isNever) =>
                            {
                                // "Never" turns ExitRemind off, and the hide/quit choice is stored
                                // as ExitMode 1 or 0, which later closes apply without asking.
                                Properties.Settings.Default.ExitRemind = !isNever;
                                Properties.Settings.Default.ExitMode = isHide ? 1 : 0;
                                Properties.Settings.Default.Save();
                                if (isHide)
                                {
                                    HideWindow();
                                }
                                else
                                {
                                    Application.Current.Shutdown();
                                }
                                controller.Dismiss();
                            },
                            CloseAction = () =>
                            {
                                controller.Dismiss();
                            }
                        });
                    }
                    return;
                }
                else if (Properties.Settings.Default.ExitMode == 1)
                {
                    e.Cancel = true;
                    HideWindow();
                }
            };
            // Disposing the NotifyIcon removes it from the tray when the application exits.
            Application.Current.Exit += (o, e) =>
            {
                _NotifyIcon?.Dispose();
            };
        }
        private void InitNotifyIcon()
        {
            // The icon is loaded from the application folder; a missing SimRaceTool.ico makes the
            // Icon constructor throw during window construction.
            _NotifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppContext.BaseDirectory, "SimRaceTool.ico")),
                Visible = true,
                Text = "Sim Race Tool"
            };
            // This is the only way shown to bring back a window hidden by HideWindow.
            _NotifyIcon.DoubleClick += (o, e) =>
            {
                this.Show();
                this.Activate();
            };
        }
        private void HideWindow()
        {
            this.Hide();
            if (_NotifyIcon != null)
            {
                // The balloon is requested for 1000 ms, with its title and text taken from
                // localized resources.
                _NotifyIcon?.ShowBalloonTip(1000, Properties.Resources.notice, Properties.Resources.system_tray_msg, System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Windows device-change message and event codes; WndProc acts only on WM_DEVICECHANGE with
        /// DBT_DEVNODES_CHANGED.
        /// </summary>
        public const int WM_DEVICECHANGE = 537;
        public const int DBT_DEVNODES_CHANGED = 7;
        public const int DBT_DEVICEARRIVAL = 32768;
        public const int DBT_DEVICEREMOVECOMPLETE = 32772;
        /// <summary>
        /// True while the window is in the custom maximized state; Maximize reads it to pick a
        /// branch and then flips it.
        /// </summary>
        private bool IsMaximize;
        /// <summary>
        /// Toggles between a centered fixed-size window and the largest 1280:795 rectangle that
        /// fits the work area. Example: a 1920x1040 work area has an aspect of 1.846, which is at
        /// least 1.610, so height stays 1040 and width becomes 1040 × 1.610 ≈ 1674, with Left ≈ 123
        /// and Top 0. Restoring gives 1380x895, whose 50 px margins leave a 1280x795 content area.
        /// </summary>
        private void Maximize()
        {
            var workingArea = SystemParameters.WorkArea;
            double dWidth = workingArea.Width;
            double dHeight = workingArea.Height;
            int openWidth = 1280;
            int openHeight = 795;
            double ratio = (double)openWidth / openHeight;
            double width, height;
            if (IsMaximize)
            {
                width = openWidth + 100;
                height = openHeight + 100;
            }
            else
            {
                width = dWidth;
                height = dHeight;
                if (dWidth / dHeight >= ratio)
                {
                    width = dHeight * ratio;
                }
                else
                {
                    height = dWidth / ratio;
                }
            }
            var windowBorder = (Border)FindName("WindowBorder");
            // The restored window keeps a 50 px margin around the border; the maximized window
            // drops it so the content fills the window.
            windowBorder.Margin = IsMaximize ? new Thickness(50) : new Thickness(0);

            Width = width;
            Height = height;
            Left = (dWidth - width) / 2;
            Top = (dHeight - height) / 2;
            if (FindName("Content") is Grid content)
            {
                if ((content.Clip is RectangleGeometry rect))
                {
                    // The clip follows the content size: 1280x795 when restoring, and the full new
                    // window size when maximizing.
                    rect.Rect = new Rect(0, 0, IsMaximize ? openWidth : width, IsMaximize ? openHeight : height);
                }
            }
            IsMaximize = !IsMaximize;
        }

        /// <summary>
        /// Runs once the window handle exists, which HwndSource.FromHwnd and AddHook need; the
        /// database is initialized before the first device search.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            DatabaseHelper.InitializeDatabase();
            HwndSource hwndSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            hwndSource.AddHook(WndProc);
            // Each filter pair is a normal-mode entry followed by a boot-mode entry; in most pairs
            // the boot product ID is one below the normal one.
            List<DeviceFilter> filters = new List<DeviceFilter>()
            {
                new DeviceFilter { VID = 14054, PID = 16399 },
                new DeviceFilter { VID = 14054, PID = 16398, IsBootMode = true },
                new DeviceFilter { VID = 14054, PID = 16397 },
                new DeviceFilter { VID = 14054, PID = 16396, IsBootMode = true },
                new DeviceFilter { VID = 14054, PID = 16387 },
                new DeviceFilter { VID = 14054, PID = 16386, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40963 },
                new DeviceFilter { VID = 4607, PID = 40962, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40965 },
                new DeviceFilter { VID = 4607, PID = 40964, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40967 },
                new DeviceFilter { VID = 4607, PID = 40966, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40969 },
                new DeviceFilter { VID = 4607, PID = 40968, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40971 },
                new DeviceFilter { VID = 4607, PID = 40970, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40973 },
                new DeviceFilter { VID = 4607, PID = 40972, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40975 },
                new DeviceFilter { VID = 4607, PID = 40974, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40977 },
                new DeviceFilter { VID = 4607, PID = 40976, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40979 },
                new DeviceFilter { VID = 4607, PID = 40978, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40981 },
                new DeviceFilter { VID = 4607, PID = 40980, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40983 },
                new DeviceFilter { VID = 4607, PID = 40982, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40985 },
                new DeviceFilter { VID = 4607, PID = 40984, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40993 },
                new DeviceFilter { VID = 4607, PID = 40992, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40987 },
                new DeviceFilter { VID = 4607, PID = 40986, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40989 },
                new DeviceFilter { VID = 4607, PID = 40988, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40995 },
                new DeviceFilter { VID = 4607, PID = 40994, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40997 },
                new DeviceFilter { VID = 4607, PID = 40996, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 40999 },
                new DeviceFilter { VID = 4607, PID = 40998, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 41001 },
                new DeviceFilter { VID = 4607, PID = 41000, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 41003 },
                new DeviceFilter { VID = 4607, PID = 41002, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 41005 },
                new DeviceFilter { VID = 4607, PID = 41004, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 41007 },
                new DeviceFilter { VID = 4607, PID = 41006, IsBootMode = true },
                new DeviceFilter { VID = 4607, PID = 41009 },
                new DeviceFilter { VID = 4607, PID = 41008, IsBootMode = true },
                new DeviceFilter { VID = 3767, PID = 32 },
                new DeviceFilter { VID = 3767, PID = 1824, IsBootMode = true }
            };
            // The filters are set before the first search, so that search already matches against
            // the list.
            DeviceManager.Instance.SetDeviceFilter(filters);
            FindDevices();
        }
        /// <summary>
        /// Scales the window chrome by ratio. Example: a ratio of 1.5 gives a 75 px margin, a blur
        /// radius of 60, corner radii of 12 and a clip of Width − 150 by Height − 150.
        /// </summary>
        private void OnSizeChanged(double ratio)
        {
            double margin = 50 * ratio;
            WindowBorder.Margin = new Thickness(margin);
            if (WindowBorder.Effect is DropShadowEffect shadow)
            {
                shadow.BlurRadius = 40 * ratio;
            }
            if (Content.Clip is RectangleGeometry rect)
            {
                rect.Rect = new Rect(0, 0, Width - margin * 2, Height - margin * 2);
                rect.RadiusX = 8 * ratio;
                rect.RadiusY = 8 * ratio;
            }
        }

        /// <summary>
        /// Any device-node change triggers a full rescan rather than separate arrival and removal
        /// handling; returning zero with handled left false lets WPF keep processing the message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                if (wParam.ToInt32() == DBT_DEVNODES_CHANGED)
                {
                    FindDevices();
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Runs once at startup and again from WndProc; the DeviceManager search runs before the
        /// stand-alone device searches.
        /// </summary>
        private static void FindDevices()
        {
            DeviceManager.Instance.FindDevices();
            // The stand-alone USB shifter and handbrake are found on the same plug changes.
            ShiftDevice.Instance.SearchDevice();
            HandbrakeDevice.Instance.SearchDevice();
        }
    }
}
