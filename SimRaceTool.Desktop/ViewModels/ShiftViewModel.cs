/*
 * Mirrors the gear shifter's connection, mode and engaged gear from the shared DeviceManager into
 * bindable properties. OnStart subscribes to the manager's connection and property events and
 * reads the current values at once. OnStop removes the same handlers and must follow OnStart, so
 * the singleton stops calling into this instance. Connection changes and MOTOR_STATE updates go
 * through SetState, while MOTOR_INPUT updates go through SetGear.
 */
using Prism.Mvvm;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.ViewModels {
    internal class ShiftViewModel : BindableBase {
        private bool _IsConnected;
        private int _Gear;
        private int _ShiftMode;

        public bool IsConnected {
            get { return _IsConnected; }
            set { SetProperty(ref _IsConnected, value); }
        }

        public int Gear {
            get { return _Gear; }
            set { SetProperty(ref _Gear, value); }
        }

        public int ShiftMode {
            get { return _ShiftMode; }
            set { SetProperty(ref _ShiftMode, value); }
        }

        public void OnStart() {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
            SetState();
            SetGear();
        }

        private void DeviceConnectionChanged(DeviceConnectionState state) {
            SetState();
        }

        private void DevicePropertyChanged(DeviceProperty property) {
            switch (property) {
                case DeviceProperty.MOTOR_INPUT:
                    SetGear();
                    break;
                case DeviceProperty.MOTOR_STATE:
                    SetState();
                    break;
            }
        }

        public void OnStop() {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }

        private void SetState() {
            var state = DeviceManager.Instance.GetMotorState();
            if (state is not null) {
                // Any nonzero ShiftConnection counts as connected, and ShiftState is passed
                // through unchanged.
                IsConnected = state.ShiftConnection != 0;
                ShiftMode = state.ShiftState;
            }
            else {
                // With no motor state every value resets, Gear included, so a stale gear is not
                // shown after a disconnect.
                IsConnected = false;
                ShiftMode = 0;
                Gear = 0;
            }
        }

        private void SetGear() {
            var input = DeviceManager.Instance.GetMotorInput();
            if (input is not null) {
                // The first pressed button in GearSequence wins and Gear is its index plus one, so
                // GEAR_N gives 8, GEAR_R gives 9 and GEAR_9 gives 11.
                for (int i = 0; i < GearSequence.Length; i++) {
                    if (input.Buttons.TryGetValue(GearSequence[i], out var active) && active) {
                        Gear = i + 1;//档位从1开始
                        return;
                    }
                }
                // No pressed gear button yields 0, while a null input leaves Gear as it was.
                Gear = 0;
            }
        }

        private readonly InputButton[] GearSequence = { InputButton.GEAR_1, InputButton.GEAR_2, InputButton.GEAR_3, InputButton.GEAR_4,
        InputButton.GEAR_5, InputButton.GEAR_6, InputButton.GEAR_7, InputButton.GEAR_N, InputButton.GEAR_R, InputButton.GEAR_8, InputButton.GEAR_9 };
    }
}
