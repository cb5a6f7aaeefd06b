/*
 * Runs a color editor window whose controls bind to a DLG_COLORPICKER_VAL supplied by the caller.
 * The window does not show itself, so the caller must show it and then read m_ok to decide whether
 * to keep m_color. OK sets m_ok to true and Cancel sets it to false; both then close the window.
 * The initialize button resets the color on the caller's object without closing, so that reset
 * remains in m_color even if Cancel follows.
 */
using System.Windows;
using System.Windows.Controls;

namespace talrinix
{
    /// <summary>
    /// DLG_COLORPICKER.xaml の相互作用ロジック
    /// </summary>
    ///-----------------------------------------------------------------------
    /// <summary>カラーエディタ</summary>
    ///-----------------------------------------------------------------------
    public partial class DLG_COLORPICKER : Window
    {
        ///-------------------------------------------------------------------
        /// <summary>値器</summary>
        ///-------------------------------------------------------------------
        public DLG_COLORPICKER_VAL m_val;

        ///-------------------------------------------------------------------
        /// <summary>コンストラクタ</summary>
        /// <param name="val">初期値</param>
        ///-------------------------------------------------------------------
        public DLG_COLORPICKER(DLG_COLORPICKER_VAL val)
        {
            // m_val is stored first, and DataContext is assigned after InitializeComponent so the
            // XAML bindings resolve against it once the controls exist.
            m_val = val;
            InitializeComponent();
            DataContext = m_val;
        }

        ///-------------------------------------------------------------------
        /// <summary>OKボタン</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            m_val.m_ok = true;
            Close();
        }

        ///-------------------------------------------------------------------
        /// <summary>キャンセルボタン</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            m_val.m_ok = false;
            Close();
        }

        ///-------------------------------------------------------------------
        /// <summary>初期化ボタン</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void BTN_INIT_Click(object sender, RoutedEventArgs e)
        {
            // Resets the color to the same value the field starts with: #AARRGGBB with alpha zero,
            // which is fully transparent black. The assignment goes through the setter, so
            // OnPropertyChanged is called.
            m_val.m_color = "#00000000";
        }
    }

    ///-----------------------------------------------------------------------
    /// <summary>エディタ用の値器クラス</summary>
    ///-----------------------------------------------------------------------
    public class DLG_COLORPICKER_VAL : VMBASE
    {
        ///-------------------------------------------------------------------
        /// <summary>trueならＯＫ</summary>
        ///-------------------------------------------------------------------
        public bool m_ok;   //trueならＯＫ

        ///-------------------------------------------------------------------
        /// <summary>色</summary>
        ///-------------------------------------------------------------------
        private string _color__ = "#00000000";      //2013/6/26 エントリ時にNULLが入ると色変換でエラー
        /// <summary>
        /// The setter stores any value exactly as given; no format check is done here.
        /// </summary>
        public string m_color
        {
            get { return _color__;}
            set
            {
                _color__ = value;
                OnPropertyChanged(() => m_color);
            }
        }

        ///-------------------------------------------------------------------
        /// <summary>コンストラクタ</summary>
        ///-------------------------------------------------------------------
        public DLG_COLORPICKER_VAL(string color)
        {
            // The given color replaces the field's default through the setter, which also calls
            // OnPropertyChanged.
            m_color = color;
        }

    }
}
