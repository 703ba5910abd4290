/*
 * Keeps a wheel's button colours, button brightness and paddle settings in step with the connected
 * device, and manages a list of preset colours stored in application settings. OnStart subscribes
 * to DeviceManager.Instance events and pulls the current motor, pedal and lighting state into
 * bindable properties. After that, each device property event re-reads only the record that
 * changed, and OnStop must be called to unsubscribe. Selecting a button copies its colour into
 * HSV, and edits to HSV write straight back into that button's Color. Changes reach the device
 * only through SaveButtonLighting and SavePaddlesData, which read the device's current record,
 * overwrite the fields held here and write it back.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.SDK;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class WheelButtonsViewModel : BindableBase
    {
        /// <summary>
        /// One wheel button as shown in the view. Id is the index into the device's lighting colour
        /// list. Only Color raises change notifications, so the view recolours when HSV or device
        /// data changes it; the other properties do not notify.
        /// </summary>
        public class ButtonItem : BindableBase
	    {
            public int Id { get; set; }
            public int Type { get; set; }
            public Color Color
            {
                get => _Color;
                set => SetProperty(ref _Color, value);
            }
            public string Text { get; set; } = string.Empty;
            public double TextSize { get; set; } = 24;
            public double LineHeight { get; set; } = 36;
            public string Img { get; set; } = "";


            private Color _Color = Colors.LightGray;
        }

        public ObservableCollection<string> Presets { get; set; } = [];
        /// <summary>
        /// A button's position in this array differs from its Id: the third entry has Id 1.
        /// Selected, which is an array position, must not be used as a device colour slot. Entries
        /// with Type 1 carry an image path in Img.
        /// </summary>
        public ButtonItem[] Buttons { get; set; } =
        [
            new ButtonItem { Id = 11, Text = "BOX", TextSize = 16, LineHeight = 24 },
            new ButtonItem { Id = 10, Text = "DRS", TextSize = 16, LineHeight = 24 },

            new ButtonItem { Id = 1, Text = "Y", Img = "pack://application:,,,/Assets/button_y.png", Type = 1 },
            new ButtonItem { Id = 2, Text = "B", Img = "pack://application:,,,/Assets/button_b.png", Type = 1 },
            new ButtonItem { Id = 0, Text = "X", Img = "pack://application:,,,/Assets/button_x.png", Type = 1 },
            new ButtonItem { Id = 3, Text = "A", Img = "pack://application:,,,/Assets/button_a.png", Type = 1 },

            new ButtonItem { Id = 9, Text = "TR", TextSize = 22, LineHeight = 33 },
            new ButtonItem { Id = 8, Text = "S1", TextSize = 22, LineHeight = 33 },
            new ButtonItem { Id = 7, Text = "N" },
            new ButtonItem { Id = 4, Text = "R" },
            new ButtonItem { Id = 5, Text = "S2", TextSize = 22, LineHeight = 33 },
            new ButtonItem { Id = 6, Text = "P" }
        ];

        private int _Selected = -1;

        public int Selected
        {
            get => _Selected;
            // The callback runs only when the value actually changes. CurrentItem has no
            // notification of its own, so it is raised by hand. Assigning HSV also writes the
            // converted colour back into the item through the HSV setter.
            set => SetProperty(ref _Selected, value, () =>
            {
                CurrentItem = Buttons[value];
                if (CurrentItem != null)
                {
                    HSV = new(ColorUtils.RGBToHSV(CurrentItem.Color));
                    RaisePropertyChanged(nameof(CurrentItem));
                }
            });
        }

        public ButtonItem? CurrentItem { get; set; }

        private HSVColor _HSV = new();
        public HSVColor HSV
        {
            get => _HSV;
            set
            {
                SetProperty(ref _HSV, value);
                // The colour changes only in memory here; nothing reaches the device until
                // SaveButtonLighting runs.
                if (CurrentItem != null)
                {
                    CurrentItem.Color = ColorUtils.HSVToRGB(value.H, value.S, value.V);
                }
            }
        }

        public DelegateCommand<ListBoxItem> PresetsCommand { get; set; }
        public DelegateCommand<ListBoxItem> InsertCommand { get; set; }
        public DelegateCommand<ListBoxItem> RemoveCommand { get; set; }

        public WheelButtonsViewModel()
        {
            // Applies the clicked preset. The list item's container is mapped back to its index in
            // Presets and the stored string is parsed as a colour. Setting HSV then recolours
            // CurrentItem before the whole lighting record is written to the device. Nothing
            // happens when the container belongs to no list.
            PresetsCommand = new((ListBoxItem container) =>
            {
                var list = ItemsControl.ItemsControlFromItemContainer(container);
                if (list != null)
                {
                    var idx = list.ItemContainerGenerator.IndexFromContainer(container);
                    var color = (Color)ColorConverter.ConvertFromString(Presets[idx]);
                    HSV = new(ColorUtils.RGBToHSV(color));
                    SaveButtonLighting();
                }
            });
            // Inserts the current item's colour string at the clicked slot, pushing later entries
            // down.
            InsertCommand = new((ListBoxItem container) =>
            {
                var list = ItemsControl.ItemsControlFromItemContainer(container);
                if (list != null)
                {
                    var idx = list.ItemContainerGenerator.IndexFromContainer(container);
                    if (CurrentItem != null)
                    {
                        Presets.Insert(idx, CurrentItem.Color.ToString());
                        // Caps the list at ten entries. With ten presets, an insert at index 3
                        // makes eleven, and the entry now at index 10, the former last one, is
                        // dropped.
                        if (Presets.Count == 11)
                            Presets.RemoveAt(10);
                        SavePresets();
                    }
                }
            });
            // Removes the clicked entry. While fewer than ten remain and none is empty, one empty
            // string is appended. For example, ten presets minus one gives nine, so "" is added
            // and the count is ten again.
            RemoveCommand = new((ListBoxItem container) =>
            {
                var list = ItemsControl.ItemsControlFromItemContainer(container);
                if (list != null)
                {
                    var idx = list.ItemContainerGenerator.IndexFromContainer(container);
                    Presets.RemoveAt(idx);
                    if (Presets.Count < 10 && !Presets.Contains(""))
                        Presets.Add("");
                    // The empty string is saved along with the colour strings.
                    SavePresets();
                }
            });
        }

        private bool _IsConnected = false;
        public bool IsConnected
        {
            get => _IsConnected;
            set => SetProperty(ref _IsConnected, value);
        }

        private int _Brightness = 0;
        public int Brightness
        {
            get => _Brightness;
            set => SetProperty(ref _Brightness, value);
        }

        private int _PaddlesMode = 0;
        public int PaddlesMode
        {
            get => _PaddlesMode;
            set => SetProperty(ref _PaddlesMode, value);
        }

        private int _ClutchBitePoint = 0;
        public int ClutchBitePoint
        {
            get => _ClutchBitePoint;
            set => SetProperty(ref _ClutchBitePoint, value);
        }

        #region Methods
        /// <summary>
        /// Events are subscribed before the initial reads. A null record from any read leaves the
        /// matching properties as they were. LoadPresets replaces whatever Presets held.
        /// </summary>
        public void OnStart()
        {
            SubscribeDevice();

            SetMotorState();
            SetPaddlesData();
            SetButtonLighting();

            LoadPresets();
        }

        private void SubscribeDevice()
        {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
        }

        /// <summary>
        /// Only disconnection is handled here. IsConnected becomes true only through SetMotorState,
        /// either at start or on a MOTOR_STATE property event.
        /// </summary>
        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            if (state == DeviceConnectionState.DISCONNECTED)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Each property event re-reads only its own record; other property kinds are ignored.
        /// </summary>
        private void DevicePropertyChanged(DeviceProperty property)
        {
            if (property == DeviceProperty.MOTOR_STATE)
            {
                SetMotorState();
            }
            else if (property == DeviceProperty.PEDALS_DATA)
            {
                SetPaddlesData();
            }
            else if (property == DeviceProperty.BUTTON_LIGHTING)
                SetButtonLighting();
        }

        private void SetMotorState()
        {
            var data = DeviceManager.Instance.GetMotorState();
            if (data != null)
            {

                // WheelConnection values 1 and 2 both count as connected; any other value clears
                // IsConnected.
                IsConnected = data.WheelConnection == 1 || data.WheelConnection == 2;
            }
        }

        private void SetPaddlesData()
        {
            var data = DeviceManager.Instance.GetPedalsData();
            if (data != null)
            {
                // Paddle mode and bite point are read from the pedals record.
                PaddlesMode = data.PaddlesClutchMode;
                ClutchBitePoint = data.ClutchBitePoint;
            }
        }

        private void SetButtonLighting()
        {
            var data = DeviceManager.Instance.GetButtonLighting();
            if (data != null)
            {
                Brightness = data.Brightness;

                // Buttons whose Id is not below the device's colour count keep their current
                // colour. The device colour's alpha is dropped, so every button colour becomes
                // opaque.
                for (int i = 0; i < Buttons.Length; i++)
                {
                    var item = Buttons[i];
                    if (item != null && item.Id < data.Colors.Count)
                    {
                        var color = data.Colors[item.Id];
                        item.Color = Color.FromRgb(color.R, color.G, color.B);
                    }
                }
            }
        }

        public void SaveButtonLighting()
        {
			// This is a read-modify-write. Colour slots with no matching button, and every other
			// field in the record, are written back as they were read.
			var data = DeviceManager.Instance.GetButtonLighting();
			if (data != null)
			{
				data.Brightness = Brightness;

				for (int i = 0; i < Buttons.Length; i++)
				{
					var item = Buttons[i];
					if (item != null)
					{
						var color = item.Color;
						if (item.Id < data.Colors.Count)
						{
							// Only R, G and B reach the device; alpha is not carried over.
							data.Colors[item.Id] = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
						}
					}
				}
				DeviceManager.Instance.WriteButtonLighting(data);
			}
		}

        public void SavePaddlesData()
        {
            // Same read-modify-write as SaveButtonLighting, for the two paddle fields.
            var data = DeviceManager.Instance.GetPedalsData();
            if (data != null)
            {
                data.PaddlesClutchMode = PaddlesMode;
                data.ClutchBitePoint = ClutchBitePoint;
                DeviceManager.Instance.WritePedalsData(data);
            }
        }

        /// <summary>
        /// Pairs with OnStart. Without it, the handlers stay attached to DeviceManager.Instance and
        /// keep updating this instance.
        /// </summary>
        public void OnStop()
        {
            UnsubscribeDevice();
        }

        private void UnsubscribeDevice()
        {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }


        /// <summary>
        /// Calibration is a start call here followed by CalibratePaddlesComplete as the second
        /// step.
        /// </summary>
        public void CalibratePaddles()
	    {
            DeviceManager.Instance.CalibratePaddles();
	    }

        public void CalibratePaddlesComplete()
        {
            DeviceManager.Instance.CalibratePaddlesComplete();
        }

        private void LoadPresets()
        {
            Presets.Clear();
            // A null deserialisation result, such as from a JSON null, leaves Presets empty.
            // WheelConfigViewModel reads and writes the same setting.
            var list = JsonConvert.DeserializeObject<List<string>>(Settings.Default.PresetColors);
            if (list != null)
            {
                Presets.AddRange(list);
            }
        }

        private void SavePresets() 
        { 
            // The whole list is stored as a JSON array of colour strings, empty placeholders
            // included.
            Settings.Default.PresetColors = JsonConvert.SerializeObject(Presets);
            Settings.Default.Save();
        }
        #endregion
    }
}
