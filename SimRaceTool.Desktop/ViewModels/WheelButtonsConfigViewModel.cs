/*
 * Edits the colors of twelve wheel button brushes and keeps a list of preset color strings saved
 * in the application settings. Selecting an index makes that brush Current and derives HSV from
 * its color. Each HSV assignment then writes the converted RGB back into Current, which is the
 * same brush object held in Buttons, so edits land in the array directly. OnStart reads the
 * presets from Settings.Default.PresetColors as JSON, and every insert or removal writes them
 * back.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SimRaceTool.Desktop.ViewModels {
    internal class WheelButtonsConfigViewModel : BindableBase {
        public int Brightness {
            get { return _Brightness; }
            set { SetProperty(ref _Brightness, value); }
        }

        public int Mode {
            get { return _Mode; }
            set { SetProperty(ref _Mode, value); }
        }

        public int ClutchBitePoint {
            get { return _ClutchBitePoint; }
            set { SetProperty(ref _ClutchBitePoint, value); }
        }

        public int Selected {
            get { return _Selected; }
            set {
                // Runs only when the index changes, and an index outside 0 to 11 throws from the
                // array access.
                SetProperty(ref _Selected, value, () => {
                    Current = Buttons[value];
                    HSV = new HSVColor(Utils.ColorUtils.RGBToHSV(Current.Color));
                });
            }
        }

        public SolidColorBrush Current {
            get { return _Current; }
            set { SetProperty(ref _Current, value); }
        }

        public HSVColor HSV {
            get { return _HSV; }
            set {
                // The color write sits outside the change callback, so it runs even when the HSV
                // value is unchanged, and selecting a button round-trips its color through HSV.
                SetProperty(ref _HSV, value);
                if (Current is not null) {
                    Current.Color = Utils.ColorUtils.HSVToRGB(value.H, value.S, value.V);
                }
            }
        }

        public SolidColorBrush[] Buttons { get; } = new SolidColorBrush[12];
        public ObservableCollection<string> Presets { get; } = new() { "#FF00FF" };

        public WheelButtonsConfigViewModel() {
            for (int i = 0; i < Buttons.Length; i++) {
                Buttons[i] = new SolidColorBrush(Colors.LightGray);
            }
        }

        private int _Brightness;
        private int _Mode;
        private int _ClutchBitePoint;
        /// <summary>
        /// -1 means no button is selected, so Current stays null until Selected is set.
        /// </summary>
        private int _Selected = -1;

        private SolidColorBrush _Current;
        private HSVColor _HSV = new HSVColor();

        /// <summary>
        /// 初始化
        /// </summary>
        public void OnStart() {
            LoadPresets();
        }

        /// <summary>
        /// 删除预设颜色
        /// </summary>
        public void RemovePreset(int index) {
            Presets.RemoveAt(index);
            SavePreset();
        }

        /// <summary>
        /// 选择预设颜色
        /// </summary>
        public void SelectPreset(int index) {
            var color = (Color)ColorConverter.ConvertFromString(Presets[index]);
            HSV = new HSVColor(Utils.ColorUtils.RGBToHSV(color));
        }

        /// <summary>
        /// 新增预设颜色
        /// </summary>
        public void InsertPreset() {
            if (Current is not null) {
                // Inserting at Count appends, and Color.ToString gives an #AARRGGBB string that
                // SelectPreset can parse back.
                Presets.Insert(Presets.Count, Current.Color.ToString());
                SavePreset();
            }
        }

        private void LoadPresets() {
            var list = JsonConvert.DeserializeObject<List<string>>(Settings.Default.PresetColors);
            if (list is not null) {
                // List.Remove drops only the first empty entry, and when nothing deserializes the
                // default #FF00FF seed stays in Presets.
                list.Remove("");
                Presets.Clear();
                Presets.AddRange(list);
            }
        }
        private void SavePreset() {
            Settings.Default.PresetColors = JsonConvert.SerializeObject(Presets);
            Settings.Default.Save();
        }
    }
}
