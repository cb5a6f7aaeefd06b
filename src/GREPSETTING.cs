using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace talrinix
{
    /// <summary>
    /// データ検索ダイアログ設定保存用
    /// </summary>
    public class GREPSETTING
    {
        /// <summary>
        /// ウインドウ座標Ｘ（左上）
        /// </summary>
        [XmlElement("windowx0")]
        public double m_windowx0 = 0;

        /// <summary>
        /// ウインドウ座標Ｙ（左上）
        /// </summary>
        [XmlElement("windowy0")]
        public double m_windowy0 = 0;

        /// <summary>
        /// ウインドウサイズｘ
        /// </summary>
        [XmlElement("windowxd")]
        public double m_windowxd = 600;

        /// <summary>
        /// ウインドウサイズｙ
        /// </summary>
        [XmlElement("windowyd")]
        public double m_windowyd = 400;

        /// <summary>
        /// ファイラーの実行ファイルパス
        /// </summary>
        [XmlElement("filer_exec")]
        public string m_filerexec;

        /// <summary>
        /// ファイラーの起動パラメータ
        /// </summary>
        [XmlElement("filer_parameter")]
        public string m_filerparam = "/select,";

        /// <summary>
        /// 検索履歴最大数
        /// </summary>
        [XmlElement("histmax")]
        public int m_histmax = 50;

        /// <summary>
        /// 検索履歴リスト
        /// </summary>
        [XmlElement("histlist")]
        public GREPHISTLIST m_histlist = new GREPHISTLIST();
    }

    /// <summary>
    /// 検索履歴リスト
    /// </summary>
    public class GREPHISTLIST
    {
        /// <summary>
        /// 履歴リスト
        /// </summary>
        [XmlElement("list")]
        public List<GREPHIST> m_list = new List<GREPHIST>();
    }

    /// <summary>
    /// 検索履歴
    /// </summary>
    public class GREPHIST : VMBASE
    {
        /// <summary>
        /// 検索パターン
        /// </summary>
        private string _searchpattern__;
        /// <summary>
        /// Saved as an XML attribute, so the pattern and the flag each stay on a single history
        /// element.
        /// </summary>
        [XmlAttribute("pattern")]
        public string m_searchpattern
        {
            get { return _searchpattern__; }
            set
            {
                _searchpattern__ = value;
                OnPropertyChanged(() => m_searchpattern);
            }
        }
        /// <summary>
        /// 正規表現
        /// </summary>
        private bool _isregular__;
        [XmlAttribute("isRegular")]
        public bool m_isregular
        {
            get { return _isregular__; }
            set
            {
                _isregular__ = value;
                OnPropertyChanged(() => m_isregular);
            }
        }

        /// <summary>
        /// 既定のコンストラクタ
        /// </summary>
        public GREPHIST()
        {
            // The parameterless constructor is needed by XmlSerializer to rebuild history entries.
            return;
        }

        /// <summary>
        /// 文字列型のコンストラクタ
        /// </summary>
        /// <param name="pattern">検索パターン</param>
        /// <param name="isregular"></param>
        public GREPHIST(string pattern, bool isregular)
        {
            m_searchpattern = pattern;
            m_isregular = isregular;
        }

        /// <summary>
        /// コピーコンストラクタ（同一defからコピー）
        /// </summary>
        /// <param name="cf"></param>
        public GREPHIST(GREPHIST cf)
        {
            // The copy runs through the source's copyto, so any field added to GREPHIST must also
            // be added there for copies to carry it.
            cf.copyto(this);
        }

        /// <summary>
        /// 複製作成
        /// </summary>
        /// <param name="ct">複製先</param>
        public void copyto(GREPHIST ct)
        {
            // Only the pattern and the regex flag are copied; these are the whole state of an
            // entry.
            ct.m_searchpattern = m_searchpattern;
            ct.m_isregular = m_isregular;
        }
    }
}
