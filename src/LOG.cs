/*
 * Connects the main window to a log display. The constructor builds the VAL_LOG view model and the
 * UC_LOG control placed in the given grid. Each write method first passes its text through
 * NGWORD.ngword for the log-data place, unless the caller opts out. It then changes the view
 * model, adjusts the control's header and calls GENERAL.doevents(true). Only addlog also scrolls
 * to the bottom, since only it adds a row.
 */
using System.Windows.Controls;

namespace talrinix
{
    /// <summary>
    /// ユーザーコントロールの制御用
    /// </summary>
    public class LOG
    {
        /// <summary>
        /// メインウインドウへのアクセス用
        /// </summary>
        private MainWindow m_main;
        /// <summary>
        /// ログ表示用のUserControl
        /// </summary>
        private UC_LOG m_ui;
        private VAL_LOG m_val;

        /// <summary>
        /// ユーザコントロールの初期化
        /// </summary>
        /// <param name="main">メインウインドウ</param>
        /// <param name="target">ログを表示する場所</param>
        public LOG(MainWindow main,Grid target)
        {
            m_main = main;

            // mvvm関連
            m_val = new VAL_LOG(this);
            // The view model is created first because the control is constructed with it.
            m_ui = new UC_LOG(target, this, m_val);
        }

        /// <summary>
        /// ログをクリア
        /// </summary>
        public void clearlog()
        {
            m_val.clearlog();
        }

        /// <summary>
        /// ログの追加
        /// </summary>
        /// <param name="text">追加文字列</param>
        public void addlog(string text,bool ngwexec=true)
        {
            string rep;
            // With filtering, a remove rule turns the text into "", which is still logged as an
            // empty line. A transparent rule leaves the text unchanged here, because ngword only
            // stops scanning on that process. No board is passed, so rules limited to certain
            // boards still apply to log text.
            if (ngwexec == false)
                 rep=text;
            else
                NGWORD.ngword(text, null, null, NGWORD.PLACE_LOGDATA, out rep);

            m_val.addlog(rep);
            m_ui.adjustheader();
            m_ui.scrolltobottom();
            GENERAL.doevents(true);
        }

        /// <summary>
        /// ログの更新（文字列連結）
        /// </summary>
        /// <param name="text">追加文字列</param>
        public void catlog(string text, bool ngwexec = true)
        {
            string rep;
            if (ngwexec == false)
                rep = text;
            else
                NGWORD.ngword(text, null, null, NGWORD.PLACE_LOGDATA, out rep);

            // Appends to the text of the last row. If the log is empty, a new row is added
            // instead.
            m_val.catlog(rep);
            m_ui.adjustheader();
            GENERAL.doevents(true);
        }

        /// <summary>
        /// ログの更新（文字列置き換え）
        /// </summary>
        /// <param name="text">追加文字列</param>
        public void ovwlog(string text, bool ngwexec = true)
        {
            string rep;
            if (ngwexec == false)
                rep = text;
            else
                NGWORD.ngword(text, null, null, NGWORD.PLACE_LOGDATA, out rep);

            // ovwlog is called without ovwtime, so the last row keeps its original timestamp and
            // only its text is replaced.
            m_val.ovwlog(rep);
            m_ui.adjustheader();
            GENERAL.doevents(true);
        }
    }
}
