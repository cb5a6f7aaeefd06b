/*
 * Runs a modal dialog for thread-filter options, working on a FILTER_VAL shared with the calling
 * FILTER. The constructor binds the value object, fills the combo boxes from the parent's filter
 * list and the value's name history, and sets all fixed captions in code. It then calls
 * ShowDialog, so it returns only after the window closes. Starting the filter, by button or by
 * Return, first validates the dat-number input, then records history and sets m_ok before closing;
 * Cancel and Escape close without touching m_ok. A window-message hook handles title-bar commands
 * that reset position or size, and a converter picks the start label from the range flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace talrinix
{
    /// <summary>
    /// DLG_FILTER.xaml の相互作用ロジック
    /// </summary>
    ///-----------------------------------------------------------------------
    /// <summary>フィルタリングオプションのウィンドウ</summary>
    ///-----------------------------------------------------------------------
    public partial class DLG_FILTER : Window
    {
        ///-------------------------------------------------------------------
        /// <summary>値器</summary>
        ///-------------------------------------------------------------------
        private FILTER_VAL m_val;

        ///-------------------------------------------------------------------
        /// <summary>親</summary>
        ///-------------------------------------------------------------------
        private FILTER m_parent;

        ///-------------------------------------------------------------------
        /// <summary>タイトルバーの初期化ボタンのスイッチ</summary>
        ///-------------------------------------------------------------------
        const uint MENU_INITPOS = 0x4000;           //位置のみ初期化
        /// <summary>
        /// These command IDs are added to the title-bar menu in WINDOW_Loaded and matched against
        /// wParam of WM_SYSCOMMAND in wndproc. Because both places use these constants, changing a
        /// value changes both ends together.
        /// </summary>
        const uint MENU_INITPOSSIZE = 0x4001;       //位置とサイズを初期化

        ///-------------------------------------------------------------------
        /// <summary>コンストラクタ</summary>
        /// <param name="parent">親</param>
        /// <param name="val">値器</param>
        ///-------------------------------------------------------------------
        public DLG_FILTER(FILTER parent, FILTER_VAL val)
        {
			// InitializeComponent must run first so that the named controls used below exist
			// before ItemsSource and captions are assigned.
			InitializeComponent();
            m_val = val;
            m_parent = parent;

            //DataContextを設定
            DataContext = m_val;

            //ComboBoxの初期化
            CMB_TYPE.ItemsSource = parent.m_filterlist;
            CMB_TITLE.ItemsSource = m_val.m_namehist;

            //固定テキストの初期化
            Title = "スレッドフィルタ";
            // The captions are set in code after InitializeComponent, so they override any text
            // the XAML gives these controls.
            TB_TYPE.Text = "絞り込み条件";
            CHK_LOGGED.Content = "ログ取得済みスレッドのみ対象とする";
            BTN_FILTER.Content = "開始";
            BTN_CANCEL.Content = "Cancel";
            TI_TITLE.Header = "スレッドタイトル";
            TXT_TITLE.Text = "絞り込み文字列";
            CHK_REGULAR.Content = "正規表現を使用する";
            TI_DATNO.Header = "dat番号";
            LB_DATFROM.Content = "開始";
            LB_DATTO.Content = "終了";
            CHK_DATBOUND.Content = "範囲指定を有効にする";
            TXT_DATFROM.ToolTip = "範囲指定が[無効]の場合、正規表現が使用可能です";
            CHK_DATBOUND.ToolTip = "範囲指定が[無効]の場合、正規表現が使用可能です";


            //モーダル表示
			ShowDialog();
        }

        private void close()
        {
			Close();
        }

        ///-------------------------------------------------------------------
        /// <summary>入力文字検査</summary>
        /// <remarks>
        ///     入力文字は開始と終了で入力されるので、開始の値が小さくなければならないなど。
        /// </remarks>
        /// <returns>true : 検査OK, false : error</returns>
        ///-------------------------------------------------------------------
        private bool isvalidate()
        {
            // rc starts false. A negative mode from getmode, or any mode other than the two
            // handled below, therefore fails validation without showing a message.
            bool rc = false;
            int mode;
            string errmsg = null;

            //数値検査
            mode = m_val.getmode();
            if (mode < 0)
            {
                return false;
            }
            switch (mode)
            {
                case FILTER.FILTER_THREADNAME:          //スレッド名 -> OK
                    rc = true;
                    break;

                case FILTER.FILTER_THREADDATN:         //datNoの検索
                    ulong from;
                    // ulong.TryParse accepts only whole non-negative numbers, so input such as
                    // "-1", "12a" or an empty string fails here and produces a message.
                    rc = ulong.TryParse(m_val.m_datfromstr, out from);
                    if (rc == false)
                    {
                        errmsg = "datnoの記述が正しくありません\n(" + m_val.m_datfromstr + ")";
                    }
                    else
                    {
                        // The end value is checked only when range mode is on; otherwise only the
                        // start text has to parse.
                        if (m_val.m_datbound == true)       //終わりチェック
                        {
                            ulong to;
                            rc = ulong.TryParse(m_val.m_dattostr, out to);
                            if (rc == false)
                            {
                                errmsg = "終了datnoの記述が正しくありません(\n" +
                                    m_val.m_dattostr + ")";
                            }
                            else
                            {
                                // Equal values pass as a one-number range. For example, a start of
                                // 500 with an end of 200 sets the message, while 200 to 200 is
                                // accepted.
                                if (from > to)
                                {
                                    errmsg = "終了datnoの値が開始datnoより小さくなっています";
                                }
                            }
                        }
                    }
                    break;
            }

            //エラーメッセージボックス
            if (errmsg != null)
            {
                // Any collected message forces rc to false. This also covers the
                // start-greater-than-end case, where both parses had succeeded and rc was still
                // true.
                MessageBox.Show(errmsg, "z1v");
                rc = false;
            }

            return rc;
        }

        ///-------------------------------------------------------------------
        /// <summary>検索履歴に加えてＯＫとする</summary>
        ///-------------------------------------------------------------------
        private void setsearchflag()
        {
            m_val.updatehist();             //履歴を先に追加して、再計算させるようにする
            m_val.m_ok = true;          //検索実行をtrueにしてウィンドウを閉じる
        }

        ///-------------------------------------------------------------------
        /// <summary>ウィンドウが初期化されたら1回だけよばれるメッセージ</summary>
        ///-------------------------------------------------------------------
        private void WINDOW_Loaded(object sender, RoutedEventArgs e)
        {
            //タイトルバーのメニューを挿入
            GENERAL.addtitlebarmenu(this, null, 0);
            // These items use the same IDs that wndproc checks. The first call, with no text and
            // ID 0, is made ahead of the two reset commands.
            GENERAL.addtitlebarmenu(this, "ウィンドウ初期化(位置とサイズ)", MENU_INITPOSSIZE);
            GENERAL.addtitlebarmenu(this, "ウィンドウ初期化(位置のみ)", MENU_INITPOS);
        }

        ///-------------------------------------------------------------------
        /// <summary>SourceInitilaizedのイベントハンドラの追加</summary>
        ///-------------------------------------------------------------------
        protected override void OnSourceInitialized(EventArgs e)
        {
            //2013/5/24 ウィンドウメッセージをフックするメッセージ
            base.OnSourceInitialized(e);
            // The HwndSource exists only once the native window handle has been created, which is
            // why the hook is attached here. If FromVisual yields no HwndSource, no hook is added
            // and the reset commands do nothing.
            System.Windows.Interop.HwndSource target = null;
            target = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (target != null)
            {
                target.AddHook(wndproc);
            }
        }

        ///-------------------------------------------------------------------
        /// <summary>ウィンドウメッセージフック</summary>
        ///-------------------------------------------------------------------
        private IntPtr wndproc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
            ref bool handled)
        {
            //ウィンドウメッセージ処理
            if (msg == 274)     //WM_SYSCOMMAND
            {
                // メニューの場合は以下が実行される 2013/5/24
                switch ((uint)wParam.ToInt32())
                {
                    // wParam is cast to uint and compared with the two IDs; any other system
                    // command, such as move or close, passes through without action.
                    case MENU_INITPOS:          //位置初期化
                        this.Left = 0;
                        this.Top = 0;
                        break;
                    case MENU_INITPOSSIZE:      //位置とサイズ初期化
                        this.Left = 0;
                        this.Top = 0;
                        // Besides moving the window to the screen origin, this resets it to a
                        // fixed size of 400 by 600.
                        this.Width = 400;
                        this.Height = 600;
                        break;
                }
            }
            // handled is never set, so every message, including these commands, still goes on to
            // default window processing after the reset.
            return IntPtr.Zero;
        }

        ///-------------------------------------------------------------------
        /// <summary>OKボタンのハンドラ</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void BTN_FILTER_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails, a message may already have been shown, and the dialog stays
            // open with m_ok unchanged.
            if (isvalidate() == false) //入力検査
            {
                return;
            }
            setsearchflag();
            close();
        }

        ///-------------------------------------------------------------------
        /// <summary>キャンセルボタンのハンドラ</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting m_ok, so the caller sees whatever value m_ok held before the
            // dialog opened.
            close();
        }

        ///-------------------------------------------------------------------
        /// <summary>ESCAPEキーハンドラ</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels in the same way as the Cancel button. Return acts like the start
            // button, but when validation fails it leaves the key unhandled and the dialog open.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                close();
                return;
            }
            if(e.Key == Key.Return)
            {
                if (isvalidate() == false) //入力検査
                {
                    return;
                }
                e.Handled = true;
                setsearchflag();
                close();
            }
        }

        ///-------------------------------------------------------------------
        /// <summary>オプションタブ：選択変更イベント</summary>
        /// <param name="sender">送信ハンドル</param>
        /// <param name="e">パラメータ</param>
        ///-------------------------------------------------------------------
        private void TAB_TYPE_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UIElement target;
            // Picks the control to focus from the tab index: 0 is the title tab's combo box, 1 is
            // the dat start box, and any other index does nothing.
            switch(TAB_TYPE.SelectedIndex)
            {
                case 0: target = CMB_TITLE;
                    break;

                case 1: target = TXT_DATFROM;
                    break;

                default:
                    target = null;
                    break;
            }
            if(target != null)
            {
                // Focus is queued at Input priority rather than set immediately, so it runs after
                // the current selection change has finished processing.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    target.Focus();     //2013/6/2 落とされる可能性があるので、BeginInvokeでほかのすべてのメッセージを処理させる
                }), System.Windows.Threading.DispatcherPriority.Input, null);
                // Marking the event handled stops this routed SelectionChanged from bubbling
                // further. Selection changes from child selectors inside the tab control can also
                // reach this handler and re-focus the current tab's control.
                e.Handled = true;
            }

        }
    }

    /// <summary>
    /// Turns the range-mode flag into the caption for the dat start label: true gives the start
    /// caption, and false gives the caption for part of a dat number.
    /// </summary>
    public class CONVERTER_FILTER_DATSTART : IValueConverter
    {
        //範囲指定の値
        public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // value is unboxed as bool, so a binding that supplies null or a non-bool value throws
            // here.
            if((bool)value == true)         //範囲指定有効
            {
                return "開始";
            }
            return "dat番号の一部";         //範囲指定無効
        }
        public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null, so this converter supports only source-to-target conversion.
            return null;
        }
    }
}
