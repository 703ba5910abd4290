/*
 * Lets the user shape a pedal response curve by dragging four control-point thumbs inside
 * CurvePanel, or by picking one of four preset shapes. Each thumb's Margin.Left and Margin.Bottom
 * place its centre on a curve point. Every move rewrites the matching LineSegment in both the
 * stroke path and the fill clip, so the drawn curve follows. Positions are stored in the
 * PedalsItemModel DataContext as CurveValues, normalised to 0–1 with Y measured upward, and are
 * read back on Loaded. Command runs with a null parameter after a drag ends or a preset is
 * applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SimRaceTool.Desktop.Models;

namespace SimRaceTool.Desktop.UserControls
{
    public partial class PedalsItem : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(PedalsItem), new PropertyMetadata(string.Empty));
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(PedalsItem), new PropertyMetadata(null));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>
        /// These are the first figure's segments of CurvePath.Data and of CurveRect.Clip; each
        /// stays null when its geometry isn't a PathGeometry, and curve updates then skip that
        /// shape.
        /// </summary>
        private readonly PathSegmentCollection? StrokeSegments;
        private readonly PathSegmentCollection? FillSegments;

        /// <summary>
        /// Thumbs are ordered left to right. Index i matches CurveValues[i], StrokeSegments[i] and
        /// FillSegments[i + 1]. The fill figure has an extra bottom-left segment at index 0.
        /// </summary>
        readonly Thumb[] Thumbs = new Thumb[4];
        public PedalsItem()
        {
            InitializeComponent();

            Thumbs[0] = VerticalThumb1;
            Thumbs[1] = VerticalThumb2;
            Thumbs[2] = VerticalThumb3;
            Thumbs[3] = VerticalThumb4;

            foreach (var thumb in Thumbs)
            {
                // The index in Tag lets the shared drag handler find the thumb's neighbours and
                // its slots in CurveValues and in the segment lists.
                thumb.Tag = Array.IndexOf(Thumbs, thumb);
                thumb.DragDelta += DragVerticalThumb;
                // Runs once per drag rather than once per DragDelta: the thumb returns to z-index
                // 0, CurvePath is disabled again and Command fires.
                thumb.DragCompleted += (o, e) =>
                {
                    if (o is Thumb item)
                    {
                        Panel.SetZIndex(item, 0);
                    }
                    CurvePath.IsEnabled = false;
                    Command?.Execute(null);
                };
            }

            if (CurvePath.Data is PathGeometry strokeGeometry && strokeGeometry.Figures[0] is PathFigure strokeFigure)
            {
                StrokeSegments = strokeFigure.Segments;
            }

            if (CurveRect.Clip is PathGeometry fillGeometry && fillGeometry.Figures[0] is PathFigure fillFigure)
            {
                FillSegments = fillFigure.Segments;
            }

            CurveButton1.Click += (o, e) => { SetPresetCurve(0); };
            CurveButton2.Click += (o, e) => { SetPresetCurve(1); };
            CurveButton3.Click += (o, e) => { SetPresetCurve(2); };
            CurveButton4.Click += (o, e) => { SetPresetCurve(3); };

            // Waits for Loaded because the ActualWidth and ActualHeight of the panel and thumbs
            // are 0 before the first layout pass.
            this.Loaded += (o, e) =>
            {
                // 从配置恢复曲线编辑的各个控制点位置
                if (DataContext is PedalsItemModel pedalsItem)
                {
                    for (var i=0;i<Thumbs.Length;i++)
                    {
                        var thumb = Thumbs[i];
                        // CurveValues are normalised to 0–1, with Y measured up from the bottom.
                        // Example: (0.4, 0.4) on a 200×200 panel gives x 80, bottom offset 80 and
                        // a drawn point of (80, 120).
                        double x = pedalsItem.CurveValues[i].X * CurvePanel.ActualWidth;
                        double y = pedalsItem.CurveValues[i].Y * CurvePanel.ActualHeight;

                        // Left and Bottom are offset by half the thumb size so the thumb is
                        // centred on the point; DragVerticalThumb reverses this same mapping.
                        thumb.Margin = new Thickness(x - thumb.ActualWidth / 2, thumb.Margin.Top, thumb.Margin.Right, y - thumb.ActualHeight / 2);

                        // 曲线的实时轨迹
                        var point = new Point(x, CurvePanel.ActualHeight - y);
                        if (FillSegments?[i + 1] is LineSegment fillSegment) { fillSegment.Point = point; }
                        if (StrokeSegments?[i] is LineSegment strokeSegment) { strokeSegment.Point = point; }
                    }
                }
            };
        }

        /// <summary>
        /// 滑块拖动事件
        /// </summary>
        public void DragVerticalThumb(object o, DragDeltaEventArgs e)
        {
            if (o is Thumb thumb)
            {
                if (thumb.Tag is int idx)
                {
                    CurvePath.IsEnabled = true;
                
                    // CurvePath is enabled and the thumb is raised above the others only while
                    // dragging; DragCompleted undoes both.
                    Panel.SetZIndex(thumb, 1);

                    // 滑块应有的位置
                    double x = thumb.Margin.Left, y = thumb.Margin.Bottom;
                
                    x += e.HorizontalChange;
                    // Subtracted because screen Y grows downward while Margin.Bottom grows upward.
                    y -= e.VerticalChange;

                    // 移动范围约束
                    var minx = idx <= 0 ? -thumb.ActualWidth / 2 : Thumbs[idx - 1].Margin.Left;
                    var maxx = idx >= Thumbs.Length - 1 ? CurvePanel.ActualWidth - thumb.ActualWidth / 2 : Thumbs[idx + 1].Margin.Left;
                    // The end thumbs stop with their centre on the panel edge, and inner thumbs
                    // cannot pass their neighbours' margins, which keeps the left-to-right order.
                    // Example: with neighbours at Left 30 and 110, a thumb at 70 dragged +50 stops
                    // at 110.
                    x = Math.Max(minx, Math.Min(maxx, x));

                    var miny = idx <= 0 ? -thumb.ActualHeight / 2 : Thumbs[idx - 1].Margin.Bottom;
                    var maxy = idx >= Thumbs.Length - 1 ? CurvePanel.ActualHeight - thumb.ActualHeight / 2 : Thumbs[idx + 1].Margin.Bottom;
                    // The same neighbour limits on Bottom keep the curve from falling as X grows.
                    y = Math.Max(miny, Math.Min(maxy, y));

                    thumb.Margin = new Thickness(x, thumb.Margin.Top, thumb.Margin.Right, y);

                    // This is the thumb centre with Y flipped for drawing. Example: a panel 200
                    // high, a thumb 20 high and Bottom 70 give 200 − 70 − 10 = 120.
                    var point = new Point(x + thumb.ActualWidth / 2, CurvePanel.ActualHeight - y - thumb.ActualHeight / 2);

                    // 曲线的实时轨迹
                    if (FillSegments?[idx + 1] is LineSegment fillSegment) { fillSegment.Point = point; }
                    if (StrokeSegments?[idx] is LineSegment strokeSegment) { strokeSegment.Point = point; }

                    if (DataContext is PedalsItemModel pedalsItem)
                    {
                        // Inverse of the Loaded mapping. Example: Left 70, thumb width 20 and
                        // panel width 200 give X = (70 + 10) / 200 = 0.4.
                        pedalsItem.CurveValues[idx] = new Point((x + thumb.ActualWidth / 2) / CurvePanel.ActualWidth, (y + thumb.ActualHeight / 2) / CurvePanel.ActualHeight);
                    }
                }
            }
        }

        private void SetPresetCurve(int type)
        {
            // Places the points at x = 0.2, 0.4, 0.6 and 0.8 and sets y from the chosen shape.
            // Type 0 or any unknown type is linear, 1 is the cubic ease-out 1 − (1 − x)³, 2 is x²,
            // and 3 is smoothstep 3x² − 2x³. At x = 0.2 these give 0.2, 0.488, 0.04 and 0.104.
            for (var i = 0; i < Thumbs.Length; i++)
            {
                var thumb = Thumbs[i];
                var x = 0.2 * (i + 1);
                var y = x;
                switch (type)
                {
                    default: break;
                    case 1: y = 1 - Math.Pow(1 - x, 3); break;
                    case 2: y = Math.Pow(x, 2); break;
                    case 3: y = Math.Pow(x, 2) * 3 - Math.Pow(x, 3) * 2; break;
                }

                var px = CurvePanel.ActualWidth * x;
                var py = CurvePanel.ActualHeight * y;
                thumb.Margin = new Thickness(px - thumb.ActualWidth / 2, thumb.Margin.Top, thumb.Margin.Right, py - thumb.ActualHeight / 2);

                if (DataContext is PedalsItemModel pedalsItem)
                {
                    pedalsItem.CurveValues[i] = new Point(x, y);
                }

                // 曲线的实时轨迹
                var point = new Point(px, CurvePanel.ActualHeight - py);
                if (FillSegments?[i + 1] is LineSegment fillSegment) { fillSegment.Point = point; }
                if (StrokeSegments?[i] is LineSegment strokeSegment) { strokeSegment.Point = point; }
            }

            // Command runs once after all four points are set, not once per point.
            Command?.Execute(null);
        }
    }
}
