/*
 * Keeps a thread history list together with its search history, search options and column widths,
 * serialized to XML as attributes and elements. New entries are inserted at index 0, so the list
 * runs from the newest entry to the oldest; regist and addsearchhist trim from the end to keep the
 * configured maximum. After each insert or removal, updateseqno renumbers the entries to match
 * their index. search walks the list from a given row, records the query in the search history,
 * and may ask the user whether to wrap. Deleting, duplicate checks, the color dialog and
 * column-width sync all work on the same m_list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace talrinix
{
    /// <summary>
    /// Holds a shared menu identifier string whose value matches its own field name.
    /// </summary>
    public class THREADHIST
    {

        public static string MENU_DELDUP0 = "MENU_DELDUP0";
    }


    /// <summary>
    /// スレッド履歴の基本クラス
    /// 履歴と設定をXMLファイルに保存する
    /// </summary>
    public class THREADHIST_BASE : VMBASE
    {
        /// <summary>
        /// Sets every option to off or unlimited, except title search, which is on. Column widths
        /// start at -1, which setheaderxd turns into automatic width. m_modified starts as true.
        /// </summary>
        public THREADHIST_BASE()
        {
            m_logmax = 0;
            m_sameskip = false;

            m_searchhistmax = 0;
            m_regular = false;
            m_searchtitle = true;
            m_searchid = m_searchname = m_searchserver = m_searchdate = false;
            //列幅は未設定
            m_datexd = m_bbsxd = m_boardxd = -1;

            m_modified = true;

            m_list = new ObservableCollection<THREADHIST_DATA>();
            m_hist = new ObservableCollection<string>();
        }

        /// <summary>
        /// 履歴の最大件数(0以下なら無制限)
        /// </summary>
        [XmlAttribute("logmax")]
        public int m_logmax
        {
            get { return _logmax__; }
            // Each setter raises OnPropertyChanged for its own property, so bound controls
            // refresh; the other properties below follow the same pattern.
            set { _logmax__ = value; OnPropertyChanged(() => m_logmax); }
        }
        int _logmax__;

        /// <summary>
        /// 同じスレッドは新しい1件だけ残す
        /// </summary>
        [XmlAttribute("sameskip")]
        public bool m_sameskip
        {
            get { return _sameskip__; }
            set { _sameskip__ = value; OnPropertyChanged(() => m_sameskip); }
        }
        bool _sameskip__;


        /// <summary>
        /// 履歴リスト
        /// </summary>
        [XmlElement("hist")]
        public ObservableCollection<THREADHIST_DATA> m_list { set; get; }


        /// <summary>
        /// 検索履歴の最大件数
        /// </summary>
        [XmlAttribute("searchhistmax")]
        public int m_searchhistmax
        {
            get { return _searchhistmax__; }
            set { _searchhistmax__ = value; OnPropertyChanged(() => m_searchhistmax); }
        }
        int _searchhistmax__;

        /// <summary>
        /// Search strings, newest first; addsearchhist keeps entries unique.
        /// </summary>
        [XmlElement("search")]
        public ObservableCollection<string> m_hist { set; get; }

        [XmlAttribute("regular")]
        public bool m_regular
        {
            get { return _regular__; }
            set { _regular__ = value; OnPropertyChanged(() => m_regular); }
        }
        bool _regular__;

        [XmlAttribute("searchtitle")]
        public bool m_searchtitle
        {
            get { return _searchtitle__; }
            set { _searchtitle__ = value; OnPropertyChanged(() => m_searchtitle); }
        }
        bool _searchtitle__;
        [XmlAttribute("searchboardid")]
        public bool m_searchid
        {
            get { return _searchid__; }
            set { _searchid__ = value; OnPropertyChanged(() => m_searchid); }
        }
        bool _searchid__;

        [XmlAttribute("searchboardname")]
        public bool m_searchname
        {
            get { return _searchname__; }
            set { _searchname__ = value; OnPropertyChanged(() => m_searchname); }
        }
        bool _searchname__;

        [XmlAttribute("searchservername")]
        public bool m_searchserver
        {
            get { return _searchserver__; }
            set { _searchserver__ = value; OnPropertyChanged(() => m_searchserver); }
        }
        bool _searchserver__;

        [XmlAttribute("searchdate")]
        public bool m_searchdate
        {
            get { return _searchdate__; }
            set { _searchdate__ = value; OnPropertyChanged(() => m_searchdate); }
        }
        bool _searchdate__;

        /// <summary>
        /// Widths of the first three grid columns; -1 means automatic width, and setheaderxd and
        /// updateheaderxd convert between these values and the columns.
        /// </summary>
        [XmlElement("datexd")]
        public double m_datexd = -1;
        [XmlElement("bbsxd")]
        public double m_bbsxd = -1;
        [XmlElement("boardxd")]
        public double m_boardxd = -1;


        /// <summary>
        /// Not written to XML. The constructor and regist set it to true, and copyto copies it.
        /// </summary>
        [XmlIgnore]
        public bool m_modified;

        /// <summary>
        /// Copies the options and both lists into tgt. Column widths are not part of the copy, so
        /// tgt keeps its own.
        /// </summary>
        public void copyto(THREADHIST_BASE tgt)
        {
            tgt.m_logmax = m_logmax;
            tgt.m_sameskip = m_sameskip;
            tgt.m_searchhistmax = m_searchhistmax;
            tgt.m_regular = m_regular;
            tgt.m_searchtitle = m_searchtitle;
            tgt.m_searchid = m_searchid;
            tgt.m_searchname = m_searchname;
            tgt.m_searchserver = m_searchserver;
            tgt.m_searchdate = m_searchdate;
            tgt.m_modified = m_modified;
            // Replaces tgt's entries with new THREADHIST_DATA objects built from this list's
            // entries, so the two lists never hold the same objects, and then renumbers tgt.
            copytolist(tgt);
            tgt.m_hist.Clear();
            foreach (string col in m_hist)
            {
                tgt.m_hist.Add(col);
            }
        }
        public void copytolist(THREADHIST_BASE tgt)
        {
            tgt.m_list.Clear();
            foreach (THREADHIST_DATA col in m_list)
            {
                tgt.m_list.Add(new THREADHIST_DATA(col));
            }
            tgt.updateseqno();
        }


        /// <summary>
        /// Sets each entry's m_no to its current index. Without this call after inserts and
        /// removals, the numbers would no longer match positions.
        /// </summary>
        public void updateseqno()
        {
            for (int i = 0; i < m_list.Count; i++)
            {
                m_list[i].m_no = i;
            }
        }

        /// <summary>
        /// Adds a visit at the top of the list and returns the timestamp stored in it. Example:
        /// m_logmax 3 and list [A,B,C]. Registering A with m_sameskip gives [B,C], then [A',B,C],
        /// with no trim. Without m_sameskip it gives [A',A,B,C], and C is removed.
        /// </summary>
        public DateTime regist(string bbsname, string boardid, ulong datno, string title, bool isnewthread, bool iswritehist)
        {
            if (m_sameskip)
            {
                //同じスレッドの履歴を削除

                while (true)
                {
                    THREADHIST_DATA dup = m_list.FirstOrDefault(t => t.m_bbsname == bbsname && t.m_boardid == boardid && t.m_datno == datno);
                    if (dup == null)
                    {
                        break;
                    }
                    m_list.Remove(dup);
                }
            }
            DateTime now = DateTime.Now;
            m_list.Insert(0, new THREADHIST_DATA(now, bbsname, boardid, datno, title, isnewthread, iswritehist));

            // A limit of 0 or less means no trimming.
            if (m_logmax > 0)
            {
                //古いものから削除
                while (m_list.Count > m_logmax)
                {
                    m_list.RemoveAt(m_list.Count - 1);
                }
            }

            updateseqno();
            m_modified = true;
            return now;
        }

        /// <summary>
        /// 検索文字列を履歴に追加
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool addsearchhist(string text)
        {
            // When text is already first, nothing changes, so repeating a search leaves the
            // history as it is.
            if (m_hist.Count > 0 && m_hist[0] == text)
            {
                return true;
            }

            //同じ文字列を削除
            while (true)
            {
                if (m_hist.IndexOf(text) < 0)
                {
                    break;
                }
                m_hist.Remove(text);
            }

            m_hist.Insert(0, text);

            if (m_searchhistmax > 0)
            {
                //古いものから削除
                while (m_hist.Count > m_searchhistmax)
                {
                    m_hist.RemoveAt(m_hist.Count - 1);
                }
            }

            return true;
        }


        /// <summary>
        /// 履歴を検索
        /// </summary>
        /// <param name="text">検索文字列</param>
        /// <param name="dirup"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int search(string text, bool dirup, int pos)
        {
            if (text == null || text.Length == 0)
            {
                return -1;
            }
            int size = m_list.Count;
            if (size == 0)
            {
                return -1;
            }
            int cnt;    //残りの検索件数
            bool isfirst;     //最初の1件は位置を進めない
            bool isfound = true;

            // With no field selected, the user is told and -1 is returned before the text reaches
            // the search history.
            if (!(m_searchtitle||m_searchid||m_searchname || m_searchserver|| m_searchdate))
            {
                isfound = false;
            }

            if (!isfound)
            {
                MessageBox.Show("検索条件が指定されていません", "z1v");
                return -1;
            }

            // The query is recorded even when no row matches.
            addsearchhist(text);

            //検索開始位置を決める
            isfirst = false;
            // cnt limits the loop to one visit per row, so a search with no match ends after one
            // full pass instead of looping.
            cnt = size;
            isfound = false;
            if (pos < 0)
            {
                //位置指定なし
                if (dirup)
                {
                    pos = size - 1; ;
                }
                else
                {
                    pos = 0;
                }
                isfirst = true;   //最初
            }

            do
            {
                if (isfirst == true)
                {
                    isfirst = false;     //最初のみ

                }
                else if (dirup)
                {
                    if (pos > 0)
                    {
                        pos--;
                    }
                    else
                    {
                        if (MessageBox.Show("最上段まで検索しました。"
                            + "最下段へ移動しますか", "z1v", MessageBoxButton.YesNo)
                            ==MessageBoxResult.No)
                        {
                            // Answering No ends the search with isfound still false, so -1 is
                            // returned.
                            break;
                        }
                        pos = size - 1;
                    }
                }
                else
                {
                    if (pos < size - 1)
                    {
                        pos++;
                    }
                    else
                    {
                        if (MessageBox.Show("最下段まで検索しました。"
                            + "最上段へ移動しますか", "z1v", MessageBoxButton.YesNo)
                            == MessageBoxResult.No)
                        {
                            break;
                        }
                        pos = 0;
                    }
                }

                // The fields are tried in a fixed order, and the first field that matches ends the
                // loop with pos on that row.
                string val;
                if (m_searchtitle)
                {
                    //タイトル

                    val = m_list[pos].m_title;
                    isfound = GENERAL.searchstring(m_regular, val, text, true, true, false);
                    if (isfound)
                    {
                        break;
                    }
                }
                if (m_searchid)
                {
                    val = m_list[pos].m_boardid;
                    isfound = GENERAL.searchstring(m_regular, val, text, true, true, false);
                    if (isfound)
                    {
                        break;
                    }
                }
                if (m_searchname)
                {
                    // The board name is looked up under two names in turn; when neither lookup
                    // returns a name, this field is skipped for the row.
                    val = App.m_boardclass.getboardnamebyid(m_list[pos].m_boardid, "2ch.sc", false, false);
                    if (val == null)
                    {
                        val = App.m_boardclass.getboardnamebyid(m_list[pos].m_boardid, "open2ch", false, false);
                    }

                    if (val != null)
                    {
                        //板名
                        isfound = GENERAL.searchstring(m_regular, val, text, true, true, false);
                        if (isfound)
                        {
                            break;
                        }
                    }
                }
                // The server name uses the same two-step lookup as the board name.
                if (m_searchserver)
                {
                    val = App.m_boardclass.getservernamebyid(m_list[pos].m_boardid, "2ch.sc", false);
                    if (val == null)
                    {
                        val = App.m_boardclass.getservernamebyid(m_list[pos].m_boardid, "open2ch", false);
                    }
                    if (val != null)
                    {
                        isfound = GENERAL.searchstring(m_regular, val, text, true, true, false);
                        if (isfound)
                        {
                            break;
                        }
                    }
                }

                if (m_searchdate)
                {
                    val = m_list[pos].m_datetime;
                    isfound = GENERAL.searchstring(m_regular, val, text, true, true, false);
                    if (isfound)
                    {
                        break;
                    }
                }

                //残り件数
                cnt--;

            } while (cnt != 0);


            // A row is found only when the loop left through a match.
            if (!isfound)
            {
                return -1;
            }
            return pos;
        }


        /// <summary>
        /// 履歴の削除
        /// </summary>
        /// <param name="tgt"></param>
        /// <param name="confirm"></param>
        public void deletehist(THREADHIST_DATA tgt, bool confirm)
        {
            // A null target does nothing. With confirm, the prompt shows the title as returned by
            // NGWORD.ngwtitle, and answering No leaves the list untouched.
            if (tgt == null)
            {
                return;
            }
            if (confirm)
            {
                string ttl = NGWORD.ngwtitle(tgt.m_title, tgt.m_bbsname, true);

                string msg = string.Format("この履歴を削除しますか\n({0})", ttl);
                if (MessageBox.Show(msg, "z1v", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // A removal failure, such as an entry no longer in the list (index -1), is reported to
            // the user instead of being passed on.
            try
            {
                m_list.RemoveAt(m_list.IndexOf(tgt));
            }
            catch (Exception ex)
            {
                string msg;
                msg = string.Format("削除する履歴が見つかりません\n({0}\n\n{1}\n{2})", NGWORD.ngwtitle(tgt.m_title, tgt.m_bbsname, true), ex.Message, ex.GetType());
                MessageBox.Show(msg, "z1v");
            }

            // Runs even after a failed removal, so the numbers match the list either way.
            updateseqno();
        }


        /// <summary>
        /// 重複した履歴の削除
        /// </summary>
        /// <param name="tgt"></param>
        public void deleteduphist(THREADHIST_DATA tgt, bool confirm)
        {
            // Removes every other entry with the same bbs, board and dat number, while tgt itself
            // stays. Example: [A1,B,A2] with tgt A2 removes A1 and leaves [B,A2].
            if (tgt == null)
            {
                return;
            }

            // Matches are collected first because removing from m_list during the foreach would
            // make the enumerator throw.
            List<THREADHIST_DATA> dels = new List<THREADHIST_DATA>();

            foreach (THREADHIST_DATA col in m_list)
            {
                if (col == tgt)
                {
                    continue;
                }
                if (col.m_bbsname != tgt.m_bbsname)
                {
                    continue;
                }
                if (col.m_boardid != tgt.m_boardid)
                {
                    continue;
                }
                if (col.m_datno != tgt.m_datno)
                {
                    continue;
                }
                dels.Add(col);
            }
            // With nothing to remove, the method returns before any confirmation; the "no
            // duplicates" notice appears only when confirm is true.
            if (dels.Count == 0)
            {
                if (confirm)
                {
                    MessageBox.Show("重複はありません", "z1v");
                }
                return;
            }

            if (confirm)
            {
                string ttl = NGWORD.ngwtitle(tgt.m_title, tgt.m_bbsname, true);

                string msg = string.Format("重複する履歴を削除しますか\n({0})", ttl);
                if (MessageBox.Show(msg, "z1v", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            foreach (THREADHIST_DATA col in dels)
            {
                m_list.Remove(col);
            }
            updateseqno();
        }


        /// <summary>
        /// 履歴の重複チェック
        /// </summary>
        /// <param name="tgt"></param>
        /// <returns></returns>
        public bool isdup(THREADHIST_DATA tgt)
        {
            // Identity comparison skips tgt itself; true means at least one other entry shares
            // tgt's bbs, board and dat number.
            bool b = false;

            foreach (THREADHIST_DATA col in m_list)
            {
                if (col == tgt)
                {
                    continue;
                }
                if (col.m_bbsname != tgt.m_bbsname)
                {
                    continue;
                }
                if (col.m_boardid != tgt.m_boardid)
                {
                    continue;
                }
                if (col.m_datno != tgt.m_datno)
                {
                    continue;
                }
                b = true;
                break;
            }
            return b;
        }

        /// <summary>
        /// 同じスレッドの履歴を検索
        /// </summary>
        /// <param name="bbsname"></param>
        /// <param name="boardid"></param>
        /// <param name="datno"></param>
        /// <returns></returns>
        public THREADHIST_DATA searchnewerhist(string bbsname, string boardid, ulong datno)
        {
            // Returns the first entry from the top that matches, or null. Because regist inserts
            // at index 0, this is the most recently registered visit of that thread.
            THREADHIST_DATA found = null;

            foreach (THREADHIST_DATA col in m_list)
            {
                if (col.m_bbsname != bbsname)
                {
                    continue;
                }
                if (col.m_boardid != boardid)
                {
                    continue;
                }
                if (col.m_datno != datno)
                {
                    continue;
                }
                found = col;
                break;
            }
            return found;
        }

        /// <summary>
        /// カラーダイアログで履歴の背景色を設定する
        /// キャンセルならfalseを返す
        /// </summary>
        /// <param name="tgt"></param>
        /// <returns></returns>
        public bool colordialog(THREADHIST_DATA tgt)
        {
            // The dialog is given val and fills it. m_ok and m_color are read from val after
            // ShowDialog returns, and the entry's color changes only on OK.
            DLG_COLORPICKER_VAL val = new DLG_COLORPICKER_VAL(tgt.m_colorstr);
            DLG_COLORPICKER dlg = new DLG_COLORPICKER(val);
            dlg.ShowDialog();

            if (val.m_ok == false)
            {
                return false;
            }
            tgt.m_colorstr = val.m_color;
            return true;
        }


        /// <summary>
        /// 列幅の設定
        /// </summary>
        /// <param name="cols"></param>
        public void setheaderxd(ObservableCollection<System.Windows.Controls.DataGridColumn> cols)
        {
            // Applies the stored widths to the first three columns in the order date, bbs, board;
            // with fewer than three columns, nothing changes.
            if (cols == null)
            {
                return;
            }
            if (cols.Count < 3)
            {
                return;
            }

            double xd;
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        xd = m_datexd;
                        break;
                    case 1:
                        xd = m_bbsxd;
                        break;
                    case 2:
                        xd = m_boardxd;
                        break;
                    default:
                        xd = -1;
                        break;
                }

                // A negative stored width, such as the initial -1, gives automatic width.
                if (xd < 0)
                {
                    cols[i].Width = DataGridLength.Auto;
                }
                else
                {
                    cols[i].Width = new DataGridLength(xd);
                }
            }
        }

        /// <summary>
        /// 列幅の更新
        /// </summary>
        /// <param name="cols"></param>
        public bool updateheaderxd(ObservableCollection<System.Windows.Controls.DataGridColumn> cols)
        {
            // Reads back the first three column widths and returns true if any stored value
            // changed. Automatic width is stored as -1. Example: Auto,120,80 against stored
            // -1,100,80 changes only m_bbsxd, to 120.
            if (cols == null)
            {
                return false;
            }
            if (cols.Count < 3)
            {
                return false;
            }
            bool changed = false;

            double xd;
            for (int i = 0; i <= 2; i++)
            {
                if (cols[i].Width.IsAuto)
                {
                    xd = -1;
                }
                else
                {
                    xd = cols[i].Width.Value;
                }
                switch (i)
                {
                    case 0:
                        if (m_datexd == xd)
                        {
                            // This continue skips to the next column, so an unchanged width does
                            // not set changed.
                            continue;
                        }
                        m_datexd = xd;
                        changed = true;
                        break;
                    case 1:
                        if (m_bbsxd == xd)
                        {
                            continue;
                        }
                        m_bbsxd = xd;
                        changed = true;
                        break;
                    case 2:
                        if (m_boardxd == xd)
                        {
                            continue;
                        }
                        m_boardxd = xd;
                        changed = true;
                        break;
                }
            }


            return changed;
        }
    }
}
