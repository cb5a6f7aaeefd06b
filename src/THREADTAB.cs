/*
 * Backs one tab of thread lists: an observable list of THREADDATA bound to a UC_THREADTAB grid and
 * registered as a tab with the parent THREADPANE. One constructor builds a board tab with an empty
 * list. The other builds a search-result tab from copies of threads taken from another tab and
 * sets search mode, in which reload does nothing. Other methods look up entries by dat number and
 * pass opening, log removal and ignore-list requests to app-wide objects. While searchthreadex
 * holds m_searchtask, iscloseok reports false and close does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace talrinix
{
    public class THREADTAB : VMBASE
    {
        public THREADPANE m_parent = null;
        public ObservableCollection<THREADDATA> m_threadlist { get; set; }
        public BOARDDATA m_board = null;
        public double m_fontsize { get; set; }
        /// <summary>
        /// False for board tabs and true for search-result tabs; reload and issearchresult read it.
        /// </summary>
        bool m_searchmode = false;
        public string m_searchkey = null;
        public UC_THREADTAB m_ucthread = null;

        public const int ERROR_THREADTAB_OPENREAD = -10;
        public const int ERROR_THREADTAB_STREAMREADER = -20;
        /// <summary>
        /// Set only while searchthreadex runs; a non-null value blocks closing the tab.
        /// </summary>
        System.Threading.Tasks.Task<THREADDATA> m_searchtask = null;
        public string m_lastexceptionmes = null;
        public Type m_lastexceptiontype = null;
        public string m_lastexceptionphase = null;

        private bool _readok__ = false;
        /// <summary>
        /// Unlike the THREADDATA setters, this one raises a notification on every assignment, even
        /// when the value does not change.
        /// </summary>
        public bool m_readok
        {
            set
            {
                _readok__ = value;
                OnPropertyChanged(() => m_readok);
            }
            get
            {
                return _readok__;
            }
        }

        public THREADTAB(BOARDDATA board, THREADPANE parent)
        {
            this.m_board = board;
            this.m_ucthread = null;
            m_parent = parent;
            m_fontsize = App.Setting.m_threadfontsize;
            m_threadlist = new ObservableCollection<THREADDATA>();
            // The lock object lets WPF coordinate changes made to the list from other threads; it
            // is registered before the list is given to the grid.
            BindingOperations.EnableCollectionSynchronization(m_threadlist, new object());
            // The tab header and the search key both come from the board name with the false
            // argument.
            string header = m_board.getboardname(false);
            m_searchkey = m_board.getboardname(false);
            m_searchmode = false;
            m_lastexceptionmes = null;
            m_lastexceptiontype = null;
            m_lastexceptionphase = null;

            // The control is created only after the list exists, because the list is bound to its
            // grid straight away, and this object becomes its DataContext.
            m_ucthread = new UC_THREADTAB(this);
            this.m_ucthread.DataContext = this;
            m_ucthread.GRID_LIST.ItemsSource = m_threadlist;
            parent.addtab(m_ucthread, -1, true, header);
        }

        public THREADTAB(THREADPANE parent, THREADTAB searchfrom, List<THREADDATA> threadlist, FILTER_VAL filter)
        {
            this.m_board = searchfrom.m_board;
            this.m_ucthread = null;
            m_parent = parent;
            m_searchkey = filter.getsearchkey();
            m_searchmode = true;
            m_lastexceptionmes = null;
            m_lastexceptiontype = null;
            m_lastexceptionphase = null;
            m_fontsize = App.Setting.m_threadfontsize;

            m_threadlist = new ObservableCollection<THREADDATA>();
            BindingOperations.EnableCollectionSynchronization(m_threadlist, new object());

            // Each entry is copied through the copy constructor, so field changes in the result
            // tab don't reach the source tab's objects, although the copies share the same
            // m_board.
            foreach (THREADDATA thdat in threadlist)
            {
                m_threadlist.Add(new THREADDATA(thdat));
            }

            m_ucthread = new UC_THREADTAB(this);
            this.m_ucthread.DataContext = this;
            m_ucthread.GRID_LIST.ItemsSource = m_threadlist;
            parent.addtab(m_ucthread, -1, true, "抽出結果");
        }
        public bool iscloseok()
        {
            if (m_searchtask != null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Does nothing when the tab is already closed or a lookup is running; once closed,
        /// m_ucthread is null and selecttab returns false.
        /// </summary>
        public void close()
        {
            if (m_ucthread == null)
            {
                return;
            }
            if (m_searchtask != null)
            {
                return;
            }
            m_ucthread.close();
            m_ucthread = null;
        }
        public int openres(THREADDATA target)
        {
            // Uses the target's own board rather than the tab's board, and returns whatever
            // App.m_respane.openthread returns.
            string bbsname = target.m_board.m_bbsname;
            string boardid = target.m_board.m_boardid;
            ulong datno = target.m_datno;
            string title = target.m_title;

            return App.m_respane.openthread(bbsname, boardid, datno, title);
        }
        public bool removelog(ulong datno)
        {
            // Returns true only when the remove marker is set for this board's thread with that
            // dat number.
            if (App.m_boardclass.setremovemarker(m_board.m_bbsname, m_board.m_boardid, datno, true) == false)
            {
                return false;
            }
            return true;
        }
        public int reload()
        {
            // Search-result tabs have no board listing to reload; board tabs ask the parent to
            // open the board again. The result is always 0.
            if (m_searchmode == true)
            {
                return 0;
            }
            m_parent.openboard(m_board);
            return 0;
        }
        public bool selecttab()
        {
            if (m_ucthread == null)
            {
                return false;
            }
            if (m_parent.selectboard(this) < 0)
            {
                return false;
            }
            return true;
        }
        public bool setignorethread(ulong datno)
        {
            // Returns false without any change when the dat number is not in this tab.
            THREADDATA thdat = searchthread(datno);
            if (thdat == null)
            {
                return false;
            }
            // The thread leaves the visible list before it is added to the ignore list, so a
            // negative result from addignorethreadlist still returns false with the thread already
            // removed.
            this.m_threadlist.Remove(thdat);
            if (BOARDLIST.addignorethreadlist(thdat.getboardid(), datno, thdat.getbbsname(), thdat.gettitle()) < 0)
            {
                return false;
            }
            return true;
        }
        public THREADDATA searchthread(ulong datno)
        {
            // Returns the first entry with a matching dat number, or null.
            if (this.m_threadlist.Count == 0)
            { return null; }
            return this.m_threadlist.FirstOrDefault(x => x.m_datno == datno);
        }
        /// <summary>
        /// Runs the same lookup as searchthreadex on a thread-pool task while the calling thread
        /// waits on Result. Any exception, which Result wraps in an AggregateException, is shown in
        /// a message box and the method returns null.
        /// </summary>
        public THREADDATA searchthreadex(ulong datno)
        {
            if (this.m_threadlist.Count == 0)
            { return null; }
            THREADDATA thdat;
            try
            {
                if (this.m_searchtask != null)
                {
                    // A task left over from an earlier call is disposed before the new one starts.
                    this.m_searchtask.Dispose();
                    this.m_searchtask = null;
                }
                this.m_searchtask = System.Threading.Tasks.Task.Run<THREADDATA>(
                    ()
                    =>
                   {
                       return this.m_threadlist.FirstOrDefault(x => x.m_datno == datno);
                   });

                thdat = this.m_searchtask.Result;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("スレッド検索中にエラーが発生しました\n\n" + e.Message, "z1v");
                thdat = null;
            }
            // The task is disposed and cleared on both the success and the error path, so
            // iscloseok reports true again afterwards.
            if (this.m_searchtask != null)
            {
                this.m_searchtask.Dispose();
                this.m_searchtask = null;
            }
            return thdat;
        }
        public BOARDDATA getboardinfo()
        {
            return this.m_board;
        }
        public string getbbsname()
        {
            return this.m_board.getbbsname();
        }
        public string getboardid()
        {
            return this.m_board.getboardid();
        }
        public string getboardname(bool ngw)
        {
            return this.m_board.getboardname(ngw);
        }
        public void onselectionchanged(THREADDATA tgt)
        {
            // Any selection change makes the parent refresh its buttons with false.
            m_parent.updateuibutton(false);
        }
        public THREADDATA getselected()
        {
            // Throws NullReferenceException after close, because m_ucthread is null then.
            return this.m_ucthread.getselected();
        }
        public bool issearchresult()
        {
            return m_searchmode;
        }
        public void headerenable(bool enable, bool otherthread = false)
        {
            // Only enable is stored, and it is stored through m_readok so bound views are
            // notified.
            this.m_readok = enable;
        }
        public bool isreadok()
        {
            return this.m_readok;
        }
    }
}
