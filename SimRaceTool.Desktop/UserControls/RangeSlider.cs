/*
 * Two-thumb slider that selects a LowerValue–UpperValue span within Minimum–Maximum, keeping the
 * two values at least MinimumRange apart. The template supplies the thumbs, the container Grid and
 * the SelectionRange rectangle. OnApplyTemplate hooks the thumbs' drag events; each drag turns a
 * pixel change into a clamped value change. UpdateLayoutFromValues then converts the values back
 * into left margins for both thumbs and the rectangle. LowerValue and UpperValue bind two-way by
 * default, so drags flow back to the bound source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SimRaceTool.Desktop.UserControls
{
    internal class RangeSlider : Control
    {
        public static readonly DependencyProperty MinimumProperty;

        public static readonly DependencyProperty MaximumProperty;

        public static readonly DependencyProperty LowerValueProperty;

        public static readonly DependencyProperty UpperValueProperty;

        public static readonly DependencyProperty MinimumRangeProperty;

        private Thumb _lowerThumb;

        private Thumb _upperThumb;

        private Rectangle _selectionRange;

        private Grid _container;

        static RangeSlider()
        {
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0.0));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(100.0));
            LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            MinimumRangeProperty = DependencyProperty.Register("MinimumRange", typeof(double), typeof(RangeSlider), new PropertyMetadata(0.0));
            // Points the default style key at this type, so the control's look and its named parts
            // come from a style keyed on RangeSlider.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(typeof(RangeSlider)));
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double LowerValue
        {
            get => (double)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public double UpperValue
        {
            get => (double)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        public double MinimumRange
        {
            get => (double)GetValue(MinimumRangeProperty);
            set => SetValue(MinimumRangeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _lowerThumb = GetTemplateChild("PART_LowerThumb") as Thumb;
            _upperThumb = GetTemplateChild("PART_UpperThumb") as Thumb;
            _selectionRange = GetTemplateChild("SelectionRange") as Rectangle;
            _container = GetTemplateChild("PART_Container") as Grid;
            // A missing part is left null; the drag handlers and the layout method return early
            // instead of using it.
            if (_lowerThumb != null)
            {
                _lowerThumb.DragDelta += OnLowerThumbDrag;
            }
            if (_upperThumb != null)
            {
                _upperThumb.DragDelta += OnUpperThumbDrag;
            }
            // Layout is posted at Loaded priority because the container's ActualWidth is still 0
            // when the template is first applied. No property-changed callbacks are registered, so
            // this call and the drag handlers are the only places the thumbs are repositioned.
            Dispatcher.BeginInvoke(new Action(UpdateLayoutFromValues), DispatcherPriority.Loaded);
        }

        private void OnLowerThumbDrag(object sender, DragDeltaEventArgs e)
        {
            if (_container == null)
            {
                return;
            }
            if (_lowerThumb == null)
            {
                return;
            }
            double valueRange = Maximum - Minimum;
            // Pixels map to values over the track width minus one thumb. Example: with a 220
            // container, a 20 thumb and a 0–100 range, dragging 10 px changes the value by 10 /
            // 200 × 100 = 5.
            double valueChange = e.HorizontalChange / (_container.ActualWidth - _lowerThumb.ActualWidth) * valueRange;
            // LowerValue stays between Minimum and UpperValue − MinimumRange.
            LowerValue = Math.Max(Minimum, Math.Min(UpperValue - MinimumRange, LowerValue + valueChange));
            UpdateLayoutFromValues();
        }

        private void OnUpperThumbDrag(object sender, DragDeltaEventArgs e)
        {
            if (_container == null)
            {
                return;
            }
            if (_lowerThumb == null)
            {
                return;
            }
            double valueRange = Maximum - Minimum;
            double valueChange = e.HorizontalChange / (_container.ActualWidth - _lowerThumb.ActualWidth) * valueRange;
            // UpperValue stays between LowerValue + MinimumRange and Maximum; the pixel scale here
            // also uses the lower thumb's width.
            UpperValue = Math.Min(Maximum, Math.Max(LowerValue + MinimumRange, UpperValue + valueChange));
            UpdateLayoutFromValues();
        }

        private void UpdateLayoutFromValues()
        {
            if (_container == null || _selectionRange == null || _lowerThumb == null || _upperThumb == null)
            {
                return;
            }
            double availableWidth = _container.ActualWidth - _lowerThumb.Width;
            double valueRange = Maximum - Minimum;
            double lowerPos = (LowerValue - Minimum) / valueRange * availableWidth;
            double upperPos = (UpperValue - Minimum) / valueRange * availableWidth;
            _lowerThumb.Margin = new Thickness(lowerPos, 0, 0, 0);
            _upperThumb.Margin = new Thickness(upperPos, 0, 0, 0);
            // The rectangle runs from the lower thumb's centre to the upper thumb's centre.
            // Example: with a 220 container, a thumb 20 wide and values 25 and 75 of 0–100, the
            // thumbs sit at 50 and 150. The rectangle's margins are then 60 left and 60 right, so
            // it spans 60 to 160.
            _selectionRange.Margin = new Thickness(lowerPos + _lowerThumb.ActualWidth / 2, 0, availableWidth - upperPos + _upperThumb.ActualWidth / 2, 0);
        }
    }
}
