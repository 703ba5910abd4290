/*
 * Holds one snapshot of wheel input (axes, pedals, D-pad and buttons) as bindable properties whose
 * setters raise PropertyChanged only when the new value differs, so bindings refresh per changed
 * field.
 */
using Prism.Mvvm;

namespace SimRaceTool.Desktop.Device
{
    internal class DeviceInput : BindableBase
    {
        private int _X;
        private int _Y;
        private int _Throttle;
        private int _LP;
        private int _RP;
        private int _Brake;
        private int _Clutch;
        private int _DPAD;

        public int X { get => _X; set => SetProperty(ref _X, value); }
        public int Y { get => _Y; set => SetProperty(ref _Y, value); }
        public int Throttle { get => _Throttle; set => SetProperty(ref _Throttle, value); }
        public int LP { get => _LP; set => SetProperty(ref _LP, value); }
        public int RP { get => _RP; set => SetProperty(ref _RP, value); }
        public int Brake { get => _Brake; set => SetProperty(ref _Brake, value); }
        public int Clutch { get => _Clutch; set => SetProperty(ref _Clutch, value); }
        public int DPAD { get => _DPAD; set => SetProperty(ref _DPAD, value); }
        /// <summary>
        /// Unlike the other members, Buttons is a plain auto-property that starts as an empty array
        /// and raises no PropertyChanged, whether the array is replaced or its elements are
        /// written.
        /// </summary>
        public bool[] Buttons { get; set; } = [];
    }
}
