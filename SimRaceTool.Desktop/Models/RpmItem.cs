/*
 * One RPM light setting: a brush paired with an integer threshold, both raising PropertyChanged
 * for bindings. The brush starts as a default SolidColorBrush.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace SimRaceTool.Desktop.Models;

public class RpmItem : BindableBase
{
    private SolidColorBrush _Brush = new SolidColorBrush();
    private int _Threshold;

    public SolidColorBrush Brush
    {
        get { return _Brush; }
        set { SetProperty(ref _Brush, value); }
    }

    public int Threshold
    {
        get { return _Threshold; }
        set { SetProperty(ref _Threshold, value); }
    }
}
