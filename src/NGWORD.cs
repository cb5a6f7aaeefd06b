/*
 * Keeps the NG-word rule set in one static NGWORDDEFINE, loads and saves it as XML, and filters
 * strings against it. ngword is the core matcher. It walks the rules in list order, keeps those
 * that are enabled, have a non-NOP process and share a bit with the place mask, and optionally
 * limits them by board. It then applies replace, transparent or remove handling. The ngw* helpers
 * call ngword for one place and turn a transparent hit into an empty string. NGWORDDATA stores its
 * boards both as "boardid/bbsname" strings in m_board and as looked-up entries in m_enableboard,
 * which converttoenableboard and storefromenableboard keep in step. m_ngword must be set, by
 * readngwordxml or otherwise, before any matching.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace talrinix
{
    /// <summary>
    /// ＮＧワード関連の処理
    /// </summary>
    public class NGWORD
    {
        /// <summary>
        /// NGWORDの種類
        /// </summary>
        public static NGWORDDEFINE m_ngword = null;

        /// <summary>
        /// プロセスリスト
        /// </summary>
        public static List<INTSTRING> m_processlist = new List<INTSTRING>() {
            new INTSTRING(0,"何もしない"), 
            new INTSTRING(1,"指定文字列に置き換える"),
            new INTSTRING(2,"指定文字列を透明化する"),
            new INTSTRING(3,"対象を非表示にする")
        };

        /// <summary>
        /// ＮＧワード設定用ダイアログ
        /// </summary>
        private static DLG_NGWORD m_ngwdialog = null;

        // 検索結果プロセス
        public const int PROCESS_NOP = 0;
        /// <summary>
        /// These values are stored in NGWORDDATA.m_process and match the numbers in m_processlist,
        /// which the tooltip uses to show the process name.
        /// </summary>
        public const int PROCESS_REPLACE = 1;
        public const int PROCESS_TRANSPARENT = 2;
        public const int PROCESS_REMOVE = 3;

        // 検索対象部位
        public const byte PLACE_BOARDNAME = 1;
        /// <summary>
        /// Places are bit flags, so one rule's m_target can cover several places at once. ngword
        /// tests them with a bitwise AND against the place mask.
        /// </summary>
        public const byte PLACE_THREADTITLE = 2;
        public const byte PLACE_WRITERES = 4;
        public const byte PLACE_LOGDATA = 8;
        public const byte PLACE_HANDLENAME = 16;
        public const byte PLACE_MAIL = 64;      // 設定画面の「HN・日時・ID・メール」(0x10|0x40) と同じビット
        public const byte PLACE_IDTIME = 64;
        /// <summary>
        /// All eight bits are set, so any rule with any low-byte target bit matches. m_target is a
        /// ushort, and bits above 255 never match any place.
        /// </summary>
        public const byte PLACE_ALL = 255;
        // The write history's preview is the sent text, checked as PLACE_WRITERES (as sendlog.cs does).
        public enum NGWORD_MODE : byte { WRITEHISTORY = PLACE_WRITERES }

        /// <summary>
        /// NGワード検索処理。有効で m_process が PROCESS_NOP でない定義を対象に処理
        /// </summary>
        /// <param name="orgstr">対象文字列</param>
        /// <param name="nowbbs">検索対象板の掲示板名</param>
        /// <param name="nowboard">検索対象板の板ID</param>
        /// <param name="place">検索対象部分</param>
        /// <param name="replace">置き換え後の文字列</param>
        /// <returns>ヒットしたNG設定値、hitしなかった場合にはnull</returns>
        public static NGWORDDATA ngword(string orgstr,string nowbbs,string nowboard, byte place,out string replace)
        {
            NGWORDDATA ret = null;
            replace = orgstr;
            // replace is assigned before this check, so null or empty input returns no rule with
            // replace equal to the input.
            if (orgstr == null || orgstr.Length == 0)
                return null;
            bool brk = false;
            foreach(var tmp in m_ngword.m_list)
            {
                // A rule is considered only when it is enabled, its process is not PROCESS_NOP,
                // and its target shares at least one bit with place. For example, target 6 (title
                // and write content) matches place 2 but not place 8.
                if(tmp.m_enable==true && tmp.m_process!=PROCESS_NOP && (tmp.m_target & place)!=0)
                {
                    // The board restriction applies only when a board id is given, the rule
                    // enables target boards, and m_enableboard is non-empty. Otherwise the rule
                    // applies everywhere. This includes rules whose m_board has not yet been
                    // converted into m_enableboard.
                    if (nowboard != null && nowboard.Trim().Length!= 0 && tmp.m_enabletgtboard == true && tmp.m_enableboard != null && tmp.m_enableboard.Count != 0)
                    {
                        BOARDENABLELIST match;
                        // Without a bbs name, any entry with the same board id matches. For
                        // example, board "news" matches entries for "news" under every bbs.
                        if (nowbbs == null || nowbbs.Trim().Length == 0)
                            match = tmp.m_enableboard.FirstOrDefault(x => x.m_boardid == nowboard);
                        else
                            match = tmp.m_enableboard.FirstOrDefault(x => x.m_bbsname == nowbbs && x.m_boardid == nowboard);
                        if(match==null)
                            continue;
                    }
                    // Matching runs on replace, not orgstr, so earlier replace rules affect later
                    // ones. If rule A turns "ab" into "x" and rule B targets "x", B also hits "ab"
                    // in the input.
                    if (replace.IndexOf(tmp.m_ngword) >= 0)
                    {
                        // ret keeps the last rule that hit. After several replace hits, the
                        // returned rule is the last one in list order.
                        ret = tmp;
                        switch (ret.m_process)
                        {
                            case PROCESS_REPLACE:
                                // String.Replace substitutes every occurrence, not just the first.
                                replace = replace.Replace(tmp.m_ngword,tmp.m_repword);
                                break;
                            case PROCESS_TRANSPARENT:
                                // Transparent stops the scan but leaves replace unchanged. What
                                // transparent means is left to the callers, which here substitute
                                // "".
                                brk = true;
                                break;
                            case PROCESS_REMOVE:
                                // Remove empties the text and stops the scan, so later rules never
                                // see it.
                                replace = "";
                                brk = true;
                                break;
                            // A process number outside 1–3 leaves the text unchanged but still
                            // becomes the returned rule, and scanning continues.
                            default:
                                break;

                        }
                        if (brk == true)
                            break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// ＮＧワード定義ファイル読み込み
        /// </summary>
        /// <param name="filename">XMLファイル名</param>
        /// <returns>true:成功/false:失敗</returns>
        public static bool readngwordxml(string filename)
        {
            if (File.Exists(filename) == false)
            {
                // A missing file is not an error. It yields an empty rule set and returns true, so
                // matching can start safely.
                m_ngword = new NGWORDDEFINE();    // ファイル未設定なので作成

                return true;
            }

            FileStream fs = null;
            bool ret = false;
            try
            {
                // FileMode.Open fails if the file vanished after the Exists check. The catch below
                // handles that case.
                fs = new FileStream(filename, FileMode.Open);
                // XmlSerializerオブジェクトを作成
                XmlSerializer serializer = new XmlSerializer(typeof(NGWORDDEFINE));

                // シリアライズしたオブジェクトをDeserializeメソッドで復元
                m_ngword = (NGWORDDEFINE)serializer.Deserialize(fs);
                ret = true;
            }
            catch (Exception ex)
            {
                // On any failure a message box is shown and m_ngword is not assigned. It keeps its
                // previous value, which is still null if nothing was loaded before.
                MessageBox.Show(string.Format("ＮＧワード定義の読み込みに失敗しました\n({0})\n\n{1}\n{2}", filename, ex.Message, ex.GetType()),
                    "z1v");
                ret = false;
            }
            // The stream is closed on both the success and failure paths before the result is
            // returned.
            if(fs!=null)
                fs.Close();

            if (ret == false)
                return false;

            return true;
        }
        /// <summary>
        /// ＮＧワード定義ファイル書き込み
        /// </summary>
        /// <param name="filename">XMLファイル名</param>
        /// <returns>true:成功/false:失敗</returns>
        public static bool writengwordxml(string filename)
        {
            FileStream fs = null;
            bool ret = false;
            try
            {
                // FileMode.Create truncates an existing file at once, so an exception during
                // Serialize leaves the file empty or partial.
                fs = new FileStream(filename, FileMode.Create);
                // XmlSerializerオブジェクトを作成
                XmlSerializer serializer = new XmlSerializer(typeof(NGWORDDEFINE));
                // Serializes the current in-memory rule set with the namespace settings held in
                // App.m_xmlns.
                serializer.Serialize(fs, m_ngword, App.m_xmlns);
                ret = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("ＮＧワード定義の書き込みに失敗しました\n({0})\n\n{1}\n{2}", filename, ex.Message, ex.GetType()),
                    "z1v");
                ret = false;
            }
            if (fs != null)
                fs.Close();

            if (ret == false)
                return false;

            return true;
        }

        /// <summary>
        /// スレタイ・板名をNGワード＆表示類の処理にしたがって整形する。
        /// </summary>
        /// <param name="title">整形対象の文字列</param>
        /// <param name="bbsname">掲示板名</param>
        /// <param name="htmldecode">true:HtmlDecodeする</param>
        /// <param name="remove">true:removeが指定されたとき</param>
        /// <returns>整形した文字列（リモ板などの例外は除く）</returns>
        public static string ngwtitle(string title,string bbsname,bool htmldecode,out bool remove)
        {
            remove = false;
            // Null or whitespace-only titles are returned unchanged, without matching or decoding.
            if (title == null || title.Trim().Length == 0)
                return title;
            NGWORDDATA match;
            string repword;
            // No board id is passed, so ngword skips the board check. Board-limited rules apply to
            // every title, whatever bbsname is.
            match = NGWORD.ngword(title, bbsname, null,NGWORD.PLACE_THREADTITLE, out repword);
            if (match != null)
            {
                if (match.m_process == NGWORD.PROCESS_REMOVE)
                    remove = true;
                if (match.m_process == NGWORD.PROCESS_TRANSPARENT)
                    repword = "";
            }
            // A remove or transparent hit, or a replacement that yields "", returns "" at once
            // without HTML decoding.
            if(remove==true || repword=="")
            {
                return repword;
            }
            if (htmldecode==true)
                repword = ASSIST.htmldecode(repword);
            return repword;
        }

        /// <summary>
        /// スレタイ・板名をNGワード＆表示類の処理にしたがって整形する。
        /// </summary>
        /// <param name="title">整形対象の文字列</param>
        /// <param name="bbsname">掲示板名</param>
        /// <param name="htmldecode">true:HtmlDecodeする</param>
        /// <returns>整形した文字列（リモ板などの例外は除く）</returns>
        public static string ngwtitle(string title, string bbsname, bool htmldecode)
        {
            bool dm;
            // Discards the remove flag. A remove hit still returns "", so callers cannot tell it
            // apart from a transparent hit.
            return ngwtitle(title,bbsname,htmldecode,out dm);
        }

        /// <summary>
        /// 板名をNGワード＆表示類の処理にしたがって整形する。
        /// </summary>
        /// <param name="bbsname">bbsname</param>
        /// <param name="boardname">整形対象の板名</param>
        /// <param name="remove">true:removeが指定されたとき</param>
        /// <returns>NGワードで整形した文字列</returns>
        public static string ngwboardname(string bbsname,string boardname,out bool remove)
        {
            remove = false;
            NGWORDDATA match;
            string repword;
            // boardname is not checked first. A null or empty name makes ngword return no match
            // with repword equal to the input.
            match = NGWORD.ngword(boardname,bbsname,null,NGWORD.PLACE_BOARDNAME, out repword);
            if (match != null)
            {
                if (match.m_process == NGWORD.PROCESS_REMOVE)
                    remove = true;
                if (match.m_process == NGWORD.PROCESS_TRANSPARENT)
                    repword = "";
            }
            return repword;
        }
        /// <summary>
        /// 板名をNGワード＆表示類の処理にしたがって整形する。
        /// </summary>
        /// <param name="bbsname">bbsname</param>
        /// <param name="boardname">整形対象の板名</param>
        /// <returns>NGワードで整形した文字列</returns>
        public static string ngwboardname(string bbsname,string boardname)
        {
            bool rm;
            return ngwboardname(bbsname,boardname,out rm);
        }

        /// <summary>
        /// サーバー名をNGワード＆表示類の処理にしたがって整形する。
        /// </summary>
        /// <param name="bbsname">bbsname</param>
        /// <param name="servername">対象のサーバー名</param>
        /// <returns>NGワードで整形した文字列</returns>
        public static string ngwservername(string bbsname,string servername)
        {
            string repword;
            // PLACE_ALL lets every rule with any low-byte target bit act on server names.
            NGWORDDATA match = NGWORD.ngword(servername, bbsname, null, NGWORD.PLACE_ALL, out repword);
            if (match != null && match.m_process == NGWORD.PROCESS_TRANSPARENT)
                repword = "";
            return repword;
        }

        /// <summary>
        /// 日時文字列のNGワードを整形する。
        /// </summary>
        /// <param name="datetime">対象の日時文字列</param>
        /// <returns>NGワードで整形した文字列</returns>
        public static string ngwdatetime(string datetime)
        {
            string repword;
            // PLACE_IDTIME has the same value as PLACE_MAIL (64), so rules marked for either one
            // apply here.
            NGWORDDATA match = NGWORD.ngword(datetime, null, null, NGWORD.PLACE_IDTIME, out repword);
            if (match != null && match.m_process == NGWORD.PROCESS_TRANSPARENT)
                repword = "";
            return repword;
        }

        /// <summary>
        /// 掲示板名のNGワードを整形する。
        /// </summary>
        /// <param name="bbsname">対象の掲示板名</param>
        /// <returns>NGワードで整形した文字列</returns>
        public static string ngwbbsname(string bbsname)
        {
            if (bbsname == null || bbsname.Trim().Length == 0)
                bbsname = "2ch.sc";
            string repword;
            NGWORDDATA match = NGWORD.ngword(bbsname, null, null, NGWORD.PLACE_IDTIME, out repword);
            if (match != null && match.m_process == NGWORD.PROCESS_TRANSPARENT)
                repword = "";
            return repword;
        }

        /// <summary>
        /// NGワード設定用ダイアログを開く
        /// </summary>
        public static void ngwdialog()
        {
            // The dialog edits a VAL_NGWORDDLG built from m_ngword. The edits are written back
            // through val.update only when the dialog ends with m_ok true. Saving to file is not
            // done here.
            VAL_NGWORDDLG val = new VAL_NGWORDDLG(m_ngword);
            m_ngwdialog = new DLG_NGWORD(val,App.m_main);
            m_ngwdialog.ShowDialog();
            if (val.m_ok == false)
                return;
            val.update(m_ngword);
        }
    }

    /// <summary>
    /// NGワード格納用のＸＭＬデータ
    /// </summary>
    public class NGWORDDEFINE
    {
        /// <summary>
        /// NGワード定義テーブル
        /// </summary>
        [XmlElement("ngword")]
        public System.Collections.ObjectModel.ObservableCollection<NGWORDDATA> m_list
        {
            get;
            set;
        }

        /// <summary>
        /// 基本のコンストラクタ
        /// </summary>
        public NGWORDDEFINE()
        {
            m_list = new System.Collections.ObjectModel.ObservableCollection<NGWORDDATA>();
        }

        /// <summary>
        /// 複製作成
        /// </summary>
        /// <param name="cf">複製元</param>
        public NGWORDDEFINE(NGWORDDEFINE cf)
        {
            // Deep copy: each rule is cloned through the NGWORDDATA copy constructor, so editing
            // the copy does not touch cf.
            m_list = new System.Collections.ObjectModel.ObservableCollection<NGWORDDATA>();
            foreach(var tmp in cf.m_list)
            {
                m_list.Add(new NGWORDDATA(tmp));
            }
        }

        /// <summary>
        /// 設定値の比較
        /// </summary>
        /// <param name="dst">比較対象</param>
        /// <returns>true:同じ/false:違う</returns>
        public bool isequal(NGWORDDEFINE dst)
        {
            if (m_list.Count != dst.m_list.Count)
                return false;

            int i = 0;
            for(i = 0; i < m_list.Count; i++)
            {
                // Rules are compared by position and include the enable flag. The same rules in a
                // different order count as different.
                if (m_list[i].isequal(dst.m_list[i],true) == false)
                    break;
            }
            if (i < m_list.Count)
                return false;
            return true;
        }       

        /// <summary>
        /// 設定値の比較
        /// </summary>
        /// <param name="dst">比較対象</param>
        /// <returns>true:同じ/false:違う</returns>
        public bool isequal(System.Collections.ObjectModel.ObservableCollection<NGWORDDATA> dst,bool withenable)
        {
            if (m_list.Count != dst.Count)
                return false;

            bool hit = true;
            for (int i = 0; i < m_list.Count; i++)
            {
                // With withenable false, rules that differ only in m_enable still compare equal.
                if (m_list[i].isequal(dst[i],withenable) == false)
                {
                    hit = false;
                    break;
                }
            }
            return hit;
        }
    }

    /// <summary>
    /// ＮＧワード格納用のＸＭＬデータ
    /// </summary>
    public class NGWORDDATA : VMBASE
    {
        /// <summary>
        /// 有効・無効
        /// </summary>
        private bool _enable__;
        /// <summary>
        /// 有効・無効
        /// </summary>
        [XmlAttribute("enable")]
        public bool m_enable
        {
            get { return _enable__; }
            set { _enable__ = value; OnPropertyChanged(() => m_enable); }
        }

        /// <summary>
        /// 正規表現
        /// </summary>
        private bool _regexp__;
        /// <summary>
        /// 正規表現
        /// </summary>
        [XmlAttribute("regexp")]
        public bool m_regexp
        {
            get { return _regexp__; }
            set
            {
                _regexp__ = value; OnPropertyChanged(() => m_regexp);
                // m_tooltip is computed from this value, so it is re-raised here so a bound
                // tooltip refreshes.
                OnPropertyChanged(() => m_tooltip);
            }
        }

        /// <summary>
        /// 対象スレッド
        /// </summary>
        private string _title__;
        /// <summary>
        /// 対象スレッド
        /// </summary>
        [XmlAttribute("title")]
        public string m_title
        {
            get { return _title__; }
            set { _title__ = value; OnPropertyChanged(() => m_title); }
        }
        /// <summary>
        /// 適用場所
        /// </summary>
        private ushort _target__;
        /// <summary>
        /// 適用場所
        /// </summary>
        [XmlAttribute("target")]
        public ushort m_target
        {
            get { return _target__; }
            set
            {
                _target__ = value; OnPropertyChanged(() => m_target);
                OnPropertyChanged(() => m_tooltip);
            }
        }
        /// <summary>
        /// NGワード
        /// </summary>
        private string _ngword__;
        /// <summary>
        /// NGワード
        /// </summary>
        [XmlAttribute("ngword")]
        public string m_ngword
        {
            get { return _ngword__; }
            set
            {
                _ngword__ = value;
                OnPropertyChanged(() => m_ngword);
                OnPropertyChanged(() => m_tooltip);
            }
        }
        /// <summary>
        /// 処理方法
        /// </summary>
        private int _process__;
        /// <summary>
        /// 処理方法
        /// </summary>
        [XmlAttribute("process")]
        public int m_process
        {
            get { return _process__; }
            set
            {
                _process__ = value;
                OnPropertyChanged(() => m_process);
                OnPropertyChanged(() => m_tooltip);
            }
        }
        /// <summary>
        /// 置き換え文字列
        /// </summary>
        private string _repword__;
        /// <summary>
        /// 置き換え文字列
        /// </summary>
        [XmlAttribute("repword")]
        public string m_repword
        {
            get { return _repword__; }
            set
            {
                _repword__ = value;
                OnPropertyChanged(() => m_repword);
                OnPropertyChanged(() => m_tooltip);
            }
        }
        /// <summary>
        /// ignorecase
        /// </summary>
        private bool _ignorecase__;
        /// <summary>
        /// キーワードを大文字小文字同一視
        /// </summary>
        [XmlAttribute("ignorecase")]
        public bool m_ignorecase
        {
            get { return _ignorecase__; }
            set
            {
                _ignorecase__ = value;
                OnPropertyChanged(() => m_ignorecase);
                OnPropertyChanged(() => m_tooltip);
            }
        }
        /// <summary>
        /// ignorezh
        /// </summary>
        private bool _ignorezh__;
        /// <summary>
        /// キーワードを全角半角同一視
        /// </summary>
        [XmlAttribute("ignorezh")]
        public bool m_ignorezh
        {
            get { return _ignorezh__; }
            set
            {
                _ignorezh__ = value;
                OnPropertyChanged(() => m_ignorezh);
                OnPropertyChanged(() => m_tooltip);
            }
        }
        /// <summary>
        /// 対象板は有効にする
        /// </summary>
        private bool _enabletgtboard__;
        /// <summary>
        /// 対象板は有効にする
        /// </summary>
        [XmlAttribute("enabletargetboard")]
        public bool m_enabletgtboard
        {
            get { return _enabletgtboard__; }
            set
            {
                _enabletgtboard__ = value;
                // Unlike the other settings, this one does not raise m_tooltip, because the
                // tooltip text does not show it.
                OnPropertyChanged(() => m_enabletgtboard);
            }
        }
        /// <summary>
        /// 有効な板リスト
        /// </summary>
        [XmlElement("boardlist")]
        public System.Collections.ObjectModel.ObservableCollection<string> m_board
        {
            // The serialized board list. storefromenableboard writes each entry as
            // "boardid/bbsname", and converttoenableboard also accepts a bare "boardid", which it
            // treats as "2ch.sc".
            get;
            set;
        }

        /// <summary>
        /// Listviewに表示するタイトルバー付きのリスト
        /// </summary>
        [XmlIgnore]
        public LISTEX<BOARDENABLELIST> m_enableboard
        {
            // Not serialized. It is rebuilt from m_board by converttoenableboard, and ngword reads
            // it for board restrictions.
            get;
            set;
        }

        /// <summary>
        /// 行No
        /// </summary>
        private int _no__;
        /// <summary>
        /// 行No
        /// </summary>
        [XmlIgnore]
        public int m_no
        {
            get { return _no__; }
            set { _no__ = value; OnPropertyChanged(() => m_no); }
        }

        /// <summary>
        /// Listview用のツールチップ
        /// </summary>
        [XmlIgnore]
        public string m_tooltip
        {
            get
            {
                // The text is rebuilt on every read. It lists the word, any of the regexp, case
                // and width options, the process name, and each place whose bit is set.
                string str = "";
                str += "\n対象語句　　: " + m_ngword;

                if (m_regexp == true|| m_ignorecase==true || m_ignorezh==true)
                {
                    string itm="";
                    if (m_regexp == true)
                    {
                        itm = "正規表現";
                    }
                    if (m_ignorecase == true)
                    {
                        if (itm.Length > 0)
                            itm += "・";
                        itm += "大文字小文字同一視";
                    }
                    if (m_ignorezh == true)
                    {
                        if (itm.Length > 0)
                            itm += "・";
                        itm += "全角半角同一視";
                    }
                    str += "\n　　　　　 　　(" + itm + ")";
                }

                str += "\n処理方法　　: ";
                // A process number not found in m_processlist shows an error line instead of a
                // name.
                var match = NGWORD.m_processlist.FirstOrDefault(x => x.m_no == m_process);
                if (match != null)
                {
                    str += match.m_name;
                }
                else
                {
                    str += "*** エラーが発生しています ***";
                }
                if(m_process==NGWORD.PROCESS_REPLACE)
                {
                    str += "\n置換文字列 : "+m_repword;
                }

                str += "\n";

                str += "\n適用箇所 : ";
                if ((m_target & NGWORD.PLACE_BOARDNAME) != 0)
                    str += "\n　　板名";
                if ((m_target & NGWORD.PLACE_THREADTITLE) != 0)
                    str += "\n　　スレタイ";
                // The handle-name bit and the ID/time bit share one line, so either one prints it
                // once.
                if ((m_target & (NGWORD.PLACE_HANDLENAME | NGWORD.PLACE_IDTIME)) != 0)
                    str += "\n　　HN/日時/ID/メール";
                if ((m_target & NGWORD.PLACE_WRITERES) != 0)
                    str += "\n　　書き込み内容";
                // This line appears only when the target is exactly 255, not when merely several
                // bits are set.
                if (m_target == NGWORD.PLACE_ALL)
                    str += "\n　　その他";

                str += "\n";

                return str;
            }
            // The setter exists for binding and discards any assigned value.
            set
            {
            }
        }

        /// <summary>
        /// 基本のコンストラクタ
        /// </summary>
        public NGWORDDATA()
            :base()
        {
            init();
            // m_board is empty at this point, so this only starts m_enableboard empty.
            // XmlSerializer fills m_board later; after loading, MainWindow.startapp converts each
            // rule once the board list exists.
            converttoenableboard();

        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="ngw">複製元</param>
        public NGWORDDATA(NGWORDDATA ngw)
            :base()
        {
            // init must run before copyto, because converttoenableboard clears m_enableboard and
            // needs it non-null.
            init();
            ngw.copyto(this);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void init()
        {
            m_board = new System.Collections.ObjectModel.ObservableCollection<string>();
            m_enableboard = new LISTEX<BOARDENABLELIST>();
        }

        /// <summary>
        /// 複製作成
        /// </summary>
        /// <param name="to">複製先</param>
        public void copyto(NGWORDDATA to)
        {
            to.m_enable = m_enable;
            to.m_regexp = m_regexp;
            to.m_title = m_title;
            to.m_ngword = m_ngword;
            to.m_repword = m_repword;
            to.m_process = m_process;
            to.m_target = m_target;
            to.m_ignorecase = m_ignorecase;
            to.m_ignorezh = m_ignorezh;
            to.m_enabletgtboard = m_enabletgtboard;
            // The strings are copied into the target's own collection, so the two rules never
            // share a board list.
            if (to.m_board == null)
                to.m_board = new System.Collections.ObjectModel.ObservableCollection<string>();
            to.m_board.Clear();
            if (m_board != null && m_board.Count>0)
            {
                foreach (var tmp in m_board)
                {
                    to.m_board.Add(tmp);
                }
            }
            // 複製先の板リストを m_board から作り直す
            to.converttoenableboard();
        }

        /// <summary>
        /// 複製作成
        /// </summary>
        /// <param name="from">複製元</param>
        public void copyfrom(NGWORDDATA from)
        {
            from.copyto(this);
        }

        /// <summary>
        /// 設定値の比較
        /// </summary>
        /// <param name="dst">比較対象</param>
        /// <returns>true:同じ/false:違う</returns>
        public bool isequal(NGWORDDATA dst,bool withenable)
        {
            bool ret = false;

            // Everything except m_enable, m_no and m_enableboard is compared here. m_enable is
            // checked after the board loop only when withenable is true.
            if (m_regexp == dst.m_regexp && m_title == dst.m_title && m_ngword == dst.m_ngword && m_repword == dst.m_repword
                && m_target == dst.m_target && m_process == dst.m_process && m_enabletgtboard == dst.m_enabletgtboard &&
                 m_ignorecase == dst.m_ignorecase && m_ignorezh == dst.m_ignorezh && m_board.Count == dst.m_board.Count)
            {
                int i = 0;
                for (; i < m_board.Count; i++)
                {
                    if (m_board[i] != dst.m_board[i])
                    {
                        // Entries that differ as strings are compared as board and bbs parts, with
                        // a missing bbs part counted as "2ch.sc". For example, "news" and
                        // "news/2ch.sc" are equal.
                        List<string> spla = m_board[i].Split('/').ToList();
                        if (spla.Count == 1)
                            spla.Add("2ch.sc");

                        List<string> splb = dst.m_board[i].Split('/').ToList();
                        if (splb.Count == 1)
                            splb.Add("2ch.sc");

                        if (spla.Count != splb.Count || spla[0] != splb[0] || spla[1] != splb[1])
                        {
                            break;
                        }
                    }
                }
                // i reaches the count only when no board pair broke the loop.
                if (i >= m_board.Count)
                {
                    if(withenable==false || m_enable==dst.m_enable)
                        ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// クリア（未設定化）
        /// </summary>
        public void clear()
        {
            m_enable = false;
            m_regexp = false;
            m_title = "";
            m_ngword = null;
            m_repword = null;
            // A cleared rule is not active: m_enable is false and target 0 matches no place, even
            // though the process is set to replace.
            m_process = NGWORD.PROCESS_REPLACE;
            m_target = 0;
            m_ignorecase = false;
            m_ignorezh = false;
            m_enabletgtboard = false;
            if (m_board != null)
                m_board.Clear();
            if (m_enableboard != null)
                m_enableboard.Clear();
        }

        /// <summary>
        /// m_boardをm_enableboardに変換する
        /// </summary>
        public void converttoenableboard()
        {
            // m_enableboard is always cleared first, so no stale entry survives an early return.
            m_enableboard.Clear();
            if (m_board == null || m_board.Count == 0)
                return;

            // m_boardを変換
            var defbbs = App.m_boardclass.getsupportbbsbyname("2ch.sc");
            // If "2ch.sc" is not registered, m_enableboard stays empty. ngword then treats the
            // rule as not limited to any board.
            if(defbbs==null)
                return;

            foreach(var tmp in m_board)
            {
                if (tmp == null || tmp.Trim().Length == 0)
                    continue;
                string[] spl = tmp.Split('/');
                if (spl == null || spl.Length == 0)
                    continue;

                // 掲示板を与える
                SUPPORTBBS sb=defbbs;
                // An unknown bbs name falls back to "2ch.sc" rather than dropping the entry.
                if (spl.Length>1)
                {
                    sb = App.m_boardclass.getsupportbbsbyname(spl[1]);
                    if (sb == null)
                        sb = defbbs;
                }

                // boardがあるか確認
                var brd = sb.m_boardlist.FirstOrDefault(x => x.m_boardid == spl[0]);
                // Boards not found are skipped silently. A later storefromenableboard therefore
                // drops them from m_board as well.
                if (brd == null)
                    continue;

                // 板名を取得して、BOARDENABLELISTを変換
                BOARDDATA board = sb.getboardbyid(spl[0]);
                if(board!=null)
                    m_enableboard.Add(new BOARDENABLELIST(spl[0],board.getboardname(false),sb.m_name));
            }

        }

        /// <summary>
        /// m_enableboardをm_boardに変換する
        /// </summary>
        public void storefromenableboard()
        {
            // m_board is rebuilt entirely from m_enableboard, so each entry comes out in
            // "boardid/bbsname" form, such as "news/2ch.sc".
            m_board.Clear();
            if (m_enableboard == null || m_enableboard.Count == 0)
                return;

            foreach(var tmp in m_enableboard)
            {
                m_board.Add(tmp.m_boardid + "/" + tmp.m_bbsname);
            }
        }
    }
}
