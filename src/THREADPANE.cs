/*
 * Keeps the thread-list tabs of the main pane, and the thread history record that lists display.
 * THREADHIST_DATA is a record saved to XML, where only the properties marked as attributes are
 * stored. Its row number and color string raise change notices that drive a derived background
 * brush. Its write preview is looked up once from the write history and then cached. THREADPANE
 * owns the ObservableCollection of open THREADTAB objects and the TabControl items that show them:
 * openboard and openfilteredthread add entries, closeboard removes the tab item first and the
 * collection entry second, and getselected maps the selected tab back to its THREADTAB. Tab
 * headers share one static context menu whose Tag is set when it opens, so its close item knows
 * which tab to act on.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace talrinix {
    // スレッドを開いたときに保存するデータ
    // 読み込んだデータではないことに注意
    public class THREADHIST_DATA : VMBASE {
        // 読み込んでいるdat情報を最新の情報に更新する
        private bool _update__;
        /// <summary>
        /// Not saved to XML; setting it only raises a change notice for bindings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public bool m_update {
            get { return _update__; }
            set {
                _update__ = value;
                OnPropertyChanged(() => this.m_update);
            }
        }

        [System.Xml.Serialization.XmlIgnore] public bool m_iswritehist;       // スレッド書き込み履歴に書かれているかどうか。書かれていなければ [m_boardid/m_datno] は使用しない

        // 一覧の［番号］欄に表示している数値（stringではない）
        // これをバインディングして値をもとに色を付けよと思ったのだが、中で番号を書き換えて文字列にしているところがあって
        // そのままだとバインディングが利かないので、この項目を用意して、実値は文字列のほうに格納し、table.rcsに反映することにした
        private int _no__ = 0;
        /// <summary>
        /// Setting the number also notifies m_bgcolor, because the default background alternates by
        /// the parity of this value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public int m_no {
            get { return _no__; }
            set {
                _no__ = value;
                OnPropertyChanged(() => this.m_no);
                OnPropertyChanged(() => this.m_bgcolor);
            }
        }

        private string _sendmes__ = null;
        [System.Xml.Serialization.XmlIgnore] public string m_sendmes {
            get {
                // Returns null for records not in the write history, and also when the cache holds
                // an empty string; the lookup below runs only while the cache is null.
                if (m_iswritehist == false) return null;
                if (_sendmes__ != null) {
                    if (_sendmes__.Length > 0) return _sendmes__;
                    return null;
                }

                // On the first read the sent message is looked up. The result, or a placeholder
                // text when nothing is found, is stored in _sendmes__ and never recomputed, since
                // only this getter writes that field.
                var send = App.m_writehist.searchsendlog(m_bbsname, m_boardid, m_datno, m_title, m_datetime, false);
                if (send == null) {
                    _sendmes__ = "** 書き込み内容不明 **";
                } else {
                    // Leading line breaks are dropped, then the text is cut to m_writehistprevmax
                    // characters plus "...". For example, with a limit of 5, "abcdefg" becomes
                    // "abcde...". A limit of 0 or less keeps the full text.
                    var preview = send.m_res.TrimStart('\r', '\n');
                    var prevmax = App.Setting.m_writehistprevmax;
                    if (preview != null && preview.Length > prevmax && prevmax > 0) preview = preview.Remove(prevmax) + "...";
                    // The NG-word filter in write-history mode writes the final text straight into
                    // the cache through its out parameter.
                    NGWORD.ngword(preview, null, null, (int)NGWORD.NGWORD_MODE.WRITEHISTORY, out _sendmes__);
                }
                return _sendmes__;
            }
            // The setter discards any value.
            set { }
        }

        private string _colorstr__ = "#00000000";
        /// <summary>
        /// Saved as the color attribute; changing it notifies m_bgcolor, which is derived from it.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("color")] public string m_colorstr {
            get { return _colorstr__; }
            set {
                _colorstr__ = value;
                OnPropertyChanged(() => this.m_colorstr);
                OnPropertyChanged(() => this.m_bgcolor);
            }
        }

        /// <summary>
        /// Derived brush: a valid stored color wins, otherwise rows alternate between two fixed
        /// colors by m_no.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public System.Windows.Media.SolidColorBrush m_bgcolor {
            get {
                var colorstr = m_colorstr;
                System.Windows.Media.SolidColorBrush brush = System.Windows.Media.Brushes.White;

                if (colorstr == null || colorstr.Length == 0) {
                    colorstr = "#00000000";
                } else {
                    // Only a nine-character string starting with # is tried, e.g. "#FFFF0000";
                    // anything else, such as "red" or an empty string, falls back to the default
                    // value.
                    if (colorstr.Length != "#00000000".Length || !colorstr.StartsWith("#")) colorstr = "#00000000";
                }
                if (colorstr != "#00000000") {
                    try {
                        // BrushConverter reads the #AARRGGBB form; a bad hex digit throws and is
                        // then treated like the default value.
                        brush = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(colorstr);
                    } catch {
                        colorstr = "#00000000";
                    }
                }
                // The default value means no marker: even m_no gives White and odd gives
                // AliceBlue, so m_no 3 gives AliceBlue. Any other value that converted keeps its
                // own brush, even with a zero alpha.
                if (colorstr == "#00000000") {
                    if (m_no % 2 == 0)
                        brush = System.Windows.Media.Brushes.White;
                    else
                        brush = System.Windows.Media.Brushes.AliceBlue;
                }

                return brush;
            }
            // The setter discards any value.
            set { }
        }

        [System.Xml.Serialization.XmlAttribute("datetime")] public string m_datetime { get; set; }                   // 日付
        [System.Xml.Serialization.XmlAttribute("bbs")] public string m_bbsname { get; set; }                        // 掲示板名(bbs.sugoch.com)
        [System.Xml.Serialization.XmlAttribute("boardid")] public string m_boardid { get; set; }                    // 板名(pc2ch)
        [System.Xml.Serialization.XmlAttribute("datno")] public ulong m_datno { get; set; }                         // スレッド番号
        [System.Xml.Serialization.XmlAttribute("title")] public string m_title { get; set; }                        // スレッドタイトル（表示しているdatの2ch内板内のタイトル）
        [System.Xml.Serialization.XmlAttribute("newthread")] public bool m_isnewthread { get; set; }                // 新規スレッドかどうか

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. Here m_iswritehist stays false and the
        /// color stays at its default.
        /// </summary>
        public THREADHIST_DATA() {
            m_title = m_boardid = m_datetime = m_bbsname = null;
            m_datno = 0;
            m_update = false;
            m_isnewthread = false;
        }

        public THREADHIST_DATA(DateTime datetime, string bbsname, string boardid, ulong datno, string title, bool isnewthread, bool iswritehist) {
            // The date is kept as text in yyyy/MM/dd HH:mm:ss form; in .NET custom formats the /
            // is replaced by the culture's date separator.
            m_datetime = datetime.ToString("yyyy/MM/dd HH:mm:ss");
            m_bbsname = bbsname;
            m_boardid = boardid;
            m_title = title;
            m_datno = datno;
            m_isnewthread = isnewthread;
            m_iswritehist = iswritehist;
            m_update = false;
        }

        // history.rcsのファイル行でのコンストラクタ
        public THREADHIST_DATA(string[] spl) {         // date/title/boardname/boardid/datfile
            // These are set before the try, so any exception below still leaves a record with dat
            // number 0 and no new-thread flag. Fields assigned before the throw keep their values.
            m_datno = 0;
            m_isnewthread = false;
            try {
                // Fields are 0 date, 1 title, 2 board name, 3 fallback board id and 4 dat file
                // name. A short array or an unparsable date throws into the catch.
                m_datetime = Convert.ToDateTime(spl[0]).ToString("yyyy/MM/dd HH:mm:ss");
                m_title = spl[1];
                // The bbs name is fixed for these lines, and the board id is looked up by the
                // board name in field 2.
                m_bbsname = "2ch.sc";
                m_boardid = App.m_boardclass.getidbyboardname(spl[2], m_bbsname, false);
                if (m_boardid == null || m_boardid.Length == 0) {
                    //2017Apr26    2ch.scのBBSゾヌ対応版(未)では、ここに [dathost] が入っている
                    //2017Apr4     2ch.scのBBSゾヌ対応版(一見落着)では、ここに [theme/XXXX[ZONUBBS]] が入っている
                    //旧           Ver0.96以前では、ここに [XXXX] が入っている
                    if (spl[3].IndexOf("ZONUBBS") >= 0) {
                        // Fallback: the marker text is removed from field 3; otherwise only the
                        // part after the last underscore is kept, e.g. "abc_xyz" gives "xyz".
                        m_boardid = spl[3].Replace("ZONUBBS", "");
                    } else {
                        var pos = spl[3].LastIndexOf("_");
                        if (pos >= 0) spl[3] = spl[3].Substring(pos + 1);
                        m_boardid = spl[3];
                    }
                    if (App.m_boardclass.getboarddatabyid(m_boardid, m_bbsname) == null) m_boardid = null;       // 不正な板ID
                }
                ulong d;
                // For example, "1234567890.dat" gives 1234567890; a failed parse leaves 0.
                if (ulong.TryParse(spl[4].Replace(".dat", ""), out d)) m_datno = d;
                // Without a board id the dat number is cleared as well.
                if (m_boardid == null || m_boardid.Length == 0) m_datno = 0;
            } catch {
                m_datno = 0;
            }
        }

        /// <summary>
        /// Copies the stored fields and flags, including the color. The row number and the cached
        /// preview are not copied, so the copy looks its preview up again.
        /// </summary>
        public THREADHIST_DATA(THREADHIST_DATA from) {
            m_datetime = from.m_datetime;
            m_bbsname = from.m_bbsname;
            m_boardid = from.m_boardid;
            m_title = from.m_title;
            m_datno = from.m_datno;
            m_update = from.m_update;
            m_isnewthread = from.m_isnewthread;
            m_iswritehist = from.m_iswritehist;
            m_colorstr = from.m_colorstr;
        }
    }

    // メインパネルの中で、UIが貼り付けられるもの
    public class THREADPANE {
        private UC_THREADPANE m_threadpaneui;
        /// <summary>
        /// Open tabs in opening order; selectboard uses a tab's position here as its TabControl
        /// index.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<THREADTAB> m_openedboard;
        private RESWRITE m_reswrite;

        public THREADPANE(MainWindow main, System.Windows.Controls.Grid target) {
            m_openedboard = new System.Collections.ObjectModel.ObservableCollection<THREADTAB>();
            // The UI control receives the target grid and this pane; the title starts empty.
            m_threadpaneui = new UC_THREADPANE(target, this);
            settitle(null);

            // The menu is static, so only the first pane builds it. Its close item stays bound to
            // that first instance's handler.
            if (m_tabcontext == null) {
                m_tabcontext = new System.Windows.Controls.ContextMenu();
                GENERAL.createmenuitem("Cancel", null, m_tabcontext, null);
                GENERAL.createmenuitem(null, null, m_tabcontext, null);
                GENERAL.createmenuitem("この板を閉じる", new System.Windows.RoutedEventHandler(contextmenu_oncloseboard), m_tabcontext, null);
            }
        }

        // 一覧を開いている板の情報を追加して開く
        public bool openboard(string bbsname, string boardid) {
            // Blank or whitespace names fail before any lookup. An unknown board gives null, which
            // the overload then rejects.
            if (bbsname == null || bbsname.Trim().Length == 0) return false;
            if (boardid == null || boardid.Trim().Length == 0) return false;

            // 指定された掲示板情報を検索する
            var boarddata = App.m_boardclass.getboarddatabyid(boardid, bbsname);
            return openboard(boarddata);
        }

        // 一覧を開いている板の情報を追加して開く
        public bool openboard(BOARDDATA target) {
            if (target == null) return false;
            string boardid, bbsname;       // スレッドパネルに追加しようとしている板

            bbsname = target.getbbsname();
            boardid = target.getboardid();
            var boardname = App.m_boardclass.getboardnamebyid(boardid, bbsname, true, true);

            // すでに開いているスレッド一覧かどうか調べ、すでにあったらそれを指定する
            var opened = isopenedbyboardid(bbsname, boardid, null, false);
            if (opened != null) {
                // A tab still reading its list is left alone: the call logs and returns false
                // without starting a read.
                if (opened.isreadok() == false) {
                    App.m_logpane.addlog("読み込み中の板の更新はできません : " + boardname, true);
                    return false;           // スレッド一覧を読み込み中なら何もしない
                }
                opened.selecttab();
                // Headers stay disabled until the background read below enables them again.
                opened.headerenable(false, false);
                App.m_logpane.addlog("スレッド一覧を更新します : " + boardname, true);

            } else {
                // スレッド一覧パネルに追加して、表示を切り替える
                App.m_logpane.addlog("スレッド一覧を取得します : " + boardname, true);
                // A new tab is appended, linked back from the board through m_threadtab, and shown
                // in the title.
                m_openedboard.Add(new THREADTAB(target, this));
                opened = m_openedboard[m_openedboard.Count - 1];
                target.m_threadtab = opened;
                settitle(opened);
            }

            // スレッド一覧を読み込む
            System.Threading.Tasks.Task.Run(() => {
                App.m_boardclass.readthreadlist(target, opened, BOARDLIST.READTHREADLIST_ALL);
                opened.headerenable(true, true);
                updateuibutton(true);
            });
            return true;
        }

        // スレッドを抽出して開く
        public void openfilteredthread(THREADTAB searchfrom, List<THREADDATA> threadlist, FILTER_VAL filter) {
            App.m_logpane.addlog("抽出結果を開いています (" + filter.getsearchkey() + ")", true);
            // A search result always opens as a new tab, even when the same key is already open.
            m_openedboard.Add(new THREADTAB(this, searchfrom, threadlist, filter));
            m_openedboard[m_openedboard.Count - 1].headerenable(true, false);
            updateuibutton(false);

            App.m_logpane.addlog("抽出完了 (" + threadlist.Count + "件)", true);
        }

        // スレッド一覧を閉じる 引数は選択している状態にしておく
        public void closeboard(THREADTAB target) {
            // A null target means "close every tab". A tab that can't close yet stays open.
            if (target == null) {
                // Iterates a copy because each close removes an item from m_openedboard.
                foreach (var tab in new List<THREADTAB>(m_openedboard)) closeboard(tab);
                return;
            }
            // Order matters: the TabItem is found and removed while the tab is still linked to its
            // content. Only on success is the tab dropped from the collection and closed. The
            // title then follows whichever tab is selected after the removal.
            if (target.iscloseok() == false) return;
            if (closetab(target) == false) return;
            m_openedboard.Remove(target);
            target.close();
            target = null;
            settitle(getselected());
        }

        // タブを追加して表示する
        public int addtab(UC_THREADTAB thread, int setpos, bool select, string tabname) {
            var bbsname = thread.getparent().getbbsname();
            // The header text is passed through the NG-word board name filter.
            var dispname = NGWORD.ngwboardname(bbsname, tabname);

            var itemcount = m_threadpaneui.TAB_THREAD.Items.Count;
            // An in-range setpos inserts at that position. Any other value, such as -1, appends,
            // and setpos becomes the new last index; with 3 items it becomes 3.
            if (setpos >= 0 && setpos < itemcount) m_threadpaneui.TAB_THREAD.Items.Insert(setpos, new System.Windows.Controls.TabItem());
            else {
                m_threadpaneui.TAB_THREAD.Items.Add(new System.Windows.Controls.TabItem());
                setpos = m_threadpaneui.TAB_THREAD.Items.Count - 1;
            }
            var ti = (System.Windows.Controls.TabItem)m_threadpaneui.TAB_THREAD.Items[setpos];
            ti.Content = thread;
            ti.Header = new System.Windows.Controls.TextBlock();
            var tb = (System.Windows.Controls.TextBlock)ti.Header;
            tb.Text = dispname;
            tb.Background = System.Windows.Media.Brushes.Transparent;
            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            // The template border exists only after load. The handler looks for it up to 21 times,
            // sleeping 100 ms between tries on the thread raising Loaded, so about two seconds at
            // most.
            ti.Loaded += delegate (Object s, System.Windows.RoutedEventArgs e) {
                int safety = 20;
                while (true) {
                    var border = (System.Windows.Controls.Border)ti.Template.FindName("TabItem_Border", ti);
                    if (border != null) {
                        border.ToolTip = dispname + " / " + NGWORD.ngwbbsname(bbsname);
                        border.Background = System.Windows.Media.Brushes.Transparent;
                        // Every tab border gets the one shared static context menu.
                        border.ContextMenu = m_tabcontext;
                        // The tab loads again each time its pane is shown; a handler is added once.
                        border.MouseUp -= this.onmouseup;
                        border.ContextMenuOpening -= this.contextmenu_onopen;
                        border.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.onmouseup);
                        border.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.contextmenu_onopen);
                        return;
                    }
                    System.Threading.Thread.Sleep(100);
                    if (safety-- <= 0) break;
                }
                // If the border never appears, the header TextBlock gets the menu, tooltip and
                // handlers instead.
                tb.ContextMenu = m_tabcontext;
                tb.ToolTip = dispname + " / " + NGWORD.ngwbbsname(bbsname);
                tb.MouseUp -= this.onmouseup;
                tb.ContextMenuOpening -= this.contextmenu_onopen;
                tb.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.onmouseup);
                tb.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.contextmenu_onopen);
            };
            if (select) m_threadpaneui.TAB_THREAD.SelectedIndex = setpos;
            // Always returns 0, whatever the position.
            return 0;
        }

        // 現在開いているスレッド一覧を選択する
        public int selectboard(THREADTAB target) {
            // The position in m_openedboard is used directly as the tab index, so both must be in
            // the same order; returns -1 when the tab is not open.
            var index = m_openedboard.IndexOf(target);
            if (index < 0) return -1;
            var tab = m_threadpaneui.TAB_THREAD;
            tab.SelectedIndex = index;
            settitle(target);

            // タブが多くなったとき、強制で移動させようとしてもマウスのミドルダッシュで
            // はみ出たところに移動してしまってうまくいかないので、最終手段
            var found = tab.Template.FindName("scrollViewer", tab);
            if (found != null && found is System.Windows.Controls.ScrollViewer) {
                var scrollViewer = (System.Windows.Controls.ScrollViewer)found;
                // The index itself is passed as the horizontal offset.
                scrollViewer.ScrollToHorizontalOffset(index);
            }
            return 0;
        }
        public int selectboard(UC_THREADTAB target) {
            // Returns -1 when the control or its parent tab is missing.
            if (target == null) return -1;
            THREADTAB parent = target.getparent();
            if (parent == null) return -1;
            return selectboard(parent);
        }
        public int searchtabindex(THREADTAB tab) {
            var tabindex = -1;
            for (var i = 0; i < m_threadpaneui.TAB_THREAD.Items.Count; i++) {
                var tabitem = (System.Windows.Controls.TabItem)m_threadpaneui.TAB_THREAD.Items[i];
                // Items whose content is not a UC_THREADTAB are skipped; the result is -1 when
                // nothing matches.
                if (tabitem.Content is UC_THREADTAB) {
                    var searchtab = ((UC_THREADTAB)tabitem.Content).getparent();
                    if (searchtab == null) continue;
                    // Tabs are matched by the tab itself; two search tabs can share a key.
                    if (searchtab == tab) { tabindex = i; break; }
                }
            }
            return tabindex;
        }
        private bool closetab(THREADTAB target) {
            if (target == null) {
                // A null or unknown tab shows a message box and returns false, which makes
                // closeboard stop before touching the collection.
                MessageBox.Show("THREADPANE::closetab()\n不正な引数です", "z1v");
                return false;
            }
            var tabindex = searchtabindex(target);
            if (tabindex < 0) {
                MessageBox.Show("THREADPANE::closetab(" + target.m_searchkey + ")\nタブが見つかりません", "z1v");
                return false;
            }
            m_threadpaneui.TAB_THREAD.Items.RemoveAt(tabindex);
            return true;
        }

        // 指定の板を開いているかどうかを調べる(bbsname)は"2ch.sc"等で指定
        // 戻り値は検索結果の板情報。複数件ヒットする場合があるので、result!=nullの場合はそちらも使ってください
        public THREADTAB isopenedbyboardid(string bbsname, string boardid, List<THREADTAB> result, bool withsearch) {
            THREADTAB main = null;
            // When a list is given, it is cleared and receives every match. The return value is
            // then the last matching non-search tab, or null.
            if (result != null) result.Clear();

            foreach (var tgt in m_openedboard) {
                if (bbsname != tgt.m_board.getbbsname()) continue;
                if (boardid != tgt.m_board.getboardid()) continue;
                if (withsearch == false && tgt.issearchresult()) continue;

                if (tgt.issearchresult() == false) main = tgt;
                // Without a result list the loop stops at the first match, so a search tab matched
                // first gives null.
                if (result == null) break;
                result.Add(tgt);
            }
            return main;
        }

        /// <summary>
        /// Shorthand that ignores search-result tabs.
        /// </summary>
        public THREADTAB searchthreadtab(string bbsname, string boardid) {
            return isopenedbyboardid(bbsname, boardid, null, false);
        }

        public THREADTAB getselected() {
            var item = m_threadpaneui.TAB_THREAD.SelectedItem;
            // Null when nothing is selected or the selected item does not hold a UC_THREADTAB.
            if (item is System.Windows.Controls.TabItem == false) return null;
            System.Windows.Controls.TabItem tgt = (System.Windows.Controls.TabItem)item;
            if (tgt.Content is UC_THREADTAB == false) return null;
            return ((UC_THREADTAB)tgt.Content).getparent();
        }

        public void settitle(THREADTAB tgt) {
            if (tgt == null) {
                // A null tab clears the title and refreshes the buttons.
                m_threadpaneui.TXT_BOARDNAME.Text = "";
                updateuibutton(false);
                return;
            }
            // Setting Text clears the old inlines before the bold and normal runs are added.
            m_threadpaneui.TXT_BOARDNAME.Text = "";
            string txt;
            var tmp = NGWORD.ngwbbsname(tgt.getbbsname());

            if (tgt.issearchresult() == false) {
                txt = tgt.getboardname(true);
                m_threadpaneui.TXT_BOARDNAME.Inlines.Add(new System.Windows.Documents.Run(txt) { FontWeight = System.Windows.FontWeights.Bold });
                m_threadpaneui.TXT_BOARDNAME.Inlines.Add(new System.Windows.Documents.Run(" / " + tmp) { FontWeight = System.Windows.FontWeights.Normal });
            } else {
                // Search tabs show their key in bold, with the board and bbs in brackets.
                txt = "抽出結果 : " + tgt.m_searchkey;
                m_threadpaneui.TXT_BOARDNAME.Inlines.Add(new System.Windows.Documents.Run(txt) { FontWeight = System.Windows.FontWeights.Bold });
                m_threadpaneui.TXT_BOARDNAME.Inlines.Add(new System.Windows.Documents.Run(" (" + tgt.getboardname(true) + " / " + tmp + ")") { FontWeight = System.Windows.FontWeights.Normal });
            }
            updateuibutton(false);
        }

        // スレッドブラウザ内容に応じてボタンを操作する
        // otherthread==trueのとき、スレッド一覧を別スレッドから書き換えること
        // (ボタンを押せなくするとか)があるのでその設定。trueのときはBeginInvokeで書き換える
        public void updateuibutton(bool otherthread = false) {
            // openboard's background read calls this with true, so the update is queued on the UI
            // dispatcher instead of run directly.
            if (otherthread == false) m_threadpaneui.setbuttonenable();
            else m_threadpaneui.Dispatcher.BeginInvoke(new Action(() => { m_threadpaneui.setbuttonenable(); }));
        }

        // お気に入り(板)に追加
        public FAVORITE_THREAD addfavoriteboard(THREADTAB tgt) {
            // A null argument falls back to the selected tab. Returns null on every path,
            // including after the favorite is added.
            if (tgt == null) {
                tgt = getselected();
                if (tgt == null) return null;
            }
            if (tgt.issearchresult()) {
                MessageBox.Show("検索結果はお気に入りに登録できません", "z1v");
                return null;
            }
            App.m_favpane.addfavoriteboard(tgt, null, true, true);
            return null;
        }

        // スレッド立てる　名前欄等の入力ウィンドウを表示して立てる
        public int newthreadui() {
            var tgt = getselected();
            if (tgt == null) return -1;
            if (tgt.issearchresult()) return -1;            // 検索結果で新規スレッドは立てられない

            // The window is kept in m_reswrite until onclosenewthread clears it.
            m_reswrite = new RESWRITE(tgt, this);
            m_reswrite.dialog();            // ダイアログ表示モードで実行
            return 0;
        }

        // RESWRITE(スレッド立て画面)がクローズする状況を通知してもらう
        public void onclosenewthread(VAL_RESWRITE val) {
            // The reference is cleared whether or not a thread was made.
            m_reswrite = null;
            if (val.m_datno > 0) {          // ゼロでない場合は作成されている
                App.m_respane.openthread(val.m_bbsname, val.m_boardid, val.m_datno, val.m_title);
            }
        }

        public System.Windows.Controls.TabControl gettabcontrol() {
            return m_threadpaneui.TAB_THREAD;
        }

        // すべてのスレッド一覧カラムのカラム全体の幅を保存する
        public void saveheaderwidth(List<double> header, UC_THREADTAB from) {
            // Needs at least ten widths. Entries 4 to 9 go to the settings, then every entry is
            // applied to the same column of every other tab; the sender is skipped, since it
            // already has these widths. Each other grid needs at least header.Count columns.
            App.Setting.m_thlistheadercount = header[4];
            App.Setting.m_thlistheadernew = header[5];
            App.Setting.m_thlistheaderlogged = header[6];
            App.Setting.m_thlistheaderread = header[7];
            App.Setting.m_thlistheaderwrite = header[8];
            App.Setting.m_thlistheaderdatno = header[9];

            foreach (var tabitem in gettabcontrol().Items) {
                if (tabitem is System.Windows.Controls.TabItem) {
                    System.Windows.Controls.TabItem tab = (System.Windows.Controls.TabItem)tabitem;
                    if (tab.Content is UC_THREADTAB) {
                        UC_THREADTAB thread = (UC_THREADTAB)tab.Content;
                        if (thread != from) {
                            for (int i = 0; i < header.Count; i++) thread.GRID_LIST.Columns[i].Width = header[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This getter and the following ones return null when no tab is selected.
        /// </summary>
        public string getselectedbbsname() {
            var tgt = getselected(); if (tgt == null) return null;
            return tgt.getbbsname();
        }

        public string getselectedboardid() {
            var tgt = getselected(); if (tgt == null) return null;
            return tgt.getboardid();
        }

        public string getselectedboardname(bool ngw) {
            var tgt = getselected(); if (tgt == null) return null;
            return tgt.getboardname(ngw);
        }

        public string getselectedboardurl() {
            var tgt = getselected(); if (tgt == null) return null;
            // Also returns null when the tab has no board info.
            var tgt_board = tgt.getboardinfo(); if (tgt_board == null) return null;
            return tgt_board.geturl();
        }

        public BOARDDATA getselectedboarddata() {
            var tgt = getselected(); if (tgt == null) return null;
            return tgt.getboardinfo();
        }

        // スレッドを抽出するためのウィンドウを表示する
        public void filter() {
            FILTER_VAL filter;

            var tgt = getselected(); if (tgt == null) return;

            // The filter window is built from the selected tab; extraction runs only when its m_ok
            // flag is set afterwards.
            filter = new FILTER_VAL(tgt);
            new FILTER(this, filter);
            if (filter.m_ok == false) return;               // OKボタンで画面を終了しなかった
            App.m_logpane.addlog("スレッドを抽出しています…(対象スレッド数:" + tgt.m_threadlist.Count + ")", true);

            var threadlist = new List<THREADDATA>();
            filterthread(filter, tgt, threadlist);
            // An empty result opens no tab and shows a message instead.
            if (threadlist.Count == 0) {
                MessageBox.Show("対象となるスレッドはありません", "z1v");
                return;
            }
            openfilteredthread(tgt, threadlist, filter);
        }

        // スレッドを抽出する
        public int filterthread(FILTER_VAL filter, THREADTAB parent, List<THREADDATA> dst) {
            // dst is cleared first, so it holds only this call's matches, and the count returned
            // is its size.
            dst.Clear();
            int yieldcount = 0;
            foreach (var td in parent.m_threadlist) {
                // Each thread adds 1 and each thread passing the logged check adds 10 more; past
                // 1000 the count drops by 1000 and Sleep(0) yields. With every thread passing, 91
                // threads reach 1001, so the 92nd one yields.
                yieldcount++; if (yieldcount > 1000) { yieldcount -= 1000; System.Threading.Thread.Sleep(0); }
                // With m_loggedonly set, threads whose m_logged is 0 are skipped and add only 1 to
                // the count.
                if (filter.m_loggedonly && td.m_logged == 0) continue;
                yieldcount += 10;
                if (filterthread_ismatch(filter, td) == false) continue;
                dst.Add(td);
            }
            return dst.Count;
        }

        private bool filterthread_ismatch(FILTER_VAL filter, THREADDATA td) {
            var ret = false;
            // Only the title and dat-number modes can match. Any other mode matches nothing.
            switch (filter.getmode()) {
            case FILTER.FILTER_THREADNAME:
                ret = GENERAL.searchstring(filter.m_regular, td.m_title, filter.m_threadname, true, true, false);
                break;
            case FILTER.FILTER_THREADDATN:
                // With bounds, both ends must parse and the range is inclusive: from "100" to
                // "200" matches 150 and 200 but not 250, and an unparsable end matches nothing.
                if (filter.m_datbound) {
                    ulong from;
                    ret = ulong.TryParse(filter.m_datfromstr, out from);
                    if (ret) {
                        ulong to;
                        ret = ulong.TryParse(filter.m_dattostr, out to);
                        if (ret && (td.m_datno < from || td.m_datno > to)) ret = false;
                    }
                } else {
                    // Without bounds, the dat number is passed as text to GENERAL.searchstring
                    // along with m_datfromstr.
                    ret = GENERAL.searchstring(true, td.m_datno.ToString(), filter.m_datfromstr, false, true, false);
                }
                break;
            }
            return ret;
        }

        // Mouse ボタンを離した時
        private void onmouseup(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Only a middle-button release closes a tab.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Middle) return;
            System.Windows.Controls.Border border;
            System.Windows.Controls.TabItem tabitem;
            // The sender is either the template border or the fallback header TextBlock set up in
            // addtab; each leads back to its TabItem.
            if (sender is System.Windows.Controls.Border) {
                border = (System.Windows.Controls.Border)sender;
                if (border.TemplatedParent is System.Windows.Controls.TabItem == false) return;
                tabitem = (System.Windows.Controls.TabItem)border.TemplatedParent;
            } else if (sender is System.Windows.Controls.TextBlock) {
                var txt = (System.Windows.Controls.TextBlock)sender;
                if (txt.Parent is System.Windows.Controls.TabItem == false) return;
                tabitem = (System.Windows.Controls.TabItem)txt.Parent;
            } else {
                return;
            }
            if (tabitem.Content is UC_THREADTAB == false) return;

            var ut = (UC_THREADTAB)tabitem.Content;
            // A tab control without a parent tab shows a message box and closes nothing.
            if (ut.getparent() == null) {
                MessageBox.Show("THREADPANE::onmouseup()\n板情報が壊れています", "z1v");
                return;
            }
            closeboard(ut.getparent());
        }

        /// <summary>
        /// Shared by every tab header of all panes; its Tag holds the UC_THREADTAB whose header
        /// opened it last.
        /// </summary>
        private static System.Windows.Controls.ContextMenu m_tabcontext = null;
        private void contextmenu_onopen(object sender, System.Windows.Controls.ContextMenuEventArgs e) {
            System.Windows.Controls.TabItem tabitem = null;
            UC_THREADTAB ut = null;

            if (sender is System.Windows.Controls.Border) {
                var border = (System.Windows.Controls.Border)sender;
                if (border.TemplatedParent is System.Windows.Controls.TabItem) {
                    tabitem = (System.Windows.Controls.TabItem)border.TemplatedParent;
                    if (tabitem.Content is UC_THREADTAB) {
                        ut = (UC_THREADTAB)tabitem.Content;
                        // The Tag tells contextmenu_oncloseboard which tab to close.
                        border.ContextMenu.Tag = ut;
                    }
                }
            } else if (sender is System.Windows.Controls.TextBlock) {
                var txt = (System.Windows.Controls.TextBlock)sender;
                if (txt.Parent is System.Windows.Controls.TabItem == false) return;
                tabitem = (System.Windows.Controls.TabItem)txt.Parent;
                if (tabitem.Content is UC_THREADTAB == false) return;
                ut = (UC_THREADTAB)tabitem.Content;
                txt.ContextMenu.Tag = ut;
            }
            // Marking the event handled keeps the menu from opening when no tab was found;
            // otherwise the tab is selected first.
            if (ut == null) {
                e.Handled = true;
                return;
            }
            selectboard(ut);
        }

        private void contextmenu_oncloseboard(object sender, System.Windows.RoutedEventArgs e) {
            // Every check fails quietly; the tab comes from the Tag set when the menu opened.
            if (sender is System.Windows.Controls.MenuItem == false) return;
            var menu = (System.Windows.Controls.MenuItem)sender;
            if (menu.Parent is System.Windows.Controls.ContextMenu == false) return;
            var context = (System.Windows.Controls.ContextMenu)menu.Parent;
            if (context.Tag is UC_THREADTAB == false) return;
            var parent = ((UC_THREADTAB)context.Tag).getparent();
            if (parent == null) return;
            closeboard(parent);
        }
    }
}
