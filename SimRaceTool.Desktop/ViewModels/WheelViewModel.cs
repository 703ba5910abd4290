/*
 * Backs the wheel settings page: button lamp colors, paddle clutch mode and bite point, RPM lamp
 * colors and thresholds, a preset color list, and saving the device's current settings as a named
 * configuration. OnStart subscribes to DeviceManager events and reads each area into bindable
 * properties. Later notifications re-read only the area that changed, and OnStop detaches the
 * handlers. Selecting a button or RPM lamp exposes its brush as CurrentButton or CurrentRpm and
 * loads its color into an HSV property whose setter repaints that brush. The Write methods copy
 * edited values over fresh device reads; Load must be called separately to read the presets.
 */
using Prism.Mvvm;
using SimRaceTool.SDK;
using System;
using System.Windows.Media;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SimRaceTool.Desktop.Data;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class WheelViewModel : BindableBase
    {

        /// <summary>
        /// Holds one item per button lamp, rebuilt in SetMotorState when the lamp count changes.
        /// Each item's Brush is what the color editor paints.
        /// </summary>
        public ObservableCollection<ButtonLightingItem> Buttons { get; } = [];
        /// <summary>
        /// Sixteen brushes that mirror the first 16 button colors. The constructor fills every
        /// slot, so setters can assign Color without a null check.
        /// </summary>
        public SolidColorBrush[] W3501Buttons { get; } = new SolidColorBrush[16];
        public ObservableCollection<RpmItem> RpmItems { get; } = [];
        /// <summary>
        /// Starts with one default entry, which LoadPresets replaces only when the saved setting
        /// deserializes to a list.
        /// </summary>
        public ObservableCollection<string> Presets { get; } = ["#FF00FF"];

        /// <summary>
        /// Stores the named configurations written by InsertWheelConfig.
        /// </summary>
        private readonly ConfigRepository Repository = new();

        public int SelectedButton
        {
            get => _SelectedButton;
            set
            {
                // The callback runs only when the index changes, and it needs a valid index into
                // Buttons. CurrentButton is the item's own brush, so edits show directly in the
                // list. _SelectedButton already holds the new index when ButtonHSV's setter
                // mirrors the color into W3501Buttons.
                SetProperty(ref _SelectedButton, value, () =>
                {
                    CurrentButton = Buttons[value].Brush;
                    ButtonHSV = new(ColorUtils.RGBToHSV(CurrentButton.Color));
                });
            }
        }

        public SolidColorBrush CurrentButton
        {
            get => _CurrentButton;
            set => SetProperty(ref _CurrentButton, value);
        }

        public int ButtonsBrightness
        {
            get => _ButtonsBrightness;
            set => SetProperty(ref _ButtonsBrightness, value);
        }

        public int PaddlesMode
        {
            get => _PaddlesMode;
            set => SetProperty(ref _PaddlesMode, value);
        }

        public int ClutchBitePoint
        {
            get => _ClutchBitePoint;
            set => SetProperty(ref _ClutchBitePoint, value);
        }

        public HSVColor ButtonHSV
        {
            get => _ButtonHSV;
            set
            {
                // Converting back to RGB replaces the brush color, so selecting a button sends its
                // color through an RGB to HSV to RGB round trip.
                SetProperty(ref _ButtonHSV, value);
                if (CurrentButton is not null)
                {
                    CurrentButton.Color = ColorUtils.HSVToRGB(value.H, value.S, value.V);
                    // Uses the same index in W3501Buttons, which mirrors the first 16 buttons.
                    if (SelectedButton < W3501Buttons.Length)
                    {
                        W3501Buttons[SelectedButton].Color = CurrentButton.Color;
                    }
                }
            }
        }

        public int RpmCount
        {
            get => _RpmCount;
            set => SetProperty(ref _RpmCount, value);
        }

        public int RpmBrightness
        {
            get => _RpmBrightness;
            set => SetProperty(ref _RpmBrightness, value);
        }

        public int RpmMode
        {
            get => _RpmMode;
            set => SetProperty(ref _RpmMode, value);
        }

        public int SelectedRpm
        {
            get => _SelectedRpm;
            set
            {
                // Works like SelectedButton, except that CurrentColor is set last. It takes the
                // color read before the HSV round trip and overrides the value RpmHSV's setter
                // assigned.
                SetProperty(ref _SelectedRpm, value, () =>
                {
                    CurrentRpm = RpmItems[value].Brush;
                    var color = CurrentRpm.Color;
                    RpmHSV = new(ColorUtils.RGBToHSV(color));
                    CurrentColor = color;
                });
            }
        }

        public SolidColorBrush CurrentRpm
        {
            get => _CurrentRpm;
            set => SetProperty(ref _CurrentRpm, value);
        }

        /// <summary>
        /// Keeps a notifying copy of the selected RPM lamp's color, because changing
        /// CurrentRpm.Color alone raises no PropertyChanged on this view model.
        /// </summary>
        public System.Windows.Media.Color CurrentColor
        {
            get => _CurrentColor;
            set => SetProperty(ref _CurrentColor, value);
        }

        public HSVColor RpmHSV
        {
            get => _RpmHSV;
            set
            {
                SetProperty(ref _RpmHSV, value);
                if (CurrentRpm is not null)
                {
                    // Repaints the selected RPM brush and keeps CurrentColor in step. With no lamp
                    // selected, only the HSV value is stored.
                    CurrentRpm.Color = ColorUtils.HSVToRGB(value.H, value.S,value.V);
                    CurrentColor = CurrentRpm.Color;
                }
            }
        }


        public bool IsConnected
        {
            get => _IsConnected;
            set => SetProperty(ref _IsConnected, value);
        }

        public bool Is3501
        {
            get => _Is3501;
            set => SetProperty(ref _Is3501, value);
        }

        public bool IsButtonLightingEnable
        {
            get => _IsButtonLightingEnable;
            set => SetProperty(ref _IsButtonLightingEnable, value);
        }

        /// <summary>
        /// -1 means nothing is selected; the same holds for _SelectedRpm, which SetRpmLighting
        /// checks against 0 and the item count before reusing it.
        /// </summary>
        private int _SelectedButton = -1;
        private SolidColorBrush _CurrentButton;
        private int _ButtonsBrightness;
        private int _PaddlesMode;
        private int _ClutchBitePoint;
        private HSVColor _ButtonHSV = new();

        private int _SelectedRpm = -1;
        private int _RpmCount;
        private int _RpmBrightness;
        private int _RpmMode;
        private SolidColorBrush _CurrentRpm;
        private System.Windows.Media.Color _CurrentColor;
        private HSVColor _RpmHSV = new HSVColor();

       
        private bool _IsConnected;

        private bool _Is3501;

        private bool _IsButtonLightingEnable;

        /// <summary>
        /// Button labels by lamp index for the wheel with PID 0xA001. Lamps past the end of this
        /// array keep the item's default Name.
        /// </summary>
        static readonly string[] WCSR2_BUTTON_PRINT = [
            "X", "Y", "B", "A", "R",
            "S2", "P", "N", "S1",
            "TR", "DRS", "BOX"
        ];

        /// <summary>
        /// Labels by lamp index for every other wheel.
        /// </summary>
        static readonly string[] DEFAULT_BUTTON_PRINT = [
           "RB", "RT", "RSB", "B", "A","X","Y","LSB","LT","LB"
        ];


        public WheelViewModel()
        {
            for(var i=0;i< W3501Buttons.Length;i++)
            {
                W3501Buttons[i] = new();
            }
        }


        public void Load()
        {
            // Presets are loaded only here, not in OnStart.
            LoadPresets();
        }


        public void OnStart()
        {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;

            // SetMotorState runs before SetButtonsLighting, so Buttons already has the right count
            // when colors are copied into it.
            SetMotorState();
            SetPaddlesData();
            SetButtonsLighting();
            SetRpmLighting();
        }

        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            // Only a new connection triggers a refresh; this handler ignores every other
            // connection state.
            if (state == DeviceConnectionState.CONNECTED)
            {
                SetMotorState();
            }
        }

        private void DevicePropertyChanged(DeviceProperty property)
        {
            switch (property)
            {
                case DeviceProperty.MOTOR_STATE:
                    SetMotorState();
                    break;
                // Paddle mode and bite point are part of the pedals data, so a PEDALS_DATA change
                // refreshes them.
                case DeviceProperty.PEDALS_DATA:
                    SetPaddlesData();
                    break;
                case DeviceProperty.BUTTON_LIGHTING:
                    SetButtonsLighting();
                    break;
                case DeviceProperty.RPM_LIGHTING:
                case DeviceProperty.RPM_THRESHOLD:
                    SetRpmLighting();
                    break;
            }
        }

        private void SetMotorState()
        {
            var state = DeviceManager.Instance.GetMotorState();
            if (state is not null)
            {
                // WheelConnection values 1 and 2 count as connected.
                IsConnected = state.WheelConnection == 1 || 
                    state.WheelConnection == 2;

                // Button lighting is enabled only for these three product IDs.
                IsButtonLightingEnable = state.WheelPID == 0xA107 || state.WheelPID == 0xA10B || state.WheelPID == 0xA001;

                // Buttons is rebuilt only when the count changes, so existing items and their
                // brushes survive and a selected CurrentButton stays attached. New items get their
                // colors from the next SetButtonsLighting call.
                if (Buttons.Count != state.ButtonLampCount)
                {
                    Buttons.Clear();
                    for (var i = 0; i < state.ButtonLampCount; i++)
                    {
                        ButtonLightingItem item = new();

                        //WCSR2
                        if (state.WheelPID == 0xA001)
                        {
                            if (i < WCSR2_BUTTON_PRINT.Length)
                            {
                                item.Name = WCSR2_BUTTON_PRINT[i];
                            }
                        }
                        else
                        {
                            if (i < DEFAULT_BUTTON_PRINT.Length)
                            {
                                item.Name = DEFAULT_BUTTON_PRINT[i];
                            }
                        }
                        Buttons.Add(item);
                    }
                }

                // Is3501 is true only for PID 0xA10B.
                Is3501 = state.WheelPID == 0xA10B;

            }
            else
            {
                // With no motor state, every flag is reset and the button list is emptied.
                IsConnected = false;
                IsButtonLightingEnable = false;
                Is3501 = false;
                Buttons.Clear();
            }
        }

        private void SetPaddlesData()
        {
            var data = DeviceManager.Instance.GetPedalsData();
            // A null read leaves the last shown paddle values.
            if (data is not null)
            {
                PaddlesMode = data.PaddlesClutchMode;
                ClutchBitePoint = data.ClutchBitePoint;
            }
        }

        private void SetButtonsLighting()
        {
            var lighting = DeviceManager.Instance.GetButtonLighting();
            if (lighting is not null)
            {
                ButtonsBrightness = lighting.Brightness;

                // The two targets are bounded separately: Buttons by the lamp count from the motor
                // state, and W3501Buttons by its 16 slots. Device colors beyond both limits are
                // ignored.
                for (var i = 0; i < lighting.Colors.Count; i++)
                {
                    var color = lighting.Colors[i];
                    if (i < Buttons.Count)
                    {
                        Buttons[i].Brush.Color = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
                    }
                    if (i < W3501Buttons.Length)
                    {
                        W3501Buttons[i].Color = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
                    }
                }
            }
        }

        private void SetRpmLighting()
        {
            var lighting = DeviceManager.Instance.GetRpmLighting();
            var threshold = DeviceManager.Instance.GetRpmThreshold();
            if (lighting is not null)
            {
                RpmBrightness = lighting.Brightness;
                // RpmCount changes only when lighting is read. After a null read, the previous
                // count still sets how many items are built.
                RpmCount = lighting.Count;
            }

            if (threshold is not null)
            {
                RpmMode = threshold.TelemetryMode;
            }

            // Items are rebuilt as new objects. One past lighting.Count keeps RpmItem's initial
            // brush color, and one past threshold.Count keeps its initial Threshold.
            RpmItems.Clear();
            for (var i = 0; i < RpmCount; i++)
            {
                RpmItem item = new();
                if (lighting is not null && i < lighting.Count)
                {
                    var color = lighting.Colors[i];
                    item.Brush.Color = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
                }
                if (threshold is not null && i < threshold.Count)
                {
                    item.Threshold = threshold.PercentList[i];
                }
                RpmItems.Add(item);
            }
            // The rebuilt items have new brushes, so CurrentRpm follows the selected index.
            CurrentRpm = SelectedRpm >= 0 && SelectedRpm < RpmItems.Count ? RpmItems[SelectedRpm].Brush : null;
        }

        public void OnStop()
        {
            // Pairs with OnStart; until these handlers are detached, the singleton's events keep
            // calling this instance.
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }

        /// <summary>
        /// Reads the device's current button lighting and overwrites brightness and every color
        /// index present in both lists. It then writes the structure back, leaving indices beyond
        /// either list as read.
        /// </summary>
        public void  WriteButtonsLighting()
        {
            var lighting = DeviceManager.Instance.GetButtonLighting();
            if (lighting is not null)
            {
                lighting.Brightness = ButtonsBrightness;

                for (var i = 0; i < Buttons.Count; i++)
                {
                    var color = Buttons[i].Brush.Color;
                    if (i < lighting.Colors.Count)
                    {
                        // The three-argument FromArgb gives an opaque color.
                        lighting.Colors[i] = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
                    }
                }

                DeviceManager.Instance.WriteButtonLighting(lighting);
            }
        }

        /// <summary>
        /// The paddle settings travel inside the pedals data, so the other pedals fields are
        /// written back as read.
        /// </summary>
        public void WritePaddlesData()
        {
            var data = DeviceManager.Instance.GetPedalsData();
            if (data is not null)
            {
                data.PaddlesClutchMode = PaddlesMode;
                data.ClutchBitePoint = ClutchBitePoint;
                DeviceManager.Instance.WritePedalsData(data);
            }
        }

        /// <summary>
        /// Copies the mode and per-lamp percentages over a fresh read. Percentages past
        /// RpmItems.Count are kept.
        /// </summary>
        public void WriteThresholdData()
        {
            var threshold = DeviceManager.Instance.GetRpmThreshold();
            if (threshold is not null)
            {
                threshold.TelemetryMode = RpmMode;

                for (var i = 0; i < RpmItems.Count; i++)
                {
                    if (i < threshold.PercentList.Count)
                    {
                        threshold.PercentList[i] = RpmItems[i].Threshold;
                    }
                }
                DeviceManager.Instance.WriteRpmThreshold(threshold);
            }
        }

        /// <summary>
        /// Uses the same pattern for RPM brightness and colors; lighting.Count is not changed.
        /// </summary>
        public void WriteRpmLighting()
        {
            var lighting = DeviceManager.Instance.GetRpmLighting();
            if (lighting is not null)
            {
                lighting.Brightness = RpmBrightness;

                for (var i = 0; i < RpmItems.Count; i++)
                {
                    var color = RpmItems[i].Brush.Color;
                    if (i < lighting.Colors.Count)
                    {
                        lighting.Colors[i] = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
                    }
                }
                DeviceManager.Instance.WriteRpmLighting(lighting);
            }
        }

        public void CalibratePaddles()
        {
            // Forwards to DeviceManager; no state is kept here between CalibratePaddles and
            // CalibratePaddlesComplete.
            DeviceManager.Instance.CalibratePaddles();
        }

        public void CalibratePaddlesComplete()
        {
            DeviceManager.Instance.CalibratePaddlesComplete();
        }

        public void RemovePreset(int index)
        {
            // Persists at once. An index outside Presets throws ArgumentOutOfRangeException.
            Presets.RemoveAt(index);
            SavePreset();
        }

        public void SelectButtonColor(int index)
        {
            // Applies the preset to the selected button through ButtonHSV, then writes all button
            // lighting to the device. With no button selected, only ButtonHSV changes before the
            // write.
            var color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(Presets[index]);
            ButtonHSV = new(ColorUtils.RGBToHSV(color));
            WriteButtonsLighting();
        }

        public void InsertButtonColor()
        {
            if (CurrentButton is not null)
            {
                // Inserting at Presets.Count appends with no size limit. The saved text is
                // Color.ToString's #AARRGGBB form, which ColorConverter parses back.
                Presets.Insert(Presets.Count, CurrentButton.Color.ToString());
                SavePreset();
            }
        }

        public void SelectRpmColor(int index)
        {
            // Does the same as SelectButtonColor for the selected RPM lamp, writing through
            // WriteRpmLighting.
            var color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(Presets[index]);
            RpmHSV = new(ColorUtils.RGBToHSV(color));
            WriteRpmLighting();
        }

        public void InsertRpmColor()
        {
            if (CurrentRpm is not null)
            {
                Presets.Insert(Presets.Count, CurrentRpm.Color.ToString());
                SavePreset();
            }
        }

        private void LoadPresets()
        {
            // The setting is shared with WheelRpmViewModel, which stores "" as an empty slot;
            // Remove drops only the first "". A null result keeps the current list, including the
            // initial default.
            var list = JsonConvert.DeserializeObject<List<string>>(Properties.Settings.Default.PresetColors);
            if (list is not null)
            {
                list.Remove("");
                Presets.Clear();
                Presets.AddRange(list);
            }
        }

        private void SavePreset()
        {
            // Writes the whole list back to the shared setting, so a "" slot removed in
            // LoadPresets is no longer stored.
            Properties.Settings.Default.PresetColors = JsonConvert.SerializeObject(Presets);
            Properties.Settings.Default.Save();
        }

       
        /// <summary>
        /// Saves the wheel's current device settings under a name and returns a status: 0 saved, 1
        /// null or empty name, 2 a WheelConfig with that name already exists, 3 motor not
        /// connected. Values are read from the device, not from this view model's edited
        /// properties.
        /// </summary>
        public int InsertWheelConfig(string name)
        {
            if (string.IsNullOrEmpty(name)) return 1;

            //查询用户设置
            var models = Repository.GetAll((int)ConfigType.WheelConfig, name);
            // Any record returned for this type and name counts as a duplicate.
            if (models.Count > 0) return 2;

            //检查设备
            if(!DeviceManager.Instance.IsMotorConnected) return 3;

            WheelConfigData data = new();

            //获取拨片配置
            var pedals = DeviceManager.Instance.GetPedalsData();
            // Each section is optional; when a read returns null, the matching fields in data keep
            // their defaults.
            if (pedals is not null)
            {
                data.PaddlesMode = pedals.PaddlesClutchMode;
                data.ClutchBitePoint = pedals.ClutchBitePoint;
            }

            //获取按钮灯光
            var lighting = DeviceManager.Instance.GetButtonLighting();
            if (lighting is not null)
            {
                data.ButtonLightingBrightness = lighting.Brightness;
                data.ButtonLightingCount = lighting.Count;
                // The array is sized by lighting.Count and filled from Colors[0..Count−1], which
                // requires Colors to hold at least Count entries. The RPM colors and thresholds
                // below follow the same rule.
                data.ButtonLightingColors = new System.Windows.Media.Color[lighting.Count];
                for (var i = 0; i < lighting.Count; i++)
                {
                    var color = lighting.Colors[i];
                    data.ButtonLightingColors[i] = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
                }
            }

            //获取rpm灯光
            var rpmLighting = DeviceManager.Instance.GetRpmLighting();
            if (rpmLighting is not null)
            {
                data.RpmLightingBrightness = rpmLighting.Brightness;
                data.RpmLightingCount = rpmLighting.Count;
                data.RpmLightingColors = new System.Windows.Media.Color[rpmLighting.Count];
                for (var i = 0; i < rpmLighting.Count; i++)
                {
                    var color = rpmLighting.Colors[i];
                    data.RpmLightingColors[i] = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
                }
            }

            //获取rpm阈值
            var rpmThreshold = DeviceManager.Instance.GetRpmThreshold();
            if (rpmThreshold is not null)
            {
                data.RpmLightingMode = rpmThreshold.TelemetryMode;
                data.RpmLightingThresholds = new int[rpmThreshold.Count];
                for (var i = 0;i < rpmThreshold.Count;i++)
                {
                    data.RpmLightingThresholds[i] = rpmThreshold.PercentList[i];
                }
            }

            // ModifyDate is Unix seconds in UTC. ProductId falls back to 0 if the motor state can
            // no longer be read.
            ConfigModel item = new()
            {
                Name = name,
                Type = (int)ConfigType.WheelConfig,
                Value = data.Pack(),
                ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ProductId = DeviceManager.Instance.GetMotorState()?.WheelPID ?? 0
            };
            Repository.Insert(item);
            return 0;
        }
    }
}
