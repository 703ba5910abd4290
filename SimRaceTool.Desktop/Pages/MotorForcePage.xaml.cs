/*
 * Saves motor data when the user finishes changing one of five force sliders. Both the end of a
 * thumb drag and focus leaving a slider call SaveMotorData on the MotorViewModel in DataContext,
 * so values are saved once per gesture rather than for every intermediate slider value.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SimRaceTool.Desktop.Pages;

public partial class MotorForcePage : Page
{
    public MotorForcePage()
    {
        InitializeComponent();

        // AddHandler is needed because DragCompleted is raised by the slider's inner Thumb and
        // bubbles up, and Slider has no public event for it.
        InertiaSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
        SineForceSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
        DampingForceSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
        SpringForceSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
        InertialForceSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));

        // Focus loss also covers keyboard changes, which produce no drag.
        InertiaSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
        SineForceSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
        DampingForceSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
        SpringForceSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
        InertialForceSlider.AddHandler(LostFocusEvent, new RoutedEventHandler(ValueLostFocus));
    }

    private void DragCompleted(object o, DragCompletedEventArgs e)
    {
        (DataContext as ViewModels.MotorViewModel)?.SaveMotorData();
    }

    private void ValueLostFocus(object o, RoutedEventArgs e)
    {
        (DataContext as ViewModels.MotorViewModel)?.SaveMotorData();
    }
}
