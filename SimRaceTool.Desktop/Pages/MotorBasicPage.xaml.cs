/*
 * A motor settings page that saves edits as they happen. Each click of the two toggles, each end
 * of a slider thumb drag, and each loss of focus inside any of the seven sliders calls
 * SaveMotorData on the DataContext. If the DataContext is not a MotorViewModel, these saves do
 * nothing. The calibrate and create buttons only forward to callbacks that the page's owner
 * assigns.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimRaceTool.Desktop.Pages
{
    public partial class MotorBasicPage : Page
    {
        public Action CalibrateAction { get; set; }
        public Action CreateAction { get; set; }

        public MotorBasicPage()
        {
            InitializeComponent();
            this.CalibrateButton.Click += (o, e) => this.CalibrateAction?.Invoke();
            this.CreateButton.Click += (o, e) => this.CreateAction?.Invoke();
            this.ProtectionButton.Click += ToggleClick;
            this.ReverseButton.Click += ToggleClick;
            // LostFocus is a routed event, so a handler registered on the slider also catches
            // focus leaving any element inside it. This saves a value that was changed by keyboard
            // or track clicks, where no thumb drag took place.
            this.AngleSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            this.LimitForceSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            this.ForceFeedbackSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            this.TorqueSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            this.DampingSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            this.SpringSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            this.RpmSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
            // DragCompleted bubbles up from the thumb inside the slider's template, so registering
            // it on the slider catches the end of a drag without touching the template. A drag
            // followed by a later loss of focus can save twice.
            this.AngleSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            this.LimitForceSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            this.ForceFeedbackSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            this.TorqueSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            this.DampingSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            this.SpringSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            this.RpmSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
        }

        private void ToggleClick(object o, RoutedEventArgs e)
        {
            (this.DataContext as MotorViewModel)?.SaveMotorData();
        }

        private void DragCompleted(object o, DragCompletedEventArgs e)
        {
            (this.DataContext as MotorViewModel)?.SaveMotorData();
        }

        private void ValueLostFocus(object o, RoutedEventArgs e)
        {
            (this.DataContext as MotorViewModel)?.SaveMotorData();
        }
    }
}
