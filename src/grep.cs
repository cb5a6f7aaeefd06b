/*
 * Runs a grep over the locally saved .dat logs of the selected boards. GREPVAL holds the dialog's
 * state, and exec first moves the search word to the front of the history. gettargetfiles then
 * walks each enabled board's log directory, readdat parses each file into pairs of date field and
 * text, and searchres adds a GREPRESULT to m_list for each match. Problems are recorded in
 * m_errorlist. The work runs on exec's caller; the loops poll the volatile m_pause and m_abort
 * flags and now and then sleep and call GENERAL.doevents. The m_now* properties and m_fileno
 * expose progress while m_searching is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Web;

namespace talrinix
{
  //grepの履歴ファイル
  public class GREPDAT
  {
    const string FILE_GREPHIST = "grephist.xml";               //履歴ファイル名
  }

  //Extend用クラスのValue
  public class GREPVAL : VMBASE
  {
    /// <summary>
    /// TYPE_TITLE matches each thread's title once. TYPE_RES matches the cleaned body of every
    /// post.
    /// </summary>
    public const int TYPE_TITLE = 0;
    public const int TYPE_RES = 1;
    string _searchword__;
    public string m_searchword
    {
      get { return _searchword__; }
      set
      {
        _searchword__ = value;
        OnPropertyChanged(() => m_searchword);
      }
    }
    int _searchtype__;
    public int m_searchtype
    {
      get { return _searchtype__; }
      set
      {
        _searchtype__ = value;
        OnPropertyChanged(() => m_searchtype);
      }
    }
    bool _isregular__;
    public bool m_isregular
    {
      get { return _isregular__; }
      set
      {
        _isregular__ = value;
        OnPropertyChanged(() => m_isregular);
      }
    }
    public LISTEX<GREPHIST> m_hist { get; set; }               //grep履歴
    public LISTEX<BOARDENABLELIST> m_target { get; set; }            //exec - grep対象版
    public LISTEX<GREPRESULT> m_list { get; set; }             //exec - grep結果
    public LISTEX<DATETIMESTRING> m_errorlist { get; set; }            //exec - grep中のエラー
    /// <summary>
    /// These flags are volatile so the polling loops read a fresh value on each pass. A pause is a
    /// wait loop with 10 ms sleeps, and abort ends the wait as well as the search.
    /// </summary>
    public volatile bool m_pause;   //grep一時停止フラグ
    public volatile bool m_abort;   //grep中断フラグ
    /// <summary>
    /// exec sets this, and ismodified reports it.
    /// </summary>
    public bool m_modified;         //リスト再構築要求フラグ
    /// <summary>
    /// The board that init matched by site name and board ID. It stays null when no board was
    /// requested or none matched.
    /// </summary>
    public BOARDENABLELIST m_preselect;     //dlgでの初期設定板

    int _fileno__;
    public int m_fileno
    {
      get { return _fileno__; }
      set
      {
        _fileno__ = value;
        OnPropertyChanged(() => m_fileno);
      }
    }

    bool _searching__;
    public bool m_searching
    {
      get { return _searching__; }
      set
      {
        _searching__ = value;
        OnPropertyChanged(() => m_searching);
        // Both display strings are empty unless a search is running, so they must refresh whenever
        // this flag changes.
        OnPropertyChanged("m_nowboarddisp");            //表示更新
        OnPropertyChanged("m_nowdatnodisp");            //表示更新
      }
    }

    int _histmax__;
    public int m_histmax
    {
      get { return _histmax__; }
      set
      {
        _histmax__ = value;
        OnPropertyChanged(() => m_histmax);
      }
    }

    string _nowbbsname__;
    string _nowboardid__;
    string _nowboardname__;
    int _nowboardfileno__;
    int _nowboardfilemax__;

    public string m_nowbbsname
    {
      get { return _nowbbsname__; }
      set
      {
        _nowbbsname__ = value;
        OnPropertyChanged(() => m_nowbbsname);
      }
    }
    public string m_nowboardid
    {
      get { return _nowboardid__; }
      set
      {
        _nowboardid__ = value;
        OnPropertyChanged(() => m_nowboardid);
      }
    }
    public string m_nowboardname
    {
      get { return _nowboardname__; }
      set
      {
        _nowboardname__ = value;
        OnPropertyChanged(() => m_nowboardname);
        OnPropertyChanged("m_nowboarddisp");            //表示更新
      }
    }
    public int m_nowboardfileno
    {
      get { return _nowboardfileno__; }
      set
      {
        _nowboardfileno__ = value;
        OnPropertyChanged(() => m_nowboardfileno);
        OnPropertyChanged("m_nowdatnodisp");            //表示更新
      }
    }
    public int m_nowboardfilemax
    {
      get { return _nowboardfilemax__; }
      set
      {
        _nowboardfilemax__ = value;
        OnPropertyChanged(() => m_nowboardfilemax);
      }
    }
    public string m_nowboarddisp
    {
      get
      {
        if (m_searching == false)
        {
          return "";
        }
        return m_nowboardname + "(" + m_nowbbsname + ")　: ";
      }
      set { }
    }
    public string m_nowdatnodisp
    {
      get
      {
        if (m_searching == false)
        {
          return "";
        }
        // Shows progress within the current board, for example "3/120" for the third of 120 .dat
        // files.
        return m_nowboardfileno.ToString() + "/" + m_nowboardfilemax.ToString();
      }
      set { }
    }

    List<string> m_targetfiles;    //grepするファイルのリスト

    //コンストラクタ
    public GREPVAL()
    {
      init();
    }
    public GREPVAL(string bbsname, string boardid)
    {
      init(bbsname, boardid);
    }

    //初期化メソッド
    public void init(string bbsname = null, string boardid = null)
    {
      m_searchword = null;
      m_searchtype = TYPE_TITLE;
      m_isregular = false;
      m_target = new LISTEX<BOARDENABLELIST>();
      m_list = new LISTEX<GREPRESULT>();
      m_targetfiles = new List<string>();
      m_hist = new LISTEX<GREPHIST>();
      m_errorlist = new LISTEX<DATETIMESTRING>();
      m_fileno = 0;
      m_preselect = null;

      foreach (SUPPORTBBS bbs in App.m_boardclass.getsupportedbbslist())
      {
        bbs.createenablebase(m_target, true, true);
      }
      foreach (BOARDENABLELIST board in m_target)
      {
        if ((bbsname == null) || (boardid == null))
        {
          board.m_sw = true;
        }
        else if ((bbsname != board.m_bbsname) || (boardid != board.m_boardid))
        {
          board.m_sw = false;
        }
        else
        {
          // If more than one entry matches, the last one becomes m_preselect.
          m_preselect = board;
          board.m_sw = true;
        }
      }
    }

    //settingから初期値を設定
    public void copyfromsetting(GREPSETTING setting)
    {
      m_histmax = setting.m_histmax;
      m_hist.Clear();
      foreach (GREPHIST hist in setting.m_histlist.m_list)
      {
        m_hist.Add(new GREPHIST(hist));
      }
    }

    //settingに値をコピー
    public void copytosetting(GREPSETTING setting)
    {
      setting.m_histmax = m_histmax;
      setting.m_histlist.m_list.Clear();
      foreach (GREPHIST hist in m_hist)
      {
        setting.m_histlist.m_list.Add(new GREPHIST(hist));
      }
    }

    //変更されていたらtrue
    public bool ismodified()
    {
      return m_modified;
    }

    //実行メソッド dlgから呼ばれる
    public void exec(DLG_GREP parent)
    {
      // Resets the counters and flags for a new run and clears the results and errors of the
      // previous one.
      m_fileno = 0;
      m_modified = true;
      m_pause = false;
      m_abort = false;
      m_searching = true;

      m_list.Clear();
      m_errorlist.Clear();

      //グレップ履歴にセットする
      GREPHIST hist = m_hist.FirstOrDefault(t => (t.m_searchpattern == m_searchword));
      bool sw;
      if (hist == null)
      {
        //同じのがなかったら追加
        sw = true;
      }
      else if (m_hist.IndexOf(hist) == 0)
      {
        //履歴の最新の要素と検索語が等しかったら何もしない
        sw = false;
      }
      else
      {
        //それ以外の場合は消して最新の要素に追加
        // 欄で選択中の要素を消すと欄が空になり、バインドで検索語も消えるので戻す
        string word = m_searchword;
        m_hist.Remove(hist);
        m_searchword = word;
        sw = true;
      }
      if (sw == true)
      {
        m_hist.Insert(0, new GREPHIST(m_searchword, m_isregular));
        // Trims from the oldest end. For example, with m_histmax 3 and [a, b, c], searching d
        // gives [d, a, b]. A maximum of 0 or less disables trimming.
        if ((m_hist.Count > m_histmax) && (m_histmax > 0))
        {
          //リストを超えていたら超えていた分の要素を削除
          while (m_histmax < m_hist.Count)
          {
            if (m_hist.Count == 0)
            {
              break;
            }
            m_hist.RemoveAt(m_hist.Count - 1);
            System.Threading.Thread.Sleep(0);
          }
        }
      }

      //対象ファイル取得
      gettargetfiles(m_errorlist);

      //ダイヤログを表示および再表示
      parent.dispresult(this);

      m_searching = false;
    }

    //対象とするファイルを取得
    private bool gettargetfiles(LISTEX<DATETIMESTRING> errorlist)
    {
      //ファイル
      m_targetfiles.Clear();
      string path;
      string[] files;
      string title;
      // This buffer is reused and cleared for each file, so searchres only ever sees the current
      // file's posts.
      List<DATETIMESTRING> rl = new List<DATETIMESTRING>();
      foreach (BOARDENABLELIST board in m_target)
      {
        // Waits while paused. An abort breaks the wait, and the check that follows then leaves the
        // board loop.
        while (m_pause)
        {
          System.Threading.Thread.Sleep(10);
          if (m_abort)
          {
            break;
          }
        }
        if (m_abort)
        {
          break;
        }

        if (board.m_sw == true)
        {
          //対象版
          path = ASSIST.getboardlogdir(board.m_bbsname, board.m_boardid, false);
          if (Directory.Exists(path) == true)
          {
            //該当ディレクトリが存在したら
            m_nowbbsname = board.m_bbsname;
            m_nowboardid = board.m_boardid;
            m_nowboardname = App.m_boardclass.getboardnamebyid(m_nowboardid, m_nowbbsname, true, false);

            files = null;
            try
            {
              // Only .dat files directly in the board directory are read; subdirectories are not
              // searched.
              files = Directory.GetFiles(path, "*.dat", SearchOption.TopDirectoryOnly);
            }
            catch (Exception e)
            {
              // A failed directory listing is recorded, and the search continues with the next
              // board.
              if (errorlist != null)
              {
                errorlist.Add(new DATETIMESTRING("対象ファイルの取得中にエラーが発生 : " + e.Message));
              }
              files = null;
            }
            if ((files != null) && (files.Length > 0))
            {
              // Progress is counted per board, while m_fileno keeps counting across all boards.
              m_nowboardfilemax = files.Length;
              m_nowboardfileno = 0;
              foreach (string file in files)
              {
                m_fileno++;
                m_nowboardfileno++;
                rl.Clear();

                //1ファイルの読み込み
                title = readdat(file, rl, errorlist);
                if (m_abort)
                {
                  break;
                }
                //検索とリストへの追加
                searchres(rl, board.m_bbsname, board.m_boardid, title, file);
                if (m_abort)
                {
                  break;
                }
                // m_fileno is increased before this check, so the sleep and doevents happen at the
                // 9th, 19th, 29th file and so on.
                if ((m_fileno % 10) == 9)
                {
                  System.Threading.Thread.Sleep(1);
                  GENERAL.doevents(true);
                }
              }
            }
          }
        }
      }
      // Returns true even after an abort or after errors. Errors reach the caller only through
      // errorlist.
      return true;
    }

    //dat読み出し、そして格納
    private string readdat(string filename, List<DATETIMESTRING> result, LISTEX<DATETIMESTRING> errorlist)
    {
      //ファイルのオープン
      if (File.Exists(filename) == false)
      {
        return null;
      }
      string buf = null;
      try
      {
        // The whole file is read into memory with App.m_encoding before it is split into lines.
        buf = File.ReadAllText(filename, App.m_encoding);
      }
      catch (Exception e)
      {
        buf = null;
        if (errorlist != null)
        {
          errorlist.Add(new DATETIMESTRING("fileopen error (" + filename + ") : " + e.Message));
        }
      }
      if (buf == null)
      {
        return null;
      }

      StringReader strmr = null;
      try
      {
        strmr = new StringReader(buf);
      }
      catch (Exception e)
      {
        if (strmr != null)
        {
          strmr.Dispose();
          strmr.Close();
          strmr = null;
        }
        if (errorlist != null)
        {
          errorlist.Add(new DATETIMESTRING("streamopen error (" + filename + ") :" + e.Message));
        }
      }
      if (strmr == null)
      {
        return null;
      }

      //dat形式
      //名前<>メール<>日付・ID<>本文<>タイトル(最初の一回のみ)
      int lineno = 0;
      string title = null;
      bool getted = false;
      string[] splitter = { ("<>") };
      while (strmr.Peek() > -1)
      {
        //中断チェック
        while (m_pause)
        {
          System.Threading.Thread.Sleep(10);
          if (m_abort)
          {
            break;
          }
        }
        if (m_abort)
        {
          break;
        }
        lineno++;
        string bufb = strmr.ReadLine();
        if (bufb == null)
        {
          bufb = "";
        }
        string[] slist = bufb.Split(splitter, StringSplitOptions.None);

        // Lines with fewer than four fields add nothing but still advance lineno. If the first
        // line is short, title stays null.
        if ((slist != null) && (slist.Length >= 4))
        {
          // Only the first line can carry the title, in the fifth field.
          if (lineno == 1)
          {
            //初回
            if (slist.Length == 5)
            {
              title = slist[4];
            }
            else
            {
              title = "** タイトル不明 **";
              if (errorlist != null)
              {
                errorlist.Add(new DATETIMESTRING(".dat解析エラー (" + filename + ") : タイトルが見つかりません"));
              }
            }
            // In title mode, one entry made of the first line's date field and the title is added,
            // and the rest of the file is not read.
            if (m_searchtype == TYPE_TITLE)
            {
              //タイトル検索
              result.Add(new DATETIMESTRING(slist[2], title));
              getted = true;
              break;
            }
          }
          string body = slist[3];
          if (body == null)
          {
            body = "";
          }
          // Line breaks are turned into "\n", and anchor tags are removed while their text is
          // kept.
          body = body.Replace("<br>", "\n");
          body = body.Replace("<BR>", "\n");
          body = body.Replace("</a>", "");
          body = body.Replace("</A>", "");
          // Removes each opening anchor tag up to its first ">". For example, x<a
          // href="/r">>>1</a>y becomes x>>1y, because the closing tag was removed above.
          int p1 = body.IndexOf("<A", StringComparison.CurrentCultureIgnoreCase);
          while (p1 >= 0)
          {
            //aタグ消す
            int p2 = body.IndexOf(">", p1);
            if (p2 < 0)
            {
              break;
            }
            body = body.Remove(p1, p2 - p1 + 1);
            // The next search starts at p1 because the removal shifted the rest of the text there.
            p1 = body.IndexOf("<A", p1, StringComparison.CurrentCultureIgnoreCase);
          }
          result.Add(new DATETIMESTRING(slist[2], body));
          getted = true;
        }
      }

      if (strmr != null)
      {
        strmr.Dispose();
        strmr.Close();
        strmr = null;
      }

      // A file that produced no entries is recorded as an error. An aborted read that added
      // nothing is recorded too.
      if (getted == false)
      {
        errorlist.Add(new DATETIMESTRING("取得データがありません (" + filename + ")"));
      }
      // Returns null when the file is missing or cannot be read, and also when its first line has
      // fewer than four fields.
      return title;
    }

    //読み込んだスレの文字列を検索しmatchしていたら格納
    private void searchres(List<DATETIMESTRING> src, string bbsname, string boardid, string title, string filename)
    {
      if ((src == null) || (src.Count == 0))
      {
        return;
      }
      // resno is the position in src, starting at 1. It equals the post number only when every
      // earlier line of the file had at least four fields.
      int resno = 0;
      foreach (DATETIMESTRING h in src)
      {
        //中断チェック
        while (m_pause)
        {
          System.Threading.Thread.Sleep(10);
          if (m_abort)
          {
            break;
          }
        }
        if (m_abort)
        {
          return;
        }
        resno++;
        if (GENERAL.searchstring(m_isregular, h.m_string, m_searchword, true, true, false))
        {
          //search ok
          ulong datno = ASSIST.getdatnofromfile(filename);
          string datetime = h.m_datetime;
          if (m_searchtype == TYPE_TITLE)
          {
            //タイトル検索
            m_list.Add(new GREPRESULT(bbsname, boardid, datno, title, -1, datetime, null));
          }
          else
          {
            //本文検索
            m_list.Add(new GREPRESULT(bbsname, boardid, datno, title, resno, datetime, h.m_string));
          }
          // The check runs only on a match, so the message loop is pumped when a matching post
          // is the 99th, 199th and so on in the thread.
          if ((resno % 100) == 99)
          {
            System.Threading.Thread.Sleep(1);
            GENERAL.doevents(true);
          }
        }
      }
    }

  }

}
