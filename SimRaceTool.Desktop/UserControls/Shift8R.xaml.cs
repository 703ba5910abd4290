/*
 * Shows the selected position of a shifter with eight gears and reverse. Gear 0 shows the neutral
 * marker EllipseN, 1 to 8 check Button1 to Button8, and 9 checks ButtonR.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.UserControls
{
    /// <summary>
    /// Shift8R.xaml 的交互逻辑
    /// </summary>
    public partial class Shift8R : UserControl
    {
        public static readonly DependencyProperty GearProperty = DependencyProperty.Register(nameof(Gear), typeof(int), typeof(Shift8R), new PropertyMetadata(0, PropertyChanged));

        public int Gear
        {
            get => (int)GetValue(GearProperty);
            set => SetValue(GearProperty, value);
        }

        public Shift8R()
        {
            InitializeComponent();
            // Syncs on Loaded because the default Gear of 0 never raises the change callback.
            this.Loaded += (o, e) => { OnGearChanged(); };
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Shift8R item)
            {
                if (e.Property == GearProperty)
                {
                    item.OnGearChanged();
                }
            }
        }

        private void OnGearChanged()
        {
            EllipseN.Visibility = Gear == 0 ? Visibility.Visible : Visibility.Collapsed;

            Button1.IsChecked = Gear == 1;
            Button2.IsChecked = Gear == 2;
            Button3.IsChecked = Gear == 3;
            Button4.IsChecked = Gear == 4;
            Button5.IsChecked = Gear == 5;
            Button6.IsChecked = Gear == 6;
            Button7.IsChecked = Gear == 7;
            Button8.IsChecked = Gear == 8;
            // A value outside 0–9 leaves every button unchecked and the marker hidden.
            ButtonR.IsChecked = Gear == 9;
        }
    }
}
