/*
 * Two WPF binding converters for the board list: one passes a BBS name and a board name to
 * NGWORD.ngwboardname and shows the text it returns, the other turns a selection flag into a black
 * or white brush.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace talrinix
{
    /// <summary>
    /// UC_BOARDLIST用のコンバータ NGWORD用
    /// </summary>
    public class CONVERTER_UC_BOARDLIST_NGWORD : IMultiValueConverter
    {
        // ボード名にNG語句を適用 value[0] ... BBSNAME value[1] ... BOARDNAME
        public object Convert(object[] value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // An empty string is returned when fewer than two values arrive or when either value
            // is not a string, such as a binding value that is not set yet.
            if (value == null || value.Length < 2) { return ""; }
            if (!(value[0] is string) || !(value[1] is string)) { return ""; }
            string bbsname = (string)value[0];
            string boardname = (string)value[1];
            return NGWORD.ngwboardname(bbsname,boardname);
        }

        // 呼ばれない (面倒だから実装しない)
        public object[] ConvertBack(object value, System.Type[] type, object Parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// UC_BOARDLIST用のコンバータ カテゴリリストの選択された色定義
    /// </summary>
    public class CONVERTER_UC_BOARDLIST_CATEGORYCOLOR : IValueConverter
    {
        public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // Only a true bool gives black; false and any non-bool value give white.
            if ((value is bool) != true) { return Brushes.White; }
            if ((bool)value) { return Brushes.Black; }
            else { return Brushes.White; }
        }

        public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
