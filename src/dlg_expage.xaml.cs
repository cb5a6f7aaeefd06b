/*
 * Shows a modal dialog for entering an external URL, bound to an EXTURL object the caller
 * supplies. The constructor itself calls ShowDialog, so creating the window blocks until it
 * closes. After that, the caller reads m_val.m_ok to learn whether the entry was accepted: OK or
 * Return accepts, and Escape cancels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace talrinix
{
    /// <summary>
    /// DLG_EXPAGE.xaml の相互作用ロジック
    /// </summary>
    ///-----------------------------------------------------------------------
    /// <summary>外部URLのダイアログ</summary>
    ///-----------------------------------------------------------------------
    public partial class DLG_EXPAGE : Window
    {
        ///-------------------------------------------------------------------
        /// <summary>親</summary>
        ///-------------------------------------------------------------------
        public MainWindow m_main;

        ///-------------------------------------------------------------------
        /// <summary>URL</summary>
        ///-------------------------------------------------------------------
        public EXTURL m_val;

        ///-------------------------------------------------------------------
        /// <summary>コンストラクタ</summary>
        /// <param name="main">親ウィンドウ</param>
        /// <param name="val">URL情報</param>
        ///-------------------------------------------------------------------
        public DLG_EXPAGE(MainWindow main, EXTURL val)
        {
            InitializeComponent();
            m_main = main;
            m_val = val;
            DataContext = m_val;
            // Focus is requested before ShowDialog, so the URL box is the focused element when the
            // window appears; TEXT_URL_Loaded then selects its existing text.
            TEXT_URL.Focus();
            // Execution blocks here until one of the handlers closes the window, so the
            // constructor returns only after that.
            ShowDialog();
        }

        private void closewindow()
        {
			Close();
        }

        ///-------------------------------------------------------------------
        /// <summary>OKボタンのクリックイベント</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            m_val.m_ok = true;
            closewindow();
        }

        ///-------------------------------------------------------------------
        /// <summary>キーダウンイベント</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void DLG_EXPAGE_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape is checked before the URL is tested, so it cancels even when the box is
            // empty.
            if(e.Key == Key.Escape)
            {
                m_val.m_ok = false;
                closewindow();
                return;
            }
            // While the URL is null or empty, every key other than Escape is ignored. For example,
            // pressing Return in an empty box leaves the dialog open and m_ok unchanged.
            if(m_val.m_url == null || m_val.m_url.Length == 0)
            {
                return;
            }
            // With a non-empty URL, only Return accepts; all other keys fall through so they can
            // be typed normally.
            if(e.Key != Key.Return)
            {
                return;
            }
            m_val.m_ok = true;
            closewindow();
        }

        ///- private ------------------------------------------------------

        ///-------------------------------------------------------------------
        /// <summary>文字列をフォーカスしたときに文字列を全選択</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void TEXT_URL_Loaded(object sender, RoutedEventArgs e)
        {
            TEXT_URL.SelectAll();
        }

    }
}
