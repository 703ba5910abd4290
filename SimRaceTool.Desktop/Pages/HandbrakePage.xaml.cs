/*
 * Handbrake settings page. It starts and stops its view model with page load and unload, opens a
 * calibration dialog, and writes settings to the view model whenever a curve preset is picked or a
 * slider or curve drag ends.
 */
using SimRaceTool.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
    public partial class HandbrakePage : Page
    {
        public IDialogController DialogController { get; set; }

        public HandbrakePage()
        {
            InitializeComponent();

            // The view model is active only while the page is in the visual tree. Loaded and
            // Unloaded can each fire more than once as the page is navigated to and away from.
            Loaded += (o, e) =>
            {
                if (DataContext is HandbrakeViewModel vm)
                {
                    vm.OnStart();
                }
            };

            Unloaded += (o, e) =>
            {
                if (DataContext is HandbrakeViewModel vm)
                {
                    vm.OnStop();
                }
            };

            CalibrateButton.Click += (o, e) =>
            {
                // Both close and complete only dismiss the dialog; this page does no follow-up
                // work after calibration.
                DialogController?.Show(new CalibrateHandbrakeDialog()
                {
                    CloseAction = () =>
                    {
                        DialogController?.Dismiss();
                    },
                    CompleteAction = () =>
                    {
                        DialogController?.Dismiss();
                    }
                });
            };

            // The four preset buttons map to curve indices 0 to 3. Each one sets the curve and
            // then writes, so a preset takes effect immediately.
            CurveButton1.Click += (o, e) =>
            {
                CurveView.SetCurve(0);
                Write();
            };

            CurveButton2.Click += (o, e) =>
            {
                CurveView.SetCurve(1);
                Write();
            };

            CurveButton3.Click += (o, e) =>
            {
                CurveView.SetCurve(2);
                Write();
            };

            CurveButton4.Click += (o, e) =>
            {
                CurveView.SetCurve(3);
                Write();
            };

            // Writing when mouse capture is lost sends one write when a drag ends rather than one
            // for every intermediate value.
            ThresholdSlider.LostMouseCapture += (o, e) =>
            {
                Write();
            };

            CurveView.LostMouseCapture += (o, e) =>
            {
                Write();
            };
        }

        /// <summary>
        /// Does nothing if the DataContext is not a HandbrakeViewModel.
        /// </summary>
        void Write()
        {
            if (DataContext is HandbrakeViewModel vm)
            {
                vm.WriteData();
            }
        }
    }
}
