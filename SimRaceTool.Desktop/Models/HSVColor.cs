/*
 * Holds a hue, saturation and value triple that converts to and from a named tuple; a default
 * instance has hue 0 and saturation and value of 1.
 */
namespace SimRaceTool.Desktop.Models;

public class HSVColor
{
    public double H { get; set; }
    public double S { get; set; } = 1;
    public double V { get; set; } = 1;

    public HSVColor()
    {
    }

    public HSVColor(double h, double s, double v)
    {
        this.H = h;
        this.S = s;
        this.V = v;
    }

    public HSVColor((double H, double S, double V) value)
    {
        this.H = value.H;
        this.S = value.S;
        this.V = value.V;
    }

    public (double H, double S, double V) Get()
    {
        return (H, S, V);
    }
}
