/*
 * Drives the config list screen: it keeps four lists (combos and the motor, wheel and pedals
 * configs) matched to the hardware DeviceManager reports and pushes a chosen config to the device.
 * OnStart subscribes to connection and property events, and OnStop removes the same handlers; in
 * between, each connection change or MOTOR_STATE update runs SetState, which reloads the combo
 * list when the wheel and pedals connect or their product ids change. Component lists are loaded
 * on request, and loading one also makes sure a default config exists for that product. Writes
 * read the device's current data, overwrite the fields a config holds and write it back.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.SDK;
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace SimRaceTool.Desktop.ViewModels
{
    class ConfigsViewModel : BindableBase
    {
        public ObservableCollection<ConfigItem> ComboConfigs { get; } = [];
        public ObservableCollection<ConfigItem> MotorConfigs { get; } = [];
        public ObservableCollection<ConfigItem> WheelConfigs { get; } = [];
        public ObservableCollection<ConfigItem> PedalsConfigs { get; } = [];

        private readonly ConfigRepository ConfigRepository = new();
        private readonly ComboConfigRepository ComboConfigRepository = new();
        /// <summary>The product ids the combo list was last loaded for.</summary>
        private (int, int, int) ComboPids;

        private bool _IsComboConnected;
        /// <summary>
        /// True only while both wheel and pedals report a connection; SetProperty runs the reload
        /// only when the value actually flips, so assigning true again does nothing here.
        /// </summary>
        public bool IsComboConnected
        {
            get => _IsComboConnected;
            set => SetProperty(ref _IsComboConnected, value, () =>
            {
                LoadComboConfigs();
            });
        }
        public void OnStart()
        {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
            SetState();
        }
        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            SetState();
        }
        private void DevicePropertyChanged(DeviceProperty property)
        {
            if (property == DeviceProperty.MOTOR_STATE)
            {
                SetState();
            }
        }
        public void OnStop()
        {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }
        /// <summary>
        /// With no motor state the combo counts as disconnected. Example: wheel and pedals connect,
        /// the flag goes from false to true and the setter reloads, storing the new ids in
        /// ComboPids, so the tuple check that follows matches and does not reload a second time.
        /// </summary>
        void SetState()
        {
            var state = DeviceManager.Instance.GetMotorState();
            if (state != null)
            {
                IsComboConnected = state.WheelConnection != 0 && state.PedalsConnection != 0;
                // A part swapped while both stay connected leaves the flag as it is, so a product
                // id change reloads the list too.
                if (IsComboConnected && ComboPids != (DeviceManager.Instance.GetMotorProductId() ?? 0, state.WheelPID, state.PedalsPID))
                {
                    LoadComboConfigs();
                }
            }
            else
            {
                IsComboConnected = false;
            }
        }

        /// <summary>
        /// Lists only combos stored for the exact motor, wheel and pedals product ids now reported,
        /// each 0 when unknown, and records that triple in ComboPids for SetState's comparison.
        /// </summary>
        public void LoadComboConfigs()
        {
            ComboConfigs.Clear();
            var motorPid = DeviceManager.Instance.GetMotorProductId() ?? 0;
            var wheelPid = DeviceManager.Instance.GetMotorState()?.WheelPID ?? 0;
            var pedalsPid = DeviceManager.Instance.GetMotorState()?.PedalsPID ?? 0;
            ComboPids = (motorPid, wheelPid, pedalsPid);
            foreach (var config in ComboConfigRepository.GetAll(motorPid, wheelPid, pedalsPid))
            {
                // A combo with any part id of 0 gets HasError; times are stored as Unix seconds
                // and shown in local time as yyyy-MM-dd HH:mm.
                ComboConfigs.Add(new ConfigItem
                {
                    Id = config.Id,
                    Name = config.Name,
                    Type = (int)ConfigType.Combo,
                    HasError = config.MotorCid == 0 || config.WheelCid == 0 || config.PedalsCid == 0,
                    ModifyTime = DateTimeOffset.FromUnixTimeSeconds(config.ModifyDate).ToLocalTime().ToString("yyyy-MM-dd HH:mm")
                });
            }
        }

        /// <summary>
        /// Reloads all three component lists, each for the product id of its own part.
        /// </summary>
        public void LoadComponentConfigs()
        {
            LoadConfigs(MotorConfigs, (int)ConfigType.MotorConfig, DeviceManager.Instance.GetMotorProductId() ?? 0);
            LoadConfigs(WheelConfigs, (int)ConfigType.WheelConfig, DeviceManager.Instance.GetMotorState()?.WheelPID ?? 0);
            LoadConfigs(PedalsConfigs, (int)ConfigType.PedalsConfig, DeviceManager.Instance.GetMotorState()?.PedalsPID ?? 0);
        }

        /// <summary>
        /// Rebuilds one list for a config type and product id, moving the default config to the top
        /// under the localized default name while the others keep repository order.
        /// </summary>
        void LoadConfigs(ObservableCollection<ConfigItem> configs, int type, int product)
        {
            ConfigModel defaultConfig = null;
            configs.Clear();
            foreach (var config in ConfigRepository.GetAll(type, product))
            {
                var item = new ConfigItem
                {
                    Id = config.Id,
                    Name = config.Name,
                    Type = config.Type,
                    ModifyTime = DateTimeOffset.FromUnixTimeSeconds(config.ModifyDate).ToLocalTime().ToString("yyyy-MM-dd HH:mm"),
                    ProductId = config.ProductId,
                    IsDefault = config.IsDefault
                };
                if (item.IsDefault)
                {
                    defaultConfig = config;
                    item.Name = Resources.default_config;
                    configs.Insert(0, item);
                }
                else
                {
                    configs.Add(item);
                }
            }
            // With product 0 no device part is known, so no default is created or rewritten and
            // the list shows only what is stored.
            if (product != 0)
            {
                // Reuses the stored default when one was found, or builds a new one named Default;
                // in both cases its Value is reset below to built-in settings, so changes saved
                // into the default are replaced on each load for a known product.
                var config = defaultConfig ?? new ConfigModel
                {
                    Name = "Default",
                    Type = type,
                    ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ProductId = product,
                    IsDefault = true
                };
                switch (type)
                {
                    case (int)ConfigType.MotorConfig:
                        // Built-in motor values; WriteMotorData later maps each field onto the
                        // device's motor data.
                        var motorConfigData = new MotorConfigData
                        {
                            MaxAngle = 900,
                            LimitForce = 100,
                            FeedbackForce = 75,
                            MaxTorque = 50,
                            MachineDampingForce = 15,
                            MachineSpringForce = 70,
                            MaxRPM = 100,
                            RotationInertia = 20,
                            SineForce = 0,
                            DampingForce = 10,
                            InertialForce = 10,
                            SpringForce = 5,
                            HandProtect = 1
                        };
                        config.Value = motorConfigData.Pack();
                        break;
                    case (int)ConfigType.WheelConfig:
                        var wheelConfigData = new WheelConfigData();
                        // Product 0xA109 gets ten RPM steps from 10 to 100 in steps of 10, each
                        // paired with one of the ten colors below, and lighting mode 1; any other
                        // wheel keeps the values of a new WheelConfigData.
                        if (product == 0xA109)
                        {
                            wheelConfigData.RpmLightingThresholds = [10, 20, 30, 40, 50, 60, 70, 80, 90, 100];
                            wheelConfigData.RpmLightingCount = 10;
                            wheelConfigData.RpmLightingColors =
                                [
                            System.Windows.Media.Color.FromRgb(0, 200, 0),
                            System.Windows.Media.Color.FromRgb(0, 220, 0),
                            System.Windows.Media.Color.FromRgb(80, 220, 0),
                            System.Windows.Media.Color.FromRgb(200, 220, 0),
                            System.Windows.Media.Color.FromRgb(255, 200, 0),
                            System.Windows.Media.Color.FromRgb(255, 140, 0),
                            System.Windows.Media.Color.FromRgb(255, 80, 0),
                            System.Windows.Media.Color.FromRgb(255, 20, 0),
                            System.Windows.Media.Color.FromRgb(255, 0, 0),
                            System.Windows.Media.Color.FromRgb(0, 100, 255)
                                ];
                            wheelConfigData.RpmLightingMode = 1;
                        }
                        config.Value = wheelConfigData.Pack();
                        break;
                    case (int)ConfigType.PedalsConfig:
                        var pedalsConfigData = new PedalsConfigData();
                        config.Value = pedalsConfigData.Pack();
                        break;
                }
                // A new default is inserted and put at index 0 of a list that was built without
                // it; an existing one is already listed, so it is only updated.
                if (defaultConfig == null)
                {
                    ConfigRepository.Insert(config);
                    var item = new ConfigItem
                    {
                        Id = config.Id,
                        Name = Resources.default_config,
                        Type = config.Type,
                        ModifyTime = DateTimeOffset.FromUnixTimeSeconds(config.ModifyDate).ToLocalTime().ToString("yyyy-MM-dd HH:mm"),
                        ProductId = config.ProductId,
                        IsDefault = true
                    };
                    configs.Insert(0, item);
                }
                else
                {
                    ConfigRepository.Update(config);
                }
            }
        }
        /// <summary>
        /// True when the id lookup in ComboConfigRepository returns any combo.
        /// </summary>
        public bool ExistComboBind(ConfigItem item)
        {
            if (ComboConfigRepository.GetAll(item.Id).Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A combo delete reports 0 at once; for a component config the callback is handed to
        /// ConfigRepository.Delete.
        /// </summary>
        public void DeleteConfig(ConfigItem item, Action<int> result)
        {
            if (item.Type == (int)ConfigType.Combo)
            {
                ComboConfigRepository.Delete(item.Id);
                result.Invoke(0);
            }
            else
            {
                ConfigRepository.Delete(item.Id, result);
            }
        }

        /// <summary>
        /// Return codes: 0 when the name is unchanged or the rename was stored, 1 for an empty
        /// name, 2 when the name is already used among combos or among configs of the same type.
        /// The unchanged check comes first, so passing the current name returns 0 without touching
        /// storage. The ConfigItem itself is not renamed; Refresh rebuilds the list.
        /// </summary>
        public int RenameConfig(ConfigItem item, string name)
        {
            if (item.Name.Equals(name)) return 0;
            if (string.IsNullOrEmpty(name)) return 1;
            if (item.Type == (int)ConfigType.Combo)
            {
                if (ComboConfigRepository.GetAll(name).Count > 0) return 2;
                var comboConfig = ComboConfigRepository.Get(item.Id);
                comboConfig.Name = name;
                comboConfig.ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                ComboConfigRepository.Update(comboConfig);
            }
            else
            {
                if (ConfigRepository.GetAll(item.Type, name).Count > 0) return 2;
                var config = ConfigRepository.Get(item.Id);
                config.Name = name;
                config.ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                ConfigRepository.Update(config);
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 when a stored record is missing and 0 otherwise, including for an unknown
        /// type, which writes nothing. For a combo all three parts are fetched and checked before
        /// anything is sent, so a combo with a missing part leaves the device untouched; the parts
        /// are then written motor, wheel, pedals.
        /// </summary>
        public int WriteConfig(ConfigItem item)
        {
            switch (item.Type)
            {
                case (int)ConfigType.MotorConfig:
                    var motorConfig = ConfigRepository.Get(item.Id);
                    if (motorConfig == null)
                    {
                        return 1;
                    }

                    MotorConfigData motorConfigData = new();
                    motorConfigData.Unpack(motorConfig.Value);
                    WriteMotorData(motorConfigData);
                    break;
                case (int)ConfigType.WheelConfig:
                    var wheelConfig = ConfigRepository.Get(item.Id);
                    if (wheelConfig == null)
                    {
                        return 1;
                    }
                    WheelConfigData wheelConfigData = new();
                    wheelConfigData.Unpack(wheelConfig.Value);
                    WriteWheelData(wheelConfigData);
                    // Paddle mode and clutch bite point are saved with the wheel config but live
                    // in the pedals data, so a wheel write also updates the pedals, passing null
                    // to keep their curves and reverse flags.
                    WritePedalsData(wheelConfigData, null);
                    break;
                case (int)ConfigType.PedalsConfig:
                    var pedalsConfig = ConfigRepository.Get(item.Id);
                    if (pedalsConfig == null)
                    {
                        return 1;
                    }
                    PedalsConfigData pedalsConfigData = new();
                    pedalsConfigData.Unpack(pedalsConfig.Value);
                    WritePedalsData(null, pedalsConfigData);
                    break;
                case (int)ConfigType.Combo:
                    var comboConfig = ComboConfigRepository.Get(item.Id);
                    if (comboConfig == null)
                        return 1;
                    var motorModel = ConfigRepository.Get(comboConfig.MotorCid);
                    var wheelModel = ConfigRepository.Get(comboConfig.WheelCid);
                    var pedalsModel = ConfigRepository.Get(comboConfig.PedalsCid);
                    if (motorModel == null || wheelModel == null || pedalsModel == null)
                        return 1;

                    MotorConfigData motorData = new();
                    motorData.Unpack(motorModel.Value);
                    WheelConfigData wheelData = new();
                    wheelData.Unpack(wheelModel.Value);
                    PedalsConfigData pedalsData = new();
                    pedalsData.Unpack(pedalsModel.Value);
                    WriteMotorData(motorData);
                    WriteWheelData(wheelData);
                    WritePedalsData(wheelData, pedalsData);
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Fields not set here keep the device's current values, and with no motor data nothing is
        /// sent. Names differ between the two sides, for example RotationInertia feeds InertiaGain
        /// and InertialForce feeds GameConstantGain.
        /// </summary>
        void WriteMotorData(MotorConfigData motorConfigData)
        {
            var data = DeviceManager.Instance.GetMotorData();
            if (data != null)
            {
                data.HandFreeProtect = motorConfigData.HandProtect;
                data.ForceFeedbackReverse = motorConfigData.FeedbackReverse;
                data.MaxAngle = motorConfigData.MaxAngle;
                data.LockForceGain = motorConfigData.LimitForce;
                data.ForceFeedbackGain = motorConfigData.FeedbackForce;
                data.MaxTorque = motorConfigData.MaxTorque;
                data.MachineDamperGain = motorConfigData.MachineDampingForce;
                data.MachineSpringGain = motorConfigData.MachineSpringForce;
                data.MaxRPM = motorConfigData.MaxRPM;
                data.InertiaGain = motorConfigData.RotationInertia;
                data.GameSineGain = motorConfigData.SineForce;
                data.GameDamperGain = motorConfigData.DampingForce;
                data.GameSpringGain = motorConfigData.SpringForce;
                data.GameConstantGain = motorConfigData.InertialForce;
                DeviceManager.Instance.WriteMotorData(data);
            }
        }

        /// <summary>
        /// Each of the three blocks is skipped when the device returns nothing for it and is
        /// written back on its own otherwise.
        /// </summary>
        void WriteWheelData(WheelConfigData wheelConfigData)
        {
            var buttonLighting = DeviceManager.Instance.GetButtonLighting();
            if (buttonLighting != null)
            {
                buttonLighting.Brightness = wheelConfigData.ButtonLightingBrightness;
                for (int i = 0; i < wheelConfigData.ButtonLightingColors.Length; i++)
                {
                    var color = wheelConfigData.ButtonLightingColors[i];
                    // Copies only as many colors as the device list holds; extra config colors are
                    // dropped and extra device colors keep their values. Example: 10 config colors
                    // and 8 device slots copy the first 8.
                    if (i < buttonLighting.Colors.Count)
                    {
                        // Only red, green and blue are carried into the System.Drawing color, so
                        // its alpha is 255.
                        buttonLighting.Colors[i] = Color.FromArgb(color.R, color.G, color.B);
                    }
                }
                DeviceManager.Instance.WriteButtonLighting(buttonLighting);
            }
            var rpmLighting = DeviceManager.Instance.GetRpmLighting();
            if (rpmLighting != null)
            {
                rpmLighting.Brightness = wheelConfigData.RpmLightingBrightness;
                for (int i = 0; i < wheelConfigData.RpmLightingColors.Length; i++)
                {
                    var color = wheelConfigData.RpmLightingColors[i];
                    if (i < rpmLighting.Colors.Count)
                    {
                        rpmLighting.Colors[i] = Color.FromArgb(color.R, color.G, color.B);
                    }
                }
                DeviceManager.Instance.WriteRpmLighting(rpmLighting);
            }
            var rpmThreshold = DeviceManager.Instance.GetRpmThreshold();
            if (rpmThreshold != null)
            {
                rpmThreshold.TelemetryMode = wheelConfigData.RpmLightingMode;
                for (int i = 0; i < wheelConfigData.RpmLightingThresholds.Length; i++)
                {
                    // Thresholds follow the same rule: only indexes the device list already has
                    // are written.
                    if (i < rpmThreshold.PercentList.Count)
                    {
                        rpmThreshold.PercentList[i] = wheelConfigData.RpmLightingThresholds[i];
                    }
                }
                DeviceManager.Instance.WriteRpmThreshold(rpmThreshold);
            }
        }

        /// <summary>
        /// Either argument may be null to leave its fields as read from the device; the data is
        /// written back whenever the device returned some, even when both are null.
        /// </summary>
        void WritePedalsData(WheelConfigData wheelConfigData = null, PedalsConfigData pedalsConfigData = null)
        {
            var data = DeviceManager.Instance.GetPedalsData();
            if (data != null)
            {
                if (pedalsConfigData != null)
                {
                    data.ClutchReverse = pedalsConfigData.ClutchReverse;
                    data.BrakeReverse = pedalsConfigData.BrakeReverse;
                    data.ThrottleReverse = pedalsConfigData.ThrottleReverse;
                    // Each curve has four points, and X and Y are cast to int, which truncates
                    // toward zero, so 37.8 becomes 37.
                    data.ClutchCurve[0] = new((int)pedalsConfigData.ClutchCurve.Point1.X, (int)pedalsConfigData.ClutchCurve.Point1.Y);
                    data.ClutchCurve[1] = new((int)pedalsConfigData.ClutchCurve.Point2.X, (int)pedalsConfigData.ClutchCurve.Point2.Y);
                    data.ClutchCurve[2] = new((int)pedalsConfigData.ClutchCurve.Point3.X, (int)pedalsConfigData.ClutchCurve.Point3.Y);
                    data.ClutchCurve[3] = new((int)pedalsConfigData.ClutchCurve.Point4.X, (int)pedalsConfigData.ClutchCurve.Point4.Y);
                    data.BrakeCurve[0] = new((int)pedalsConfigData.BrakeCurve.Point1.X, (int)pedalsConfigData.BrakeCurve.Point1.Y);
                    data.BrakeCurve[1] = new((int)pedalsConfigData.BrakeCurve.Point2.X, (int)pedalsConfigData.BrakeCurve.Point2.Y);
                    data.BrakeCurve[2] = new((int)pedalsConfigData.BrakeCurve.Point3.X, (int)pedalsConfigData.BrakeCurve.Point3.Y);
                    data.BrakeCurve[3] = new((int)pedalsConfigData.BrakeCurve.Point4.X, (int)pedalsConfigData.BrakeCurve.Point4.Y);
                    data.ThrottleCurve[0] = new((int)pedalsConfigData.ThrottleCurve.Point1.X, (int)pedalsConfigData.ThrottleCurve.Point1.Y);
                    data.ThrottleCurve[1] = new((int)pedalsConfigData.ThrottleCurve.Point2.X, (int)pedalsConfigData.ThrottleCurve.Point2.Y);
                    data.ThrottleCurve[2] = new((int)pedalsConfigData.ThrottleCurve.Point3.X, (int)pedalsConfigData.ThrottleCurve.Point3.Y);
                    data.ThrottleCurve[3] = new((int)pedalsConfigData.ThrottleCurve.Point4.X, (int)pedalsConfigData.ThrottleCurve.Point4.Y);
                }
                if (wheelConfigData != null)
                {
                    data.PaddlesClutchMode = wheelConfigData.PaddlesMode;
                    data.ClutchBitePoint = wheelConfigData.ClutchBitePoint;
                }
                DeviceManager.Instance.WritePedalsData(data);
            }
        }

        /// <summary>
        /// Reloads only the list for one config type with the current product id; any other type
        /// value does nothing.
        /// </summary>
        public void Refresh(int type)
        {
            switch (type)
            {
                case (int)ConfigType.Combo:
                    LoadComboConfigs(); break;
                case (int)ConfigType.MotorConfig:
                    LoadConfigs(MotorConfigs, (int)ConfigType.MotorConfig, DeviceManager.Instance.GetMotorProductId() ?? 0); break;
                case (int)ConfigType.WheelConfig:
                    LoadConfigs(WheelConfigs, (int)ConfigType.WheelConfig, DeviceManager.Instance.GetMotorState()?.WheelPID ?? 0); break;
                case (int)ConfigType.PedalsConfig:
                    LoadConfigs(PedalsConfigs, (int)ConfigType.PedalsConfig, DeviceManager.Instance.GetMotorState()?.PedalsPID ?? 0); break;
            }
        }
    }
}
