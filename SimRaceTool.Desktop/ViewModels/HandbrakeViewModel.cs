/*
 * Keeps handbrake settings in step between the device and the UI. OnStart subscribes to
 * DeviceManager events and pulls the current state and data; OnStop removes the same handlers, so
 * the calls must come in pairs or handlers pile up. SetData loads values without writing back.
 * Changing Mode or IsInvert sends the whole settings block back through WriteData. Curve
 * coordinates are scaled between device integers in 0 to 65535 and doubles in 0 to 1.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Models;
using SimRaceTool.SDK;
using System;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class HandbrakeViewModel : BindableBase
    {
        private bool _IsConnected;
        public bool IsConnected
        {
            get => _IsConnected;
            set => SetProperty(ref _IsConnected, value);
        }

        private int _Mode = 1;
        public int Mode
        {
            get => _Mode;
            // SetProperty runs the callback only when the value actually changes, so assigning the
            // same mode writes nothing.
            set => SetProperty(ref _Mode, value, () => WriteData());
        }

        private int _Threshold = 0;
        public int Threshold
        {
            get => _Threshold;
            // No write callback here: a new threshold reaches the device only with the next
            // WriteData call.
            set => SetProperty(ref _Threshold, value);
        }

        private bool _IsInvert = false;
        public bool IsInvert
        {
            get => _IsInvert;
            set => SetProperty(ref _IsInvert, value, () => WriteData());
        }

        /// <summary>
        /// The instance is never replaced; SetData overwrites its points and WriteData reads them.
        /// </summary>
        public ResponseCurve Curve { get; } = new ResponseCurve();

        public HandbrakeViewModel()
        {

        }

        public void OnStart()
        {
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
            // SetState must run before SetData, since SetData loads nothing unless IsConnected is
            // already true.
            SetState();
            SetData();
        }

        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            SetState();
        }

        private void DevicePropertyChanged(DeviceProperty property)
        {
            switch (property)
            {
                case DeviceProperty.MOTOR_STATE:
                    SetState();
                    break;
                case DeviceProperty.HANDBRAKE_DATA:
                    SetData();
                    break;
            }
        }

        public void OnStop()
        {
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }

        private void SetState()
        {
            var state = DeviceManager.Instance.GetMotorState();
            if (state is not null)
            {
                // Only the values 1 and 2 count as connected; any other value, and a missing
                // state, mean disconnected.
                IsConnected = state.HandbrakeConnection == 1 || state.HandbrakeConnection == 2;
            }
            else
            {
                IsConnected = false;
            }
        }

        private void SetData()
        {
            var handbrake = DeviceManager.Instance.GetHandbrakeData();
            if (handbrake is not null && IsConnected == true)
            {
                // Writing the backing fields skips the SetProperty callbacks, so loading from the
                // device does not echo a write back; the explicit notifications below refresh the
                // bindings.
                _Mode = handbrake.Mode;
                _Threshold = handbrake.Threshold;
                _IsInvert = handbrake.Invert == 1;
                // Example: a stored X of 32768 becomes 32768 / 65535, about 0.50002.
                Curve.Point1 = new(handbrake.Curve[0].X / 65535.0, handbrake.Curve[0].Y / 65535.0);
                Curve.Point2 = new(handbrake.Curve[1].X / 65535.0, handbrake.Curve[1].Y / 65535.0);
                Curve.Point3 = new(handbrake.Curve[2].X / 65535.0, handbrake.Curve[2].Y / 65535.0);
                Curve.Point4 = new(handbrake.Curve[3].X / 65535.0, handbrake.Curve[3].Y / 65535.0);
                RaisePropertyChanged(nameof(Mode));
                RaisePropertyChanged(nameof(Threshold));
                RaisePropertyChanged(nameof(IsInvert));
            }
        }

        public void WriteData()
        {
            // Fields not set below keep the values already held in the object returned here.
            var handbrake = DeviceManager.Instance.GetHandbrakeData();
            if(handbrake is not null)
            {
                handbrake.Mode = Mode;
                handbrake.Invert = IsInvert == true ? 1 : 0;
                // Example: 0.5 * 65535 = 32767.5, which Math.Round's default to-even rounding
                // turns into 32768.
                handbrake.Curve[0].X = (int)Math.Round(Curve.Point1.X * 65535);
                handbrake.Curve[0].Y = (int)Math.Round(Curve.Point1.Y * 65535);
                handbrake.Curve[1].X = (int)Math.Round(Curve.Point2.X * 65535);
                handbrake.Curve[1].Y = (int)Math.Round(Curve.Point2.Y * 65535);
                handbrake.Curve[2].X = (int)Math.Round(Curve.Point3.X * 65535);
                handbrake.Curve[2].Y = (int)Math.Round(Curve.Point3.Y * 65535);
                handbrake.Curve[3].X = (int)Math.Round(Curve.Point4.X * 65535);
                handbrake.Curve[3].Y = (int)Math.Round(Curve.Point4.Y * 65535);
                handbrake.Threshold = Threshold;
                DeviceManager.Instance.WriteHandbrakeData(handbrake);
            }           
        }
    }
}
