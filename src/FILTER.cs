/*
 * Sets up the filter dialog for a thread list. FILTER builds the list of choices (thread name or
 * dat number), hands it to FILTER_VAL and loads the saved settings. It then creates DLG_FILTER and
 * saves the settings if m_ok is true afterward. FILTER_VAL holds the bound state: the selected
 * index into the choice list, the name text with its history (newest first), the dat range
 * strings, and the regex and range flags. getmode turns the selected index into the choice's
 * number, and getsearchkey and updatehist choose their field from that number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Web;


namespace talrinix
{
  //フィルタリング
  public class FILTER
  {
    public List<INTSTRING> m_filterlist {get;set;}            //コンボの中身

    //コンボに追加できるもの（追加した場合、m_filterlistに追記されるようにすること）
    public const int FILTER_THREADNAME = 0;   //スレッド名
    /// <summary>
    /// These choice numbers are what gets stored in the settings. A choice's list index can differ
    /// from its number, so loadsetting finds the index by searching for the number.
    /// </summary>
    public const int FILTER_THREADDATN = 2;   //dat番号 

    FILTER_VAL m_val;
    DLG_FILTER m_dlg;
    //コンストラクタ
    public FILTER(THREADPANE parent,FILTER_VAL val)
    {
      m_threadpane = parent;
      m_val = val;
      m_filterlist = new List<INTSTRING>();
      m_filterlist.Add(new INTSTRING(FILTER_THREADNAME, "スレッド名"));
      m_filterlist.Add(new INTSTRING(FILTER_THREADDATN, "dat番号"));
      // setlist must come before loadsetting, because loadsetting searches m_filterlist and
      // savesetting indexes into it.
      val.setlist(m_filterlist);
      val.loadsetting();
      m_dlg = new DLG_FILTER(this, m_val);
      // m_ok is read right after the dialog object is created. The settings are written back only
      // when it is true.
      if (m_val.m_ok == true)
      {
        m_val.savesetting();
      }
    }
    THREADPANE m_threadpane;
  }
  public class FILTER_VAL : VMBASE
  {
    List<INTSTRING> m_filterlist;
    int _filterindex__;
    /// <summary>
    /// This is an index into the choice list, not a choice number. getmode does the translation.
    /// </summary>
    public int m_filterindex
    {
      get { return _filterindex__; }
      set
      {
        _filterindex__ = value;
        OnPropertyChanged(() => m_filterindex);
      } 
    }
    bool _loggedonly__;
    public bool m_loggedonly
    {
      get { return _loggedonly__; }
      set
      {
        _loggedonly__ = value;
        OnPropertyChanged(() => m_loggedonly);
      }
    }
    string _threadname__;
    public string m_threadname
    {
      get { return _threadname__; }
      set
      {
        _threadname__ = value;
        OnPropertyChanged(() => m_threadname);
      }
    }
    bool _regular__;
    public bool m_regular
    {
      get { return _regular__; }
      set
      {
        _regular__ = value;
        OnPropertyChanged(() => m_regular);
      }
    }

    public ObservableCollection<string> m_namehist { get; set; } //フィルタリング保存文字列のリスト

    THREADTAB m_searchfrom;
    string _datfromstr__;
    public string m_datfromstr
    {
      get { return _datfromstr__; }
      set
      {
        _datfromstr__ = value;
        OnPropertyChanged(() => m_datfromstr);
      }
    }
    string _dattostr__;
    public string m_dattostr
    {
      get { return _dattostr__; }
      set
      {
        _dattostr__ = value;
        OnPropertyChanged(() => m_dattostr);
      }
    }
    bool _datbound__;
    public bool m_datbound
    {
      get { return _datbound__; }
      set
      {
        _datbound__ = value;
        OnPropertyChanged(() => m_datbound);
      }
    }
    public bool m_ok;

    public FILTER_VAL(THREADTAB searchfrom)
    {
      m_searchfrom = searchfrom;
      m_namehist = new ObservableCollection<string>();
    }

    public void setlist(List<INTSTRING> filterlist)
    {
      m_filterlist = filterlist;
    }
    public List<INTSTRING> getlist()
    {
      return m_filterlist;
    }
    public THREADTAB getfrom()
    {
      return m_searchfrom;
    }
    public int getmode()
    {
      // Returns -1 when there is no list or the index is past its end. Otherwise it returns the
      // choice number at the index: with this list, index 1 gives 2 (dat number).
      if (m_filterlist==null)
      {
        return -1;
      }
      if (m_filterlist.Count <= m_filterindex)
      {
        return -1;
      }
      return m_filterlist[m_filterindex].m_no;
    }
    public string getsearchkey()
    {
      string ret = null;
      // Gives the name text for the name mode and the "from" string for the dat mode. Any other
      // result of getmode, including -1, gives null.
      switch (getmode())
      {
        case FILTER.FILTER_THREADNAME:
          ret = m_threadname;
          break;
        case FILTER.FILTER_THREADDATN:
          ret = m_datfromstr;
          break;
      }
      return ret;
    }
    /// <summary>
    /// Keeps the name history newest first, with no duplicates. For example, with [a, b, c],
    /// searching "c" gives [c, a, b], and with a maximum of 2 the list is cut to [c, a].
    /// </summary>
    public void updatehist()
    {
      if (getmode() != FILTER.FILTER_THREADNAME)
      {
        return;
      }

      string searchstr = m_threadname;
      if ((searchstr == null) || (searchstr.Length == 0))
      {
        //文字列がなかったら
        return;
      }

      int p = m_namehist.IndexOf(searchstr);
      // The string is already the newest entry, so the history is left unchanged.
      if (p == 0)
      {
        return;
      }
      if (p > 0)
      {
        m_namehist.Remove(searchstr);
      }
      m_namehist.Insert(0, searchstr);
      int max = App.Setting.m_filterhistmax;
      // A maximum of 0 or less means the history is never trimmed.
      if (max > 0)
      {
        while (m_namehist.Count > max)
        {
          m_namehist.RemoveAt(m_namehist.Count - 1);
        }
      }
      // Writes the searched string back into m_threadname after the history has been reordered.
      m_threadname = searchstr;

    }

    public void loadsetting()
    {
      if (App.Setting == null)
      {
        return;
      }

      int searchtype = App.Setting.m_filtertype;
      // FindIndex returns -1 when the saved type is not in the list, so the selection falls back
      // to the first choice.
      m_filterindex = m_filterlist.FindIndex((a) => a.m_no == searchtype);
      if (m_filterindex < 0)
      {
        m_filterindex = 0;
      }

      m_namehist.Clear();
      foreach (string str in App.Setting.m_filterhist.m_dic)
      {
        m_namehist.Add(str);
      }

      m_regular = App.Setting.m_filterregular;
      m_datbound = App.Setting.m_filterdatnobound;
    }
    public void savesetting()
    {
      if (App.Setting == null)
      {
        return;
      }

      int si = m_filterindex;
      // A negative selection is clamped to the first choice before its number is stored.
      if (si < 0)
      {
        si = 0;
      }
      App.Setting.m_filtertype = m_filterlist[si].m_no;

      // The saved history is cleared and refilled in the current order, so it mirrors m_namehist
      // exactly.
      LISTEX<string> hlist = App.Setting.m_filterhist.m_dic;
      hlist.Clear();
      foreach (string str in m_namehist)
      {
        hlist.Add(str);
      }

      App.Setting.m_filterregular = m_regular;

      App.Setting.m_filterdatnobound = m_datbound;
    }
  };
}
