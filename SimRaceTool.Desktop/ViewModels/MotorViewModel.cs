/*
 * Mirrors the steering motor's settings and live readings into bindable properties for a WPF view.
 * It writes edited settings back to the device or stores the device's current settings as a named
 * config. OnStart subscribes to DeviceManager.Instance's connection and property events, then
 * pulls connection, state and data once so the view starts filled, and OnStop removes the same
 * handlers. Each event makes the view model re-read the whole record it names from the device
 * rather than use an event payload. SaveMotorData and InsertMotorConfig both start from a fresh
 * GetMotorData call: the first overwrites its fields with the view's values before writing, and
 * the second copies the device's values unchanged into the repository.
 */
using Microsoft.Win32;
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using SimRaceTool.SDK;
using System;
using System.Windows;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class MotorViewModel : BindableBase
    {
        /// <summary>
        /// One repository per view model, used only by InsertMotorConfig for its duplicate-name
        /// check and the insert.
        /// </summary>
        private readonly ConfigRepository Repository = new ConfigRepository();

        private bool _IsConnected;
        public bool IsConnected
        {
            get => _IsConnected;
            // Prism's SetProperty stores the value and raises PropertyChanged only when it differs
            // from the current one, so repeated device refreshes with equal values cause no view
            // updates.
            set => SetProperty(ref _IsConnected, value);
        }

        private bool _IsProtect;
        public bool IsProtect
        {
            get => _IsProtect;
            set => SetProperty(ref _IsProtect, value);
        }

        private bool _IsReverse;
        public bool IsReverse
        {
            get => _IsReverse;
            set => SetProperty(ref _IsReverse, value);
        }

        private int _MaxAngle;
        public int MaxAngle
        {
            get => _MaxAngle;
            set => SetProperty(ref _MaxAngle, value);
        }

        private int _AngleValue;
        /// <summary>
        /// Not part of the motor data record; it is filled from the pedals input event's Angle
        /// field in DevicePropertyChanged.
        /// </summary>
        public int AngleValue
        {
            get => _AngleValue;
            set => SetProperty(ref _AngleValue, value);
        }

        private int _LimitForce;
        public int LimitForce
        {
            get => _LimitForce;
            set => SetProperty(ref _LimitForce, value);
        }

        private int _FeedbackForce;
        public int FeedbackForce
        {
            get => _FeedbackForce;
            set => SetProperty(ref _FeedbackForce, value);
        }

        private int _MaxTorque;
        public int MaxTorque
        {
            get => _MaxTorque;
            set => SetProperty(ref _MaxTorque, value);
        }

        private int _MachineDampingForce;
        public int MachineDampingForce
        {
            get => _MachineDampingForce;
            set => SetProperty(ref _MachineDampingForce, value);
        }

        private int _MachineSpringForce;
        public int MachineSpringForce
        {
            get => _MachineSpringForce;
            set => SetProperty(ref _MachineSpringForce, value);
        }

        private int _MaxRPM;
        public int MaxRPM
        {
            get => _MaxRPM;
            set => SetProperty(ref _MaxRPM, value);
        }

        private int _RotationInertia;
        public int RotationInertia
        {
            get => _RotationInertia;
            set => SetProperty(ref _RotationInertia, value);
        }

        private int _SineForce;
        public int SineForce
        {
            get => _SineForce;
            set => SetProperty(ref _SineForce, value);
        }

        private int _SpringForce;
        public int SpringForce
        {
            get => _SpringForce;
            set => SetProperty(ref _SpringForce, value);
        }

        private int _DampingForce;
        public int DampingForce
        {
            get => _DampingForce;
            set => SetProperty(ref _DampingForce, value);
        }

        private int _InertialForce;
        public int InertialForce
        {
            get => _InertialForce;
            set => SetProperty(ref _InertialForce, value);
        }

        private int _Temperature;
        public int Temperature
        {
            get => _Temperature;
            set { SetProperty(ref _Temperature, value); }
        }

        /// <summary>
        /// Always returns Collapsed and never raises a change notification, so a view bound to it
        /// stays hidden whatever Temperature holds.
        /// </summary>
        public Visibility TemperatureVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public void CalibrateCenter()
        {
            // Only forwards to the device manager; this view model keeps no state between
            // CalibrateCenter and CalibrateCenterComplete.
            DeviceManager.Instance.CalibrateCenter();
        }

        public void CalibrateCenterComplete()
        {
            DeviceManager.Instance.CalibrateCenterComplete();
        }

        public void OnStart()
        {
            // Subscribing before the initial reads means a change raised while or after they run
            // still triggers a refresh, and the reads fill the view without waiting for the first
            // event.
            SubscribeDevice();

            SetMotorConnection();
            SetMotorState();
            SetMotorData();
        }

        public void OnStop()
        {
            // DeviceManager.Instance outlives this view model, so without removing the handlers it
            // would keep this instance reachable and keep updating it.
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
        /// The state argument is ignored; IsConnected is re-read from IsMotorConnected.
        /// </summary>
        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            SetMotorConnection();
        }

        private void DevicePropertyChanged(DeviceProperty property)
        {
            // Any other DeviceProperty value is ignored here.
            switch (property)
            {
                case DeviceProperty.MOTOR_STATE:
                    SetMotorState();
                    break;

                case DeviceProperty.MOTOR_DATA:
                    SetMotorData();
                    break;

                case DeviceProperty.PEDALS_INPUT:
                    var input = DeviceManager.Instance.GetPedalsInput();
                    // A null input leaves AngleValue at its previous value.
                    if (input != null) AngleValue = input.Angle;
                    break;
            }
        }

        private void SetMotorConnection()
        {
            IsConnected = DeviceManager.Instance.IsMotorConnected;
        }

        private void SetMotorState()
        {
            var state = DeviceManager.Instance.GetMotorState();
            // When no state is available, Temperature keeps its previous value.
            if (state != null)
            {
                Temperature = state.Temperature;
            }
        }

        private void SetMotorData()
        {
            var data = DeviceManager.Instance.GetMotorData();
            if (data != null)
            {
                // The flags are stored as integers and only exactly 1 counts as on, so 0, 2 or any
                // other value shows as off.
                IsProtect = data.HandFreeProtect == 1;
                IsReverse = data.ForceFeedbackReverse == 1;
                MaxAngle = data.MaxAngle;
                // The names differ between the two sides: LimitForce pairs with LockForceGain,
                // RotationInertia with InertiaGain and InertialForce with GameConstantGain, and
                // SaveMotorData and InsertMotorConfig use the same pairing.
                LimitForce = data.LockForceGain;
                FeedbackForce = data.ForceFeedbackGain;
                MaxTorque = data.MaxTorque;
                MachineDampingForce = data.MachineDamperGain;
                MachineSpringForce = data.MachineSpringGain;
                MaxRPM = data.MaxRPM;
                RotationInertia = data.InertiaGain;
                SineForce = data.GameSineGain;
                DampingForce = data.GameDamperGain;
                SpringForce = data.GameSpringGain;
                InertialForce = data.GameConstantGain;
            }
        }

        public void SaveMotorData()
        {
            // Overwrites only the fields listed below on a freshly read record, so any other
            // fields keep the device's values; when no data is available nothing is written and no
            // error is returned.
            var data = DeviceManager.Instance.GetMotorData();
            if (data != null)
            {
                // Inverse of the read in SetMotorData: true becomes 1 and false becomes 0.
                data.HandFreeProtect = IsProtect ? 1 : 0;
                data.ForceFeedbackReverse = IsReverse ? 1 : 0;
                data.MaxAngle = MaxAngle;
                data.LockForceGain = LimitForce;
                data.ForceFeedbackGain = FeedbackForce;
                data.MaxTorque = MaxTorque;
                data.MachineDamperGain = MachineDampingForce;
                data.MachineSpringGain = MachineSpringForce;
                data.MaxRPM = MaxRPM;
                data.InertiaGain = RotationInertia;
                data.GameSineGain = SineForce;
                data.GameDamperGain = DampingForce;
                data.GameSpringGain = SpringForce;
                data.GameConstantGain = InertialForce;
                DeviceManager.Instance.WriteMotorData(data);
            }
        }

        /// <summary>
        /// Returns 0 on success, 1 for a null or empty name, 2 when a motor config of that name
        /// exists and 3 when no motor data is available; the checks run in that order, so an empty
        /// name returns 1 even with no device.
        /// </summary>
        public int InsertMotorConfig(string name)
        {
            if (string.IsNullOrEmpty(name)) return 1;
            // Any match of type and name counts as a duplicate, whatever its product id.
            var list = Repository.GetAll((int)ConfigType.MotorConfig, name);
            if (list.Count > 0) return 2;
            // The stored values come from GetMotorData, not from this view model's properties.
            var data = DeviceManager.Instance.GetMotorData();
            if (data == null) return 3;
            // ModifyDate is Unix seconds in UTC, and ProductId falls back to 0 when
            // GetMotorProductId returns null.
            var model = new ConfigModel()
            {
                Name = name,
                Type = (int)ConfigType.MotorConfig,
                Value = new MotorConfigData()
                {
                    HandProtect = data.HandFreeProtect,
                    FeedbackReverse = data.ForceFeedbackReverse,
                    MaxAngle = data.MaxAngle,
                    LimitForce = data.LockForceGain,
                    FeedbackForce = data.ForceFeedbackGain,
                    MaxTorque = data.MaxTorque,
                    MachineDampingForce = data.MachineDamperGain,
                    MachineSpringForce = data.MachineSpringGain,
                    MaxRPM = data.MaxRPM,
                    RotationInertia = data.InertiaGain,
                    SineForce = data.GameSineGain,
                    DampingForce = data.GameDamperGain,
                    SpringForce = data.GameSpringGain,
                    InertialForce = data.GameConstantGain,
                }.Pack(),
                ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ProductId = DeviceManager.Instance.GetMotorProductId() ?? 0
            };
            // The insert's outcome is not checked; 0 is returned once it returns.
            Repository.Insert(model);
            return 0;
        }
    }
}
