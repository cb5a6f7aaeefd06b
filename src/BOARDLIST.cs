/*
 * Loads the board lists of each supported bulletin-board service from its bbsmenu page, and builds
 * the thread list for a chosen board by merging the server's subject.txt with the thread logs kept
 * on disk. The constructor fetches every menu through getboardlist, which fills each
 * SUPPORTBBS.m_boardlist and writes a tab-separated list file. It then restores the banner flags
 * and creates the UI, which shares the m_val state object. Lookups by board id or name, the URL
 * builders and search all read those lists. readthreadlist runs readthreadlist_live first, because
 * the datnos it collects tell readthreadlist_local which logged threads are already listed. The
 * local step merges 256-byte index records from loglist.lst with .inf files converted by
 * convertinf, and drops datnos whose .rmv markers setremovemarker left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Net;

namespace talrinix
{
    public partial class BOARDLIST
    {
        //------------------------------------------------------------
        private MainWindow m_main;

        /// <summary>
        /// Created last in the constructor, after every board list is filled. search, selectboard
        /// and the focus helpers call into it, so they can only be used once construction has
        /// finished.
        /// </summary>
        public UC_BOARDLIST m_ui;
        //------------------------------------------------------------

        private static string FNAME_LOGLIST = "loglist.lst";    // インデックス名
        /// <summary>
        /// readthreadlist_local writes the rebuilt index into this file. Only after the old
        /// loglist.lst has been copied to the backup folder does it move this file into place.
        /// </summary>
        private static string FNAME_LOGTMP = "loglist.lst.tmp";    // インデックス作成用ファイル名
        /// <summary>
        /// These three fields are set by failing file and network steps. The constructor prints
        /// them after a failed board-list load and sets all three back to null once it is done.
        /// </summary>
        public string m_lastexceptionphase = null;
        public string m_lastexceptionmes = null;
        public Type m_lastexceptiontype = null;

        //------------------------------------------------------------

        public BOARDLIST_VAL m_val;
        /// <summary>
        /// Used only by get5chserverurl to look up board URLs. It is not added to m_supportbbs, so
        /// banner flags, search and selectboard never see it. It stays null when the 5ch menu
        /// setting is blank or its load fails.
        /// </summary>
        public SUPPORTBBS m_boarddic5ch = null;

        //------------------------------------------------------------
        public const int BOARDDISPMODE_ID = 0;
        public const int BOARDDISPMODE_SERVER = 1;
        /// <summary>
        /// Values for the mode argument of readthreadlist. It skips the network step only for
        /// LOCALONLY and the local step only for NETONLY, so ALL, or any other value, runs both
        /// steps.
        /// </summary>
        public const int READTHREADLIST_ALL = 3;
        public const int READTHREADLIST_NETONLY = 1;
        public const int READTHREADLIST_LOCALONLY = 2;
        /// <summary>
        /// Negative results that readthreadlist passes up. NOREG covers every local index, .inf
        /// listing and temp-file failure in readthreadlist_local. OPENSUBJECT means the subject.txt
        /// fetch failed, WRITESUBJECT2 means its backup copy failed, and WRITESUBJECT3 means
        /// writing the new subject.txt failed.
        /// </summary>
        public const int ERROR_READTHREADLIST_NOREG = -1;
        public const int ERROR_READTHREADLIST_OPENSUBJECT = -2;
        public const int ERROR_READTHREADLIST_STREAMREADER = -3;
        public const int ERROR_READTHREADLIST_WRITESUBJECT0 = -4;
        public const int ERROR_READTHREADLIST_WRITESUBJECT1 = -5;
        public const int ERROR_READTHREADLIST_WRITESUBJECT2 = -6;
        public const int ERROR_READTHREADLIST_WRITESUBJECT3 = -7;

        /// <summary>
        /// checkbbsmenu searches for this tag ignoring case and starts reading the page title right
        /// after its length.
        /// </summary>
        private static string STR_TITLE = "<title>";

        /// <summary>
        /// Every bbsmenu is loaded before the UI is built, so UC_BOARDLIST receives filled lists.
        /// getboardlist returns before it clears a list or opens the list file whenever the menu
        /// can't be used, so a failed load leaves the list file on disk as it was.
        /// </summary>
        public BOARDLIST(MainWindow main,Grid target)
        {
            // Kept so that setremovemarker can disable the main window while it deletes log files.
            m_main = main;

            // m_val holds the supported bbs list, the selected bbs, the search options and the
            // search history. The same object is passed to the UI, so both sides read and change
            // one shared state.
            m_val = new BOARDLIST_VAL();

            //
            // 2ch.sc bbsmenu.html から板一覧取得
            //
            m_val.m_supportbbs.Clear();
            // The 2ch.sc entry is added first on every run, and the selection below relies on that
            // by taking index 0.
            m_val.m_supportbbs.Add(new SUPPORTBBS(//
                "2ch.sc",
                App.Setting.m_boardlisturl,
                "board.2ch",
                "bbs menu for 2ch",
                "2ch.sc",
                "2ch"
                ));
            //
            // open2ch.net bbsmenu.html から板一覧取得
            //
            if (App.Setting.m_enableopen2ch == true)
            {
                // open2ch is added only when enabled, so m_supportbbs holds one or two entries.
                m_val.m_supportbbs.Add(new SUPPORTBBS(//
                    "open2ch",
                    App.Setting.m_boardlisturlo2,
                    "board.open2ch",
                    "bbs menu for open2ch",
                    "open2ch.net",
                    "open2ch"
                    ));
            }

            // One WEBINFO serves every fetch here. clear() is called before each one so that a
            // status left by the previous menu can't be mistaken for this one's NotModified.
            global::WEBINFO info = new global::WEBINFO("z1v");

            foreach (SUPPORTBBS bbs in m_val.m_supportbbs)
            {
                App.m_logpane.addlog("ボード一覧を読み込みます…" + bbs.m_name + " (" + bbs.m_bbsmenuurl + ")", true);
                info.clear();
                // child is false, so boards are listed flat in m_boardlist directly after their
                // category row and not nested under it.
                if (getboardlist(bbs, info, false) == false)
                {
                    App.m_logpane.addlog(bbs.m_name + " : ボード一覧読み込みでエラーが発生しました。前回のデータを使用します", true);
                    // Each line of exception detail starts with a newline and an ideographic space
                    // so it sits indented under the error line in the log pane.
                    App.m_logpane.catlog("\n\u3000" + m_lastexceptionphase, true);
                    App.m_logpane.catlog("\n\u3000" + m_lastexceptionmes, true);
                    App.m_logpane.catlog("\n\u3000" + m_lastexceptiontype?.ToString(), true);
                }
                else
                {
                    // The NotModified status is checked only after a successful load. A failed
                    // load has already logged its own message above.
                    if (info.m_status == System.Net.HttpStatusCode.NotModified)
                    {
                        App.m_logpane.catlog(" : 変更はありません。ローカルデータを使用します", true);
                    }
                }

            }
            // The first entry is the 2ch.sc service. loadbannermode, which runs next, must come
            // after all the loads, because it can only flag boards that are already in the lists.
            m_val.m_selectedbbs = m_val.m_supportbbs[0];

            //
            // 広告表示有無をリストアップ
            //
            loadbannermode();
            //
            // 5ch 該当スレ参照用にbbsmenuから板IDを抽出しておく
            //
            if (App.Setting.m_bbsmenu5ch != null && App.Setting.m_bbsmenu5ch.Trim().Length > 0)
            {
                // Loaded through the same getboardlist path as the listed services, but kept
                // apart, for board-id lookups only.
                m_boarddic5ch = new SUPPORTBBS(
                   "5ch.net",
                   App.Setting.m_bbsmenu5ch,
                   "board.5ch",
                   "bbs menu for 5ch",
                   "5ch.net",
                   "5ch"
                );
                info.clear();
                // On failure the dictionary is dropped to null, which makes get5chserverurl return
                // null for every board id.
                if (getboardlist(m_boarddic5ch, info, false) == false)
                {
                    App.m_logpane.addlog("bbsmenu for 5ch の取得に失敗しました。5ch該当スレッドのブラウズ機能は使用できません", true);
                    m_boarddic5ch = null;
                }
            }


            // The UI is built last, from the finished lists and the shared m_val.
            m_ui = new UC_BOARDLIST(main, target, this, m_val);
            // The exception details were only needed for the log lines above, so they are reset
            // before any later operation can set them.
            m_lastexceptionmes = null;
            m_lastexceptiontype = null;
            m_lastexceptionphase = null;
            return;
        }
        //------------------------------------------------------------
        public void close()
        {
            // The banner flags are turned back into the setting string before m_val is closed,
            // while the board lists are still readable.
            savebannermode();
            m_val.close();
            return;
        }
        //------------------------------------------------------------
        public bool getboardlist(SUPPORTBBS bbs, global::WEBINFO info, bool child)
        {
            //
            // BBSMENUから板一覧を取得し加工する処理
            //
            //   bbsmenu.htmlを読み込む
            //   1行づつ処理する
            //     (1) <BR><BR><B> は、新しいカテゴリー見出しの開始行
            //     (2) <A HREF= は、板の行
            //   板一覧ファイルへ書き出す
            //
            string bbsname = bbs.m_name;
            string bbsmenuurl = bbs.m_bbsmenuurl;
            // The list file is named by the service entry and lives in the log directory. It is
            // rewritten in full on every successful parse.
            string bbslistfname = App.Setting.m_logdir + bbs.m_bbslistfname;
            ObservableCollection<BOARDDATA> bbslist = bbs.m_boardlist;
            // The menu page is passed in the tmp directory under the service name. For "2ch.sc"
            // this gives "2ch.sc_bbsmenusave.html", and its backup below becomes
            // "2ch.sc_bbsmenusave.bak".
            string bbsmenufile = App.Setting.m_tmpdir + bbsname + "_bbsmenusave.html";
            // Callers may pass null, and then a fresh WEBINFO is made here. The constructor passes
            // its shared one so it can read the HTTP status afterwards.
            if (info == null)
            {
                info = new global::WEBINFO("z1v");
            }
            info.m_backup = null;


            // The page text is taken from info.m_text on both outcomes. A failed read does not end
            // the method here, so any text left in info can still be parsed.
            bool rc = ASSIST.readhtml(
                bbsmenuurl,
                bbsmenufile,
                false,
                true,
                info,
                false
                );
            string filetext;
            if (rc == false)
            {
                // On a failed read the error is logged, and whatever text info holds goes on to
                // the empty check and the title check below.
                filetext = info.m_text;
                App.m_logpane.addlog(info.m_errmes, true);
            }
            else
            {
                filetext = info.m_text;
                // A page whose title lacks the service id is rejected, and the method falls back
                // to info.m_orgtext. The log message depends on whether a local copy of the menu
                // existed.
                if (!checkbbsmenu(filetext, bbs.m_bbsmenuid))
                {
                    string errmes0;
                    if (info.m_fileexist == true)
                    {
                        errmes0 = bbsname + " : 不正なBBSMENUです。ローカルのデータを使用します";
                    }
                    else
                    {
                        errmes0 = bbsname + " : 不正なBBSMENUです。板一覧は使用できません";
                    }
                    App.m_logpane.addlog(errmes0, true);
                    filetext = info.m_orgtext;
                }
                else  if(info.m_orgtext != filetext)
                {
                    string bak = System.IO.Path.ChangeExtension(bbsmenufile, ".bak");
                    if (info.m_orgtext != null && info.m_orgtext.Length > 0)
                    {
                        try
                        {
                            // A failed backup is only logged. Parsing still goes on with the new
                            // text.
                            System.IO.File.WriteAllText(bak, info.m_orgtext, App.m_encoding);
                        }
                        catch (Exception ex)
                        {
                            string errmes0 = "bbsmenu.htmlのバックアップに失敗しました(" + ex.Message + ")";
                            App.m_logpane.addlog(bbsname + " : " + errmes0, true);

                        }
                    }
                }
            }

            // No usable text, from the network or from the fallback, ends the load before the list
            // or the list file is touched.
            if (filetext == null || filetext.Length == 0)
            {
                return false;
            }
            // The title is checked again because filetext may now be the fallback or the
            // failed-read text, and neither has been validated yet.
            if (checkbbsmenu(filetext, bbs.m_bbsmenuid) == false)
            {
                System.Windows.MessageBox.Show("BBSMENUが解析できません\n処理を中止します", "z1v");
                return false;
            }
            StreamWriter writer;
            try
            {
                // Opening with append set to false empties the old list file. Because this happens
                // only after both checks pass, a failed menu never empties it.
                writer = new StreamWriter(bbslistfname, false, Encoding.GetEncoding("Shift_JIS"));
            }
            catch(Exception exc)
            {
                m_lastexceptionmes  = exc.Message;
                m_lastexceptiontype = exc.GetType();
                return false;
            }
            int index;int bbscnt = 0;

            // The list is cleared only once the text and the output file are both ready, so an
            // early return keeps the previous entries.
            bbslist.Clear();
            // bbscate is the current category row, and bbscateboardcount counts the boards stored
            // under it. Board lines seen before the first category are skipped, because the board
            // branch requires bbscate.
            BOARDDATA bbscate = null;
            int bbscateboardcount = 0;
            StringReader reader = new StringReader(filetext);
            while (reader.Peek()> -1)
            {
                double alpha;
                alpha = 1.0;
                string line = reader.ReadLine();
                // Every line is lowercased and its double quotes are removed before any matching.
                // So m_categoryheader and m_boardheader must be lowercase and written without
                // quotes to match, and every board id and URL stored from here on is lowercase.
                line = line.ToLower();
                line = line.Replace("\"","");
                // The header must start the line. After it is removed, the category name runs up
                // to the first '<'.
                if (line.IndexOf(App.Setting.m_categoryheader)==0)
                {
                    //
                    // カテゴリー見出し検出
                    //
                    line = line.Replace(App.Setting.m_categoryheader,"");
                    // A header line with no '<' after the name is ignored as a whole, and the
                    // current category stays open.
                    index = line.IndexOf("<");
                    if (index >= 0)
                    {
                        //
                        // 最後の空カテゴリを削除(念のため)
                        //
                        if (bbscate != null && bbscateboardcount == 0)
                        {
                            // With no boards counted, the last entry in bbslist is the category
                            // row itself. Boards go either after it in bbslist or into its
                            // m_child, so this removes just the empty category.
                            bbslist.RemoveAt(bbslist.Count - 1);
                        }
                        //
                        // 新カテゴリーを作成
                        //
                        line = line.Remove(index);
                        // The file keeps the raw lowercased name, while the list row gets the name
                        // after NG-word conversion.
                        writer.WriteLine("\t" + line);
                        writer.Flush();

                        // rc is reused as the out flag of the NG lookup. Only the lookup for board
                        // lines acts on it.
                        string ngname = NGWORD.ngwboardname(bbsname, line, out rc);
                        bbslist.Add(new BOARDDATA(
                            bbs.m_name,
                            ngname,   // NG Word変換の板名
                            null,
                            null,
                            null,
                            false
                            ));
                        bbscate = bbslist[bbslist.Count - 1];
                        // m_child is made for every category, but boards are put into it only when
                        // child is true.
                        bbscate.m_child = new LISTEX<BOARDDATA>();
                        bbscate.m_bold = true;
                        bbscate.m_alpha = alpha;
                        bbscnt += 1;
                        bbscateboardcount = 0;
                    }
                    continue;
                }
                //
                // open2ch対応
                //  カテゴリ行の先行タグが<b>になっている対応
                if (bbs.m_name == "open2ch" && line.IndexOf("<br><b>") == 0)
                {
                    // This open2ch layout is handled exactly like the category header above, with
                    // "<br><b>" as the start-of-line marker.
                    line = line.Replace("<br><b>", "");
                    index = line.IndexOf("<");
                    if (index >= 0)
                    {
                        //
                        // 最後の空カテゴリを削除(念のため)
                        //
                        if (bbscate != null && bbscateboardcount == 0)
                        {
                            bbslist.RemoveAt(bbslist.Count - 1);
                        }
                        //
                        // 新カテゴリーを作成
                        //
                        line = line.Remove(index);
                        writer.WriteLine("\t" + line);
                        writer.Flush();

                        string ngname = NGWORD.ngwboardname(bbsname, line, out rc);
                        bbslist.Add(new BOARDDATA(
                            bbs.m_name,
                            ngname,   // NG Word変換の板名
                            null,
                            null,
                            null,
                            false
                            ));
                        bbscate = bbslist[bbslist.Count - 1];
                        bbscate.m_child = new LISTEX<BOARDDATA>();
                        bbscate.m_bold = true;
                        bbscate.m_alpha = alpha;
                        bbscnt += 1;
                        bbscateboardcount = 0;
                    }
                    continue;
                }
                // Board lines count only once a category has been seen. A line that fails any of
                // the nested checks below is dropped without being written or listed.
                if (line.IndexOf(App.Setting.m_boardheader)==0 && bbscate != null)
                {
                    //
                    //  板情報
                    //    <A HREF=http://headline.2ch.sc/newsplus/ TARGET=_blank>ニュース速報＋</A>
                    //      をチェックする
                    //
                    index = line.IndexOf(">");
                    if (index >= 0)
                    {
                        // zen1 is the link text, taken between the first '>' and the next '<'. For
                        // the example above this is the board's display name.
                        string zen1 = line.Remove(0, index + 1);
                        index = zen1.IndexOf("<");
                        if (index >= 0)
                        {
                            zen1 = zen1.Remove(index);
                            string zen = line.Replace(App.Setting.m_boardheader, "");
                            index = zen.IndexOf(">");
                            if (index >= 0)
                            {
                                zen = zen.Remove(index);
                                index = zen.LastIndexOf("/");
                                if (index >= 0)
                                {
                                    if (index + 1 < zen.Length)
                                    {
                                        zen = zen.Remove(index + 1);
                                    }

                                    bool bbsmenu_check = true;
                                    // Links whose URL does not contain the service's m_urlid are
                                    // skipped, so boards hosted on other sites stay out of the
                                    // list.
                                    if (zen.IndexOf(bbs.m_urlid) < 0)
                                    {
                                        bbsmenu_check = false;
                                    }
                                    if (bbsmenu_check != false)
                                    {
                                        // The server name is the first label of the host:
                                        // "headline.2ch.sc/newsplus/" gives "headline". A host
                                        // without a '.' drops the line.
                                        string server = zen.Replace("http://", "");
                                        server = server.Replace("https://", "");
                                        index = server.IndexOf(".");
                                        if (index >= 0)
                                        {
                                            server = server.Remove(index);
                                            // The board id is the path after the host
                                            // with slashes removed. For example,
                                            // "news.2ch.sc/newsplus/" gives "newsplus".
                                            string boardid = zen.Replace("http://", "");
                                            boardid = boardid.Replace("https://", "");
                                            index = boardid.IndexOf("/");
                                            if (index >= 0)
                                            {
                                                boardid = boardid.Remove(0, index + 1);
                                                boardid = boardid.Replace("/", "");

                                                // Lines for the "guide" board are neither written
                                                // nor listed.
                                                if (boardid != "guide")
                                                {
                                                    if (boardid != null && boardid.Length > 0)   // boardidが無い場合は無効行(guide版など)
                                                    {
                                                        //
                                                        // 有効行の作成
                                                        //
                                                        string zen3 = zen.Replace("http://", "");
                                                        zen3 = zen3.Replace("https://", "");
                                                        zen3 = zen3.Replace(".", "_");
                                                        zen3 = zen3.Replace("/", "");
                                                        // Each board line in the file has eight
                                                        // tab-separated fields. For the example, the first
                                                        // field is "headline_2ch_scnewsplus", made by
                                                        // removing the scheme, replacing dots with
                                                        // underscores and removing slashes. It is followed
                                                        // by the id, the name, the URL twice, two zeros and
                                                        // a colour name.
                                                        writer.WriteLine(zen3 + "\t" + boardid + "\t" + zen1 + "\t" + zen + "\t" + zen + "\t0\t0\tclWindowText");
                                                        writer.Flush();

                                                        // A board whose name the NG-word check flags (rc
                                                        // true) is kept in the file but left out of the
                                                        // list, and it is not counted in bbscnt.
                                                        string newname = NGWORD.ngwboardname(bbsname, zen1, out rc);
                                                        if (rc == true)
                                                        {
                                                            continue;
                                                        }
                                                        string bbstgtdir = ASSIST.getboardlogdir(gettgtbbsbyname(bbsname), boardid, false);
                                                        string loglistfile = bbstgtdir + FNAME_LOGLIST;
                                                        bool logexist = false;
                                                        // A board counts as logged when its loglist.lst
                                                        // exists and is not empty. updatelogged later
                                                        // re-checks this by looking for .dat files instead.
                                                        if (System.IO.File.Exists(loglistfile) && new FileInfo(loglistfile).Length != 0)
                                                        {
                                                            logexist = true;
                                                        }
                                                        // With child false, boards go flat into bbslist
                                                        // after their category, and only when a server name
                                                        // was found. With child true, they go into the
                                                        // category's m_child.
                                                        if (bbscate != null && child == false)
                                                        {
                                                            if (server != null && server.Length > 0)
                                                            {
                                                                bbslist.Add(new BOARDDATA(
                                                                    bbs.m_name,
                                                                    zen1,
                                                                    boardid,
                                                                    server,
                                                                    zen,
                                                                    logexist
                                                                    ));
                                                                bbscateboardcount += 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            bbscate.m_child.Add(new BOARDDATA(
                                                                    bbs.m_name,
                                                                    zen1,
                                                                    boardid,
                                                                    server,
                                                                    zen,
                                                                    logexist
                                                                    ));
                                                            bbscateboardcount += 1;
                                                        }
                                                    }
                                                    bbscnt += 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            reader.Close();
            writer.Close();
            // The last category gets the same empty-category removal that each new header applies
            // to the one before it.
            if (bbscate != null && bbscateboardcount == 0)
            {
                bbslist.RemoveAt(bbslist.Count - 1);
            }
            return true;
        }
        //------------------------------------------------------------
        private bool checkbbsmenu(string bbsmenu,string id)
        {
            if (bbsmenu == null || bbsmenu.Length==0)
            {
                return false;
            }
            // The title runs from just after "<title>", found in any letter case, up to the next
            // '<'. A page with no such tag or no closing '<' fails.
            int titlestart = bbsmenu.IndexOf(STR_TITLE,StringComparison.InvariantCultureIgnoreCase);
            if (titlestart < 0)
            {

                return false;
            }
            titlestart += STR_TITLE.Length;
            int titleend = bbsmenu.IndexOf("<",titlestart);
            if (titleend < 0)
            {
                return false;
            }
            string title = bbsmenu.Substring(titlestart, titleend - titlestart).ToLower();
            // Only the title is lowercased, so the id must be lowercase to match. For example, id
            // "abc" accepts the title "ABC Menu" because it lowercases to "abc menu".
            if (title.IndexOf(id) < 0)
            {
                return false;
            }
            return true;
        }
        //------------------------------------------------------------
        public bool search(string searchtext, BOARDDATA start, bool dirup,bool selected)
        {
            //------------------------------------------------------------
            // 板を検索する
            //------------------------------------------------------------
            if (searchtext == null || searchtext.Length == 0)
            {
                // An empty search term returns false without touching the search history.
                System.Windows.MessageBox.Show("検索語句がありません", "z1v");
                return false;
            }

            // The history is kept most-recent-first with no duplicates: an existing entry is moved
            // to the top instead of being added twice.
            if (m_val.m_boardhist.IndexOf(searchtext) >= 0)
            {
                m_val.m_boardhist.Remove(searchtext);
            }
            m_val.m_boardhist.Insert(0, searchtext);
            // The search box shows the term that was used, including when the search started from
            // a history pick.
            m_ui.CMB_BOARDSEARCH.Text = searchtext;
            int i, listline;
            //------------------------------------------------------------
            //
            int ccount = 0;
            if (m_val.m_searchname) ccount++;
            if (m_val.m_searchid) ccount++;
            if (m_val.m_searchserver) ccount++;
            // With no field (name, id, server) enabled, nothing can match, so the search ends with
            // "not found" and returns false.
            if (ccount == 0 || searchtext == null || searchtext.Length == 0)
            {
                System.Windows.MessageBox.Show("見つかりませんでした", "z1v");
                return false;
            }
            // Only the selected service's top-level list is searched, and at most this many rows
            // are visited.
            listline = m_val.m_selectedbbs.m_boardlist.Count;
            BOARDDATA boarddata0;
            BOARDDATA boarddata1 = null;
            List<string> searchtgt = new List<string>();
            // A start row not present in the list gives -1. A downward search then begins at row
            // 0, and an upward one goes straight to the wrap prompt.
            if (start != null)
            {
                //
                // 現在行が指定されている場合は
                //   下をサーチ:次行
                //   上をサーチ:前行
                //
                i = m_val.m_selectedbbs.m_boardlist.IndexOf(start);
            }
            else if (dirup == false)
            {
                //
                // 選択行がない(?)場合
                //   下をサーチ:最初行
                //   上をサーチ:最終行
                //
                i = -1;
            }
            else
            {
                // With no start row, the start is one step outside the list, so the first step
                // lands on row 0 going down or on the last row going up.
                i = m_val.m_selectedbbs.m_boardlist.Count;
            }
            // Each step moves one row, and passing an end asks whether to wrap. In a 5-row list
            // starting at row 3 going down, the rows checked are 4, 0, 1, 2, then 3, so the start
            // row is checked last.
            for (int k = 0; k < listline; k++)
            {
                if (dirup == true)
                {
                    // 検索方向が上の場合
                    i -= 1;
                    if (i < 0)
                    {
                        // Answering No stops the search at once, and it ends as "not found".
                        if (GENERAL.confirm("最上段まで検索しました\n最下段に移動して検索を続行しますか","z1v") == MessageBoxResult.No)
                        {
                            break;
                        }
                        i = m_val.m_selectedbbs.m_boardlist.Count - 1;
                    }
                }
                else
                {
                    //検索方向が下の場合
                    i += 1;
                    if (i >= m_val.m_selectedbbs.m_boardlist.Count)
                    {
                        if (GENERAL.confirm("最下段まで検索しました\n最上段に移動して検索を続行しますか", "z1v") == MessageBoxResult.No)
                        {
                            break;
                        }
                        i = 0;
                    }
                }
                boarddata0 = m_val.m_selectedbbs.m_boardlist[i];
                searchtgt.Clear();
                if (m_val.m_searchname)
                {
                    //
                    // 板名を検索
                    //
                    searchtgt.Add(boarddata0.getboardname(false));
                }
                if (m_val.m_searchid)
                {
                    //
                    // boardidを検索
                    //
                    searchtgt.Add(
                        boarddata0.getboardid()
                    );
                }
                if (m_val.m_searchserver)
                {
                    //
                    // サーバー名を検索
                    //
                    searchtgt.Add(
                        boarddata0.getservername(false)
                    );
                }
                // The selected fields of the row are passed together as a list. Any non-null
                // result counts as a match, and m_searchregular picks the matching mode.
                if (GENERAL.searchstring(
                    m_val.m_searchregular,
                    searchtgt,
                    searchtext,
                    true,
                    true,
                    true) != null )
                {
                    boarddata1 = m_val.m_selectedbbs.m_boardlist[i];
                    break;
                }
            }
            // true is returned whether or not a row matched. false is kept for a missing term or
            // no selected fields.
            if (boarddata1 == null)
            {
                System.Windows.MessageBox.Show("見つかりませんでした", "z1v");
            }
            else if (selected == true)
            {
                m_ui.selectitem(boarddata1);
            }
            // When selected is false, a match only ends the search and the UI selection stays
            // where it was.
            return true;
        }
        //------------------------------------------------------------
        public LISTEX<SUPPORTBBS> getsupportedbbslist()
        {
            // Returns the live collection held in m_val, so changes made through it affect the
            // board list itself.
            return m_val.m_supportbbs;
        }
        //------------------------------------------------------------
        public SUPPORTBBS getsupportbbsbyname(string bbsname)
        {
            // Returns the first service whose name matches exactly, or null.
            return m_val.m_supportbbs.FirstOrDefault(x => x.m_name == bbsname);
        }
        //------------------------------------------------------------
        public SUPPORTBBS gettgtbbsbyname(string bbsname)
        {
            if (m_val.m_supportbbs == null)
            {
                return null;
            }
            // Same lookup as getsupportbbsbyname, but a null service list also yields null.
            return m_val.m_supportbbs.FirstOrDefault(t => t.m_name == bbsname);
        }
        public BOARDDATA getboarddatabyid(string boardid, string bbsname)
        {
            if (boardid == null || boardid.Length == 0)
            {
                return null;
            }
            // A null bbsname searches the currently selected service. An unknown bbsname yields
            // null through the ?. operator. Only top-level rows are searched, so boards stored in
            // a category's m_child are not found.
            return bbsname == null ?
                m_val.m_selectedbbs.m_boardlist.FirstOrDefault(x => x.m_boardid == boardid)
                : gettgtbbsbyname(bbsname)?.m_boardlist.FirstOrDefault(x => x.m_boardid == boardid);
        }

        public BOARDDATA getboarddatabyname(string boardname,string bbsname)
        {
            if (boardname == null || boardname.Length == 0)
            {
                return null;
            }
            // Matches the stored name exactly. Board rows store the unconverted name, so an
            // NG-converted name finds only category rows, which store the converted name.
            return bbsname == null ?
                m_val.m_selectedbbs.m_boardlist.FirstOrDefault(x => x.m_boardname == boardname)
                : gettgtbbsbyname(bbsname)?.m_boardlist.FirstOrDefault(x => x.m_boardname == boardname);
        }

        public string getboardnamebyid(string boardid,string bbs,bool ngw,bool msgbox)
        {
            BOARDDATA tgt;

            // Every by-id helper below uses the same lookup. They return null for an empty id, an
            // unknown service or an unknown board, and show a message box only when msgbox is
            // true.
            tgt = getboarddatabyid(boardid,bbs);
            if (tgt == null)
            {
                if (msgbox == true)
                {
                    System.Windows.MessageBox.Show("BOARDLIST::getboardnamebyid(" + boardid + ")\n板が見つかりません(bbs="+bbs + ")", "z1v");
                }
                return null;
            }
            if (ngw == false)
            {
                return tgt.m_boardname;
            }
            // The NG-converted name is computed on each call from the stored raw name.
            return NGWORD.ngwboardname(bbs, tgt.m_boardname);
        }

        public string getservernamebyid(string boardid,string bbs, bool msgbox)
        {
            BOARDDATA tgt;

            tgt = getboarddatabyid(boardid, bbs);
            if (tgt == null)
            {
                if (msgbox == true)
                {
                    System.Windows.MessageBox.Show("BOARDLIST::getservernamebyid(" + boardid + ")\nサーバー名が見つかりません", "z1v");
                }
                return null;
            }
            return tgt.m_servername;
        }


        public string getboardurlbyid(string boardid,string bbs,bool msgbox)
        {
            BOARDDATA tgt;

            tgt = getboarddatabyid(boardid,bbs);
            if (tgt == null)
            {
                if (msgbox == true)
                {
                    System.Windows.MessageBox.Show("BOARDLIST::getboardurlbyid(" + boardid + ")\n板URLが見つかりません", "z1v");
                }
                return null;
            }
            return tgt.m_url;
        }

        public string getidbyboardname(string boardname,string bbs, bool msgbox)
        {
            BOARDDATA tgt;

            tgt = getboarddatabyname(boardname,bbs);
            if (tgt == null)
            {
                if (msgbox == true)
                {
                    System.Windows.MessageBox.Show("BOARDLIST::getidbyboardname(" + boardname + ")\n板IDが見つかりません", "z1v");
                }
                return null;
            }
            return tgt.m_boardid;
        }

        public string getservernamebyboardname(string boardname,string bbs,bool msgbox)
        {
            BOARDDATA tgt;

            tgt = getboarddatabyname(boardname,bbs);
            if (tgt == null)
            {
                if (msgbox == true)
                {
                    System.Windows.MessageBox.Show("BOARDLIST::getservernamebyname(" + boardname + ")\nサーバー名が見つかりません", "z1v");
                }
                return null;
            }
            return tgt.m_servername;
        }
        //------------------------------------------------------------
        public string geturl(string boardid,string bbs, ulong datno)
        {
            string url = getboardurlbyid(boardid, bbs,true);
            if (url == null)
            {
                return null;
            }
            // The dat path is appended to the board URL, which ends with '/'. A board URL ending
            // in "/abc/" with datno 1234 gives ".../abc/dat/1234.dat".
            url += "dat/" + datno + ".dat";
            return url;
        }
        //------------------------------------------------------------
        public string getsettingtxturl(string boardid,string bbs)
        {
            string url = getboardurlbyid(boardid,bbs,true);
            if (url == null)
            {
                return null;
            }
            // Appended straight to the board URL, like geturl.
            url += "SETTING.TXT";
            return url;
        }
        //------------------------------------------------------------
        public string get5chserverurl(string boardid, bool serveronly)
        {

            if (boardid == null || boardid.Trim().Length == 0)
            {
                return null;
            }
            // A board missing from the 5ch dictionary, or a dictionary that was never loaded,
            // returns null.
            BOARDDATA tgt = m_boarddic5ch?.getboardbyid(boardid);   // 5chメニュー未取得ならnull
            if (tgt == null)
            {
                return null;
            }
            string url = tgt.geturl();
            //
            // serveronlyならリソース名を削除
            //
            if (serveronly == true)
            {
                // The URL is cut where the board id first appears in it. A URL ending in "/news/"
                // with id "news" keeps everything before "news", so the result ends with "/".
                int index = url.IndexOf(boardid);
                if (index >= 0)
                {
                    url = url.Remove(index);
                }
            }
            return url;
        }
        //------------------------------------------------------------
        public void updatelogged(string boardid, string bbs, bool addlog)
        {
            //
            // 板のログ有無を更新する
            //
            BOARDDATA tgt = getboarddatabyid(boardid, bbs);
            if (tgt == null)
            {
                return;
            }
            // When the board is already flagged and a log was just added, the flag cannot change,
            // so the directory scan is skipped.
            if (tgt.m_logexist == true && addlog == true)
            {
                return;
            }
            string logdir = ASSIST.getboardlogdir(bbs, boardid, false);
            // Only top-level .dat files count. Any one of them marks the board as logged, and none
            // clears the flag.
            if (System.IO.Directory.GetFiles(logdir, "*.dat", SearchOption.TopDirectoryOnly).Length == 0)
            {
                tgt.m_logexist = false;
                return;
            }
            tgt.m_logexist = true;
        }
        //------------------------------------------------------------
        public int getboarddispmode()
        {
            return m_val.m_boarddispmode;
        }
        //------------------------------------------------------------
        public void updatedispmode()
        {
            // Only boards of the selected service are updated.
            foreach (BOARDDATA board in m_val.m_selectedbbs.m_boardlist)
            {
                board.updatedispmode();
            }
        }
        //------------------------------------------------------------
        private void loadbannermode()
        {
            // Banner flags are read from the setting string each time the lists are built. The
            // parsing is done by storebannermode.
            storebannermode(App.Setting.m_ignorebanner);
            return;
        }
        //------------------------------------------------------------
        private void savebannermode()
        {
            //
            //  設定ファイルの更新
            //
            HashSet<string> datalist = new HashSet<string>();

            foreach (SUPPORTBBS bbs in m_val.m_supportbbs)
            {
                foreach (BOARDDATA board in bbs.m_boardlist)
                {
                    if (board.m_ignorebanner == true)
                    {
                        // Each flagged board is stored as "boardid/bbsname", and the HashSet
                        // removes duplicates of a board listed twice. Board "newsplus" on 2ch.sc
                        // and "foo" on open2ch give the entries "newsplus/2ch.sc" and
                        // "foo/open2ch".
                        datalist.Add(board.m_boardid + "/" + bbs.m_name);
                    }
                }
            }
            string data = "";
            foreach (string entry in datalist)
            {
                if (data.Length > 0)
                {
                    data += ",";
                }
                data += entry;
            }
            // The entries are joined with commas. With no flagged board the setting becomes an
            // empty string.
            App.Setting.m_ignorebanner = data;
        }
        //------------------------------------------------------------
        private void storebannermode(string tgtstr)
        {
            if (tgtstr == null)
            {
                tgtstr = "";
            }
            // A null setting is treated as empty. Entries are split on ',' and blank entries are
            // skipped.
            foreach (string ignoreentry in tgtstr.Split(new char[] { ',' }))
            {
                if (ignoreentry == null || ignoreentry.Trim().Length == 0)
                {
                    continue;
                }
                string[] ignorekeys = ignoreentry.Split(new char[] { '/' });
                if (ignorekeys == null || ignorekeys.Length == 0)
                {
                    continue;
                }
                // The board id is trimmed and lowercased to match the lowercase ids that
                // getboardlist stores. The service name is only trimmed, so it must match the case
                // exactly.
                string key0 = ignorekeys[0].Trim().ToLower();
                string key1;
                if (ignorekeys.Length >= 2 && ignorekeys[1] != null)
                {
                    key1 = ignorekeys[1].Trim();
                }
                else
                {
                    key1 = "";
                }
                foreach (SUPPORTBBS bbs in m_val.m_supportbbs)
                {
                    // An entry without a service part, such as "newsplus", flags that id in every
                    // service. "newsplus/open2ch" flags it only under open2ch.
                    if (key1.Length > 0 && bbs.m_name != key1)
                    {
                        continue;
                    }
                    foreach (BOARDDATA board in bbs.m_boardlist)
                    {
                        // Every top-level row with the id is flagged, so a board listed under two
                        // categories gets both rows marked.
                        if (board.m_boardid == key0)
                        {
                            board.m_ignorebanner = true;
                        }
                    }
                }
            }
            return;
        }
        //------------------------------------------------------------
        public void focuspane()
        {
            // UC_BOARDLIST自体はフォーカスを持てないので、ペインの最初のコントロールへ
            m_ui.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
        }
        //------------------------------------------------------------
        public void focuslist()
        {
            m_ui.DG_BOARDLIST.Focus();
        }
        //------------------------------------------------------------
        public bool selectboard(string bbsname, string boardid)
        {
            //
            // 指定boardを表示する
            //
            SUPPORTBBS tgtbbs = null;
            BOARDDATA tgtboard = null;

            // The first service whose getbbsname() equals bbsname is used. A missing board in that
            // service ends the search without trying other services.
            foreach (SUPPORTBBS bbs in m_val.m_supportbbs)
            {
                if (bbs.getbbsname() != bbsname)
                {
                    continue;
                }
                tgtbbs = bbs;
                tgtboard = bbs.getboardbyid(boardid);
                break;
            }
            if (tgtbbs == null || tgtboard == null)
            {
                MessageBox.Show(
                    "指定された板が見つかりませんでした" +
                    "\n　掲示板 : " + bbsname +
                    "\n　板ID : " + boardid,
                    "z1v"
                );
                return false;
            }
            // The selection switches service before the UI selects the row, so later lookups made
            // with a null bbsname search this service.
            m_val.m_selectedbbs = tgtbbs;
            m_ui.selectitem(tgtboard);
            return true;
        }
        //------------------------------------------------------------
        public bool openboard(BOARDDATA target)
        {
            // The board is handed to the thread pane, and true is returned regardless of what the
            // pane does.
            App.m_threadpane.openboard(target);
            return true;
        }

        //------------------------------------------------------------
        public void quitthreadread(BOARDDATA board)
        {
            // With no board given, every board of every service gets a quit request. Boards
            // sharing an id within one service are visited once, and the id set is cleared per
            // service.
            if (board == null)
            {
                HashSet<string> checkdic = new HashSet<string>();
                foreach (SUPPORTBBS bbs in m_val.m_supportbbs)
                {
                    checkdic.Clear();
                    foreach (BOARDDATA thisboard in bbs.m_boardlist)
                    {
                        if (thisboard != null && checkdic.Add(thisboard.m_boardid)==true)
                        {
                            quitthreadread(thisboard);
                        }
                    }
                }
                return;
            }
            if (board.m_reading == false)
            {
                return;
            }
            // readthreadlist_local checks this flag at the top of its record loop and stops there.
            // The flag is cleared again when readthreadlist finishes.
            board.m_readquit = true;     // 読み込み止めて
            // The caller is not blocked: the wait for m_reading to turn false runs on a pool task,
            // and this method returns straight away.
            Task.Run(() =>
            {
                do
                {
                } while (board.m_reading == true);
                return;
            });
            return;
        }

        //------------------------------------------------------------
        public int readthreadlist(
            BOARDDATA board,
            THREADTAB thtab,
            int mode)
        {
            // The tab's thread list and the board's new and updated counters are reset, so each
            // call rebuilds the list from scratch.
            thtab.m_threadlist.Clear();

            List<ulong> livedat = new List<ulong>();
            int rc;
            string boardname;
            string idfile;
            HashSet<ulong> ignore = new HashSet<ulong>();

            board.m_newthread = 0;
            board.m_updatedthread = 0;
            board.m_reading = true;     // quitthreadread が待つ読み込み中フラグ
            //
            // ログフォルダのIDファイルを作成
            //
            idfile = ASSIST.getboardlogdir(board.m_bbsname, board.m_boardid,true);
            // The marker file is named "_" plus the board's raw name. It sits in the same log
            // directory string that subject.txt and loglist.lst are appended to, and it is written
            // empty only when missing.
            idfile +=  "_" + board.m_boardname;
            // A failure to write the marker only shows a message. The thread list is still read.
            if(System.IO.File.Exists(idfile) == false)
            {
                try
                {
                    System.IO.File.WriteAllText(idfile, "");
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show(String.Format("ログフォルダ識別ファイルの出力に失敗しました\n\n{0}\n{1}", ex.Message, ex.GetType()), "z1v");
                }
            }
            //
            //  スレッド無視リストを読みこむ
            //
            readignorethreadlist(board.m_boardid,board.m_bbsname,ignore);

            //
            // ネットからスレッド一覧を取得する
            //
            if (mode != READTHREADLIST_LOCALONLY)
            {
                // The live step runs first because the datnos it collects in livedat tell the
                // local step which logged threads are already in the list. Both steps share the
                // ignore set read just above.
                rc = readthreadlist_live(board, thtab, livedat, ignore);
                if (rc < 0)
                {
                    return rc;
                }
            }

            //
            //　既存ログからスレッド一覧を取得する
            //
            if(mode != READTHREADLIST_NETONLY)
            {
                // The local step adds logged threads the server no longer lists, and copies log
                // state onto the live rows.
                rc = readthreadlist_local(board, thtab, livedat,ignore);
                if (rc < 0)
                {
                    return rc;
                }
            }

            // Both flags are reset only on the success path, after the two steps.
            board.m_reading = false;
            board.m_readquit = false;

            // The summary shows the NG-converted board name along with the new and updated counts
            // set by setthreadattribute and the final list size.
            boardname = getboardnamebyid(board.m_boardid, board.m_bbsname, true, true);
            App.m_logpane.addlog(
                "スレッド一覧取得完了 : " +
                    boardname + 
                    " (新着=" + board.m_newthread +
                    ",更新=" + board.m_updatedthread +
                    ",全ログ=" + thtab.m_threadlist.Count +
                    ")"
                ,true
            );
            return 0;
        }
        //------------------------------------------------------------
        private int readthreadlist_live(
            BOARDDATA boardinfo,
            THREADTAB thtab,
            List<ulong> livedat,
            HashSet<ulong> ignore)
        {
            //------------------------------------------------------------
            // 前回のsubject.txtを読み込んでおく
            //------------------------------------------------------------
            analyzesubject(boardinfo);
            //------------------------------------------------------------
            // サーバからスレッド一覧を取得する処理
            //------------------------------------------------------------
            int cnt;
            string filetext;
            string title;
            NGWORDDATA ngw;
            THREADDATA thinfo;
            string listfile;
            List<THREADTAB> connectlist;
            string bakfile;

            string bbsname = boardinfo.getbbsname();
            string boardid = boardinfo.getboardid();
            // The previous local subject.txt was loaded into m_lastsubject just above, before the
            // file is overwritten below. setthreadattribute compares against that earlier list to
            // mark new and updated threads.
            string boardurl = boardinfo.m_url + "subject.txt";
            global::WEBINFO info = new global::WEBINFO("z1v");
            info.m_backup = null;
            // A null save path is passed. The fetched text is written to disk by this method
            // itself, further down.
            if(ASSIST.readhtml(
                boardurl,
                null,
                false,
                false,
                info,
                false
                 ) == false)
            {
                App.m_logpane.addlog(
                    String.Format("[subject.txt]の読み込みに失敗しました:{0}\n{1}",
                    boardinfo.getboardname(true),
                    info.m_errmes)
                    , true
                );
                return ERROR_READTHREADLIST_OPENSUBJECT;
            }
            // Line ends are turned into CRLF before saving and parsing: "a\nb" becomes "a\r\nb".
            filetext = info.m_text.Replace("\n", "\r\n");

            //------------------------------------------------------------
            //
            // サーバから取った生ファイルを書き込む処理
            //
            listfile = ASSIST.getboardlogdir(bbsname, boardid, true);
            listfile += "subject.txt";

            // The current subject.txt is copied to the backup folder before being replaced.
            // backsubjecttxt restores from that copy.
            if (System.IO.File.Exists(listfile))
            {
                //
                // 待避ファイル作成用のファイル名を作成
                //
                bakfile = ASSIST.getboardbackupdir(bbsname,boardid,true);
                bakfile += System.IO.Path.GetFileName(listfile);
                try
                {
                    System.IO.File.Copy(listfile, bakfile, true);
                }
                catch(Exception ex)
                {
                    m_lastexceptionmes = ex.Message;
                    m_lastexceptiontype = ex.GetType();
                    m_lastexceptionphase = "readthreadlist_live() : CopyFile()";
                    App.m_logpane.addlog(
                        String.Format("[subject.txt]のコピーに失敗しました ({0})", ex.Message),
                    true);
                    return ERROR_READTHREADLIST_WRITESUBJECT2;
                }
            }
            try
            {
                // The new list is written as Shift_JIS, overwriting the previous copy.
                System.IO.File.WriteAllText(listfile, filetext, Encoding.GetEncoding("Shift_Jis"));
            }
            catch(Exception ex)
            {
                m_lastexceptionmes = ex.Message;
                m_lastexceptiontype = ex.GetType();
                m_lastexceptionphase = "readthreadlist_live() : WriteAllText()_#1";
                App.m_logpane.addlog(
                    String.Format("[subject.txt]の出力に失敗しました ({0})", ex.Message),
                true
                );
                return ERROR_READTHREADLIST_WRITESUBJECT3;
            }
            connectlist = new List<THREADTAB>();
            App.m_threadpane.isopenedbyboardid(bbsname,boardid, connectlist, true);
            //------------------------------------------------------------
            cnt = 0;
            List<SUBJECTANALYZE> list = new List<SUBJECTANALYZE>();

            // Lines that fail to parse are left out of list, and their count is not used here.
            analyzesubjectstr(filetext,list,null);
            foreach (SUBJECTANALYZE thisthread in list)
            {
                //
                // スレッド全体数が最大数に達している場合は、処理しない
                //
                cnt += 1;
                // Every parsed datno goes into livedat, including those past m_threadmax. The
                // local step then treats them as live and does not add them again as dropped
                // threads.
                livedat.Add(thisthread.m_datno);
                // m_threadmax 0 means no limit.
                if (cnt <= App.Setting.m_threadmax || App.Setting.m_threadmax == 0)
                {
                    // Threads on the ignore list and threads whose NG rule hides them are skipped.
                    // Other NG rules keep the thread under the converted title from ngword.
                    bool tgt = !ignore.Contains(thisthread.m_datno);

                    ngw = NGWORD.ngword(thisthread.m_title, bbsname, boardid, NGWORD.PLACE_THREADTITLE, out title);
                    if (ngw != null)
                    {
                        switch (ngw.m_process)
                        {
                            // Transparent and remove hide the thread. Other types keep it, with
                            // the converted title.
                            case NGWORD.PROCESS_TRANSPARENT:
                                tgt = false;
                                break;
                            case NGWORD.PROCESS_REMOVE:
                                tgt = false;
                                break;
                            default:
                                break;
                        }
                    }
                    if (tgt == false)
                    {
                        continue;
                    }
                    // The number shown is the line position in subject.txt, so skipped threads
                    // leave gaps. Rows 1 to 5 with row 3 ignored are numbered 1, 2, 4 and 5.
                    thtab.m_threadlist.Add(new THREADDATA(
                        cnt,
                        thisthread.m_datno,
                        thisthread.m_resmax,
                        0,
                        title,
                        "",
                        "",
                        false
                        ));

                    thinfo = thtab.m_threadlist[thtab.m_threadlist.Count - 1];
                    thinfo.m_board = boardinfo;
                    // storenewres runs before setthreadattribute, which reads m_newres to decide
                    // whether a known thread was updated.
                    thinfo.storenewres();
                    setthreadattribute(boardinfo, thinfo);
                }
            }
            // Returns the number of parsed threads, hidden or not, which is never negative, so the
            // caller tells it apart from the error codes.
            return cnt;
        }
        //------------------------------------------------------------
        private int readthreadlist_local(
            BOARDDATA boardinfo,
            THREADTAB thtab,
            List<ulong> livedat,
            HashSet<ulong> ignore
            )
        {
            string logfile, tgtfile;
            FileStream stream1;
            byte[] rawdata;
            BinaryReader reader;
            int logsize;
            string logdir;
            string bakfile;
            int cnt;

            string bbsname = boardinfo.getbbsname();
            string boardid = boardinfo.getboardid();

            //
            // Load Index File
            //
            logdir = ASSIST.getboardlogdir(bbsname, boardid, true);
            // loglist.lst is read as raw bytes and handled as consecutive 256-byte records. A
            // missing file gives an empty index.
            logfile = logdir +  FNAME_LOGLIST;
            if (System.IO.File.Exists(logfile) == false)
            {
                rawdata = new byte[0];
            }
            else
            {
                try
                {
                    rawdata = System.IO.File.ReadAllBytes(logfile);
                }
                catch (Exception ex)
                {
                    m_lastexceptionmes = ex.Message;
                    m_lastexceptiontype = ex.GetType();
                    App.m_logpane.addlog(String.Format("スレッドログリストの読み込みに失敗しました ({0})", ex.Message), true);
                    return ERROR_READTHREADLIST_NOREG;
                }
            }
            //
            // Load Remove Mark
            //
            List<ulong> removelist = new List<ulong>();
            // readremovemarker deletes each marker file as it reads it, so a removal request takes
            // effect on this one pass.
            readremovemarker(boardid,bbsname, removelist);
            //
            // Load Status File
            //
            List<INFANALYZE> inflist = new List<INFANALYZE>();

            tgtfile = "";
            string[] dirlist;
            try
            {
                // A failure to list the .inf files returns NOREG before any temp file is made.
                dirlist = System.IO.Directory.GetFiles(logdir, "*.inf");
            }
            catch (Exception ex)
            {
                dirlist = null;
                m_lastexceptionmes = ex.Message;
                m_lastexceptiontype = ex.GetType();
                App.m_logpane.addlog(String.Format(".infリスト取得に失敗しました ({0})", ex.Message), true);
                return ERROR_READTHREADLIST_NOREG;
            }
            if (dirlist != null && dirlist.Length > 0)
            {
                // The merge below assumes that both the index and the .inf list run in ascending
                // datno order. Sorting names as strings gives numeric order when the datnos have
                // the same number of digits.
                dirlist = dirlist.OrderBy(s => s).ToArray();
                foreach (string fname in dirlist)
                {
                    if (System.IO.Path.GetExtension(fname) != ".inf")
                    {
                        continue;
                    }
                    inflist.Add(new INFANALYZE());
                    // A file that convertinf rejects is dropped from the list. Files without a
                    // matching .dat are moved out of the log folder by convertinf_checkdat.
                    if (convertinf(fname,boardid, inflist[inflist.Count-1]) == false)
                    {
                        inflist.RemoveAt(inflist.Count - 1);
                    }
                }
            }

            stream1 = null;
            // A rewritten index is needed only when a record must be dropped or an .inf must be
            // merged. With neither, stream1 stays null and loglist.lst is left as it is. Since
            // inflist can be non-empty only if .inf files were listed, every write below has an
            // open stream.
            if (removelist.Count > 0 || dirlist.Length>0)
            {
                tgtfile = logdir +  FNAME_LOGTMP;
                try
                {
                    stream1 = new FileStream(tgtfile, System.IO.FileMode.Create);
                }
                catch (Exception ex)
                {
                    m_lastexceptionmes = ex.Message;
                    m_lastexceptiontype = ex.GetType();
                    App.m_logpane.addlog(String.Format("作業用ファイルの作成に失敗しました ({0})", ex.Message), true);
                    return ERROR_READTHREADLIST_NOREG;
                }
            }
            reader = new BinaryReader(new MemoryStream(rawdata));
            logsize = rawdata.Length;
            cnt = 0;

            while (true)
            {
                // The loop ends on an application quit, a quit request for this board, or when no
                // full record and no .inf remain. A 512-byte index with no .inf files takes two
                // passes, then stops when logsize reaches 0.
                if (App.isrequestquit() || boardinfo.m_readquit == true || (logsize < 256 && inflist.Count == 0))
                {
                    break;
                }

                cnt += 1;
                if (cnt % 1000== 999)
                {
                    // Every thousandth pass yields the rest of the thread's time slice during long
                    // merges.
                    System.Threading.Thread.Sleep(0);
                }
                // Once the list has reached m_threadmax, threads found only locally are no longer
                // added, but their records are still copied into the new index.
                bool canadd = true;
                // Local-only threads are not added once the list has reached m_threadmax (0 means no
                // limit).
                if(App.Setting.m_threadmax > 0 && thtab.m_threadlist.Count >= App.Setting.m_threadmax)
                {
                    //
                    // 全体スレッド数が最大数に達している場合は登録できない
                    //
                    canadd = false;
                }
                THREADDATA thread = null;
                byte[] storebuffer = null;
                bool modified = false;
                bool ngignore;
                if (logsize > 0)
                {
                    // With no record bytes left, thread stays null and the inner loop below drains
                    // the remaining .inf entries.
                    storebuffer = reader.ReadBytes(256);
                    thread = new THREADDATA(storebuffer,true);
                    thread.m_board = boardinfo;
                }
                // .inf entries are taken in order while their datno is not greater than the
                // current record's, so the new index stays sorted.
                while (true)
                {
                    if (inflist.Count == 0)
                    {
                        break;
                    }
                    INFANALYZE loadinf = inflist[0];
                    bool remove = false;
                    // An .inf with a larger datno belongs after this record, so it waits for a
                    // later pass.
                    if (thread != null && thread.m_datno < loadinf.m_threaddata.m_datno)
                    {
                        break;
                    }
                    else if (thread != null && thread.m_datno == loadinf.m_threaddata.m_datno)
                    {
                        // Same datno: the .inf values replace the record's log state, and modified
                        // makes the record bytes get patched before they are written.
                        thread.m_lastget = loadinf.m_threaddata.m_lastget;
                        thread.m_logged = loadinf.m_threaddata.m_logged;
                        thread.m_scrollpos = loadinf.m_threaddata.m_scrollpos;
                        string lastwritten = loadinf.m_threaddata.m_lastwritten;
                        if (lastwritten != null && lastwritten.Length > 0)
                        {
                            thread.m_lastwritten = lastwritten;
                        }
                        remove = true;
                        modified = true;
                    }
                    else if(thread == null || loadinf.m_threaddata.m_datno<thread.m_datno)
                    {
                        // An .inf with no record of its own, or one left after the index ran out,
                        // becomes a new index entry. Its 256 bytes are written ahead of the
                        // current record.
                        remove = true;
                        // A thread the server no longer lists is added with its NG-converted title
                        // and marked as dropped, unless its title is NG-hidden, it is on the
                        // ignore list, or the list is full.
                        if (livedat.IndexOf(loadinf.m_threaddata.m_datno) < 0)
                        {
                            //
                            // サーバーから取得出来なかった場合は、追加する
                            //
                            string ngwtitle = NGWORD.ngwtitle(inflist[0].m_threaddata.m_title, bbsname, true, out ngignore);
                            if(ngignore == false)
                            {
                                if (ignore.Count(t => t == inflist[0].m_threaddata.getdatno()) > 0)
                                {
                                    ngignore = true;
                                }
                            }

                            if (!ngignore && canadd)
                            {
                                thtab.m_threadlist.Add(new THREADDATA(
                                    thtab.m_threadlist.Count + 1,
                                    inflist[0].m_threaddata.m_datno,
                                    inflist[0].m_threaddata.m_resmax,
                                    inflist[0].m_threaddata.m_logged,
                                    ngwtitle,
                                    inflist[0].m_threaddata.m_lastget,
                                    inflist[0].m_threaddata.m_lastwritten,
                                    true
                                    ));
                                // DROPPED marks a thread found only in local logs.
                                thtab.m_threadlist[thtab.m_threadlist.Count - 1].m_status = THREADDATA.THATTR_DROPPED;
                                thtab.m_threadlist[thtab.m_threadlist.Count - 1].m_board = boardinfo;
                            }
                        }
                        else
                        {
                            // A live thread only receives the log state. Live rows were added
                            // first, so they sit at the front of the list, and the search stops at
                            // the smaller of the two counts.
                            int linecount = Math.Min(livedat.Count, thtab.m_threadlist.Count);
                            for (int i = 0; i < linecount; i++)
                            {
                                if (thtab.m_threadlist[i].m_datno == loadinf.m_threaddata.m_datno)
                                {
                                    thtab.m_threadlist[i].m_logged = loadinf.m_threaddata.m_logged;
                                    thtab.m_threadlist[i].m_lastget = loadinf.m_threaddata.m_lastget;
                                    thtab.m_threadlist[i].m_lastwritten = loadinf.m_threaddata.m_lastwritten;
                                    break;
                                }
                            }
                        }
                        // The bytes prepared by convertinf go into the new index as they are.
                        foreach (byte data in loadinf.m_indexbin)
                        {
                            stream1.WriteByte(data);
                        }
                    }
                    if (remove)
                    {
                        try
                        {
                            // The .inf is deleted once its data has been merged. A failed delete
                            // shows a message, but the entry still leaves the in-memory list, so
                            // the loop moves on.
                            System.IO.File.Delete(inflist[0].m_filename);
                        }
                        catch(Exception ex)
                        {
                            m_lastexceptionmes = ex.Message;
                            m_lastexceptiontype = ex.GetType();
                            MessageBox.Show(
                                ".infの削除に失敗しました" + 
                                "\n(" + inflist[0].m_filename + ")"+
                                "\n\n" + ex.Message +
                                "\n" + ex.GetType(),
                                "z1v"
                                );
                        }
                        inflist.RemoveAt(0);
                    }
                }
                if (thread != null)
                {
                    // A datno with a removal marker has its logged count set to 0 and is not
                    // written to the new index, so the record is gone after the file swap.
                    if (removelist.IndexOf(thread.m_datno) >= 0)
                    {
                        //
                        // 消す行だった場合
                        //
                        thread.m_logged = 0;
                        removelist.Remove(thread.m_datno);
                    }
                    else
                    {
                        // A logged thread the server no longer lists is added with its title
                        // NG-converted in place. Its max response count is set to the logged
                        // count, and it is numbered after the current last row.
                        if (livedat.IndexOf(thread.m_datno) < 0)
                        {
                            //
                            // サーバーから取得出来なかった場合は、追加する
                            //
                            thread.m_title = NGWORD.ngwtitle(thread.m_title, bbsname, true, out ngignore);

                            if (!ngignore && canadd && !ignore.Contains(thread.m_datno))
                            {
                                thread.m_no = thtab.m_threadlist.Count + 1;
                                thread.m_resmax = thread.m_logged;
                                thtab.m_threadlist.Add(thread);
                            }
                        }
                        else
                        {
                            int linecount = Math.Min(livedat.Count, thtab.m_threadlist.Count);
                            for (int i = 0; i < linecount; i++)
                            {
                                if(thtab.m_threadlist[i].m_datno == thread.m_datno)
                                {
                                    thtab.m_threadlist[i].m_logged = thread.m_logged;
                                    thtab.m_threadlist[i].m_lastget = thread.m_lastget;
                                    thtab.m_threadlist[i].m_lastwritten = thread.m_lastwritten;
                                    break;
                                }
                            }
                        }
                        // Kept records are written back in the order read, so the new index keeps
                        // the old record order.
                        if (stream1 != null)
                        {
                            if (modified)
                            {
                                // The logged count is stored little-endian at offsets 206 to 207,
                                // the same place convertinf writes it. 300 (0x012C) becomes 0x2C
                                // then 0x01.
                                storebuffer[206] = (byte)(thread.m_logged & 0xff);
                                storebuffer[207] = (byte)((thread.m_logged >> 8) & 0xff);

                                // The last-get time takes 7 bytes from offset 208. The
                                // last-written time goes at 216 only when it is non-empty, so an
                                // empty value keeps the bytes already in the record.
                                DATETIMEEX ddt = new DATETIMEEX(thread.m_lastget);
                                List<byte> convraw = new List<byte>();
                                ddt.tobytelist(convraw);
                                for (int j = 0; j < 7; j++)
                                {
                                    storebuffer[208 + j] = convraw[j];
                                }
                                if (thread.m_lastwritten != null && thread.m_lastwritten.Length > 0)
                                {
                                    ddt.storefromstring(thread.m_lastwritten);
                                    ddt.tobytelist(convraw);
                                    for (int j = 0; j < 7; j++)
                                    {
                                        storebuffer[216 + j] = convraw[j];
                                    }
                                }
                                modified = false;
                            }
                            foreach (byte data in storebuffer)
                            {
                                stream1.WriteByte(data);
                            }
                        }
                    }
                    // logsize counts the unread record bytes and drops by one record per pass that
                    // read one.
                    logsize -= 256;
                }
            }
            //------------------------------------------------------------
            // 
            // バックアップファイル作成処理
            // 

            if (stream1 != null)
            {
                // The stream must be closed before the temp file can be moved over the index.
                stream1.Close();

                bakfile = ASSIST.getboardbackupdir(bbsname, boardid, true);
                bakfile += System.IO.Path.GetFileName(logfile);
                if (System.IO.File.Exists(logfile))
                {
                    try
                    {
                        // The old index is copied to the backup folder and then deleted, so the
                        // move below finds no file at the target path.
                        System.IO.File.Copy(logfile, bakfile, true);
                        System.IO.File.Delete(logfile);
                    }
                    catch (Exception ex)
                    {
                        m_lastexceptionmes = ex.Message;
                        m_lastexceptiontype = ex.GetType();
                        System.Windows.MessageBox.Show(
                            String.Format("インデックスファイルのバックアップに失敗しました\n\n{0}\n{1}", ex.Message, ex.GetType()),
                            "z1v"
                            );
                    }
                }
                try
                {
                    // The move puts the rebuilt index in place. If it fails, the backup copy is
                    // put back so that an index still exists.
                    System.IO.File.Move(tgtfile, logfile);
                }
                catch (Exception ex)
                {
                    try
                    {
                        System.IO.File.Copy(bakfile, logfile, true);
                    }
                    catch
                    {
                        //
                        // バックアップからの復元が失敗してもどうしようもないね
                        //
                    }
                    m_lastexceptionmes = ex.Message;
                    m_lastexceptiontype = ex.GetType();
                    System.Windows.MessageBox.Show(
                        String.Format("インデックスファイルの作成に失敗しました\n\n{0}\n{1}", ex.Message, ex.GetType()),
                        "z1v"
                        );
                }
            }
            // Problems after the temp file was opened are reported through message boxes, and the
            // method still returns 0.
            return 0;
        }
        //------------------------------------------------------------
        //------------------------------------------------------------
        public static int readignorethreadlist(
            string boardid,
            string bbsname,
            HashSet<ulong> dic
            )
        {
            //
            // スレッド無視リストを読み込む
            //
            //   boardid / ignore.lst
            //     datno [Tab] タイムスタンプ [Tab] タイトル
            //------------------------------------------------------------
            string filename = ASSIST.getboardsettingdir(bbsname,boardid,true);
            // The ignore list is kept per board in the settings folder, not in the log folder.
            filename += "ignore.lst";
            if(System.IO.File.Exists(filename) == false)
            {
                // No file means nothing is ignored. This returns 0 with the set left unchanged.
                return 0;
            }

            string filedata;
            bool fload = true;
            filedata = null;
            try
            {
                // Only the leading datno field of each line is used, so the encoding of the title
                // fields does not affect the result.
                filedata = System.IO.File.ReadAllText(filename);
            }
            catch(Exception ex)
            {
                fload = false;
                System.Windows.MessageBox.Show(
                    String.Format(
                        "無視スレッドリストの読み込みに失敗しました" +
                        "\n無視リストは初期化されます" +
                        "\n({0})" +
                        "\n\n{1}"+
                        "\n{2}",
                        filename,ex.Message,ex.GetType()
                        ),
                    "z1v");
            }
            if(fload == false)
            {
                // A file that can't be read returns -1 with nothing added to the set.
                return -1;
            }
            if (filedata == null || filedata.Length ==0)
            {
                return 0;
            }
            //
            // 無視リストの検索を行う
            //
            StringReader reader = new StringReader(filedata);
            int lineno = 0;
            string line;
            int errorcnt = 0;
            while(reader.Peek()>-1)
            {
                lineno += 1;
                line = reader.ReadLine();
                if(line == null || line.Length == 0)
                {
                    continue;
                }
                string[] part1 = line.Split(new char[] { '\t' });
                if(part1.Length == 0)
                {
                    //
                    // 解析不能
                    //
                    errorcnt += 1;
                    continue;
                }
                else
                {
                    ulong datno;
                    // Lines whose first field is not a whole number are counted as errors and
                    // skipped. Duplicate datnos collapse in the set.
                    if(ulong.TryParse(part1[0],out datno) == false)
                    {
                        errorcnt += 1;
                        continue;
                    }
                    dic.Add(datno);
                }
            }
            reader.Close();
            // Returns the number of bad lines, 0 when every non-empty line parsed.
            return errorcnt;
        }
        //------------------------------------------------------------
        public static int addignorethreadlist(
            string boardid,
            ulong datno,
            string bbsname,
            string title
            )
        {
            //
            // スレッド無視リストに項目を追加する
            //
            string filename;
            HashSet<ulong> tgt = new HashSet<ulong>();

            //
            //  無視リストを読み込む
            //
            readignorethreadlist(boardid, bbsname, tgt);
            //
            // datnoで検索
            //
            if(tgt.Add(datno)==false)
            {
                //
                // すでにリスト化されていたら登録しない
                //
                return 0;
            }
            // Here the datno is known to be new for this board. If the list could not be read, the
            // set was empty, and the line is appended anyway.
            filename = ASSIST.getboardsettingdir(bbsname, boardid, true);
            filename += "ignore.lst";
            string line;
            
            // Each line is the datno, a tab, the local time as "yyyy/MM/dd HH:mm:ss", another tab,
            // then the title, which readignorethreadlist expects.
            line = datno.ToString() + "\t" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            line += "\t" + title;
            StreamWriter writer = null;
            int rc = 0;
            try
            {
                // The file is opened in append mode, so earlier entries are kept, and it is
                // created on first use.
                writer = new StreamWriter(filename,true,App.m_encoding);
                writer.WriteLine(line);

            }
            catch(Exception ex)
            {
                rc = -1;
                MessageBox.Show(String.Format(
                    "無視スレッドリストへの登録に失敗しました\n\n{0}\n{1}",
                    ex.Message, ex.GetType()
                    ), "z1v");
            }
            if(writer != null)
            { 
                writer.Close();
                writer = null;
            }
            // Returns 0 when the line was added or was already present, and -1 when writing
            // failed.
            return rc;
        }
        //------------------------------------------------------------
        public bool setremovemarker(
            string bbsname,
            string boardid,
            ulong datno,
            bool confirm)
        {
            // An empty board id is treated as done and nothing is deleted.
            if (boardid == null || boardid.Length == 0)
            {
                return true;
            }
            bool rc;
            string boardname;
            string tgtfile,inffile,thinfofile;
            string stat;
            List<THREADTAB> threadlist;

            //------------------------------------------------------------
            boardname = getboardnamebyid(boardid,bbsname,true,true);
            //
            // スレッドのタイトルを取得しておく
            //
            string title = "";
            // The title comes from the thread info file when one exists, NG-converted, and is used
            // for the prompt and the log line. Otherwise it stays empty.
            thinfofile = RESTAB.getthreadinfofilename(bbsname, boardid, datno);
            if(System.IO.File.Exists(thinfofile))
            {
                RESTAB.THINFO threadinfo = new RESTAB.THINFO();
                RESTAB.analyzethinfo(bbsname, boardid, datno, threadinfo);
                title = threadinfo.thiTitle;
                title = NGWORD.ngwtitle(title, bbsname, true);
            }
            string confirmmessage;
            // The prompt shows the title, or "unknown" when none was found, together with the
            // service, board name and datno.
            if (confirm == true)
            {
                confirmmessage = "以下のスレッドのログを削除しますか\n\n";
                if(title.Length > 0)
                {
                    confirmmessage +=  "タイトル : " + title + "\n";
                }
                else
                {
                    confirmmessage += "タイトル : 不明\n";
                }
                string sp;
                sp = "(掲示板=" + NGWORD.ngwbbsname(bbsname);
                sp += "board=" + boardname;
                sp += " / ";
                sp += "datno="+datno + ")";
                confirmmessage += sp;
                if (MessageBox.Show(confirmmessage, "z1v", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    // Answering No also returns true, so callers can't tell a cancel from a
                    // completed delete.
                    return true;
                }
            }
            //
            // ここからファイルの削除
            //
            rc = true;
            bool totrash;
            // A m_dellogmode of 1 sends the deleted files to the trash instead of removing them
            // outright.
            if (App.Setting.m_dellogmode == 1)
            {
                totrash = true;
            }
            else
            {
                totrash = false;
            }
            string removedir;
            removedir = ASSIST.getthreadremovedir(bbsname, boardid);
            // The empty "<datno>.rmv" marker is written before any file is deleted. The next local
            // read uses it to drop the thread's index record. If the marker can't be written,
            // nothing is deleted and false is returned.
            tgtfile = removedir + datno + ".rmv";
            try
            {
                System.IO.File.WriteAllText(tgtfile, "");
            }
            catch (Exception ex)
            {
                rc = false;
                MessageBox.Show(String.Format(
                    "削除マークファイルの作成に失敗しました\n({0})" +
                    "\n\n{1}" +
                    "\n{2}",
                    tgtfile,
                    ex.Message,
                    ex.GetType()
                    ), "z1v");
            }
            if(rc == false)
            {
                return rc;
            }
            bool backenabled;
            // The window's previous enabled state is saved and restored afterwards, so an already
            // disabled window stays disabled.
            backenabled = m_main.IsEnabled;
            m_main.IsEnabled = false;
            // The .dat log, the .inf and the thread info file are each deleted only if they exist.
            tgtfile = ASSIST.getdatfilefullpath(bbsname, boardid, datno);
            if (System.IO.File.Exists(tgtfile))
            {
                GENERAL.deletefile(tgtfile, totrash, true);
            }
            inffile = RESTAB.getinffilename(bbsname, boardid, datno);
            if (System.IO.File.Exists(inffile))
            {
                GENERAL.deletefile(inffile, totrash, true);
            }
            if (System.IO.File.Exists(thinfofile))
            {
                GENERAL.deletefile(thinfofile, totrash, true);
            }
            RESTAB restab;
            restab = App.m_respane.searchrestab(bbsname, boardid, datno);
            // An open response tab for the thread is flagged instead of being closed.
            if (restab != null)
            {
                restab.setremoveflag(true);
            }
            //
            // ファイル整理が終わったのでスレッド一覧も更新しておく
            //
            int resref = 0;
            threadlist = new List<THREADTAB>();
            // Every open thread tab of this board has the thread's log state cleared. resref keeps
            // the last logged count seen, for the closing log line.
            App.m_threadpane.isopenedbyboardid(bbsname,boardid, threadlist, true);
            if(threadlist.Count > 0)
            {
                int cnt = 0;
                stat = "スレッド削除 : スレッド一覧の更新を行っています…";
                App.m_logpane.addlog(stat, true);
                foreach(THREADTAB tab in threadlist)
                {
                    if(tab.getbbsname()!=bbsname)
                    {
                        continue;
                    }
                    if (tab.getboardid()!= boardid)
                    {
                        continue;
                    }
                    THREADDATA thinfo0 = tab.searchthreadex(datno);
                    if(thinfo0 != null)
                    {
                        resref = thinfo0.m_logged;
                        thinfo0.m_logged = 0;
                        thinfo0.m_lastget = null;
                        thinfo0.m_lastwritten = null;
                    }
                    if ((cnt % 1000) == 999)
                    {
                        System.Threading.Thread.Sleep(0);

                    }
                    cnt += 1;
                }
                // The thread pane's buttons are refreshed only when the selected tab shows this
                // board.
                THREADTAB seltab = App.m_threadpane.getselected();
                if (seltab != null && seltab.getboardid() == boardid && seltab.getbbsname()==bbsname)
                {
                    App.m_threadpane.updateuibutton(false);
                }
                
            }
            // addlog is false, so the .dat scan always runs and can clear the board's logged flag
            // once its last log is gone.
            updatelogged(boardid, bbsname, false);
            m_main.IsEnabled = backenabled;
            string stat2;
            stat2 = "スレッドを削除しました\n" + title + "-" + boardname + "-" + datno + ".dat";
            // The response count is added to the message only when an open tab showed the thread
            // as logged.
            if (resref != 0)
            {
                stat2 += " (" + resref + "res)";
            }
            App.m_logpane.addlog(stat2, true);
            return rc;
        }
        //------------------------------------------------------------
        public bool clearremovemarker(string boardid,ulong datno,string bbsname)
        {
            bool rc = true;

            // The marker path matches the one setremovemarker writes.
            string tgtfile = ASSIST.getthreadremovedir(bbsname, boardid) + datno.ToString() + ".rmv";
            if(System.IO.File.Exists(tgtfile)==false)
            {
                // A missing marker counts as already cleared.
                return rc;
            }
            try
            {
                System.IO.File.Delete(tgtfile);
            }
            catch (Exception ex)
            {
                rc = false;
                MessageBox.Show("削除マーカーのクリアに失敗しました\n(" + tgtfile + ")\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
            }
            return rc;
        }
        //------------------------------------------------------------
        private bool readremovemarker(string boardid, string bbsname,
            List<ulong> removelist)
        {
            bool rc = true;
            string[] filelist = null;
            //
            //  削除マークフォルダ直下一覧
            string removedir;
            removedir = ASSIST.getthreadremovedir(bbsname, boardid);
            // No remove folder means no pending removals, and this returns true.
            if (System.IO.Directory.Exists(removedir) == false)
            {
                return true;
            }
            try
            {
                // A failure to list the markers shows a message and returns false with the list
                // unchanged.
                filelist = System.IO.Directory.GetFiles(removedir, "*.rmv");
            }
            catch (Exception ex)
            {
                rc = false;
                MessageBox.Show(String.Format(
                    "BOARDLIST::readremovemarker()\nマーク一覧の取得に失敗しました\n({0})\n\n{1}\n{2}",
                    removedir,ex.Message,ex.GetType()
                    ),
                    "z1v"
                    );
            }
            if(rc == false)
            {
                return rc;
            }
            //
            //  結果をリストに格納
            //
            //
            List<string> deletelist = new List<string>();
            ulong datno;
            foreach (string ifile in filelist)
            {
                string sfile = System.IO.Path.GetFileNameWithoutExtension(ifile);
                // Only markers named by a whole-number datno are used. Other .rmv files are left
                // on disk.
                if (ulong.TryParse(sfile,out datno))
                {
                    removelist.Add(datno);
                    deletelist.Add(ifile);
                }
            }
            foreach (string delfile in deletelist)
            {
                try
                {
                    // Markers are deleted after they are read, so each removal is applied once. A
                    // failed delete is reported, and the datno still counts as removed.
                    System.IO.File.Delete(delfile);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(
                        "BOARDLIST::readremoveemarker()" +
                        "\nマークの削除に失敗しました" +
                        "\n" + "(" + delfile + ")" +
                        "\n\n" + ex.Message +
                        "\n" + ex.GetType(),
                        "z1v"
                        );
                }
            }
            // Returns true even when some markers could not be deleted.
            return true;
        }


        //------------------------------------------------------------

        //------------------------------------------------------------
        public bool analyzeinf(string filename,INFANALYZE inf)
        {
            //
            // ただ読みこんで解析するだけの処理
            //
            if(System.IO.File.Exists(filename)==false)
            {
                // The datno comes from the file name and must parse as a whole number, otherwise
                // the file is rejected.
                return false;
            }

            string text;

            try
            {
                text = System.IO.File.ReadAllText(filename, Encoding.GetEncoding("shift_jis"));
            }
            catch(Exception ex)
            {
                m_lastexceptionmes = ex.Message;
                m_lastexceptiontype = ex.GetType();
                return false;
            }
            if(text == null || text.Length==0)
            {
                return false;
            }
            ulong datno;
            if(ulong.TryParse(System.IO.Path.GetFileNameWithoutExtension(filename),out datno)==false)
            {
                return false;
            }
            // The datno and file name are stored before the fields are parsed, so a rejected file
            // can still leave them filled in.
            inf.m_threaddata.m_datno = datno;
            inf.m_filename = filename;
            //
            //  inf情報の解析と登録
            //
            StringReader read = new StringReader(text);
            bool rc = true;
            while (read.Peek() >= 0)
            {
                // Each line is split on '='. Lines without one are skipped, and the parts after
                // the first '=' are joined again, so "title=a=b" gives the value "a=b".
                string[] line = read.ReadLine().Split(new char[] { '=' });
                if (line.Length < 2)
                {
                    continue;
                }
                string value = line[1];
                if (line.Length > 2)
                {
                    for (int valuepos = 2; valuepos < line.Length; valuepos++)
                    {
                        value += "=" + line[valuepos];
                    }
                }
                // Keys are matched ignoring case, and unknown keys are ignored.
                switch (line[0].ToLower())
                {
                    case "title":
                        inf.m_threaddata.m_title = value;
                        break;
                    case "read":
                        ushort lognow;
                        // The read count must fit in 0 to 65535. A value that fails to parse, like
                        // a bad read_pos, stops the parse and rejects the file.
                        if (ushort.TryParse(value, out lognow) == false)
                        {
                            rc = false;
                        }
                        else
                        {
                            inf.m_threaddata.m_logged = lognow;
                        }
                        break;
                    case "read_pos":
                        int poscheck;
                        if (int.TryParse(value, out poscheck) == false)
                        {
                            rc = false;
                        }
                        else
                        {
                            inf.m_threaddata.m_scrollpos = poscheck;
                        }
                        break;
                    case "last_load":
                        // Both time fields are passed through ASSIST.adjustyear before being
                        // stored as text.
                        value = ASSIST.adjustyear(value);
                        inf.m_threaddata.m_lastget = value;
                        break;
                    case "last_sent":
                        value = ASSIST.adjustyear(value);
                        inf.m_threaddata.m_lastwritten = value;
                        break;
                    case "url":
                        inf.m_threaddata.m_inforgurl = value;
                        // The service is taken from the url key: an address containing
                        // "open2ch.net" marks open2ch, and any other address marks 2ch.sc.
                        if (value.IndexOf("open2ch.net") >= 0)
                        {
                            inf.m_threaddata.m_infbbsname = "open2ch";
                        }
                        else
                        {
                            inf.m_threaddata.m_infbbsname = "2ch.sc";
                        }
                        break;
                    default:
                        break;
                }
                if (rc == false)
                {
                    break;
                }
            }
            read.Dispose();
            read.Close();
            if (rc == false)
            {
                return false;
            }
            return true;
        }

        //------------------------------------------------------------
        private bool convertinf(
            string filename,
            string boardid,
            INFANALYZE inf
            )
        {
            //
            // .infファイルをindex.dat互換データに変換してリストに加える
            //
            if(System.IO.File.Exists(filename)==false)
            {
                return false;
            }
            // An .inf without a matching .dat is moved out by convertinf_checkdat and rejected
            // here.
            if(convertinf_checkdat(filename,boardid)==false)
            {
                return false;
            }

            if((analyzeinf(filename, inf))==false)
            {
                return false;
            }
            //
            // inf変換作業の開始
            //
            string bbsname = inf.m_threaddata.m_infbbsname;
            byte[] data;
            THDATE date;
            if(inf.m_threaddata.m_title == null)
            {
                // With no title key, the title is read from the first line of the .dat. If none
                // can be found there, the .inf is rejected.
                inf.m_threaddata.m_title = convertinf_gettitlefromdat(filename);
                if(inf.m_threaddata.m_title == null)
                {
                    return false;
                }
            }
            // The title field is 192 bytes. convertinf_gettitlefromdat caps its titles at 192
            // bytes; a longer title from the .inf is cut there so it can't overrun the datno field.
            data = Encoding.GetEncoding("shift-jis").GetBytes(inf.m_threaddata.m_title);
            
            for (int cnt = 0; cnt < data.Length && cnt < 192; cnt++)
            {
                inf.m_indexbin[0 + cnt] = data[cnt];
            }
            // The datno is written from offset 192, right after the 192-byte title field.
            GENERAL.writeqword(inf.m_threaddata.m_datno, inf.m_indexbin, 192);
            // Offsets 200 and 201 always get 0 and 1.
            inf.m_indexbin[200] = 0;
            inf.m_indexbin[201] = 1;
            // The logged count is written at both 202 and 206. readthreadlist_local patches only
            // 206 when it merges later changes.
            GENERAL.writeword(inf.m_threaddata.m_logged, inf.m_indexbin, 202);
            GENERAL.writeword(inf.m_threaddata.m_logged, inf.m_indexbin, 206);
            date = new THDATE();
            // Offsets 208 to 214 hold the last-get time: the year from 208, then month, day, hour,
            // minute and second at 210 to 214.
            date.setdata(inf.m_threaddata.m_lastget);
            GENERAL.writedword(date.m_year, inf.m_indexbin, 208);
            inf.m_indexbin[210] = date.m_month;
            inf.m_indexbin[211] = date.m_date;
            inf.m_indexbin[212] = date.m_hour;
            inf.m_indexbin[213] = date.m_minute;
            inf.m_indexbin[214] = date.m_second;
            // The last-written time uses the same layout from 216 to 222, and the scroll position
            // goes at 232.
            date.setdata(inf.m_threaddata.m_lastwritten);
            GENERAL.writedword(date.m_year, inf.m_indexbin, 216);
            inf.m_indexbin[218] = date.m_month;
            inf.m_indexbin[219] = date.m_date;
            inf.m_indexbin[220] = date.m_hour;
            inf.m_indexbin[221] = date.m_minute;
            inf.m_indexbin[222] = date.m_second;
            GENERAL.writedword((uint)inf.m_threaddata.m_scrollpos, inf.m_indexbin, 232);
            //
            //  スレッド情報ファイルを作成する
            //
            RESTAB.makethinfodirect(bbsname,boardid,inf.m_threaddata.getdatno(),inf.m_threaddata.getlogged(),inf.m_threaddata.gettitle());
            return true;
        }
        //------------------------------------------------------------
        private bool convertinf_checkdat(string inffile,string boardid)
        {
            // A matching .dat, the same path with its extension changed, is the only case that
            // returns true.
            if(System.IO.File.Exists(System.IO.Path.ChangeExtension(inffile,".dat")))
            {
                return true;
            }
            string errfile;
            INFANALYZE inf0 = new INFANALYZE();
            // The .inf is parsed only to find its service for the backup folder, and a failed
            // parse is not checked.
            analyzeinf(inffile,inf0);
            // An orphan .inf is moved under the board's backup folder in "inf_error\". If that
            // folder can't be made, the .inf stays in place and is rejected again on the next
            // read.
            errfile = ASSIST.getboardbackupdir(inf0.m_threaddata.m_infbbsname, boardid, true)+
                "inf_error\\";
            if (System.IO.Directory.Exists(errfile)==false)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(errfile);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(String.Format(
                        ".inf待避先フォルダの作成に失敗しました" +
                        "\n({0})" +
                        "\n\n{1}\n{2}", errfile, ex.Message,ex.GetType()
                        ), "z1v");
                    errfile = null;
                }
            }
            if(errfile == null)
            {
                return false;
            }
            errfile += System.IO.Path.GetFileName(inffile);
            // A copy already in the backup folder is not overwritten, so the first saved version
            // of that file is kept.
            if(System.IO.File.Exists(errfile)==false)
            {
                try
                {
                    System.IO.File.Copy(inffile, errfile, true);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(String.Format(
                        ".infの待避に失敗しました" +
                        "\n({0})" +
                        "\n\n{1}\n{2}", inffile,ex.Message,ex.GetType()), "z1v");
                }
            }
            try
            {
                // The original is deleted even if the copy failed, which takes it out of every
                // later merge.
                System.IO.File.Delete(inffile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(
                    ".infの削除に失敗しました" +
                    "\n({0})" +
                    "\n\n{1}\n{2}",inffile,ex.Message, ex.GetType()
                    ), "z1v");
            }
            // Reaching this point means the .dat is missing, so this always returns false.
            return false;
        }
        //------------------------------------------------------------
        private string convertinf_gettitlefromdat(string inffile)
        {
            // The title is read from the .dat that shares the .inf's name.
            string datfile= System.IO.Path.ChangeExtension(inffile, ".dat");
            if(System.IO.File.Exists(datfile)==false)
            {
                return null;
            }
            StreamReader read = null;
            string line = null;
            try
            {
                read = new StreamReader(datfile,Encoding.GetEncoding("shift_jis"));
                // The first non-empty line is the thread's first post, and blank lines before it
                // are skipped.
                while(read.Peek()>-1)
                {
                    line = read.ReadLine();
                    if(line != null && line.Length > 0)
                    {
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                // A read error leaves an empty line, which returns null below.
                line = "";
                MessageBox.Show(String.Format(
                    "ログからのスレタイの取得に失敗しました" +
                    "\n\n{0}\n{1}",ex.Message,ex.GetType()
                    ), "z1v");
            }
            if(read != null)
            {
                read.Close();
                read = null;
            }
            if(line == null || line.Length == 0)
            {
                return null;
            }
            // Fields are separated by "<>", and the title is the fifth field. "n<>m<>d<>b<>T"
            // gives "T", and a line with fewer than five fields returns null.
            string[] resdata = line.Split(new String[] { "<>" },
                StringSplitOptions.None);

            if (resdata.Length < 5)
            {
                return null;
            }
            line = resdata[4];
            if(line == null)
            {
                line = "";
            }
            // A title longer than 192 bytes, by GENERAL.getstrbytes, is rejected instead of cut.
            if(GENERAL.getstrbytes(line,null)>192)
            {
                return null;
            }
            return line;
        }
        //------------------------------------------------------------
        public bool analyzesubject(BOARDDATA board)
        {
            // Fills the board's m_lastsubject from the local subject.txt. setthreadattribute uses
            // that list as the previous state.
            return readlocalsubject(board.m_boardid,board.m_lastsubject,board.m_bbsname);
        }
        //------------------------------------------------------------
        private void setthreadattribute(BOARDDATA board,THREADDATA thread)
        {
            List<SUBJECTANALYZE> lastsubject = board.m_lastsubject;
            ulong datno = thread.m_datno;
            // A thread missing from the previous subject.txt counts as new only when it has no log
            // yet. A logged one gets no mark.
            if(lastsubject.Find(a=>a.m_datno==datno)==null)
            {
                if(thread.m_logged == 0)
                {
                    thread.m_status = THREADDATA.THATTR_NEWTHREAD;
                    board.m_newthread++;
                }
                else
                {
                    thread.m_status = THREADDATA.THATTR_NONE;
                }
            }
            else
            {
                // A thread already listed before counts as updated when storenewres found new
                // responses.
                if (thread.m_newres != 0)
                {
                    thread.m_status = THREADDATA.THATTR_ADDRES;
                    board.m_updatedthread++;
                }
                else
                {
                    thread.m_status = THREADDATA.THATTR_NONE;
                }
            }
            return ;
        }
        //------------------------------------------------------------

        public string readsubjectfromnet(string bbsname, string boardid, List<SUBJECTANALYZE> store)
        {
            // Fetches the same subject.txt as the live reader, but only parses it: nothing is
            // written to disk and no thread list is changed.
            string boardurl = getboarddatabyid(boardid, bbsname).m_url + "subject.txt";
            global::WEBINFO webinfo = new global::WEBINFO("z1v");
            webinfo.m_backup = null;
            if (ASSIST.readhtml(
                boardurl,
                null,
                false,
                false,
                webinfo,
                false
                 ) == false)
            {
                App.m_logpane.addlog(
                    String.Format(
                        "[subject.txt]の読み込みに失敗しました\n{0}",
                        webinfo.m_errmes
                        )
                    , true
                );
                return null;
            }
            // Line ends are made CRLF, as in readthreadlist_live, and the parsed threads replace
            // the contents of store.
            string filetext = webinfo.m_text.Replace("\n", "\r\n");
            analyzesubjectstr(filetext, store, null);
            return filetext;
        }
        //------------------------------------------------------------
        public static bool readlocalsubject(
            string boardid,
            List<SUBJECTANALYZE> store,
            string bbsname)
        {
            // A null store returns false.
            if(store == null)
            {
                return false;
            }
            string filename = ASSIST.getboardlogdir(bbsname, boardid, false);
            filename += "subject.txt";

            // A missing file returns true and leaves store exactly as it was, so a board's
            // m_lastsubject keeps its earlier contents.
            if(System.IO.File.Exists(filename) == false)
            {
                return true;
            }
            string filetext = null;
            bool rc = true;
            try
            {
                filetext = System.IO.File.ReadAllText(filename, App.m_encoding);
            }
            catch (Exception ex)
            {
                filetext = String.Format("読み込みに失敗しました\n{0}\n\n{1}\n{2}",filename,ex.Message,ex.GetType());
                MessageBox.Show(
                    filetext,
                    "z1v"
                    );
                rc = false;
            }
            if(rc == false)
            {
                return false;
            }
            // An empty file returns false, also with store unchanged.
            if(filetext == null || filetext.Length == 0)
            {
                return false;
            }
            // Any bad line makes the result false, but the valid lines are still in store.
            if(analyzesubjectstr(filetext,store,null)>0)
            {
                rc = false;
            }
            return rc;
        }
        //------------------------------------------------------------
        public static int analyzesubjectstr(
            string txt,
            List<SUBJECTANALYZE> store,
            List<int> errline
            )
        {
            StringReader reader;
            string[] linedata;
            int pos;
            ulong datno;
            ushort resmax;
            string title;
            bool fvalid;
            int cnt;
            List<int> errlines;
            // A caller's list receives the bad line numbers. With none given, a local list is used
            // only for the count.
            if(errline != null)
            {
                errlines = errline;
            }
            else
            {
                errlines = new List<int>();
            }
            cnt = 0;
            // store and the error list are cleared first, so the result reflects only this text.
            store.Clear();
            errlines.Clear();
            reader = new StringReader(txt);
            while(reader.Peek()>-1)
            {
                fvalid = false;
                string line = reader.ReadLine();
                cnt += 1;
                linedata = line.Split(new String[] { "<>" },StringSplitOptions.None);
                // A line must split into exactly two parts on "<>", otherwise it is recorded as
                // bad. Line numbers start at 1.
                if (linedata.Length != 2)
                {
                    //
                    //  <>で２つに分かれない行
                    //
                    errlines.Add(cnt);
                    continue;
                }
                // ".dat" is removed from the first part before the datno is parsed, so "1234.dat"
                // gives 1234.
                linedata[0] = linedata[0].Replace(".dat", "");
                if(ulong.TryParse(linedata[0],out datno)==true)
                {
                    // The last '(' splits off the response count, so parentheses inside the title
                    // are kept. "abc (x) (12)" gives the title "abc (x)" after GENERAL.strcuttail,
                    // and the count 12.
                    pos = linedata[1].LastIndexOf('(');
                    if(pos>=0)
                    {
                        title = linedata[1].Remove(pos);
                        title = GENERAL.strcuttail(title,null);
                        linedata[1] = linedata[1].Substring(pos+1);
                        linedata[1] = linedata[1].Replace(")","");
                        // The count must parse as a number from 1 to 65535. A count of 0 makes the
                        // line bad.
                        if(ushort.TryParse(linedata[1],out resmax)==true && resmax > 0)
                        {
                            store.Add(new SUBJECTANALYZE(datno,resmax, title));
                            fvalid = true;
                        }
                    }
                }
                if(fvalid == false)
                {
                    errlines.Add(cnt);
                    continue;
                }
            }
            // Returns the number of bad lines, 0 when every line parsed.
            return errlines.Count;
        }
        //------------------------------------------------------------
        public bool backsubjecttxt(string boardid,string bbsname)
        {
            BOARDDATA tgt = getboarddatabyid(boardid,bbsname);
            if(tgt == null)
            {
                return false;
            }
            // The backup is the copy readthreadlist_live makes before it overwrites subject.txt.
            string source = ASSIST.getboardbackupdir(bbsname,tgt.getboardid(),false);
            source += "subject.txt";
            if (System.IO.File.Exists(source) == false)
            {
                return false;
            }
            string dest = ASSIST.getboardlogdir(bbsname, boardid, false);
            dest += "subject.txt";
            bool rc = true;
            try
            {
                // Putting the older list back makes the next live read compare against it, so
                // threads that changed since then show as new or updated again.
                System.IO.File.Copy(source, dest, true);
            }
            catch(Exception ex)
            {
                rc = false;
                MessageBox.Show("subject.txtの巻き戻しに失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
            }
            if(rc == false)
            {
                return false;
            }
            bool totrash;
            if (App.Setting.m_dellogmode == 1)
            {
                totrash = true;
            }
            else
            {
                totrash = false;
            }
            // The backup is deleted after the restore, so a second call returns false until
            // another live read makes a new one.
            rc = GENERAL.deletefile(source, totrash, true);
            if (rc == true)
            {
                MessageBox.Show("[" + tgt.getboardname(true) + "]の更新情報を巻き戻しました", "z1v");
            }
            return rc;
        }
    }
}
