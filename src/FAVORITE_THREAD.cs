/*
 * Models one entry of the favorites tree, which is a folder with child entries, a board (dat
 * number 0) or a thread. Each entry is serialized as XML attributes, and its children are nested
 * "child" elements. The constructors and copyto set a non-serialized m_parent link on each entry,
 * so the tree can be walked upward. Setters raise change notifications, including for the derived
 * m_tooltip and m_iconno, so a bound tree view redraws when the data changes. copyto and the copy
 * constructor call each other to deep-copy a folder and all of its descendants.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock;
using System.Windows.Controls.Primitives;
using System.Web;


namespace talrinix
{
  /// 【お気に入り】
  /// お気に入りは、1スレだけを登録する場合と
  /// サブディレクトリの中に複数のスレを登録する場合がある
  /// なので再帰的なクラスである必要がある
  /// FAVORITEは、スレ情報（ファイルに保存されていた時の構造）とサブディレクトリから構成される
  public class FAVORITE_THREAD : VMBASE
  {
    /// <summary>
    /// Marks a folder entry. The tooltip checks this flag before anything else, and copyto uses it
    /// to decide whether to copy children and to force the type to TV_FOLDER.
    /// </summary>
    [XmlAttribute("isdir")]
    public bool m_dir;              //ディレクトリフラグ
    string _name__;
    [XmlAttribute("name")]
    public string m_name            //名前
    {
      get { return _name__; }
      set
      {
        _name__ = value;
        OnPropertyChanged(() => m_name);
      }
    }
    string _boardid__;
    string _comment__;
    ulong _datno__;
    string _createtime__;
    string _bbsname__;

    [XmlAttribute("bbsname")]
    public string m_bbsname
    {
      get { return _bbsname__; }
      set
      {
        _bbsname__ = value;
        OnPropertyChanged(() => m_bbsname);
        // m_tooltip is raised as well because the tooltip text is built from this value. The board
        // ID, dat number, comment and creation time setters follow the same pattern.
        OnPropertyChanged("m_tooltip");
      }
    }
    [XmlAttribute("board")]
    public string m_boardid      //板ID
    {
      get { return _boardid__; }
      set
      {
        _boardid__ = value;
        OnPropertyChanged(() => m_boardid);
        OnPropertyChanged("m_tooltip");
      }
    }
    [XmlAttribute("dat")]
    public ulong m_datno            //dat番号
    {
      get { return _datno__; }
      set
      {
        _datno__ = value;
        OnPropertyChanged(() => m_datno);
        OnPropertyChanged("m_tooltip");
      }
    }
    [XmlAttribute("comment")]
    public string m_comment      //コメント
    {
      get { return _comment__; }
      set
      {
        _comment__ = value;
        OnPropertyChanged(() => m_comment);
        OnPropertyChanged("m_tooltip");
      }
    }
    /// <summary>
    /// The folder constructor and copyto for a folder create this collection, and init leaves it
    /// null for other entries. Each child's m_parent points back to the entry that owns the
    /// collection.
    /// </summary>
    [XmlElement("child")]
    public ObservableCollection<FAVORITE_THREAD> m_child { get; set; }             //サブディレクトリ
    [XmlAttribute("create")]
    public string m_createtime       //作成日時
    {
      get { return _createtime__; }
      set
      {
        _createtime__ = value;
        OnPropertyChanged(() => m_createtime);
        OnPropertyChanged("m_tooltip");
      }
    }
    [XmlIgnore]
    public bool m_expand            //treeview表示時の開閉状態
    {
      get { return _expand__; }
      set
      {
        _expand__ = value;
        OnPropertyChanged(() => m_expand);
        // The icon of a folder depends on whether it is open, so changing this value must refresh
        // m_iconno.
        OnPropertyChanged("m_iconno");
      }
    }
    bool _expand__;
    bool _select__;
    int _dragovertype__;
    int _type__;
    /// <summary>
    /// These values are kept in m_dragovertype for the tree view's drag feedback. They are never
    /// serialized, and init resets them to DRAGOVER_NONE.
    /// </summary>
    public const int DRAGOVER_NONE = 0;     //ドラッグオーバー中でない
    public const int DRAGOVER_NORM = 1;     //ドラッグオーバー中で普通のアイテム
    public const int DRAGOVER_INDIR = 2;     //ドラッグオーバー中でディレクトリのアイテム
    [XmlIgnore]
    public bool m_select            //treeview表示時の選択状態
    {
      get { return _select__; }
      set
      {
        _select__ = value;
        OnPropertyChanged(() => m_select);
      }
    }
    [XmlIgnore]
    public int m_dragovertype            //treeview表示時のドラッグオーバー状態
    {
      get { return _dragovertype__; }
      set
      {
        _dragovertype__ = value;
        OnPropertyChanged(() => m_dragovertype);
      }
    }

    /// <summary>
    /// These kind codes are stored in m_type and persisted as the "type" attribute. Their numbers
    /// differ from the ICON_* values, and m_iconno translates between the two.
    /// </summary>
    public const int TV_NONE = 0;          //アイコンを表示しない
    public const int TV_FOLDER = 1;        //フォルダアイコン
    public const int TV_THREAD = 2;        //スレアイコン
    public const int TV_UPDATE = 3;        //未読スレアイコン
    public const int TV_DROPPED = 4;        //dat落ちスレアイコン
    public const int TV_BOARD = 5;        //板アイコン
    [XmlAttribute("type")]
    public int m_type            //登録の種類
    {
      get { return _type__; }
      set
      {
        _type__ = value;
        OnPropertyChanged(() => m_type);
        OnPropertyChanged("m_iconno");
      }
    }
    [XmlIgnore]
    public string m_tooltip        //ツールチップ
    {
      get
      {
        string ret = "";
        string bbsname = m_bbsname;
        // A blank or missing site name is shown as "2ch.sc" only in this text. The board-name
        // lookups below still receive the stored m_bbsname unchanged.
        if ((bbsname == null) || (bbsname.Trim().Length == 0))
        {
          bbsname = "2ch.sc";
        }

        if (m_dir)
        {
          //ディレクトリ
          ret = "フォルダ";
        }
        else
        {
          // A non-folder entry whose dat number is 0 is a board, which is what both board
          // constructors set. Any other dat number means a thread.
          if (m_datno == 0)
          {
            //板
            ret = "板\n";
            ret = ret + "　板ID　  : " + m_boardid + "\n";
            ret = ret + "　掲示板 : " + bbsname + "\n";
            ret = ret + "　板名　  : " + App.m_boardclass.getboardnamebyid(m_boardid, m_bbsname, true, false);
          }
          else
          {
            //スレッド
            ret = "スレッド\n";
            ret = ret + "　板名　  : " + App.m_boardclass.getboardnamebyid(m_boardid, m_bbsname, true, false) + "\n";
            ret = ret + "　掲示板 : " + bbsname + "\n";
            ret = ret + "　datno　 : " + m_datno;
          }
        }
        // The creation time is appended for every kind, folders included. The comment follows
        // after a blank line, and only when it is non-empty.
        ret = ret + "\n作成日時 : " + m_createtime;
        if ((m_comment != null) && (m_comment.Length > 0))
        {
          ret = ret + "\n\n" + m_comment;
        }
        return ret;
      }
      // Assignments are ignored. The text is rebuilt from the other fields on every read.
      set { }
    }

    // The same values as the ICON_* constants below, under the names the tree view's converter uses.
    public enum LOGICALTYPE { DIR_OPEN = ICON_FOLDERO, DIR_CLOSE = ICON_FOLDERC, THREAD = ICON_THREAD, THREAD_UPD = ICON_UPDATE, THREAD_DROP = ICON_DROPPED, BOARD = ICON_BOARD }

    public const int ICON_NONE = 0;        //アイコンを表示しない
    public const int ICON_THREAD = 1;      //スレアイコン
    public const int ICON_UPDATE = 2;      //未読スレアイコン
    public const int ICON_DROPPED = 3;     //dat落ちスレアイコン
    public const int ICON_FOLDERC = 4;     //フォルダ閉じアイコン
    public const int ICON_FOLDERO = 5;     //フォルダ開きアイコン
    public const int ICON_BOARD = 6;     //板アイコン
    [XmlIgnore]
    public int m_iconno        //表示アイコン
    {
      get
      {
        int ret;
        // Converts the stored kind into the icon number. For example, TV_UPDATE (3) gives
        // ICON_UPDATE (2), and TV_FOLDER (1) gives ICON_FOLDERO (5) when m_expand is true or
        // ICON_FOLDERC (4) otherwise. Unknown kinds fall back to ICON_NONE.
        switch (m_type)
        {
          case TV_NONE:
            ret = ICON_NONE;
            break;
          case TV_THREAD:
            ret = ICON_THREAD;
            break;
          case TV_UPDATE:
            ret = ICON_UPDATE;
            break;
          case TV_DROPPED:
            ret = ICON_DROPPED;
            break;
          case TV_BOARD:
            ret = ICON_BOARD;
            break;
          case TV_FOLDER:
            if (m_expand == true)
            {
              ret = ICON_FOLDERO;
            }
            else
            {
              ret = ICON_FOLDERC;
            }
            break;
          default:
            ret = ICON_NONE;
            break;
        }
        return ret;
      }
      set { }
    }
    [XmlIgnore]
    public bool m_enable;     //この構造体に値が入っているかどうかのフラグ
    [XmlIgnore]
    public FAVORITE_THREAD m_parent;     //親ディレクトリ（ない場合はnull）

    //コンストラクタ
    public FAVORITE_THREAD()
    {
      // XmlSerializer creates entries through this constructor, so the init defaults hold until
      // the attributes read from the file overwrite them. For example, m_createtime stays at the
      // load time only when the "create" attribute is absent.
      init();
    }

    //コンストラクタ
    public FAVORITE_THREAD(FAVORITE_THREAD cf, FAVORITE_THREAD parent)
    {
      init();
      // Deep copy: copyto fills this instance from cf and links it under parent. For a folder,
      // copyto in turn builds copies of every child.
      cf.copyto(this, parent);
    }

    //コンストラクタ
    //  tgt メインスレのRESTABのインスタンス
    //  parent 親構造体へのポインタ
    public FAVORITE_THREAD(RESTAB tgt, FAVORITE_THREAD parent)
    {
      init();
      m_bbsname = tgt.m_bbsname;
      // Copies the site, board, dat number and title from an open thread tab, and registers the
      // entry as a thread.
      m_boardid = tgt.getboardid();
      m_datno = tgt.getdatno();
      m_name = tgt.gettitle(false);
      m_parent = parent;
      m_type = TV_THREAD;
      m_enable = true;
    }

    //コンストラクタ
    //  bbsname bbsname(P2ch,2ch.scなど)
    //  boardid 板ID
    //  datno   datno
    //  parent  親構造体へのポインタ
    public FAVORITE_THREAD(string bbsname, string boardid, ulong datno, string title, FAVORITE_THREAD parent)
    {
      init();
      m_bbsname = bbsname;
      m_boardid = boardid;
      m_datno = datno;
      m_name = title;
      m_parent = parent;
      m_type = TV_THREAD;
      m_enable = true;
    }

    //コンストラクタ
    //  dirname     ディレクトリ名
    //  parent      親構造体へのポインタ
    public FAVORITE_THREAD(string dirname, FAVORITE_THREAD parent)
    {
      init();
      m_name = dirname;
      m_parent = parent;
      m_dir = true;
      m_type = TV_FOLDER;
      m_child = new ObservableCollection<FAVORITE_THREAD>();
      m_enable = true;
    }

    //コンストラクタ
    //  tgt 板のTHREADTABのインスタンス
    //  parent 親構造体へのポインタ
    public FAVORITE_THREAD(THREADTAB tgt, FAVORITE_THREAD parent)
    {
      init();
      m_bbsname = tgt.m_board.getbbsname();
      m_boardid = tgt.m_board.getboardid();
      // Dat number 0 is what the tooltip uses to tell a board from a thread.
      m_datno = 0;
      m_name = tgt.m_board.getboardname(false);
      m_parent = parent;
      m_type = TV_BOARD;
      m_enable = true;
    }

    //コンストラクタ
    //  bbsname bbsname(P2ch,2ch.scなど)
    //  boardid 板ID
    //  boardname 板名
    //  parent  親構造体へのポインタ
    public FAVORITE_THREAD(string bbsname, string boardid,string boardname, FAVORITE_THREAD parent)
    {
      init();
      m_bbsname = bbsname;
      m_boardid = boardid;
      m_datno = 0;
      m_name = boardname;
      m_parent = parent;
      m_type = TV_BOARD;
      m_enable = true;
    }

    //初期化メソッド
    void init()
    {
      m_name = m_boardid = null;
      m_datno = 0;
      m_bbsname = null;
      m_comment = null;
      // Uses the current local time, formatted by ToString under the current culture, and stores
      // it as a string.
      m_createtime = DateTime.Now.ToString();
      m_child = null;
      m_parent = null;
      m_expand = m_select = false;
      m_dir = false;
      m_dragovertype = DRAGOVER_NONE;
      m_type = TV_NONE;
      m_enable = false;
    }

    /// <summary>
    /// Copies the persisted fields into dst and links dst under parent. The UI state (m_expand,
    /// m_select and m_dragovertype) is not copied, so dst keeps its own values, which are false and
    /// none after init.
    /// </summary>
    public void copyto(FAVORITE_THREAD dst,FAVORITE_THREAD parent)
    {
      dst.m_name = m_name;
      dst.m_bbsname = m_bbsname;
      dst.m_boardid = m_boardid;
      dst.m_datno = m_datno;
      dst.m_comment = m_comment;
      dst.m_dir = m_dir;
      dst.m_parent = parent;
      dst.m_createtime = m_createtime;
      dst.m_type = m_type;
      dst.m_enable = true;
      if (m_dir == true)
      {
        // A folder copy is always typed TV_FOLDER and gets a new child collection, whatever m_type
        // held.
        dst.m_type = TV_FOLDER;
        dst.m_child = new ObservableCollection<FAVORITE_THREAD>();
        foreach (FAVORITE_THREAD child in m_child)
        {
          // The copy constructor calls copyto again for the child, so nested folders are copied to
          // any depth. Each copy's parent is dst, not the source folder.
          FAVORITE_THREAD ncf = new FAVORITE_THREAD(child, dst);
          dst.m_child.Add(ncf);
        }
      }
    }
  }

  //dlg_favorite_commentのValue
  public class DLG_FAVORITE_COMMENT_VAL : VMBASE
  {
    string _comment__;

    //お気に入り登録の際に付加するコメント
    public string  m_comment
    {
      get { return _comment__; }
      set
      {
        _comment__ = value;
        OnPropertyChanged(()=>m_comment);
      }
    }
    //true:OKが押された、false:キャンセルが押された
    public bool m_ok;
    //コメントを適用させる構造体へのポインタ
    FAVORITE_THREAD m_target;

    //コンストラクタ
    //  fav コメントを適用させる構造体
    public DLG_FAVORITE_COMMENT_VAL(FAVORITE_THREAD fav)
    {
      m_target = fav;
      // The comment is taken once, when the dialog value is built. Edits stay in this object until
      // setcomment writes them back.
      m_comment = fav.m_comment;
    }
    //構造体にコメントを適用させる
    public void setcomment()
    {
      // If there is no target, the edited comment is discarded.
      if (m_target != null)
      {
        m_target.m_comment = m_comment;
      }
    }
  }
}
