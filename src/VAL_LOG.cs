using System.Windows.Data;
using System.Collections.ObjectModel;
using System;

namespace talrinix
{
    /// <summary>
    /// ViewModel
    /// </summary>
    public class VAL_LOG : VMBASE
    {
        /// <summary>
        /// 親アドレスへのアクセス用
        /// </summary>
        private LOG m_parent;

        public ObservableCollection<LOG1L> m_logdata { get; set; }
        private readonly object m_loglock = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parent"></param>
        public VAL_LOG(LOG parent)
        {
            m_parent = parent;

            m_logdata = new ObservableCollection<LOG1L>();
            // This allows the log collection to be changed from threads other than the UI thread
            // while it stays bound; every change takes the same lock.
            BindingOperations.EnableCollectionSynchronization(m_logdata, m_loglock);

            // 初期値登録
            clearlog();
        }

        /// <summary>
        /// ログに１行追加
        /// </summary>
        /// <param name="text">追加文字列</param>
        public void addlog(string text)
        {
            lock (m_loglock)
            {
                m_logdata.Add(new LOG1L(text));
                // ログ最大件数制御
                if (App.Setting.m_statuslogline > 0)
                {
                    // A value of 0 or less means no limit.
                    while (m_logdata.Count > App.Setting.m_statuslogline)
                    {
                        m_logdata.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// ログに１行文字列追加
        /// </summary>
        /// <param name="text">追加文字列</param>
        public void catlog(string text)
        {
            // When the log is empty, the text starts a new line instead of being appended.
            if (m_logdata.Count == 0)
            {

                addlog(text);
                return;
            }
            // Appending keeps the line's original timestamp.
            m_logdata[m_logdata.Count - 1].m_logstr += text;
        }

        /// <summary>
        /// ログを最後の行を上書き
        /// </summary>
        /// <param name="text">上書き文字列</param>
        public void ovwlog(string text, bool ovwtime = false)
        {
            if (m_logdata.Count == 0)
            {
                addlog(text);
                return;
            }
            var add = new LOG1L(text);
            // Only the text is replaced unless ovwtime is set; the temporary LOG1L is used just to
            // get a fresh timestamp.
            m_logdata[m_logdata.Count - 1].m_logstr = add.m_logstr;
            if (ovwtime)
            {
                m_logdata[m_logdata.Count - 1].m_datetime = add.m_datetime;
            }
        }

        /// <summary>
        /// ログをクリア
        /// </summary>
        public void clearlog()
        {
            lock (m_loglock)
            {
                m_logdata.Clear();
            }
        }
    }

    /// <summary>
    /// ログ１行分
    /// </summary>
    public class LOG1L : VMBASE
    {
        /// <summary>
        /// 日時
        /// </summary>
        private string _datetime__;
        /// <summary>
        /// 日時
        /// </summary>
        public string m_datetime
        {
            get { return _datetime__; }
            set { _datetime__ = value; OnPropertyChanged(() => m_datetime); }
        }

        /// <summary>
        /// ログ行
        /// </summary>
        private string _logstr__;
        /// <summary>
        /// ログ行
        /// </summary>
        public string m_logstr
        {
            get { return _logstr__; }
            set { _logstr__ = value; OnPropertyChanged(() => m_logstr); }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LOG1L(string logtxt)
        {
            m_datetime=System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            m_logstr = logtxt;
        }
    }
}
