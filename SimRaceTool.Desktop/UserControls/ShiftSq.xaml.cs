/*
 * Shows a sequential shifter state: Gear 0 shows the DotN marker, 11 checks ButtonLeft and 10
 * checks ButtonRight. Any other value clears both buttons and hides the marker.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.UserControls
{
    /// <summary>
    /// ShiftSq.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftSq : UserControl
    {
        public static readonly DependencyProperty GearProperty = DependencyProperty.Register(nameof(Gear), typeof(int), typeof(ShiftSq), new PropertyMetadata(0, PropertyChanged));

        public int Gear
        {
            get => (int)GetValue(GearProperty);
            set => SetValue(GearProperty, value);
        }

        public ShiftSq()
        {
            InitializeComponent();
            // Runs once loaded so the marker appears for the default Gear of 0, which raises no
            // change callback.
            this.Loaded += (o, e) => { OnGearChanged(); };
        }

        /// <summary>
        /// Static callback from the property metadata; it forwards the change to the instance whose
        /// Gear changed.
        /// </summary>
        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ShiftSq item)
            {
                if (e.Property == GearProperty)
                {
                    item.OnGearChanged();
                }
            }
        }

        private void OnGearChanged()
        {
            DotN.Visibility = Gear == 0 ? Visibility.Visible : Visibility.Collapsed;

            ButtonLeft.IsChecked = Gear == 11;
            ButtonRight.IsChecked = Gear == 10;
        }
    }
}
