/*
 * Edits a stored wheel configuration profile: button lighting colours and brightness, paddle mode,
 * clutch bite point, and RPM light colours, thresholds, brightness and mode. Load unpacks the
 * repository record for Config.Id into WheelConfigData and fills the properties. Save packs the
 * current values back and updates the record. Colour editing goes through brushes: selecting a
 * button or RPM light makes its brush current, and the HSV setters recolour that brush in place,
 * so the list entry changes with it. IsChanged is set by the editing setters and cleared after
 * loading, and Save writes only while it is set. Preset colours share the PresetColors setting
 * with WheelButtonsViewModel.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.Utils;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class WheelConfigViewModel : BindableBase
    {
		/// <summary>
		/// Display names by light index. The first list is used for ProductId 0xA001 and the second
		/// for any other product; lights beyond a list's length get no name.
		/// </summary>
		private static readonly string[] WCSR2_BUTTON_PRINT = ["X", "Y", "B", "A", "R", "S2", "P", "N", "S1", "TR", "DRS", "BOX"];
		private static readonly string[] DEFAULT_BUTTON_PRINT = ["RB", "RT", "RSB", "B", "A", "X", "Y", "LSB", "LT", "LB"];

		/// <summary>
		/// Set by the setters below whenever their value actually changes. Save does nothing while
		/// it is false.
		/// </summary>
		public bool IsChanged { get; set; }

        private int _SelectedButton = -1;
        public int SelectedButton
        {
            get => _SelectedButton;
            // CurrentButton becomes the very brush held in Buttons, so later colour edits land in
            // the list entry. Assigning ButtonHSV runs its setter, which writes the converted
            // colour back and sets IsChanged. Merely selecting a button therefore marks the
            // profile changed.
            set => SetProperty(ref _SelectedButton, value, () =>
            {
                CurrentButton = Buttons[value].Brush;
                ButtonHSV = new(ColorUtils.RGBToHSV(CurrentButton.Color));
            });
        }

        private SolidColorBrush _CurrentButton;
        public SolidColorBrush CurrentButton
        {
            get => _CurrentButton;
            set => SetProperty(ref _CurrentButton, value);
        }

        private int _ButtonsBrightness = 0;
        public int ButtonsBrightness
        {
            get => _ButtonsBrightness;
            set => SetProperty(ref _ButtonsBrightness, value, () => IsChanged = true);
        }

        private int _PaddlesMode = 0;
        public int PaddlesMode
        {
            get => _PaddlesMode;
            set => SetProperty(ref _PaddlesMode, value, () => IsChanged = true);
        }

        private int _ClutchBitePoint = 0;
        public int ClutchBitePoint
        {
            get => _ClutchBitePoint;
            set => SetProperty(ref _ClutchBitePoint, value, () => IsChanged = true);
        }

        private HSVColor _ButtonHSV = new();
        public HSVColor ButtonHSV
        {
            get => _ButtonHSV;
            set
            {
                SetProperty(ref _ButtonHSV, value);
                if (CurrentButton != null)
                {
                    CurrentButton.Color = ColorUtils.HSVToRGB(value.H, value.S, value.V);
                    // W3501Buttons holds separate brushes and must be kept in step by hand, for
                    // the first sixteen lights only.
                    if (SelectedButton < W3501Buttons.Length)
                        W3501Buttons[SelectedButton].Color = CurrentButton.Color;
                    IsChanged = true;
                }
            }
        }

        public ObservableCollection<ButtonLightingItem> Buttons { get; } = [];
        /// <summary>
        /// The length is fixed at sixteen. The constructor fills every slot, so later code can set
        /// Color without null checks.
        /// </summary>
        public SolidColorBrush[] W3501Buttons { get; } = new SolidColorBrush[16];


        private int _RpmCount = 0;
        public int RpmCount
        {
            get => _RpmCount;
            // RpmCount does not set IsChanged. It comes only from the loaded profile and sizes the
            // RPM arrays in Save.
            set => SetProperty(ref _RpmCount, value);
        }

        private int _RpmBrightness = 0;
        public int RpmBrightness
        {
            get => _RpmBrightness;
            set => SetProperty(ref _RpmBrightness, value, () => IsChanged = true);
        }

        private int _RpmMode = 0;
        public int RpmMode
        {
            get => _RpmMode;
            set => SetProperty(ref _RpmMode, value, () => IsChanged = true);
        }

        private int _SelectedRpm = -1;
        public int SelectedRpm
        {
            get => _SelectedRpm;
            // Same pattern as SelectedButton: CurrentRpm is the brush stored in RpmItems, and
            // assigning RpmHSV recolours it and sets IsChanged.
            set => SetProperty(ref _SelectedRpm, value, () =>
            {
                CurrentRpm = RpmItems[value].Brush;
                RpmHSV = new(ColorUtils.RGBToHSV(CurrentRpm.Color));
            });
        }

        private SolidColorBrush _CurrentRpm;
        public SolidColorBrush CurrentRpm
        {
            get => _CurrentRpm;
            set => SetProperty(ref _CurrentRpm, value);
        }

        private HSVColor _RpmHSV = new();
        public HSVColor RpmHSV
        {
            get => _RpmHSV;
            set
            {
                SetProperty(ref _RpmHSV, value);
                if (CurrentRpm != null)
                {
                    CurrentRpm.Color = ColorUtils.HSVToRGB(value.H, value.S, value.V);
                    IsChanged = true;
                }
            }
        }

        public ObservableCollection<RpmItem> RpmItems { get; } = [];

        private bool _IsEditable = false;
        public bool IsEditable
        {
            get => _IsEditable;
            set => SetProperty(ref _IsEditable, value);
        }

        private bool _Is3501 = false;
        public bool Is3501
        {
            get => _Is3501;
            set => SetProperty(ref _Is3501, value);
        }

        /// <summary>
        /// Starts with one colour; LoadPresets replaces it only when the stored setting
        /// deserialises to a list.
        /// </summary>
        public ObservableCollection<string> Presets { get; } = ["#FF00FF"];

        public ConfigItem Config { get; set; }

        /// <summary>
        /// Null until LoadData finds a record; Save returns 1 while it is null.
        /// </summary>
        private ConfigModel Model = null;

        private readonly ConfigRepository Repository = new ConfigRepository();

		public WheelConfigViewModel()
		{
			for (int i = 0; i < W3501Buttons.Length; i++)
			{
				W3501Buttons[i] = new SolidColorBrush();
			}
		}

		#region Methods
		/// <summary>
		/// Config must be set first. With Config null, only the presets load and every other
		/// property keeps its value.
		/// </summary>
		public void Load()
        {
            LoadPresets();
            LoadData();
        }

        private void LoadData()
        {
            if (Config != null)
            {
                if (Config.ProductId == 0xA10B)  // W3501
                {
                    Is3501 = true;
				}
                else
                {
                    Is3501 = false;
				}

                // When no record exists for Config.Id, every editing property keeps its previous
                // value and Model is null.
                Model  = Repository.Get(Config.Id);
                if (Model != null)
                {
                    WheelConfigData config = new();
                    config.Unpack(Model.Value);

                    ButtonsBrightness = config.ButtonLightingBrightness;
                    PaddlesMode = config.PaddlesMode;
                    ClutchBitePoint = config.ClutchBitePoint;
                    Buttons.Clear();
                    for (int i = 0; i < config.ButtonLightingCount; i++)
                    {
                        ButtonLightingItem item = new ButtonLightingItem();
                        if (Config.ProductId == 0xA001)
                        {
                            if (i < WCSR2_BUTTON_PRINT.Length)
                                item.Name = WCSR2_BUTTON_PRINT[i];
                        }
                        else
                        {
                            if (i < DEFAULT_BUTTON_PRINT.Length)
                                item.Name = DEFAULT_BUTTON_PRINT[i];
                        }

                        // ButtonLightingColors is indexed up to ButtonLightingCount, so the
                        // unpacked array must be at least that long. FromRgb drops alpha and makes
                        // each colour opaque.
                        var color = config.ButtonLightingColors[i];
                        item.Brush.Color = Color.FromRgb(color.R, color.G, color.B);
                        Buttons.Add(item);
						if (i < W3501Buttons.Length)
						{
							W3501Buttons[i].Color = Color.FromRgb(color.R, color.G, color.B);
						}
					}
                    // The lists hold new brushes now; the current ones follow the selected index.
                    CurrentButton = SelectedButton >= 0 && SelectedButton < Buttons.Count ? Buttons[SelectedButton].Brush : null;

                    RpmBrightness = config.RpmLightingBrightness;
                    RpmMode = config.RpmLightingMode;
                    RpmCount = config.RpmLightingCount;
                    RpmItems.Clear();
                    // Each RPM light gets its own brush with the stored colour, plus its
                    // threshold.
                    for (int i = 0; i < config.RpmLightingCount; i++)
                    {
                        RpmItems.Add(new RpmItem
                        {
                            Brush = new SolidColorBrush { Color = config.RpmLightingColors[i] },
                            Threshold = config.RpmLightingThresholds[i]
                        });
                    }
                    CurrentRpm = SelectedRpm >= 0 && SelectedRpm < RpmItems.Count ? RpmItems[SelectedRpm].Brush : null;
                    // The setters above set IsChanged; the loaded profile counts as unedited.
                    IsChanged = false;
                }
            }
        }

        /// <summary>
        /// Returns 0 when nothing was changed and also after a write, and 1 when no profile record
        /// was loaded.
        /// </summary>
        public int Save()
        {
            if (IsChanged == false)
                return 0;

            if (Model == null)
                return 1;

            // Array sizes follow the live values: button colours use Buttons.Count, and RPM
            // colours and thresholds use RpmCount, which equals RpmItems.Count after LoadData.
            WheelConfigData config = new WheelConfigData()
            {
                ButtonLightingBrightness = ButtonsBrightness,
                PaddlesMode = PaddlesMode,
                ClutchBitePoint = ClutchBitePoint,

                ButtonLightingCount = Buttons.Count,
                RpmLightingBrightness = RpmBrightness,
                RpmLightingMode = RpmMode,
                RpmLightingCount = RpmCount,

                ButtonLightingColors = new Color[Buttons.Count],
                RpmLightingColors = new Color[RpmCount],
                RpmLightingThresholds = new int[RpmCount]
            };

            for (int i = 0; i < config.ButtonLightingColors.Length; i++)
            {
                config.ButtonLightingColors[i] = Buttons[i].Brush.Color;
            }

            for (int i = 0; i < RpmCount; i++)
            {
                config.RpmLightingColors[i] = RpmItems[i].Brush.Color;
                config.RpmLightingThresholds[i] = RpmItems[i].Threshold;
            }

            Model.Value = config.Pack();
            // ModifyDate is the current UTC time in whole seconds since the Unix epoch.
            Model.ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // IsChanged stays set after the update, so another Save call writes again.
            Repository.Update(Model);

            return 0;
        }

        public void RemovePreset(int index)
        {
            // The index is a position in Presets; the shortened list is saved at once.
            Presets.RemoveAt(index);
            SavePreset();
        }

        public void SelectButtonColor(int index)
        {
            // Parses the preset string and routes it through ButtonHSV, which recolours the
            // current button's brush and sets IsChanged. With no current button, only ButtonHSV
            // changes.
            var color = (Color)ColorConverter.ConvertFromString(Presets[index]);
            ButtonHSV = new(ColorUtils.RGBToHSV(color));
        }

        public void InsertButtonColor()
        {
            if (CurrentButton != null)
            {
                // Inserting at Count appends to the end; no limit on the list length is applied
                // here.
                Presets.Insert(Presets.Count, CurrentButton.Color.ToString());
                SavePreset();
            }
        }

        public void SelectRpmColor(int index)
        {
            // Same as SelectButtonColor, but recolours the current RPM light's brush through
            // RpmHSV.
            var color = (Color)ColorConverter.ConvertFromString(Presets[index]);
            RpmHSV = new(ColorUtils.RGBToHSV(color));
        }

        public void InsertRpmColor()
        {
            if (CurrentRpm != null)
            {
                Presets.Insert(Presets.Count, CurrentRpm.Color.ToString());
                SavePreset();
            }
        }

        private void LoadPresets()
        {
            var list = JsonConvert.DeserializeObject<List<string>>(Settings.Default.PresetColors);
            if (list != null)
            {
                // List.Remove drops only the first empty string, the placeholder
                // WheelButtonsViewModel appends. On a null result, Presets keeps its current
                // contents.
                list.Remove("");
                Presets.Clear();
                Presets.AddRange(list);
            }
        }

        private void SavePreset()
        {
            // The list saved from here holds no placeholder unless more than one empty string was
            // stored.
            Settings.Default.PresetColors = JsonConvert.SerializeObject(Presets);
            Settings.Default.Save();
        }
        #endregion
    }
}
