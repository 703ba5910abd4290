/*
 * Holds bindable state for a firmware update overlay: other code sets ContentState, Status and
 * Progress, each raising change notifications, and CloseCommand dismisses the overlay.
 */
using Prism.Commands;
using Prism.Mvvm;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class FirmwareUpdateViewModel : BindableBase
    {
        private int _ContentState;
        public int ContentState
        {
            get => _ContentState;
            set => SetProperty(ref _ContentState, value);
        }

        private int _Status;
        public int Status
        {
            get => _Status;
            set => SetProperty(ref _Status, value);
        }

        private double _Progress;
        public double Progress
        {
            get => _Progress;
            set => SetProperty(ref _Progress, value);
        }

        public DelegateCommand CloseCommand { get; set; }

        public FirmwareUpdateViewModel()
        {
            // OverlayManager.Instance is read once here, so the command calls Dismiss on that
            // instance.
            CloseCommand = new DelegateCommand(OverlayManager.Instance.Dismiss);
        }
    }
}
