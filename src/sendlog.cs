/*
 * Keeps the history of sent posts as XML: SENDLOG_BASE is the root element "sendlog" holding one
 * "sendres" element per SENDLOG, and each stored property is written as an attribute. Each change
 * raises property-changed notification through VMBASE. Three read-only display properties, m_ref0,
 * m_ref1 and m_ref0col, are excluded from serialization and built from the stored fields, passing
 * names, titles and text through NGWORD's helpers.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;

namespace talrinix
{
    [XmlRootAttribute("sendlog")]
    public class SENDLOG_BASE : VMBASE
    {
        [XmlElement("sendres")]
        public ObservableCollection<SENDLOG> m_sendres { get; set; }   // リスト

        /// <summary>
        /// The collection is created here so deserialization and new logs both start with an empty,
        /// non-null list.
        /// </summary>
        public SENDLOG_BASE()
        {
            m_sendres = new ObservableCollection<SENDLOG>();
        }
    }

    public class SENDLOG : VMBASE
    {
        // 書き込んだタイミングで記録する
        private bool _isnewthread__;
        [XmlAttribute("isnewthread")]
        public bool m_isnewthread { get { return _isnewthread__; } set { _isnewthread__ = value; OnPropertyChanged(() => m_isnewthread); } }
        private bool _writeerror__;
        [XmlAttribute("iswriteerror")]
        public bool m_writeerror { get { return _writeerror__; } set { _writeerror__ = value; OnPropertyChanged(() => m_writeerror); } }
        private string _bbsname__;
        [XmlAttribute("bbsname")]
        public string m_bbsname { get { return _bbsname__; } set { _bbsname__ = value; OnPropertyChanged(() => m_bbsname); } }
        private string _boardid__;
        [XmlAttribute("boardid")]
        public string m_boardid { get { return _boardid__; } set { _boardid__ = value; OnPropertyChanged(() => m_boardid); } }
        private ulong _datno__;
        [XmlAttribute("datno")]
        public ulong m_datno { get { return _datno__; } set { _datno__ = value; OnPropertyChanged(() => m_datno); } }
        private string _boardname__;
        [XmlAttribute("boardname")]
        public string m_boardname { get { return _boardname__; } set { _boardname__ = value; OnPropertyChanged(() => m_boardname); } }
        private string _title__;
        [XmlAttribute("title")]
        public string m_title { get { return _title__; } set { _title__ = value; OnPropertyChanged(() => m_title); } }
        private DateTime _datetime__;
        [XmlAttribute("datetime")]
        public DateTime m_datetime
        {
            get { return _datetime__; }
            set
            {
                _datetime__ = value;
                OnPropertyChanged(() => m_datetime);
            }
        }
        private string _hn__;
        [XmlAttribute("hn")]
        public string m_hn { get { return _hn__; } set { _hn__ = value; OnPropertyChanged(() => m_hn); } }
        private string _mail__;
        [XmlAttribute("mail")]
        public string m_mail { get { return _mail__; } set { _mail__ = value; OnPropertyChanged(() => m_mail); } }
        private bool _sage__;
        [XmlAttribute("sage")]
        public bool m_sage { get { return _sage__; } set { _sage__ = value; OnPropertyChanged(() => m_sage); } }
        private string _res__;
        [XmlAttribute("res")]
        public string m_res { get { return _res__; } set { _res__ = value; OnPropertyChanged(() => m_res); } }

        // リストビュー用
        [XmlIgnore]
        public string m_ref0
        {
            get
            {
                string bbsname = NGWORD.ngwbbsname(m_bbsname);
                string title = NGWORD.ngwtitle(m_title, m_bbsname, true);
                string bdname = NGWORD.ngwboardname(m_bbsname, m_boardname);
                string hn;
                NGWORD.ngword(m_hn, null, null, NGWORD.PLACE_HANDLENAME, out hn);

                string ret = "";
                if (m_writeerror)
                {
                    ret += "書き込み失敗 : ";
                }
                ret += "[" + bdname + " / " + bbsname + "] " + title + "  ";
                ret += m_datetime.ToString("yyyy/MM/dd HH:mm:ss");
                ret += "\t" + hn + " " + m_mail;
                if (m_sage)
                {
                    ret += " [sage]";
                }
                return ret;
            }
            // The empty setter discards assigned values, and XmlIgnore keeps this computed text
            // out of the file.
            set
            {
            }
        }
        [XmlIgnore]
        public string m_ref1
        {
            get
            {
                // The response text goes through NGWORD.ngword with the PLACE_WRITERES location,
                // and a newline is appended to the result.
                string res;
                NGWORD.ngword(m_res, null, null, NGWORD.PLACE_WRITERES, out res);
                res += "\n";
                return res;
            }
            set
            {
            }
        }
        [XmlIgnore]
        public Brush m_ref0col
        {
            // Black for successful posts and red for failed ones, matching the failure prefix in
            // m_ref0.
            get
            {
                if (!m_writeerror)
                {
                    return Brushes.Black;
                }
                return Brushes.Red;
            }
            set
            {
            }
        }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild entries when the log is
        /// loaded.
        /// </summary>
        public SENDLOG() { }
        /// <summary>
        /// Creates a complete record in a single call; the order of parameters differs from the
        /// order of assignments, so callers must follow the parameter list.
        /// </summary>
        public SENDLOG(string bbsname, string boardid, ulong datno, string boardname, string title, DateTime datetime, string hn, string mail, bool sage, string res, bool isnewthread, bool writeerror)
        {
            m_bbsname = bbsname;
            m_boardid = boardid;
            m_datno = datno;
            m_isnewthread = isnewthread;
            m_writeerror = writeerror;

            m_boardname = boardname;
            m_title = title;
            m_datetime = datetime;

            m_hn = hn;
            m_mail = mail;
            m_sage = sage;

            m_res = res;
        }
    }
}
