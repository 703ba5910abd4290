/*
 * Four control points of a response curve, each raising PropertyChanged through SetProperty only
 * when the new Point differs.
 */
using Prism.Mvvm;
using System.Windows;

namespace SimRaceTool.Desktop.Models;

public class ResponseCurve : BindableBase
{
    public ResponseCurve(Point p1, Point p2, Point p3, Point p4)
    {
        // Backing fields are set directly, so construction raises no notifications.
        _Point1 = p1;
        _Point2 = p2;
        _Point3 = p3;
        _Point4 = p4;
    }

    private Point _Point1;
    public Point Point1
    {
        get { return _Point1; }
        set { SetProperty(ref _Point1, value); }
    }

    private Point _Point2;
    public Point Point2
    {
        get { return _Point2; }
        set { SetProperty(ref _Point2, value); }
    }

    private Point _Point3;
    public Point Point3
    {
        get { return _Point3; }
        set { SetProperty(ref _Point3, value); }
    }

    private Point _Point4;
    public Point Point4
    {
        get { return _Point4; }
        set { SetProperty(ref _Point4, value); }
    }

    public ResponseCurve() : this(new Point(0.2, 0.2), new Point(0.4, 0.4), new Point(0.6, 0.6), new Point(0.8, 0.8))
    {
    }

    /// <summary>
    /// Copies point by point rather than sharing the object, so bindings to this curve stay
    /// attached; Point is a struct, so later changes to curve do not reach this one.
    /// </summary>
    public void Copy(ResponseCurve curve)
    {
        Point1 = curve.Point1;
        Point2 = curve.Point2;
        Point3 = curve.Point3;
        Point4 = curve.Point4;
    }
}
