using Microsoft.Win32;
using Prism.Mvvm;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.SDK;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace SimRaceTool.Desktop.ViewModels {
    internal class SettingsViewModel : BindableBase {
        public int LanguageIndex {
            get { return _LanguageIndex; }
            set {
                SetProperty(ref _LanguageIndex, value, () => {
                    var lan = "en-US";
                    switch (value) {
                        case 0: lan = "zh-CN"; break;
                        case 2: lan = "pt-PT"; break;
                        case 3: lan = "pl-PL"; break;
                        case 4: lan = "sv"; break;
                        case 5: lan = "no"; break;
                        case 6: lan = "da"; break;
                        case 7: lan = "ru"; break;
                    }
                    Settings.Default.Language = lan;
                    Settings.Default.Save();

                    Properties.ResourcesManager.Instance.ChangeCulture(lan);
                    LoadAppVersion();
                });
            }
        }

        private int _LanguageIndex;
        private bool _IsMotorConnected;
        private bool _IsWheelConnected;
        private bool _IsPedalsConnected;
        private Version _MotorVersion;
        private Version _WheelVersion;
        private Version _PedalsVersion;
        private bool _IsMotorUpgradable;
        private bool _IsWheelUpgradable;
        private bool _IsPedalsUpgradable;
        private int _PedalsState;
        private bool _IsAutoStart;

        public string NewVersionText { get { return string.Format(Resources.settings_app_new_version, UpdateInfo.LatestVersion); } }
        public bool IsMotorConnected {
            get { return _IsMotorConnected; }
            set { SetProperty(ref _IsMotorConnected, value); }
        }

        public bool IsWheelConnected {
            get { return _IsWheelConnected; }
            set { SetProperty(ref _IsWheelConnected, value); }
        }

        public bool IsPedalsConnected {
            get { return _IsPedalsConnected; }
            set { SetProperty(ref _IsPedalsConnected, value); }
        }

        public Version MotorVersion {
            get { return _MotorVersion; }
            set {
                SetProperty(ref _MotorVersion, value, () => {
                    DeviceManager.Instance.CheckMotorUpdate((upgradable) => {
                        IsMotorUpgradable = upgradable;
                    });
                });
            }
        }

        public Version WheelVersion {
            get { return _WheelVersion; }
            set {
                SetProperty(ref _WheelVersion, value, () => {
                    DeviceManager.Instance.CheckWheelUpdate((upgradable) => {
                        IsWheelUpgradable = upgradable;
                    });
                });
            }
        }

        public Version PedalsVersion {
            get { return _PedalsVersion; }
            set { SetProperty(ref _PedalsVersion, value); }
        }

        public event Action FirmwareUpdateStart;
        public event Action<double> FirmwareUpdateProgress;
        public event Action<int> FirmwareUpdateCompleted;

        //仅公开调试模式可见选项
        public bool IsDebug {
            get {
#if DEBUG
                return true;
#endif
                return false;
            }
        }

        public bool IsMotorUpgradable {
            get { return _IsMotorUpgradable; }
            set { SetProperty(ref _IsMotorUpgradable, value); }
        }

        public bool IsWheelUpgradable {
            get { return _IsWheelUpgradable; }
            set { SetProperty(ref _IsWheelUpgradable, value); }
        }

        public bool IsPedalsUpgradable {
            get { return _IsPedalsUpgradable; }
            set { SetProperty(ref _IsPedalsUpgradable, value); }
        }

        private bool _IsHideExitMode = Settings.Default.ExitMode == 1;
        public bool IsHideExitMode {
            get => _IsHideExitMode;
            set {
                SetProperty(ref _IsHideExitMode, value, () => {
                    Settings.Default.ExitMode = value ? 1 : 0;
                    Settings.Default.Save();
                });
            }
        }

        public bool IsAutoStart {
            get { return _IsAutoStart; }
            set {
                SetProperty(ref _IsAutoStart, value, () => {
                    string appName = Assembly.GetExecutingAssembly().GetName().Name;
                    string exePath = Process.GetCurrentProcess().MainModule?.FileName;
                    if (value) {
                        if (appName != null && exePath != null) {
                            using (RegistryKey key = GetRunKey()) {
                                key.SetValue(appName, exePath);
                            }
                        }
                    }
                    else if (appName != null) {
                        using (RegistryKey key = GetRunKey()) {
                            if (key != null && key.GetValue(appName) != null) {
                                key.DeleteValue(appName);
                            }
                        }
                    }
                });
            }
        }

        public string[] Languages { get; } = new string[] { "简体中文", "English", "Português", "Polski", "Svenska", "Norsk", "Dansk", "Русский" };

        public UpdateInfo UpdateInfo { get; set; } = new UpdateInfo();

        public SettingsViewModel() {
            ResourcesManager.Instance.PropertyChanged += (o, e) => {
                RaisePropertyChanged(nameof(NewVersionText));
            };
            Settings.Default.PropertyChanged += (o, e) => {
                if (e.PropertyName == nameof(Settings.ExitMode)) {
                    IsHideExitMode = Settings.Default.ExitMode == 1;
                }
            };
            UpdateInfo.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            LoadSettings();
            LoadAutoStart();
        }
        private void LoadSettings() {
            switch (Settings.Default.Language) {
                case "en-US":
                    _LanguageIndex = 1;
                    break;
                case "zh-CN":
                    _LanguageIndex = 0;
                    break;
                case "pt-PT":
                    _LanguageIndex = 2;
                    break;
                case "pl-PL":
                    _LanguageIndex = 3;
                    break;
                case "sv":
                    _LanguageIndex = 4;
                    break;
                case "no":
                    _LanguageIndex = 5;
                    break;
                case "da":
                    _LanguageIndex = 6;
                    break;
                case "ru":
                    _LanguageIndex = 7;
                    break;
            }
        }

        private RegistryKey GetRunKey() {
            return Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true)
                ?? Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        }

        private void LoadAutoStart() {
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            using (RegistryKey key = GetRunKey()) {
                IsAutoStart = key.GetValue(appName) != null;
            }
        }

        public void OnStart() {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
            IsMotorConnected = DeviceManager.Instance.IsMotorConnected;
            SetMotorState();
            LoadAppVersion();
        }

        public void OnStop() {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }

        private void DeviceConnectionChanged(DeviceConnectionState state) {
            IsMotorConnected = DeviceManager.Instance.IsMotorConnected;
            if (!IsMotorConnected) {
                IsWheelConnected = false;
                IsPedalsConnected = false;
            }
        }

        private void DevicePropertyChanged(DeviceProperty property) {
            if (property == DeviceProperty.MOTOR_STATE) {
                SetMotorState();
            }
        }

        private void SetMotorState() {
            var state = DeviceManager.Instance.GetMotorState();
            if (state is not null) {
                IsWheelConnected = state.WheelConnection == 1 || state.WheelConnection == 2;
                IsPedalsConnected = state.PedalsConnection == 1 || state.PedalsConnection == 2;
                WheelVersion = state.WheelVersion;
                PedalsVersion = state.PedalsVersion;
            }
            Version version = DeviceManager.Instance.GetMotorVersion();
            if (version != default) {
                MotorVersion = version;
            }
        }

        public void LoadAppVersion() {
            Utils.HttpHelper.LoadAppVersion((appVersion) => {
                UpdateInfo.LatestVersion = new Version(appVersion?.Version ?? "0.0.0.0");
                UpdateInfo.Description = Settings.Default.Language switch {
                    "zh-CN" => appVersion?.Message ?? "",
                    "pt-PT" => appVersion?.MessagePt ?? "",
                    "pl-PL" => appVersion?.MessagePl ?? "",
                    "ru" => appVersion?.MessageRu ?? "",
                    _ => appVersion?.MessageEn ?? "",
                };
                RaisePropertyChanged(nameof(NewVersionText));
            });
        }

        public void UpdateApp() {
        }

        public void UpdateMotor(Action<double> progress, Action<int> complete) {
            DeviceManager.Instance.UpdateMotor(progress, complete);
        }

        public void UpdateWheel(Action<double> progress, Action<int> complete) {
            DeviceManager.Instance.UpdateWheel(progress, complete);
        }
    }
}
