/*
 * Manages the pane of thread tabs. Every opened thread or external page is a RESTAB kept in
 * m_openedthread, and each also has a TabItem in the UC_RESPANE TabControl whose Content is that
 * RESTAB's UC_RESTAB. onbrowse sends board thread URLs to openthread; other URLs go through a
 * dialog to browseext and openexpage. Both open paths reuse an entry already open under the same
 * key, and otherwise add a new RESTAB, read it and close it again if the read fails. Tabs and list
 * entries are matched by bbsname/boardid/datno for threads and by m_url for external pages, so
 * both collections must stay in step. settitle refreshes the URL box, the title and the toolbar
 * buttons for whichever tab becomes current, and EXTURL carries a URL and the external-browser
 * choice through the dialog.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Linq;

namespace talrinix
{
    public class RESPANE
    {
        /// <summary>
        /// Owner window, passed to every new RESTAB and to the external page dialog.
        /// </summary>
        private MainWindow m_main;
        /// <summary>
        /// The user control that holds TAB_RES, TXT_URL, TXT_TITLE and the toolbar buttons; it must
        /// exist before settitle is called.
        /// </summary>
        public UC_RESPANE m_ucrespane;
        public ObservableCollection<RESTAB> m_openedthread; //現在メモリ上にある「スレッド」を格納する動的アレイ
        public RESWRITE m_reswrite; //レス書き込みウィンドウ
        /// <summary>
        /// Written only in changetab; closepopup acts on this RESTAB rather than looking up the
        /// current tab item.
        /// </summary>
        private RESTAB m_selected;
        /// <summary>
        /// Address history: filled from App.Setting.m_addrhist in the constructor, written back in
        /// close, and extended by onbrowse when addhist is true.
        /// </summary>
        public STRINGLIST m_addrhist;
        /// <summary>
        /// Static, so the first RESPANE builds one menu that every tab of every pane shares; its
        /// click handlers stay bound to the instance that built it.
        /// </summary>
        static private ContextMenu m_tabcontext = null;
        /// <summary>
        /// Name given to the open-board item so contextmenu_onopen can find it by Name and enable
        /// or disable it.
        /// </summary>
        const string NAME_OPENBOARD = "MENUITEM_OPENBOARD";

        //////////////////////
        /// コンストラクタ ///
        //////////////////////
        public RESPANE(MainWindow main, Grid target)
        {
            m_main = main;
            m_addrhist = new STRINGLIST();

            // Created before settitle below, because settitle writes into this control.
            m_ucrespane = new UC_RESPANE(target, this);
            m_openedthread = new ObservableCollection<RESTAB>();
            m_reswrite = null;

            // With no tab open yet, this blanks the URL and title and disables all five toolbar
            // buttons.
            settitle(null);
            // Loads the saved history into this pane's own dictionary; close copies it back the
            // other way.
            App.Setting.m_addrhist.copyto(m_addrhist.m_dic);

            //タブのコンテキストメニュー
            if (m_tabcontext == null)
            {
                // Built only once because of the null check; later panes reuse the same items and
                // handlers.
                m_tabcontext = new ContextMenu();
                GENERAL.createmenuitem("Cancel", contextmenu_cancel, m_tabcontext);
                GENERAL.createmenuitem(null, null, m_tabcontext);
                // The name argument lets contextmenu_onopen locate this item among the menu's
                // items.
                GENERAL.createmenuitem("このスレッドの所属する板を開く", contextmenu_openboard, m_tabcontext, NAME_OPENBOARD);
                GENERAL.createmenuitem("このタブを閉じる", contextmenu_closetab, m_tabcontext);
            }
        }

        //////////////////////
        /// 終了処理       ///
        //////////////////////
        public void close()
        {
            // The write window is static in RESWRITE, whichever pane opened it.
            RESWRITE.forceclose();
            // Closing every tab with closeonly false lets each thread write its info files before
            // its tab goes away.
            closethread(null, false);
            // Saved after the tabs are closed, so the settings receive the final history.
            m_addrhist.copyto(App.Setting.m_addrhist.m_dic);
        }

        /////////////////////////////////
        /// ポップアップウィンドウを閉じる
        /////////////////////////////////
        public void closepopup()
        {
            // Popups are closed on the thread recorded by changetab; nothing happens when none is
            // recorded.
            if (m_selected != null) m_selected.closepopup();
        }

        ////////////////////////////////////////////////////////////
        /// 指定スレッドを閉じる                                 ///
        ////////////////////////////////////////////////////////////
        //引数:null  … すべて閉じる
        //     [2ch] … 指定スレッドを閉じる
        //     closeonly … true:閉じるだけ(datの行数は増やさない)
        public void closethread(RESTAB target, bool closeonly = false)
        {
            // A null target means close everything.
            if (target == null)
            {
                // Index 0 is taken each time because every recursive call removes that entry, so
                // Count drops by one per pass. With three threads open, three calls run.
                while (m_openedthread.Count > 0)
                {
                    closethread(m_openedthread[0], closeonly);
                }
                return;
            }

            // The tab is removed first, and info files are written unless closeonly is set. Remove
            // and close still run even if closetab finds no tab, so the loop above always ends.
            closetab(target, closeonly);
            m_openedthread.Remove(target);
            target.close();
            target = null;
        }

        ///////////////////////////////////////
        /// 外部ページを開く                ///
        ///////////////////////////////////////
        private int openexpage(string url)
        {
            // Stays null when no open tab shows this URL.
            RESTAB target = null;

            //開いているスレッドの中から同一のURLを探す
            foreach (RESTAB r in m_openedthread)
            {
                // External pages keep their URL in m_url, as searchexpagetab and
                // searchexpagetabindex match it.
                if (r.m_url != url) continue;

                // The first tab with an equal m_url is reused.
                target = r;
                break;
            }

            //既に開いているなら新着があるかチェックする
            if (target != null)
            {
                // An open page is refreshed in place instead of getting a second tab.
                target.updateexpage();
            }
            else
            {
                // The new page is appended and then read back as the last element of the list.
                m_openedthread.Add(new RESTAB(url, this, m_main));
                target = m_openedthread[m_openedthread.Count - 1];
                // A null result from readexpage counts as failure; closing with closeonly true
                // writes no info files for it.
                if (target.readexpage(url) == null)
                {
                    //開けなかったので閉じる
                    closethread(target, true);
                    target = null;
                }
            }

            if (target != null)
            {
                // Runs for both a reused and a newly opened page: tab header, toolbar, then
                // selection.
                settabname(target);
                settitle(target);
                selecttab(target);
            }
            // Returns 0 on every path, including a page that failed to open.
            return 0;
        }

        /////////////////////////////////
        /// スレッドを開く                ///
        /////////////////////////////////
        //戻り値:0  … 開いた、または既読のスレッドを更新した
        //     :<0 … 異常終了
        public int openthread(string bbsname, string boardid, ulong datno, string title)
        {
            RESTAB target = null;
            int rc;
            string boardname, daturl, hdr;
            int oldrnm;
            RESTAB.THINFO thinfo;

            // The NG-word filtered bbs name is used only in the log text.
            string ngword_bbsname = NGWORD.ngwbbsname(bbsname);

            // Board display name, used only for the log lines.
            boardname = App.m_boardclass.getboardnamebyid(boardid, bbsname, true, true);
            if (title != null && title.Length > 0)
            {
                // A title given by the caller is filtered for display; an empty title is left for
                // later lookup.
                title = NGWORD.ngwtitle(title, bbsname, true);
            }
            // Can be null for a board that has no URL. Only the new-thread branch checks it; the
            // update branch just logs it.
            daturl = App.m_boardclass.geturl(boardid, bbsname, datno);

            //開いているスレッドの中から同一スレッドを探す
            foreach (RESTAB r in m_openedthread)
            {
                // A thread is identified by the raw bbs name, the board id and the dat number
                // together.
                if (r.getbbsname(false) != bbsname) continue;
                if (r.getboardid() != boardid) continue;
                if (r.getdatno() != datno) continue;

                target = r;
                break;
            }

            //既に開いているスレッドならdatを再取得する
            if (target != null)
            {
                // Without a caller title, the open tab's filtered title is used for the log.
                if (title == null || title.Length == 0) title = target.gettitle(true);
                // The response count is taken before the update so the log can report the
                // difference.
                oldrnm = target.m_resmax;

                hdr = "スレッド更新開始\n" + title + " @ " + boardname + "/" + ngword_bbsname + "\n(" + daturl + ")";
                App.m_logpane.addlog(hdr, true);

                closepopup();

                //スレッドを更新
                try
                {
                    // An exception is shown in a message box and the completion log is still
                    // written, using whatever m_resmax holds.
                    target.updatethread(true);
                    settitle(target);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("RESPANE::openthread() error(1)\n\n" + ex.Message, "z1v");
                }

                hdr = "スレッド更新完了\n" + title + " @ " + boardname + "/" + ngword_bbsname;
                if (oldrnm == target.m_resmax)
                {
                    hdr += " (新着はありません)";
                }
                else
                {
                    // Example: 100 before and 112 after gives "新着 = 12/100→" followed by the
                    // current m_reslist count.
                    hdr += " (新着 = " + (target.m_resmax - oldrnm) + "/" + oldrnm + "→" + target.m_reslist.Count + ")";
                }
                App.m_logpane.addlog(hdr, true);
            }
            else
            {
                // analyzethinfo fills thinfo for this thread, and thiResmax serves as the earlier
                // count. A value of 0 is logged further down as a first fetch.
                thinfo = new RESTAB.THINFO();
                RESTAB.analyzethinfo(bbsname, boardid, datno, thinfo);
                oldrnm = thinfo.thiResmax;

                hdr = "スレッド取得開始\n";
                if (title != null && title.Length > 0)
                {
                    hdr += title + " @ " + boardname + "/" + ngword_bbsname + "\n(" + daturl + ")";
                }
                else
                {
                    hdr += " @ " + boardname + "/" + ngword_bbsname + "\n(" + daturl + ")";
                }
                App.m_logpane.addlog(hdr, true);

                // 板一覧にない板のスレッドは開けない (板URLが見つからない)
                if (daturl == null) return -1;

                //datを読んで表示
                m_openedthread.Add(new RESTAB(bbsname, boardid, datno, this, m_main));
                // Only reached when daturl is not null; the early return happens before any RESTAB
                // is added.
                target = m_openedthread[m_openedthread.Count - 1];
                try
                {
                    // A negative rc from readthread is passed back to the caller unchanged, and an
                    // exception becomes -1.
                    rc = target.readthread();
                }
                catch (Exception ex)
                {
                    rc = -1;
                    MessageBox.Show("RESPANE::openthread()\n\n" + ex.Message, "z1v");
                }

                // A failed read closes the new entry with closeonly true, so no info files are
                // written for it.
                if (rc < 0)
                {
                    //開けなかったので閉じる
                    closethread(target, true);
                    return rc;
                }

                settabname(target);
                settitle(target);
                selecttab(target);

                //履歴に登録
                title = target.gettitle(false);
                // The open history receives the raw title; the NG-word filter is applied only
                // afterwards, for the log.
                App.m_openhist.regist(bbsname, boardid, datno, title);

                title = NGWORD.ngwtitle(title, bbsname, true);

                hdr = "スレッド取得完了 ";
                // Example: oldrnm 0 with 50 read logs "取得 = 50"; oldrnm 40 with 50 read logs "新着 =
                // 10".
                if (target.m_reslist.Count == oldrnm)
                {
                    hdr += "(新着はありません)\n";
                }
                else
                {
                    if (oldrnm == 0) hdr += "(取得 = " + target.m_reslist.Count + ")\n";
                    else hdr += "(新着 = " + (target.m_reslist.Count - oldrnm) + ")\n";
                }
                hdr += NGWORD.ngwtitle(title, bbsname, true) + " @ " + boardname + "/" + ngword_bbsname;

                App.m_logpane.addlog(hdr, true);
            }

            // Reached by both branches, including an update that threw, but never after a failed
            // first read.
            target.makethreadinfofiles(true);
            return 0;
        }

        ////////////////////////////////
        /// タブを追加する
        ////////////////////////////////
        //引数:res,setpos,select …タブに載せるUC_RESTAB，タブの位置(-1:最後尾)，selectする
        //戻り値:追加したTabItem
        public TabItem addtab(UC_RESTAB res, int setpos, bool select)
        {
            // The current tab count; an appended tab ends up at this index.
            int index = m_ucrespane.TAB_RES.Items.Count;
            // setpos inside the range inserts before the existing tab there. -1 or any larger
            // value appends, and setpos is reset to the new last index. Example: 3 tabs with
            // setpos 5 appends at index 3.
            if (setpos >= 0 && setpos < index)
            {
                m_ucrespane.TAB_RES.Items.Insert(setpos, new TabItem());
            }
            else
            {
                m_ucrespane.TAB_RES.Items.Add(new TabItem());
                setpos = m_ucrespane.TAB_RES.Items.Count - 1;
            }

            TabItem tabitem = (TabItem)m_ucrespane.TAB_RES.Items[setpos];
            tabitem.Content = res;
            // Placeholder header that stays until settabname runs.
            tabitem.Header = "読み込み中";
            tabitem.MouseUp += restab_onmouseup;
            // Every tab shares the static context menu, and the opening handler adjusts it per
            // tab.
            tabitem.ContextMenu = m_tabcontext;
            tabitem.ContextMenuOpening += contextmenu_onopen;

            // Setting SelectedIndex changes the selection only when select is true.
            if (select) m_ucrespane.TAB_RES.SelectedIndex = setpos;

            return tabitem;
        }

        ///////////////////////////////////////////////////////////////
        /// タブの名前を設定する
        ///////////////////////////////////////////////////////////////
        public void settabname(RESTAB restab)
        {
            string threadtitle = restab.gettitle(false);
            string bbsname_org = restab.getbbsname(false);
            // The lookup uses the RESTAB's key, not the object itself, so it finds the tab by
            // content.
            int index = searchtabindex(restab);

            if (index < 0)
            {
                MessageBox.Show("RESPANE::settabname(" + restab.gettitle(true) + ")\nタブが見つかりません", "z1v");
                return;
            }

            //タブ名の更新
            TabItem t = (TabItem)m_ucrespane.TAB_RES.Items[index];
            // The header shows the NG-word filtered title, and the tooltip below adds the board
            // and bbs names.
            threadtitle = NGWORD.ngwtitle(threadtitle, bbsname_org, true);
            t.Header = threadtitle;
            t.ToolTip = restab.getboardname(true) + " / " + restab.getbbsname(true) + "\n" + threadtitle;
        }

        public bool selecttab(UC_RESTAB target)
        {
            // Returns false when the control has no parent thread.
            RESTAB restab = target.getparent();
            if (restab == null) return false;

            return selecttab(restab);
        }

        /////////////////////////////////
        ///  指定タブを選択する
        /////////////////////////////////
        public bool selecttab(RESTAB target)
        {
            int i, s;
            object o;
            TabControl tc = m_ucrespane.TAB_RES;

            s = tc.SelectedIndex;
            i = searchtabindex(target);

            // Returns false when no tab holds this thread; the selection and toolbar then stay
            // unchanged.
            if (i < 0) return false;

            if (i != s)
            {
                tc.SelectedIndex = i;
            }
            // Runs a synchronous WPF layout pass so the selection change is applied before the
            // title update and the scroll below.
            m_ucrespane.TAB_RES.UpdateLayout();
            settitle(target);

            //タブが多くなると左右のスクロールボタンが左端に表示されて中央に戻ってくれなくなるので
            //選択したタブを中央に移動させる
            o = tc.Template.FindName("scrollViewer", tc);
            // FindName looks up the element named "scrollViewer" in the control's template, and
            // nothing scrolls when there is none. The tab index i itself is passed as the
            // horizontal offset.
            if (o != null && o is ScrollViewer) ((ScrollViewer)o).ScrollToHorizontalOffset(i);

            return true;
        }

        /////////////////////////////////
        /// タブを閉じる              ///
        /////////////////////////////////
        private bool closetab(RESTAB target, bool closeonly)
        {
            if (target == null)
            {
                MessageBox.Show("RESPANE::closetab()\n不正な引数です", "z1v");
                return false;
            }

            int index = searchtabindex(target);

            if (index < 0)
            {
                MessageBox.Show("RESPANE::closetab(" + target.gettitle(true) + ")\nタブの情報が一致しません", "z1v");
                return false;
            }

            // Info files are written only for a normal close, not for a close after a failed open.
            if (!closeonly) target.makethreadinfofiles(false);
            m_ucrespane.TAB_RES.Items.RemoveAt(index);

            TabItem t = (TabItem)m_ucrespane.TAB_RES.SelectedItem;
            // After the removal, WPF's new selection drives the toolbar; when no tabs remain, it
            // is cleared.
            if (t == null) settitle(null);
            else settitle(((UC_RESTAB)t.Content).getparent());

            return true;
        }

        /////////////////////////////////////////////////
        /// 引数で与えられたスレッドのタブ・インデックスを検索する ///
        /////////////////////////////////////////////////
        public int searchtabindex(RESTAB tgt)
        {
            int index = -1;

            // A non-empty m_url marks an external page, which is matched by URL; threads are
            // matched by their key.
            if (tgt.m_url != null && tgt.m_url.Length > 0)
            {
                index = searchexpagetabindex(tgt.m_url);
            }
            else
            {
                index = searchtabindex(tgt.m_bbsname, tgt.getboardid(), tgt.getdatno());
            }
            return index;
        }
        /////////////////////////////////////////////////
        /// 引数で与えられたスレッドのタブ・インデックスを検索する ///
        /////////////////////////////////////////////////
        private int searchtabindex(string bbsname, string boardid, ulong datno)
        {
            int index = -1;

            for (int i = 0; i < m_ucrespane.TAB_RES.Items.Count; i++)
            {
                TabItem t = (TabItem)m_ucrespane.TAB_RES.Items[i];
                // Tabs whose content is not a UC_RESTAB are skipped; the first match wins, and -1
                // means not found.
                if (t.Content is UC_RESTAB)
                {
                    RESTAB r = ((UC_RESTAB)t.Content).getparent();
                    if (r.m_bbsname != bbsname) continue;
                    if (r.m_boardid != boardid) continue;
                    if (r.m_datno != datno) continue;

                    index = i;
                    break;
                }
            }

            return index;
        }
        public RESTAB searchrestab(string bbsname, string boardid, ulong datno)
        {
            // Searches the thread list, not the tab items, and returns the first match or null.
            if (m_openedthread.Count == 0) return null;

            return m_openedthread.FirstOrDefault(x =>
            x.m_bbsname == bbsname && x.m_boardid == boardid && x.m_datno == datno);
        }

        /////////////////////////////////////////////////////////
        /// 引数で与えられたURLのEXTタブ・インデックスを検索する     ///
        /////////////////////////////////////////////////////////
        private int searchexpagetabindex(string url)
        {
            int index = -1;

            for (int i = 0; i < m_ucrespane.TAB_RES.Items.Count; i++)
            {
                TabItem t = (TabItem)m_ucrespane.TAB_RES.Items[i];
                if (t.Content is UC_RESTAB)
                {
                    RESTAB r = ((UC_RESTAB)t.Content).getparent();
                    // Thread tabs have a null or empty m_url, so only external pages can match
                    // here.
                    if (r.m_url == null) continue;
                    if (r.m_url.Length == 0) continue;
                    if (r.m_url != url) continue;

                    index = i;
                    break;
                }
            }

            return index;
        }
        public RESTAB searchexpagetab(string url)
        {
            if (m_openedthread.Count == 0) return null;

            return m_openedthread.FirstOrDefault(x => x.m_url == url);
        }

        /////////////////////////////////////////
        /// 表示中のスレッドのタイトル          ///
        /////////////////////////////////////////
        public string getselectedtitle(bool ngw)
        {
            //選択されているタブから得る
            RESTAB rt = getselected();
            if (rt == null) return null;

            // External pages have no thread title, so null is returned for them.
            if (rt.isextpage()) return null;
            else return rt.gettitle(ngw);
        }
        /////////////////////////////////////////
        /// 表示中のスレッドのdatのURL          ///
        /////////////////////////////////////////
        public string getselecteddaturl()
        {
            //選択されているタブから得る
            RESTAB rt = getselected();
            if (rt == null) return null;

            // For an external page the page URL serves as the dat URL.
            if (rt.isextpage()) return rt.m_url;
            else return rt.getdaturl();
        }
        /////////////////////////////////////////
        /// 表示中のスレッドのURL               ///
        /////////////////////////////////////////
        public string getselectedurl()
        {
            //選択されているタブから得る
            RESTAB rt = getselected();
            if (rt == null) return null;

            if (rt.isextpage()) return rt.m_url;
            else return rt.getdisplayedurl();
        }

        //選択されているスレッドをツールバーに表示する
        public void settitle(RESTAB target)
        {
            // With no thread, both text boxes are blanked and all buttons are disabled.
            if (target == null)
            {
                m_ucrespane.TXT_URL.Text = "";
                m_ucrespane.TXT_TITLE.Text = "";
                m_ucrespane.setbuttonenable(false, false, false, false, false);
                return;
            }

            string threadtitle, boardname, bbsname;
            bool reload, dellog, html, addfav, write;

            if (target.m_url != null && target.m_url.Length > 0)
            {
                m_ucrespane.TXT_URL.Text = target.m_url;
                threadtitle = target.gettitle(true);
                m_ucrespane.TXT_TITLE.Text = threadtitle;
                // An external page only allows reload; log deletion, favorites, writing and HTML
                // are off.
                reload = true; dellog = addfav = write = html = false;
            }
            else
            {
                threadtitle = target.gettitle(true);
                boardname = target.getboardname(true);
                bbsname = target.getbbsname(true);

                m_ucrespane.TXT_URL.Text = target.getdisplayedurl();
                // Clearing Text empties the Inlines, and the title is then rebuilt as a bold
                // title, " / board" and "@bbs".
                m_ucrespane.TXT_TITLE.Text = "";
                m_ucrespane.TXT_TITLE.Inlines.Add(new Run(threadtitle) { FontWeight = FontWeights.Bold });
                m_ucrespane.TXT_TITLE.Inlines.Add(" / " + boardname);
                m_ucrespane.TXT_TITLE.Inlines.Add("@" + bbsname);
                // Every button starts enabled, and the checks below narrow log deletion and
                // writing.
                reload = dellog = write = addfav = html = true;

                //以下、細かいチェック
                if (File.Exists(target.getdatfilefullpath())) dellog = true; else dellog = false;
                if (target.isthreadalive()) write = true; else write = false;
                // Writing is also disabled while a write window is busy. Example: with no dat file
                // and a dead thread, only reload, favorites and HTML stay enabled.
                if (write && RESWRITE.isbusy()) write = false;
            }

            // The argument order is reload, dellog, write, addfav, html.
            m_ucrespane.setbuttonenable(reload, dellog, write, addfav, html);
        }

        /////////////////////////
        /// 選択されているスレッド ///
        /////////////////////////
        public RESTAB getselected()
        {
            object o = m_ucrespane.TAB_RES.SelectedItem;
            // Returns null when nothing is selected or the selected tab holds no UC_RESTAB.
            if (!(o is TabItem)) return null;

            TabItem ti = (TabItem)o;
            if (!(ti.Content is UC_RESTAB)) return null;

            return ((UC_RESTAB)ti.Content).getparent();
        }

        /////////////////////////////////
        /// レス書き込みウィンドウを開く
        /////////////////////////////////
        public bool writeres()
        {
            // Only one write window can be open at a time; while RESWRITE is busy this returns
            // false without opening one.
            if (RESWRITE.isbusy()) return false;

            // The currently selected thread is handed to the write window, and the dialog's result
            // is returned.
            m_reswrite = new RESWRITE(getselected(), this);
            return m_reswrite.dialog();
        }

        public void onclosereswrite()
        {
            // Called when the write window closes, so the pane stops holding a reference to it.
            m_reswrite = null;
        }

        public void onbrowse(string url, bool addhist)
        {
            if (url == null || url.Length == 0) return;

            var args = new System.Collections.Generic.List<object>();
            // isurl2ch fills args with the board id, the dat number and the bbs name, in that
            // order.
            if (ASSIST.isurl2ch(url, args))
            {
                string boardid = (string)args[0];
                ulong datno = (ulong)args[1];
                string bbsname = (string)args[2];
                string title = null;
                // Reusing the open tab's raw title gives openthread's log a title even when the
                // URL carries none.
                var rt = searchrestab(bbsname, boardid, datno);
                if (rt != null) title = rt.gettitle(false);
                openthread(bbsname, boardid, datno, title);
            }
            else
            {
                // A URL that is neither a board thread nor valid is dropped and not recorded in
                // the history.
                if (ASSIST.isvalidurl(url) == false) return;

                //判定の結果、2chのURLではない場合は「その他のURL」として専ブラタブに外部ページを埋め込む

                var ext = new EXTURL(url, App.Setting.m_useextbrowser);
                // The dialog edits ext; when m_ok is false the user cancelled and nothing is
                // opened or recorded.
                new DLG_EXPAGE(m_main, ext);
                if (ext.m_ok == false) return;
                // The choice is saved first because browseext reads it from App.Setting.
                App.Setting.m_useextbrowser = ext.m_extbrowser;
                browseext(ext.m_url);
            }
            // Only the cancelled and invalid cases skip this line, so a thread that failed to open
            // is still recorded.
            if (addhist) m_addrhist.adddic(url, true, false);
        }
        public void browseext(string url)
        {
            //ミニブラウザを使う
            if (!App.Setting.m_useextbrowser)
            {
                // With the built-in viewer the page opens as a tab through openexpage.
                openexpage(url);
                return;
            }

            //外部ブラウザで開く
            ASSIST.openextbrowser(url);
        }

        public FAVORITE_THREAD addfavoritethread(RESTAB tgt, bool confirm)
        {
            // The new favorite goes into the folder currently selected in the favorites pane.
            FAVORITE_THREAD tfc = App.m_favpane.getselected();
            return App.m_favpane.addfavoritethread(tgt, tfc, true, confirm);
        }

        public void changetab(TabItem ti)
        {
            // Popups are closed on the previously recorded thread before m_selected is replaced.
            closepopup();

            // A null tab, such as the last one being removed, leaves rt null and clears the
            // toolbar.
            RESTAB rt = ti == null ? null : ((UC_RESTAB)ti.Content).getparent();

            m_selected = rt;

            settitle(rt);
        }

    ////////////////////////////
        #region show_tab_context
        ///////////////////////////
        private UC_RESTAB getucrestab(object sender, RoutedEventArgs e)
        {
            // The routed source is cast straight to TabItem; restab_onmouseup checks the type
            // before calling.
            TabItem t = (TabItem)e.Source;
            if (!(t.Content is UC_RESTAB)) return null;

            UC_RESTAB ur = (UC_RESTAB)t.Content;
            if (ur.getparent() == null)
            {
                MessageBox.Show("RESPANE::restab_onmouseup()\nスレッド情報が壊れています", "z1v");
                return null;
            }

            return ur;
        }

        public void ondeletelog(RESTAB rt)
        {
            // Refreshing the toolbar afterwards lets the log-delete button follow whether the dat
            // file still exists.
            rt.removelog();
            settitle(rt);
        }

        private void restab_onmouseup(object sender, MouseButtonEventArgs e)
        {
            if (!(e.Source is TabItem)) return;
            // Only a middle-button release closes the tab, as a normal close that writes info
            // files.
            if (e.ChangedButton != MouseButton.Middle) return;

            UC_RESTAB ur = getucrestab(sender, e);
            if (ur == null) return;

            closethread(ur.getparent(), false);
        }

        private void contextmenu_onopen(object sender, ContextMenuEventArgs e)
        {
            if (!(sender is TabItem)) return;

            TabItem t = (TabItem)sender;
            if (t == null)
            {
                e.Handled = true;
                return;
            }

            if (!(t.Content is UC_RESTAB))
            {
                e.Handled = true;
                return;
            }

            UC_RESTAB ur = (UC_RESTAB)t.Content;
            // Selecting the tab under the cursor makes the menu handlers, which act on
            // getselected(), target this tab.
            selecttab(ur);
            if (t == null)
            {
                e.Handled = true;
                return;
            }

            t = (TabItem)e.Source;
            // The UC_RESTAB is stored in the shared menu's Tag.
            t.ContextMenu.Tag = ur;
            if (ur == null) return;

            RESTAB rt = ur.getparent();
            if (rt == null) return;

            // External pages belong to no board, so the open-board item is disabled for them and
            // enabled otherwise.
            bool isext = rt.isextpage();
            foreach (object o in t.ContextMenu.Items)
            {
                if (!(o is MenuItem)) continue;

                MenuItem m = (MenuItem)o;
                if (m.Name == NAME_OPENBOARD)
                {
                    if (isext) m.IsEnabled = false;
                    else m.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Has no action; clicking it simply lets the menu close.
        /// </summary>
        private void contextmenu_cancel(object sender, RoutedEventArgs e)
        {
        }

        ///////////////////////////
        // このスレッドを閉じる
        ///////////////////////////
        private void contextmenu_closetab(object sender, RoutedEventArgs e)
        {
            // The selected tab is the one that was right-clicked, since contextmenu_onopen
            // selected it.
            RESTAB rt = getselected();
            if (rt == null) return;

            closethread(rt, false);
        }

        ////////////////////////////////////
        // このスレッドの所属する板を開く
        ///////////////////////////////////
        private void contextmenu_openboard(object sender, RoutedEventArgs e)
        {
            RESTAB rt = getselected();
            if (rt == null) return;

            // The board opens in the thread pane, using the raw bbs name and the board id.
            App.m_threadpane.openboard(rt.getbbsname(false), rt.getboardid());
        }

        #endregion
    }


    /// <summary>
    /// Holds the data edited by DLG_EXPAGE; both properties notify through VMBASE when set.
    /// </summary>
    public class EXTURL : VMBASE
    {
        private string _url__;
        private bool _extbrowser__;
        /// <summary>
        /// Plain field with no notification; onbrowse reads it after the dialog, and false stops
        /// the open.
        /// </summary>
        public bool m_ok;
        public string m_url
        {
            get
            { return _url__; }
            set
            {
                _url__ = value;
                // The lambda names the property that VMBASE reports as changed.
                OnPropertyChanged(() => m_url);
            }
        }
        public bool m_extbrowser
        {
            get
            { return _extbrowser__; }
            set
            {
                _extbrowser__ = value;
                OnPropertyChanged(() => m_extbrowser);
            }
        }
        public EXTURL(string url, bool extbrowser)
        {
            // Assigned through the setters, so the initial values also raise change notifications.
            m_url = url;
            m_extbrowser = extbrowser;
        }
    }

}
