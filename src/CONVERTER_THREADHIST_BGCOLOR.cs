/*
 * Maps a bool binding value to a background brush for WPF, light yellow for true and transparent
 * for false.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace talrinix
{
    public class CONVERTER_THREADHIST_BGCOLOR : System.Windows.Data.IValueConverter
    {
        public object Convert(object value,  // プロパティから渡された値。
        Type type,           // プロパティの型。
        object Parameter,    // コンバーターに渡す値。
        System.Globalization.CultureInfo culture)      // 各国言語。
        {
            // Unboxing requires value to be a boxed bool; null or any other type throws instead of
            // choosing a brush.
            if ((bool)value)
            {
                return Brushes.LightYellow;
            }
            else
            {
                return Brushes.Transparent;
            }
        }
        public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // Hands the incoming value back unchanged rather than mapping a brush to a bool.
            return value;
        }

    }
}
