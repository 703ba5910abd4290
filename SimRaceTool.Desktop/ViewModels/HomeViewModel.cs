/*
 * Feeds a dashboard view with live readings from a wheel base and its attached wheel, pedals,
 * handbrake and shifter, plus a list of supported Steam games. DeviceManager events are subscribed
 * in OnStart and removed in OnStop. They route each DeviceProperty to one Set method, which pulls
 * the latest snapshot and copies it into bindable properties, scaling raw 0–65535 axes to
 * percents. The stand-alone USB shifter, the USB handbrake and ResourcesManager are subscribed
 * once in the constructor and stay subscribed. The wheel's product id, kept in WheelPID, selects
 * which button label table is written into ButtonTexts.
 */
using Prism.Commands;
using Prism.Mvvm;
using SimRaceTool.Desktop.Device;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.SDK;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Application = System.Windows.Application;
using Resources = SimRaceTool.Desktop.Properties.Resources;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class HomeViewModel : BindableBase
    {
        private bool _IsWheelConnected = false;
        public bool IsWheelConnected
        {
            get { return _IsWheelConnected; }
            set { SetProperty(ref _IsWheelConnected, value); }
        }

        private bool _IsMotorConnected = false;
        public bool IsMotorConnected
        {
            get { return _IsMotorConnected; }
            set { SetProperty(ref _IsMotorConnected, value); }
        }

        private bool _IsPedalsConnected = false;
        public bool IsPedalsConnected
        {
            get { return _IsPedalsConnected; }
            set { SetProperty(ref _IsPedalsConnected, value); }
        }

        private bool _IsHandbrakeConnected = false;
        public bool IsHandbrakeConnected
        {
            // The base's handbrake or the stand-alone USB one (HandbrakeDevice).
            get { return _IsHandbrakeConnected || HandbrakeDevice.Instance.IsConnected; }
            // The setter stores only the base's own flag, while the getter still ORs in the USB
            // device, so setting false does not hide a connected stand-alone handbrake.
            set { SetProperty(ref _IsHandbrakeConnected, value); }
        }

        private bool _IsShiftConnected = false;
        public bool IsShiftConnected
        {
            // The base's shifter or the stand-alone USB one (ShiftDevice).
            get { return _IsShiftConnected || ShiftDevice.Instance.IsConnected; }
            // As with the handbrake, this stores only the base's flag; a connected USB shifter
            // still makes the getter return true.
            set { SetProperty(ref _IsShiftConnected, value); }
        }

        private int _AngleValue = 0;
        public int AngleValue
        {
            get { return _AngleValue; }
            set { SetProperty(ref _AngleValue, value); }
        }

        private int _MaxAngle = 0;
        public int MaxAngle
        {
            get { return _MaxAngle; }
            set { SetProperty(ref _MaxAngle, value); }
        }

        /// <summary>
        /// A percent from 0 to 100, rounded in SetMotorInput from the raw 0–65535 reading; RP below
        /// works the same way.
        /// </summary>
        private int _LP = 0;
        public int LP
        {
            get { return _LP; }
            set { SetProperty(ref _LP, value); }
        }

        private int _RP = 0;
        public int RP
        {
            get { return _RP; }
            set { SetProperty(ref _RP, value); }
        }

        private int _ForceFeedback = 0;
        public int ForceFeedback
        {
            get { return _ForceFeedback; }
            set { SetProperty(ref _ForceFeedback, value); }
        }

        private int _Torque = 0;
        public int Torque
        {
            get { return _Torque; }
            set { SetProperty(ref _Torque, value); }
        }

        private int _RPM = 0;
        public int RPM
        {
            get { return _RPM; }
            set { SetProperty(ref _RPM, value); }
        }

        /// <summary>
        /// Holds whole percents even though it is typed double. It is written from three places:
        /// the USB handbrake, the handbrake button in mode 2, and the pedals' analog value in mode
        /// 1. The latest write wins.
        /// </summary>
        private double _Handbrake = 0;
        public double Handbrake
        {
            get { return _Handbrake; }
            set { SetProperty(ref _Handbrake, value); }
        }

        private int _Throttle = 0;
        public int Throttle
        {
            get { return _Throttle; }
            set { SetProperty(ref _Throttle, value); }
        }

        private int _Brake = 0;
        public int Brake
        {
            get { return _Brake; }
            set { SetProperty(ref _Brake, value); }
        }

        private int _Clutch = 0;
        public int Clutch
        {
            get { return _Clutch; }
            set { SetProperty(ref _Clutch, value); }
        }

        private int _Gear = 0;
        public int Gear
        {
            get { return _Gear; }
            set { SetProperty(ref _Gear, value); }
        }

        private int _Dpad = 0;
        public int Dpad
        {
            get { return _Dpad; }
            set { SetProperty(ref _Dpad, value); }
        }

        /// <summary>
        /// Copied from the pedals data's PaddlesClutchMode in SetPedalsData.
        /// </summary>
        private int _PaddlesMode = 0;
        public int PaddlesMode
        {
            get { return _PaddlesMode; }
            set { SetProperty(ref _PaddlesMode, value); }
        }

        private int _ShiftMode = 0;
        public int ShiftMode
        {
            get { return _ShiftMode; }
            set { SetProperty(ref _ShiftMode, value); }
        }

        /// <summary>
        /// True only when the wheel's product id is 0xA107 or 0xA10B; set in SetMotorState.
        /// </summary>
        private bool _HasTopEncoder = false;
        public bool HasTopEncoder
        {
            get { return _HasTopEncoder; }
            set { SetProperty(ref _HasTopEncoder, value); }
        }

        public DelegateCommand<object> GameCommand { get; set; }
        /// <summary>
        /// Counts the installed games already inserted at the head of Games, so the next installed
        /// one goes in right after them.
        /// </summary>
        private readonly List<GameInfo> InstalledGames = [];
        public ObservableCollection<GameInfo> Games { get; } = [];

        /// <summary>
        /// A button's position here plus one becomes Gear, the codes of the Shift8R and ShiftSq
        /// controls: Gear1 gives 1, GearR 9 and GearS2 11. A Gear of 0 means none is pressed.
        /// </summary>
        private readonly InputButton[] GearSequence =
        [
            InputButton.GEAR_1,
            InputButton.GEAR_2,
            InputButton.GEAR_3,
            InputButton.GEAR_4,
            InputButton.GEAR_5,
            InputButton.GEAR_6,
            InputButton.GEAR_7,
            InputButton.GEAR_8,
            InputButton.GEAR_R,
            InputButton.GEAR_S1,
            InputButton.GEAR_S2,
        ];

        /// <summary>
        /// Eight flags from the USB shifter: slots 0–6 copy its buttons 0–6 and slot 7 copies its
        /// button 10. Writing an element raises nothing, so the shifter handler raises Gears
        /// itself.
        /// </summary>
        public bool[] Gears { get; set; } = new bool[8];
        /// <summary>
        /// Filled once in the constructor; SetMotorInput then updates each item's IsPressed in
        /// place.
        /// </summary>
        public List<ButtonItem> Buttons { get; } = [];
        /// <summary>
        /// Four flags in the order left-top, right-top, right-bottom, left-bottom, matching the
        /// DPAD_ buttons merged into each slot in SetMotorInput.
        /// </summary>
        public ObservableCollection<bool> DpadButtons { get; } =
        [
            false,
            false,
            false,
            false,
        ];

        /// <summary>
        /// Sixteen labels bound by index. SetPrints overwrites each slot in place rather than
        /// replacing the collection, so bindings keep the same object. The starting values match
        /// DEFAULT_BUTTONS_PRINT.
        /// </summary>
        public ObservableCollection<string> ButtonTexts { get; } =
        [
            "A",
            "B",
            "X",
            "Y",
            "LB",
            "RB",
            "LT",
            "RT",
            "LSB",
            "RSB",
            "VIEW",
            "SHARE",
            Resources.left_top_paddle,
            Resources.right_top_paddle,
            Resources.left_bottom_paddle,
            Resources.right_bottom_paddle,
        ];

        /// <summary>
        /// One label table per wheel kind, each with sixteen entries so SetPrints can copy index
        /// for index into ButtonTexts. Slots 12–15 are rewritten from Resources on every SetPrints
        /// call.
        /// </summary>
        private static readonly string[] DEFAULT_BUTTONS_PRINT =
        [
            "A",
            "B",
            "X",
            "Y",
            "LB",
            "RB",
            "LT",
            "RT",
            "LSB",
            "RSB",
            "VIEW",
            "SHARE",
            Resources.left_top_paddle,
            Resources.right_top_paddle,
            Resources.left_bottom_paddle,
            Resources.right_bottom_paddle,
        ];

        private static readonly string[] W3501_BUTTONS_PRINT =
        [
            "A",
            "B",
            "X",
            "Y",
            "BOX",
            "P",
            "S1",
            "S2",
            "R",
            "N",
            "DRS",
            "TR",
            Resources.left_top_paddle,
            Resources.right_top_paddle,
            Resources.left_bottom_paddle,
            Resources.right_bottom_paddle,
        ];

        private static readonly string[] WCSR2_BUTTONS_PRINT =
        [
            "A",
            "B",
            "X",
            "Y",
            "TR",
            "R",
            "S1",
            "S2",
            "N",
            "P",
            "DRS",
            "BOX",
            Resources.left_top_paddle,
            Resources.right_top_paddle,
            Resources.left_bottom_paddle,
            Resources.right_bottom_paddle,
        ];

        private static readonly string[] W000Y_BUTTONS_PRINT =
        [
            "A",
            "B",
            "X",
            "Y",
            "LB",
            "RB",
            "LT",
            "RT",
            "LSB",
            "RSB",
            "VIEW",
            "SHARE",
            Resources.left_paddle,
            Resources.right_paddle,
            "S1",
            "S2",
        ];

        /// <summary>
        /// The last wheel product id seen, or 0 when no state is available. SetMotorState compares
        /// against it so labels are rebuilt only when the wheel changes.
        /// </summary>
        private int WheelPID = 0;

        public HomeViewModel()
        {
            // Buttons lists the base's ButtonSequence followed by HT_7 to HT_14. SetMotorInput
            // refreshes every entry from the input snapshot, keyed by its InputButton.
            foreach (var button in MotorInput.ButtonSequence)
            {
                Buttons.Add(new ButtonItem(button));
            }
            Buttons.Add(new ButtonItem(InputButton.HT_7));
            Buttons.Add(new ButtonItem(InputButton.HT_8));
            Buttons.Add(new ButtonItem(InputButton.HT_9));
            Buttons.Add(new ButtonItem(InputButton.HT_10));
            Buttons.Add(new ButtonItem(InputButton.HT_11));
            Buttons.Add(new ButtonItem(InputButton.HT_12));
            Buttons.Add(new ButtonItem(InputButton.HT_13));
            Buttons.Add(new ButtonItem(InputButton.HT_14));

            // These handlers sit on singletons and are never removed, unlike the DeviceManager
            // ones in OnStart/OnStop. The USB shifter and handbrake therefore keep updating this
            // object even while it is stopped.
            ShiftDevice.Instance.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(ShiftDevice.Instance.Input))
                {
                    var input = ShiftDevice.Instance.Input;
                    for (int i = 0; i < 7; i++)
                    {
                        Gears[i] = input.Buttons[i];
                    }
                    // Slot 7 takes button 10 rather than button 7, skipping the USB shifter's
                    // buttons 7 to 9.
                    Gears[7] = input.Buttons[10];

                    RaisePropertyChanged(nameof(Gears));
                }
                if (e.PropertyName == nameof(ShiftDevice.Instance.IsConnected))
                {
                    // IsShiftConnected's getter reads the USB device, so a change there has to be
                    // announced here.
                    RaisePropertyChanged(nameof(IsShiftConnected));
                }
            };
            HandbrakeDevice.Instance.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(HandbrakeDevice.Instance.Value))
                {
                    // A truncated percent of the 0–65535 reading: 16384 gives 25 and 65535 gives
                    // 100. The explicit raise below notifies even when the value did not change.
                    Handbrake = (int)(HandbrakeDevice.Instance.Value * 100f / 65535);
                    RaisePropertyChanged(nameof(Handbrake));
                }
                if (e.PropertyName == nameof(HandbrakeDevice.Instance.IsConnected))
                {
                    RaisePropertyChanged(nameof(IsHandbrakeConnected));
                }
            };
            GameCommand = new DelegateCommand<object>((o) =>
            {
                if (o is GameInfo game)
                {
                    Process.Start(new ProcessStartInfo($"steam://rungameid/{game.AppID}") { UseShellExecute = true });
                }
            });

            // LoadGames is async void and returns at its first await, so the constructor does not
            // wait and Games fills in later.
            LoadGames();
            
            // A resource change reruns SetPrints so that labels 12–15, which are read from
            // Resources, follow the new strings.
            ResourcesManager.Instance.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(ResourcesManager.Resources))
                {
                    SetPrints();
                }
            };
        }

        /// <summary>
        /// Reads the bundled support_games.json on a pool thread, turns each Image name into a pack
        /// URI and checks each AppID against the installed Steam apps. Collection changes go
        /// through ThreadUtils.UpdateUI because Games is bound to the UI. Any exception, such as a
        /// missing resource or bad JSON, is swallowed and leaves Games with whatever was already
        /// queued.
        /// </summary>
        private async void LoadGames()
        {
            await Task.Run(() =>
            {
                try
                {
                    using var streamReader = new StreamReader(Application.GetResourceStream(new Uri("pack://application:,,,/Assets/support_games.json"))!.Stream);
                    var list = JsonSerializer.Deserialize<List<GameInfo>>(streamReader.ReadToEnd());
                    if (list != null)
                    {
                        var installedGames = SteamGameDetector.GetInstalledSteamAppIds();
                        for (int i = 0; i < list.Count; i++)
                        {
                            var game = list[i];
                            game.Image = $"pack://application:,,,/Assets/{game.Image}";
                            if (installedGames.Contains(game.AppID))
                            {
                                game.IsInstalled = true;
                                ThreadUtils.UpdateUI(() =>
                                {
                                    // The count is read and InstalledGames grows inside the same
                                    // UI callback, so they stay in step. With [A, B, C] where only
                                    // C is installed, and the callbacks running in order, A and B
                                    // are appended, then C is inserted at 0, giving C, A, B.
                                    Games.Insert(InstalledGames.Count, game);
                                    InstalledGames.Add(game);
                                });
                            }
                            else
                            {
                                ThreadUtils.UpdateUI(() =>
                                {
                                    Games.Add(game);
                                });
                            }
                        }
                    }
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Subscribes first and then pulls every current snapshot, so the view shows present values
        /// at once and also catches later changes. SetMotorConnection runs before the others so a
        /// disconnected base resets the fields first. Each += adds another handler, so OnStart and
        /// OnStop need to be called in pairs.
        /// </summary>
        public void OnStart()
        {
            SubscribeDevice();
            SetMotorConnection();
            SetMotorState();
            SetMotorData();
            SetPedalsData();
            SetMotorInput();
            SetPedalsInput();
        }

        public void OnStop()
        {
            UnsubscribeDevice();
        }

        private void SubscribeDevice()
        {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
        }

        private void UnsubscribeDevice()
        {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }

        /// <summary>
        /// The state argument is ignored; IsMotorConnected is reread instead.
        /// </summary>
        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            SetMotorConnection();
        }

        /// <summary>
        /// Any other DeviceProperty is ignored here.
        /// </summary>
        private void DevicePropertyChanged(DeviceProperty property)
        {
            switch (property)
            {
                case DeviceProperty.MOTOR_INPUT:
                    SetMotorInput();
                    break;
                case DeviceProperty.PEDALS_INPUT:
                    SetPedalsInput();
                    break;
                case DeviceProperty.MOTOR_STATE:
                    SetMotorState();
                    break;
                case DeviceProperty.MOTOR_DATA:
                    SetMotorData();
                    break;
                case DeviceProperty.PEDALS_DATA:
                    SetPedalsData();
                    break;
            }
        }

        /// <summary>
        /// Only a disconnection does more than set the flag; after a connection the other fields
        /// wait for their own DeviceProperty events.
        /// </summary>
        private void SetMotorConnection()
        {
            IsMotorConnected = DeviceManager.Instance.IsMotorConnected;
            if (!IsMotorConnected)
            {
                Reset();
                return;
            }
        }

        private void SetMotorState()
        {

            // When no state is available the flags keep their values, but WheelPID still falls to
            // 0 below and the default labels come back.
            var state = DeviceManager.Instance.GetMotorState();
            if (state != null)
            {
                // A code of 1 or 2 counts as connected for the wheel, pedals and handbrake, while
                // for the shifter any nonzero code does. A code of 3 therefore shows a shifter but
                // no wheel.
                IsWheelConnected = state.WheelConnection == 1 || state.WheelConnection == 2;
                IsPedalsConnected = state.PedalsConnection == 1 || state.PedalsConnection == 2;
                IsHandbrakeConnected = state.HandbrakeConnection == 1 || state.HandbrakeConnection == 2;
                IsShiftConnected = state.ShiftConnection != 0;
                ShiftMode = state.ShiftState;
                HasTopEncoder = state.WheelPID == 0xA107 || state.WheelPID == 0xA10B;
            }
            // SetPrints runs only when the id changes; a first call with no state leaves WheelPID
            // at 0 and skips it.
            int pid = state?.WheelPID ?? 0;
            if (pid != WheelPID)
            {
                WheelPID = pid;
                SetPrints();
            }
        }

        /// <summary>
        /// Picks the label table for WheelPID, falling back to the default table for any other id.
        /// It then rewrites slots 12–15 and copies all sixteen labels into ButtonTexts. prints
        /// refers to the chosen static array itself, so these writes remain in that array for every
        /// instance.
        /// </summary>
        private void SetPrints()
        {
            var prints = DEFAULT_BUTTONS_PRINT;
            switch (WheelPID)
            {
                case 0xA001:
                    prints = WCSR2_BUTTONS_PRINT;
                    break;
                case 0xA10B:
                    prints = W3501_BUTTONS_PRINT;
                    break;
                case 0xA109:
                    prints = W000Y_BUTTONS_PRINT;
                    break;
            }

            // Only 0xA109 uses the two-paddle layout, with S1 and S2 in the bottom-paddle slots.
            // Every other id gets the four paddle labels, reread from Resources.
            if (WheelPID == 0xA109)
            {
                prints[12] = Resources.left_paddle;
                prints[13] = Resources.right_paddle;
                prints[14] = "S1";
                prints[15] = "S2";
            }
            else
            {
                prints[12] = Resources.left_top_paddle;
                prints[13] = Resources.right_top_paddle;
                prints[14] = Resources.left_bottom_paddle;
                prints[15] = Resources.right_bottom_paddle;
            }

            // Slot 0 is blanked whichever table was chosen, so the "A" at index 0 of each table is
            // never shown.
            prints[0] = ""; //PP/+ Switch Char
            for (int i = 0; i < prints.Length; i++)
            {
                ButtonTexts[i] = prints[i];
            }
        }

        /// <summary>
        /// A null snapshot leaves the previous values. ForceFeedback takes the gain, while Torque
        /// and RPM take the maximums.
        /// </summary>
        private void SetMotorData()
        {
            var data = DeviceManager.Instance.GetMotorData();
            if (data != null)
            {
                MaxAngle = data.MaxAngle;
                ForceFeedback = data.ForceFeedbackGain;
                Torque = data.MaxTorque;
                RPM = data.MaxRPM;
            }
        }

        private void SetPedalsData()
        {
            var data = DeviceManager.Instance.GetPedalsData();
            if (data != null)
            {
                PaddlesMode = data.PaddlesClutchMode;
            }
        }

        private void SetMotorInput()
        {
            var data = DeviceManager.Instance.GetMotorInput();
            if (data != null)
            {
                // Rounded, unlike the pedals' truncated percents: 32767 gives 50 here, where
                // truncation would give 49.
                LP = (int)Math.Round(data.LP * 100f / 65535);
                RP = (int)Math.Round(data.RP * 100f / 65535);
                // A missing key leaves the out bool false, so absent buttons read as released.
                data.Buttons.TryGetValue(InputButton.DPAD_LEFT_TOP, out bool dpad_lt);
                data.Buttons.TryGetValue(InputButton.DPAD_RIGHT_TOP, out bool dpad_rt);
                data.Buttons.TryGetValue(InputButton.DPAD_RIGHT_BOTTOM, out bool dpad_rb);
                data.Buttons.TryGetValue(InputButton.DPAD_LEFT_BOTTOM, out bool dpad_lb);
                data.Buttons.TryGetValue(InputButton.HT_1, out bool ht1);
                data.Buttons.TryGetValue(InputButton.HT_4, out bool ht4);
                data.Buttons.TryGetValue(InputButton.HT_2, out bool ht2);
                data.Buttons.TryGetValue(InputButton.HT_3, out bool ht3);
                // Dpad runs from 1 to 8, and each even value also lights the neighbouring slot.
                // For example, 2 sets slots 0 and 1, 8 sets slots 3 and 0, and 0 sets none. Each
                // slot is also lit by its DPAD_ button or by one HT_ button.
                DpadButtons[0] = (data.Dpad == 8 || data.Dpad == 1 || data.Dpad == 2) || dpad_lt || ht1;
                DpadButtons[1] = (data.Dpad == 2 || data.Dpad == 3 || data.Dpad == 4) || dpad_rt || ht4;
                DpadButtons[2] = (data.Dpad == 4 || data.Dpad == 5 || data.Dpad == 6) || dpad_rb || ht2;
                DpadButtons[3] = (data.Dpad == 6 || data.Dpad == 7 || data.Dpad == 8) || dpad_lb || ht3;
                foreach (var button in Buttons)
                {
                    // A ButtonItem notifies only when its state flips, through SetProperty.
                    data.Buttons.TryGetValue(button.Button, out bool pressed);
                    button.IsPressed = pressed;
                }
                bool isSelected = false;
                // The loop does not stop at the first hit, so when several gear buttons are
                // pressed the last one in GearSequence wins: GEAR_2 with GEAR_R gives 9.
                for (int i = 0; i < GearSequence.Length; i++)
                {
                    data.Buttons.TryGetValue(GearSequence[i], out bool pressed);
                    if (pressed)
                    {
                        Gear = i + 1;
                        isSelected = true;
                    }
                }
                if (!isSelected)
                {
                    Gear = 0;
                }
                var handbrake = DeviceManager.Instance.GetHandbrakeData();
                // In handbrake mode 2 the value comes from a button and is 0 or 100. In mode 1,
                // SetPedalsInput sets it from the analog reading instead.
                if (handbrake?.Mode == 2)
                {
                    data.Buttons.TryGetValue(InputButton.HANDBRAKE, out bool handbrakePressed);
                    Handbrake = handbrakePressed ? 100 : 0;
                }
            }
        }

        /// <summary>
        /// Angle is copied raw. Throttle, brake and clutch are truncated percents of 0–65535, so
        /// 65534 still gives 99.
        /// </summary>
        private void SetPedalsInput()
        {
            var data = DeviceManager.Instance.GetPedalsInput();
            if (data != null)
            {
                AngleValue = data.Angle;
                Throttle = (int)(data.Throttle * 100f / 65535);
                Brake = (int)(data.Brake * 100f / 65535);
                Clutch = (int)(data.Clutch * 100f / 65535);
                var handbrake = DeviceManager.Instance.GetHandbrakeData();
                if (handbrake?.Mode == 1)
                {
                    // A truncated percent like the pedals and the USB handbrake: 32768 gives 50.
                    Handbrake = (int)(data.Handbrake * 100f / 65535);
                }
            }
        }

        /// <summary>
        /// Clears the connection flags and numeric readings. It leaves Handbrake, Dpad,
        /// PaddlesMode, the button and d-pad flags and Gears as they were. IsHandbrakeConnected and
        /// IsShiftConnected can still read true afterwards while a USB device is attached.
        /// </summary>
        private void Reset()
        {
            IsWheelConnected = IsPedalsConnected = IsHandbrakeConnected = IsShiftConnected = HasTopEncoder = false;
            MaxAngle = AngleValue = LP = RP = ForceFeedback = Torque = RPM = Throttle = Brake = Clutch = ShiftMode = Gear = 0;
        }

        /// <summary>
        /// One bindable button state, keyed by an InputButton fixed at construction.
        /// </summary>
        public class ButtonItem : BindableBase
        {
            private bool _IsPressed;

            public ButtonItem(InputButton button)
            {
                Button = button;
            }

            public InputButton Button { get; }
            public bool IsPressed
            {
                get { return _IsPressed; }
                set { SetProperty(ref _IsPressed, value); }
            }
        }
    }
}
