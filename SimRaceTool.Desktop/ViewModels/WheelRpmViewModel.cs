/*
 * Edits the color and threshold of each RPM lamp on a connected wheel and keeps a short list of
 * preset colors. OnStart subscribes to DeviceManager events and reads the motor state, RPM
 * lighting and threshold into Lamps; later device notifications re-read them. OnStop detaches
 * those handlers. Selecting a lamp makes it CurrentLamp and loads its color into HSV, and every
 * HSV change repaints that lamp. SaveLightingData and SaveThresholdData copy Lamps over fresh
 * device reads, while the three commands edit Presets, which is persisted as JSON in the
 * PresetColors setting.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.SDK;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class WheelRpmViewModel : BindableBase
    {
        private bool _IsConnected;
        /// <summary>
        /// -1 means no lamp is selected until the view sets an index.
        /// </summary>
        private int _Selected = -1;
        private int _Count;
        private int _Brightness;
        private int _Mode;
        private HSVColor _HSV = new HSVColor();

        /// <summary>
        /// Holds colors in the #AARRGGBB text that Color.ToString produces, plus "" as an empty
        /// slot added by RemoveCommand.
        /// </summary>
        public ObservableCollection<string> Presets { get; set; } = [];
        public ObservableCollection<RpmLamp> Lamps { get; } = [];

        public HSVColor HSV
        {
            get => _HSV;
            set
            {
                // The converted RGB is written into CurrentLamp.Color, so any HSV change, whether
                // from the picker or a preset, repaints the selected lamp. Nothing reaches the
                // device until SaveLightingData runs.
                SetProperty(ref _HSV, value);
                if (CurrentLamp != null)
                {
                    CurrentLamp.Color = ColorUtils.HSVToRGB(value.H, value.S, value.V);
                }
            }
        }

        public DelegateCommand<ListBoxItem> PresetsCommand { get; set; }
        public DelegateCommand<ListBoxItem> InsertCommand { get; set; }
        public DelegateCommand<ListBoxItem> RemoveCommand { get; set; }

        public WheelRpmViewModel()
        {
            // Each command receives the clicked ListBoxItem and finds its position in the owning
            // list. A container that belongs to no ItemsControl is ignored.
            PresetsCommand = new(container =>
            {
                ItemsControl? items = ItemsControl.ItemsControlFromItemContainer(container);
                if (items != null)
                {
                    var index = items.ItemContainerGenerator.IndexFromContainer(container);
                    // ColorConverter parses the #AARRGGBB text stored in the preset.
                    var color = (Color)ColorConverter.ConvertFromString(Presets[index]);
                    HSV = new HSVColor(ColorUtils.RGBToHSV(color));
                    // The chosen preset goes to the device at once, together with the current
                    // brightness and every lamp color.
                    SaveLightingData();
                }
            });
            InsertCommand = new(container =>
            {
                ItemsControl? items = ItemsControl.ItemsControlFromItemContainer(container);
                if (items != null)
                {
                    var index = items.ItemContainerGenerator.IndexFromContainer(container);
                    if (CurrentLamp != null)
                    {
                        // Inserts the selected lamp's color before the clicked slot. When that
                        // makes 11 entries the last is dropped, so this command never grows the
                        // list past 10.
                        Presets.Insert(index, CurrentLamp.Color.ToString());
                        if (Presets.Count == 11)
                        {
                            Presets.RemoveAt(10);
                        }
                        SavePresets();
                    }
                }
            });
            RemoveCommand = new(container =>
            {
                ItemsControl? items = ItemsControl.ItemsControlFromItemContainer(container);
                if (items != null)
                {
                    var index = items.ItemContainerGenerator.IndexFromContainer(container);
                    Presets.RemoveAt(index);
                    // After a removal one empty slot is appended if none exists. A list of 10
                    // colors thus becomes 9 colors plus "" and still has 10 entries.
                    if (Presets.Count < 10 && !Presets.Contains(""))
                    {
                        Presets.Add("");
                    }
                    SavePresets();
                }
            });
        }

        public int Selected
        {
            get => _Selected;
            set
            {
                // The callback runs only when the index changes, and it needs a valid index into
                // Lamps. HSV is set after CurrentLamp, so its setter writes the color back into
                // the new lamp through the HSV round trip. CurrentLamp raises no notification of
                // its own, hence the explicit RaisePropertyChanged.
                SetProperty(ref _Selected, value, () =>
                {
                    CurrentLamp = Lamps[value];
                    HSV = new HSVColor(ColorUtils.RGBToHSV(CurrentLamp.Color));
                    RaisePropertyChanged(nameof(CurrentLamp));
                });
            }
        }

        public RpmLamp CurrentLamp { get; set; }

        public bool IsConnected
        {
            get => _IsConnected;
            set => SetProperty(ref _IsConnected, value);
        }
      
        public int Count
        {
            get => _Count;
            set => SetProperty(ref _Count, value);
        }

        public int Brightness
        {
            get => _Brightness;
            set => SetProperty(ref _Brightness, value);
        }

        public int Mode
        {
            get => _Mode;
            set => SetProperty(ref _Mode, value);
        }

        public void OnStart()
        {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;

            // The first reads follow the subscriptions. LoadPresets then replaces the whole
            // Presets list.
            SetState();
            SetRpmLighting();

            LoadPresets();
        }

        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            // Only a disconnection is handled here. IsConnected becomes true again through
            // SetState when a MOTOR_STATE change arrives.
            if(!DeviceManager.Instance.IsMotorConnected)
            {
                IsConnected = false;
            }
        }

        private void DevicePropertyChanged(DeviceProperty property)
        {
            switch (property)
            {
                case DeviceProperty.MOTOR_STATE:
                    SetState();
                    break;
                case DeviceProperty.RPM_LIGHTING:
                // Both lighting and threshold changes rebuild the whole Lamps list.
                case DeviceProperty.RPM_THRESHOLD:
                    SetRpmLighting();
                    break;
            }
        }

        private void SetState()
        {
            var state = DeviceManager.Instance.GetMotorState();

            // A null state leaves IsConnected as it was.
            if (state is null) return;

            // WheelConnection values 1 and 2 count as connected; any other value clears
            // IsConnected.
            IsConnected = state.WheelConnection == 1 || 
                state.WheelConnection == 2;
        }
      

        private void SetRpmLighting()
        {
            var lighting = DeviceManager.Instance.GetRpmLighting();
            var threshold = DeviceManager.Instance.GetRpmThreshold();

            // Count is updated only when lighting is read. After a null read, the previous Count
            // still decides how many lamps are built.
            if(lighting is not null)
            {
                Brightness = lighting.Brightness;
                Count = lighting.Count;
            }

            if (threshold is not null)
            {
                Mode = threshold.TelemetryMode;
            }

            // Lamps are rebuilt as new objects. A lamp past lighting.Count stays black, and one
            // past threshold.Count keeps Value 0.
            Lamps.Clear();

            for(var i=0;i< Count;i++)
            {
                RpmLamp item = new();
                if(lighting is not null && i < lighting.Count)
                {
                    var color = lighting.Colors[i];
                    item.Color = Color.FromRgb(color.R, color.G, color.B);
                }
                if(threshold is not null && i < threshold.Count)
                {
                    item.Value = threshold.PercentList[i];
                }
                Lamps.Add(item);
            }
        }

        public void OnStop()
        {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -=DevicePropertyChanged;
        }

        /// <summary>
        /// Reads the current lighting and overwrites brightness and the colors at indices present
        /// in both Lamps and lighting.Colors. It then writes the whole structure back, leaving
        /// lighting.Count as read.
        /// </summary>
        public void SaveLightingData()
        {
            var lighting = DeviceManager.Instance.GetRpmLighting();
            if(lighting is not null)
            {
                lighting.Brightness = Brightness;

                for(var i = 0;i < Lamps.Count;i++)
                {
                    var color = Lamps[i].Color;
                    if( i < lighting.Colors.Count)
                    {
                        // The three-argument FromArgb gives an opaque color, so the WPF alpha is
                        // dropped.
                        lighting.Colors[i] = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
                    }
                }

                DeviceManager.Instance.WriteRpmLighting(lighting);
            }
        }

        /// <summary>
        /// Uses the same read-modify-write pattern for the telemetry mode and per-lamp percentages.
        /// Extra lamps or extra percentages are left as they were.
        /// </summary>
        public void SaveThresholdData()
        {
            var threshold = DeviceManager.Instance.GetRpmThreshold();
            if(threshold is not null)
            {
                threshold.TelemetryMode = Mode;
              
                for (var i = 0; i < Lamps.Count; i++)
                {
                    if (i < threshold.PercentList.Count)
                    {
                        threshold.PercentList[i] = Lamps[i].Value;
                    }
                }
                DeviceManager.Instance.WriteRpmThreshold(threshold);
            }
        }

        #region Presets

        private void LoadPresets()
        {
            Presets.Clear();
            // PresetColors is the same setting that WheelViewModel reads and writes. If
            // deserialization yields null, Presets stays empty.
            var list = JsonConvert.DeserializeObject<List<string>>(Properties.Settings.Default.PresetColors);
            if (list is not null)
            {
                Presets.AddRange(list);
            }
        }

        private void SavePresets()
        {
            // Persists the whole list to the user settings, empty slots included.
            Properties.Settings.Default.PresetColors = JsonConvert.SerializeObject(Presets);
            Properties.Settings.Default.Save();
        }

        #endregion

        /// <summary>
        /// Represents one lamp row: its display color, which stays black until the device reports
        /// one, and its threshold percentage.
        /// </summary>
        public class RpmLamp : BindableBase
        {
            private System.Windows.Media.Color _Color = System.Windows.Media.Colors.Black;
            private int _Value;

            public System.Windows.Media.Color Color
            {
                get => _Color;
                set => SetProperty(ref _Color, value);
            }

            public int Value
            {
                get => _Value;
                set => SetProperty(ref _Value, value); 
            }
        }
    }
}
