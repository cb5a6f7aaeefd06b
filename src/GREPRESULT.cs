using System.Xml.Serialization;

namespace talrinix
{
    /// <summary>
    /// データ検索結果
    /// </summary>
    public class GREPRESULT : VMBASE
    {
        /// <summary>
        /// BBS名
        /// </summary>
        private string _bbsname__;
        /// <summary>
        /// BBS名
        /// </summary>
        public string m_bbsname
        {
            get { return _bbsname__; }
            set { _bbsname__ = value; OnPropertyChanged(() => m_bbsname); }
        }
        /// <summary>
        /// 板id
        /// </summary>
        private string _boardid__;
        /// <summary>
        /// 板id
        /// </summary>
        public string m_boardid
        {
            get { return _boardid__; }
            set { _boardid__ = value; OnPropertyChanged(() => m_boardid); }
        }
        /// <summary>
        /// datno
        /// </summary>
        private ulong _datno__;
        /// <summary>
        /// datno
        /// </summary>
        public ulong m_datno
        {
            get { return _datno__; }
            set { _datno__ = value; OnPropertyChanged(() => m_datno); }
        }
        /// <summary>
        /// レス番号
        /// </summary>
        private int _resno__;
        /// <summary>
        /// レス番号（そのレス自身）
        /// </summary>
        public int m_resno
        {
            get { return _resno__; }
            set { _resno__ = value; OnPropertyChanged(() => m_resno); }
        }
        /// <summary>
        /// スレッドのタイトル
        /// </summary>
        private string _title__;
        /// <summary>
        /// スレッドのタイトル
        /// </summary>
        public string m_title
        {
            get { return _title__; }
            set { _title__ = value; OnPropertyChanged(() => m_title); }
        }
        /// <summary>
        /// スレッドが立った日時
        /// </summary>
        private string _createtime__;
        /// <summary>
        /// スレッドが立った日時
        /// </summary>
        public string m_createtime
        {
            get { return _createtime__; }
            set { _createtime__ = value; OnPropertyChanged(() => m_createtime); }
        }
        /// <summary>
        /// レス本文
        /// </summary>
        private string _res__;
        /// <summary>
        /// レス本文
        /// </summary>
        public string m_res
        {
            get { return _res__; }
            set { _res__ = value; OnPropertyChanged(() => m_res); }
        }
        /// <summary>
        /// 既定のコンストラクタ
        /// </summary>
        public GREPRESULT()
            :base()
        {
        }
        /// <summary>
        /// 引数付きコンストラクタ
        /// </summary>
        /// <param name="bbsname">BBS名</param>
        /// <param name="boardid">板ID</param>
        /// <param name="datno">datno</param>
        /// <param name="title">スレタイ</param>
        /// <param name="resno">レス番号</param>
        /// <param name="createtime">日時の文字列（呼び出し側が作る）</param>
        /// <param name="res">レス本文</param>
        public GREPRESULT(string bbsname,string boardid, ulong datno, string title, int resno,string createtime,string res)
        {
            // Each assignment goes through its property setter, so every field raises a change
            // notification during construction.
            m_bbsname = bbsname;
            m_boardid = boardid;
            m_datno = datno;
            m_resno = resno;
            m_title = title;
            // This holds the creation time as text that the caller has already derived; the dat
            // number is not converted here.
            m_createtime = createtime;
            m_res = res;
        }
        /// <summary>
        /// レスデータファイル名取得
        /// </summary>
        /// <returns>レスデータファイル名</returns>
        public string getfilename()
        {
            // The log directory is used as a prefix with nothing inserted between it and the file
            // name, so it must already end in a path separator.
            var logdir = ASSIST.getboardlogdir(m_bbsname, m_boardid, false);
            // The data file is named after the dat number alone, for example 1586500000 gives
            // "1586500000.dat".
            var datfilename = m_datno.ToString() + ".dat";
            return logdir + datfilename;
        }
    }
}
