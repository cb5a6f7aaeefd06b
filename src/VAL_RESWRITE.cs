/*
 * View models for the response-writing dialog and for the server-response dialog. VAL_RESWRITE
 * holds the name, mail, text and option flags being edited, with histories copied from
 * App.Setting. Every change to m_res updates the preview through m_parent and recomputes line and
 * byte counts and their warning colours. Two constructors fill in target details for a reply or a
 * new thread, and both then call commoninit. savesetting writes the edited histories and flags
 * back to App.Setting.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace talrinix
{
    public class VAL_RESWRITE : VMBASE
    {
        /// <summary>
        /// Must be set before m_res is first assigned, because the m_res setter calls
        /// m_parent.updatepreview.
        /// </summary>
        public RESWRITE m_parent;

        private bool _sage__;
        public bool m_sage { get { return _sage__; } set { _sage__ = value; OnPropertyChanged(() => m_sage); } }
        private bool _preview__;
        public bool m_preview { get { return _preview__; } set { _preview__ = value; OnPropertyChanged(() => m_preview); } }
        private bool _savehn__;
        public bool m_savehn { get { return _savehn__; } set { _savehn__ = value; OnPropertyChanged(() => m_savehn); } }
        private string _hn__;
        public string m_hn { get { return _hn__; } set { _hn__ = value; OnPropertyChanged(() => m_hn); } }
        private string _mail__;
        public string m_mail { get { return _mail__; } set { _mail__ = value; OnPropertyChanged(() => m_mail); } }
        private string _res__;

        public string m_res
        { 
            // レス文字列
            get { return _res__; } 
            // Each assignment triggers a preview update and a full recount through GENERAL's line
            // and byte helpers, then recolours both counters against the board limits.
            set 
            { 
                _res__ = value; 
                OnPropertyChanged(() => m_res);
                // プレビュー
                m_parent.updatepreview(_res__);
                // サイズ計算
                m_nowline = GENERAL.getstrlines(_res__, "\r\n");
                m_nowlen = GENERAL.getstrbytes(_res__, null);
                // 色計算
                if (m_nowline >= m_maxline)
                {
                    // Red at or above the limit, Coral from three quarters of it, e.g. m_maxline
                    // 64 gives 64 / 4 * 3 = 48, so 48 to 63 lines are Coral; the integer division
                    // truncates first, so m_maxlen 2050 gives 512 * 3 = 1536.
                    m_nowlinecolor = Brushes.Red;
                }
                else if (m_nowline >= m_maxline / 4 * 3)
                {
                    m_nowlinecolor = Brushes.Coral;
                }
                else
                {
                    m_nowlinecolor = Brushes.Black;
                }
                if (m_nowlen >= m_maxlen)
                {
                    m_nowlencolor = Brushes.Red;
                }
                else if (m_nowlen >= m_maxlen / 4 * 3)
                {
                    m_nowlencolor = Brushes.Coral;
                }
                else
                {
                    m_nowlencolor = Brushes.Black;
                }
            }
        }

        // サイズ表示用
        public int _nowline__;
        public int m_nowline { get { return _nowline__; } set { _nowline__ = value; OnPropertyChanged(() => m_nowline); } }
        public int _maxline__;
        public int m_maxline { get { return _maxline__; } set { _maxline__ = value; OnPropertyChanged(() => m_maxline); } }
        private System.Windows.Media.Brush _nowlinecolor__;
        public System.Windows.Media.Brush m_nowlinecolor { get { return _nowlinecolor__; } set { _nowlinecolor__ = value; OnPropertyChanged(() => m_nowlinecolor); } }
        public int _nowlen__;
        public int m_nowlen { get { return _nowlen__; } set { _nowlen__ = value; OnPropertyChanged(() => m_nowlen); } }
        public int _maxlen__;
        public int m_maxlen { get { return _maxlen__; } set { _maxlen__ = value; OnPropertyChanged(() => m_maxlen); } }
        private System.Windows.Media.Brush _nowlencolor__;
        public System.Windows.Media.Brush m_nowlencolor { get { return _nowlencolor__; } set { _nowlencolor__ = value; OnPropertyChanged(() => m_nowlencolor); } }

        private bool _regular__;
        public bool m_regular { get { return _regular__; } set { _regular__ = value; OnPropertyChanged(() => m_regular); } }

        private string _title__;
        public string m_title { get { return _title__; } set { _title__ = value; OnPropertyChanged(() => m_title); } }
        public bool m_forceclose;
        public bool m_isnewthread { get; set; }

        public ObservableCollection<string> m_hnhist { get; set; }
        public ObservableCollection<string> m_mailhist { get; set; }
        public SETTINGTXT m_boardconfig { get; set; }

        // 元レスの情報
        public string m_bbsname;
        public string m_boardid;
        public ulong m_datno;
        public RESTAB.INFINFO m_infinfo;
        public string m_boardname;

        public SENDLOG_BASE m_sendhist { get; set; }

        public bool m_ok;
        public bool m_result;

        // レス書き込み時
        public VAL_RESWRITE(RESWRITE parent, RESTAB target, SETTINGTXT boardconfig)
        {
            // m_parent is assigned first because commoninit sets m_res, whose setter calls the
            // parent's preview update.
            m_parent = parent;
            m_boardconfig = boardconfig;
            // 書き込み先板の情報
            m_bbsname = target.getbbsname(false);
            m_boardid = target.getboardid();
            m_datno = target.getdatno();
            m_title = target.gettitle(false);
            m_boardname = App.m_boardclass.getboardnamebyid(m_boardid, m_bbsname, false, true);
            m_forceclose = false;

            // 書き込み対象の情報
            m_isnewthread = false;
            // Only the reply constructor sets m_infinfo; for a new thread it keeps its default
            // null.
            m_infinfo = new RESTAB.INFINFO(target);

            // レス系初期化
            commoninit();
        }
        // 新規スレ立て時
        public VAL_RESWRITE(RESWRITE parent, THREADTAB target, SETTINGTXT boardconfig)
        {
            m_parent = parent;
            m_boardconfig = boardconfig;
            // 書き込み先板の情報
            m_bbsname = target.getbbsname();
            m_boardid = target.getboardid();
            // A new thread has no existing dat number or title yet, so 0 and an empty title are
            // stored.
            m_datno = 0;
            m_title = "";
            m_boardname = target.getboardname(false);
            m_forceclose = false;
            // 書き込み対象の情報
            m_isnewthread = true;

            // レス系初期化
            commoninit();
        }

        /// <summary>
        /// The limits are read before m_res is assigned so the setter's colour checks compare
        /// against this board's values rather than zero.
        /// </summary>
        private void commoninit()
        {
            // 板のサイズ制限を読み出す
            m_maxlen = m_boardconfig.m_maxresbyte;
            // The allowed line count is twice the board's configured m_maxresline, e.g. 32 becomes
            // 64.
            m_maxline = m_boardconfig.m_maxresline * 2;
            m_nowlen = 0;
            // These starting values and the Black brushes below are immediately recomputed when
            // m_res is set to an empty string.
            m_nowline = 1;
            // 文字数の色は黒でいいや
            m_nowlencolor = m_nowlinecolor = Brushes.Black;

            // 初期化
            m_mail = m_res = "";
            m_hn = "";
            m_ok = false;
            m_sage = App.Setting.m_sage;
            m_preview = App.Setting.m_preview;
            m_savehn = App.Setting.m_savehn;
            m_regular = App.Setting.m_writeresregular;
            // The histories are copied into new collections, so edits in the dialog reach
            // App.Setting only when savesetting is called.
            m_hnhist = new ObservableCollection<string>();
            m_mailhist = new ObservableCollection<string>();
            foreach (var s in App.Setting.m_hnlist.m_dic)
            {
                m_hnhist.Add(s);
            }
            foreach (var s in App.Setting.m_mailhist.m_dic)
            {
                m_mailhist.Add(s);
            }
        }

        /// <summary>
        /// Replaces the stored name and mail histories with the dialog's collections in their
        /// current order, then copies the four option flags back.
        /// </summary>
        public void savesetting()
        {
            App.Setting.m_hnlist.m_dic.Clear();
            App.Setting.m_mailhist.m_dic.Clear();
            foreach (var s in m_hnhist)
            {
                App.Setting.m_hnlist.m_dic.Add(s);
            }
            foreach (var s in m_mailhist)
            {
                App.Setting.m_mailhist.m_dic.Add(s);
            }
            App.Setting.m_sage = m_sage;
            App.Setting.m_preview = m_preview;
            App.Setting.m_savehn = m_savehn;
            App.Setting.m_writeresregular = m_regular;
        }
    }

    public class DLG_RESPONSE_VAL : VMBASE
    {
        public RESWRITE m_parent;
        public string m_errmes { get; set; }        // エラーメッセージ
        public string m_response { get; set; }      // レスポンス
        public bool m_isrecaptcha;                  // reCAPTCHAのときだけ？
        public string m_url;     // 送信先
        public bool m_ok;
        public string m_cookie;

        /// <summary>
        /// Response-text form: m_isrecaptcha is false and m_parent stays null; note that its
        /// parameter order differs from the other constructor.
        /// </summary>
        public DLG_RESPONSE_VAL(string errmes, string response, string url)
        {
            m_isrecaptcha = false;
            m_response = response;
            m_errmes = errmes;
            m_url = url;
        }
        /// <summary>
        /// reCAPTCHA form: it keeps the parent and starts with m_ok false and no cookie.
        /// </summary>
        public DLG_RESPONSE_VAL(RESWRITE parent, string url, string errmes)
        {
            m_isrecaptcha = true;
            m_parent = parent;
            m_url = url;
            m_errmes = errmes;
            m_ok = false;
            m_cookie = null;
        }
    }
}
