/*
 * Holds the data records for banner files and for per-board enable switches. BANNERINFO is an
 * XML-serializable record of a file's name, size, hash and image size, plus an m_found flag that
 * is not serialized. BOARDENABLEBASE owns a list of BOARDENABLELIST entries and has a SUPPORTBBS
 * fill it. Each entry carries an on/off switch whose setter calls OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;

namespace talrinix
{
    ///-----------------------------------------------------------------------
    /// <summary>
    ///     バナー情報を利用するための情報
    /// </summary>
    /// <remarks>
    ///     サイズ情報は自動計算する
    /// </remarks>
    ///-----------------------------------------------------------------------
    public class BANNERINFO : VMBASE
    {
        //ファイル名
        [XmlElement("name")]
        public string m_filename;

        //ファイルのサイズ
        [XmlElement("size")]
        public ulong m_filesize;

        //ファイルのSHA2ハッシュ
        [XmlElement("SHA2")]
        public string m_filehash;

        //画像のサイズ
        [XmlElement("xdyd")]
        public Size m_filexdyd;

        //見つかったかどうか
        [XmlIgnore]
        public bool m_found;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading;
        /// the fields stay at their defaults, with null strings and a zero size.
        /// </summary>
        public BANNERINFO()
        {
        }

        public BANNERINFO(string filename, ulong size, string hash, Size xdyd)
        {
            m_filename = filename;
            m_filesize = size;
            m_filehash = hash;
            // The Size is rebuilt from its width and height, which gives the same values as
            // assigning xdyd directly because Size is a struct.
            m_filexdyd = new Size(xdyd.Width, xdyd.Height);
        }
        /// <summary>
        /// Copies the four serialized values onto tgt in place. m_found on tgt is left unchanged,
        /// so the target keeps its own found state.
        /// </summary>
        public void copyto(BANNERINFO tgt)
        {
            tgt.m_filename = m_filename;
            tgt.m_filesize = m_filesize;
            tgt.m_filehash = m_filehash;
            tgt.m_filexdyd.Width = m_filexdyd.Width;
            tgt.m_filexdyd.Height = m_filexdyd.Height;
        }
    }

    ///-----------------------------------------------------------------------
    /// <summary>
    ///     BOARDENABLELISTを保持するbaseクラス
    /// </summary>
    ///-----------------------------------------------------------------------
    public class BOARDENABLEBASE : VMBASE
    {
        public string m_bbsname { get; set; }
        public LISTEX<BOARDENABLELIST> m_list { get; set; }

        /// <summary>
        /// Starts with an empty list and fills it through createbase with append false only when
        /// tgt is given. With tgt null, the list stays empty until createbase is called later.
        /// </summary>
        public BOARDENABLEBASE(string bbsname, SUPPORTBBS tgt = null, bool checkdup = true)
        {
            m_bbsname = bbsname;
            m_list = new LISTEX<BOARDENABLELIST>();

            //baseの作成
            if (tgt != null)
            {
                createbase(tgt, false, checkdup);
            }
        }

        public void createbase(SUPPORTBBS tgt, bool append, bool checkdup)
        {
            // Hands this object's existing list to tgt and forwards append and checkdup unchanged;
            // the list instance is not replaced here.
            tgt.createenablebase(m_list, append, checkdup);
        }
    }

    ///-----------------------------------------------------------------------
    /// <summary>
    ///     汎用板リスト
    /// </summary>
    ///-----------------------------------------------------------------------
    public class BOARDENABLELIST : VMBASE
    {
        private bool _sw__;

        //板ID
        public string m_boardid { get; set; }

        //板の名前
        public string m_boardname { get; set; }

        //板の有効スイッチ
        public bool m_sw
        {
            get { return _sw__; }
            // Only m_sw calls OnPropertyChanged. The id, name and bbs-name properties are plain
            // auto-properties and send no notification when they change.
            set
            {
                _sw__ = value;
                OnPropertyChanged(() => m_sw);
            }
        }

        public string m_bbsname { get; set; }

        public BOARDENABLELIST(string boardid, string boardname, string bbsname)
        {
            m_boardid = boardid;
            m_boardname = boardname;
            m_bbsname = bbsname;
            m_sw = false;
        }
        /// <summary>
        /// Copies all four values. Assigning m_sw goes through the setter, so OnPropertyChanged is
        /// also called during construction.
        /// </summary>
        public BOARDENABLELIST(BOARDENABLELIST copyfrom)
        {
            m_boardid = copyfrom.m_boardid;
            m_boardname = copyfrom.m_boardname;
            m_bbsname = copyfrom.m_bbsname;
            m_sw = copyfrom.m_sw;
        }
    }
}
