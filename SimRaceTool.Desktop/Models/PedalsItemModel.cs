/*
 * Bindable state for one pedal: an observable list of curve points, a reverse flag and the current
 * input value. The list starts with four diagonal points at steps of 0.2, the same shape as the
 * parameterless ResponseCurve default.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows;

namespace SimRaceTool.Desktop.Models;

internal class PedalsItemModel : BindableBase
{
    public ObservableCollection<Point> CurveValues { get; set; } = new ObservableCollection<Point>();

    private bool _IsReversed;
    private double _InputValue;

    public bool IsReversed
    {
        get { return _IsReversed; }
        set { SetProperty(ref _IsReversed, value); }
    }

    public double InputValue
    {
        get { return _InputValue; }
        set { SetProperty(ref _InputValue, value); }
    }

    public PedalsItemModel()
    {
        CurveValues.Add(new Point(0.2, 0.2));
        CurveValues.Add(new Point(0.4, 0.4));
        CurveValues.Add(new Point(0.6, 0.6));
        CurveValues.Add(new Point(0.8, 0.8));
    }
}
