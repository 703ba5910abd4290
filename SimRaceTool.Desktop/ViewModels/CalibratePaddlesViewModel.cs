/*
 * Mirrors the device's paddle clutch mode and its LP and RP input values into bindable properties.
 * OnStart subscribes to DeviceManager change notifications and loads the current values. OnStop
 * has to be paired with it to unsubscribe; otherwise the manager keeps this view model referenced
 * and keeps updating it.
 */
using Prism.Commands;
using Prism.Mvvm;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class CalibratePaddlesViewModel : BindableBase
    {
        private int _PaddlesMode = 0;
        public int PaddlesMode { get => _PaddlesMode; set => SetProperty(ref _PaddlesMode, value); }

        private int _LP = 0;
        public int LP { get => _LP; set => SetProperty(ref _LP, value); }

        private int _RP = 0;
        public int RP { get => _RP; set => SetProperty(ref _RP, value); }

        public CalibratePaddlesViewModel()
        {

        }
        public void OnStart()
        {
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
            SetPaddlesData();
            SetInputData();
        }
        private void DevicePropertyChanged(DeviceProperty property)
        {
            // Only motor input and pedals data changes refresh this view model; other properties
            // are ignored.
            switch (property)
            {
                case DeviceProperty.MOTOR_INPUT:
                    {
                        SetInputData();
                        break;
                    }
                case DeviceProperty.PEDALS_DATA:
                    {
                        SetPaddlesData();
                        break;
                    }
            }
        }

        private void SetPaddlesData()
        {
            var pedalsData = DeviceManager.Instance.GetPedalsData();
            // When the manager returns no data, the properties keep their previous values.
            if (pedalsData != null)
            {
                PaddlesMode = pedalsData.PaddlesClutchMode;
            }
        }

        private void SetInputData()
        {
            var inputData = DeviceManager.Instance.GetMotorInput();
            if (inputData != null)
            {
                LP = inputData.LP;
                RP = inputData.RP;
            }
        }

        public void OnStop()
        {
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }
    }
}
