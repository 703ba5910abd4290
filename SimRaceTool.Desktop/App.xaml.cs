/*
 * Starts the desktop application as a single instance. A named mutex turns a second launch into a
 * request to bring the first instance's window forward, and then that second process exits. The
 * first launch picks a UI language and loads the default theme. It also installs handlers that
 * show unhandled exceptions from the dispatcher, unobserved tasks and the app domain in message
 * boxes. On exit, if an update cache folder remains under the user's application data, the
 * separate updater executable is started with the saved reboot setting.
 */
using Newtonsoft.Json.Linq;
using SimRaceTool.SDK;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SimRaceTool.Desktop
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The handlers are registered inside Startup, so exceptions thrown before Startup is
            // raised do not reach them.
            Startup += (sender, e) =>
            {
                DispatcherUnhandledException += (s, args) =>
                {
                    try
                    {
                        // Marking the exception handled keeps the dispatcher exception from ending
                        // the application; the message box is then only a report.
                        args.Handled = true;
                        MessageBox.Show($"捕获异常：{args.Exception}");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"捕获异常时发生错误: {ex}");
                    }
                };
                // Faulted tasks whose exceptions were never awaited or read arrive here;
                // SetObserved marks them as observed after the message is shown.
                TaskScheduler.UnobservedTaskException += (s, args) =>
                {
                    MessageBox.Show($"捕获线程内异常：{args.Exception}");
                    args.SetObserved();
                };
                // Exceptions from non-dispatcher threads reach this handler, which cannot prevent
                // termination, so the message only states whether the process is ending.
                AppDomain.CurrentDomain.UnhandledException += (s, args) =>
                {
                    StringBuilder msg = new StringBuilder();
                    if (args.IsTerminating)
                        msg.Append("程序即将终止");
                    if (args.ExceptionObject is Exception ex)
                    {
                        msg.Append(ex);
                    }
                    else
                        msg.Append(args.ExceptionObject);
                    MessageBox.Show(msg.ToString());
                };
            };
        }
        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and therefore owned, for the life
        /// of the process.
        /// </summary>
        static System.Threading.Mutex mutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            // When createdNew is false, another process already created a mutex with this name;
            // every instance must use the identical name for the check to work.
            mutex = new Mutex(true, "71684fbe-38e3-4680-8108-eb5e767ff146", out bool createdNew);
            if (!createdNew)
            {
                BringExistingInstanceToFront();
                // Exiting before base.OnStartup means the second process never raises Startup or
                // opens a window.
                Environment.Exit(0);
            }
            base.OnStartup(e);

            InitializeLanguage();
            // Clearing drops any dictionaries merged from App.xaml, so after the next line the
            // default theme is the only merged dictionary.
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Themes/DefaultTheme.xaml", UriKind.Relative) });
        }

        static void InitializeLanguage()
        {
            var settings = global::SimRaceTool.Desktop.Properties.Settings.Default;
            string lang = settings.Language;
            // A saved language always wins; only an empty setting maps the OS UI culture to a
            // supported code and saves it, so later launches skip detection. Example: "pt-BR"
            // becomes "pt-PT", and "de-DE" falls through to "en-US".
            if (string.IsNullOrEmpty(lang))
            {
                lang = CultureInfo.CurrentUICulture.Name;
                if (lang.StartsWith("zh"))
                {
                    lang = "zh-CN";
                }
                else if (lang.StartsWith("pt"))
                {
                    lang = "pt-PT";
                }
                else if (lang.StartsWith("pl"))
                {
                    lang = "pl-PL";
                }
                else if (lang.StartsWith("sv"))
                {
                    lang = "sv";
                }
                else if (lang.StartsWith("no"))
                {
                    lang = "no";
                }
                else if (lang.StartsWith("da"))
                {
                    lang = "da";
                }
                else if (lang.StartsWith("ru"))
                {
                    lang = "ru";
                }
                else
                {
                    lang = "en-US";
                }
                settings.Language = lang;
                settings.Save();
            }
            global::SimRaceTool.Desktop.Properties.ResourcesManager.Instance.ChangeCulture(lang);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string cacheDir = Path.Combine(appDataDir, "SimRaceTool", "UpdateTemp");
            // AppUpdateViewModel deletes this folder when an update fails and leaves it after a
            // successful extraction, so its presence is the signal to hand over to Update.exe.
            if (Directory.Exists(cacheDir))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.exe"));
                startInfo.UseShellExecute = true;
                // The Reboot setting is passed in its string form as the only argument.
                startInfo.ArgumentList.Add(global::SimRaceTool.Desktop.Properties.Settings.Default.Reboot.ToString());
                Process.Start(startInfo);
            }
        }
        private const int SW_SHOWNORMAL = 1;
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Only the first other process with the same name is considered; if it has no main window
        /// handle, for example because its window is hidden, the loop stops without activating
        /// anything.
        /// </summary>
        private void BringExistingInstanceToFront()
        {
            Process current = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(current.ProcessName);

            foreach (var process in processes)
            {
                if (process.Id != current.Id)
                {
                    IntPtr hWnd = process.MainWindowHandle;
                    if (hWnd == IntPtr.Zero)
                        break;
                    // SW_SHOWNORMAL restores a minimized window before it is brought to the
                    // foreground.
                    ShowWindowAsync(hWnd, SW_SHOWNORMAL);
                    SetForegroundWindow(hWnd);
                    break;
                }
            }
        }
    }
}
