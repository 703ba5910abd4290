using System;
using System.Globalization;
using System.Windows.Data;

namespace SimRaceTool.Desktop.Utils
{
    /// <summary>
    /// Binds a radio button to an int mode: it is checked while the value equals the
    /// ConverterParameter, and checking it sets the value to that parameter.
    /// </summary>
    public class IntEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int i && i.ToString(CultureInfo.InvariantCulture) == parameter as string;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking writes nothing: the button checked in its place sets the value.
            return value is true ? int.Parse((string)parameter, CultureInfo.InvariantCulture) : Binding.DoNothing;
        }
    }
}
