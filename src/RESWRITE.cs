/*
 * Posts a reply or a new thread to a BBS through its bbs.cgi endpoint and records the outcome. A
 * RESWRITE is built for either a reply tab or a thread-list tab, dialog() opens the modeless write
 * window kept in the static m_uc, and writeexec validates the input, confirms the target and calls
 * writeexec_sub. writeexec_sub posts through writeres or createthread; both send the form, parse a
 * 200 reply in writecommon and, on a 303, run recaptcha and retry once. Results go to the log
 * pane, the write history, the in-memory sendlog list (static m_sendlog, loaded and saved as
 * sendlog.xml) and the prepended text log sendlog.txt. A preview window can render the body as
 * HTML with the configured font.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Xml.Serialization;

//
// 書き込み機能 
//

namespace talrinix {
	// レス書き込み共通 
	public class RESWRITE {
		/// <summary>
		/// Shared history list for every instance. readsendlogxml sets it, addsendlogxml inserts
		/// the newest entry at index 0 and writesendlogxml saves it. The constructors copy this
		/// reference into the dialog state, so it should be loaded before a RESWRITE is built.
		/// </summary>
		public static SENDLOG_BASE m_sendlog;
		/// <summary>
		/// Static, so only one write window is tracked at a time; non-null means a window is open,
		/// and isbusy reports exactly that.
		/// </summary>
		static DLG_RESWRITE m_uc;
		/// <summary>
		/// Dialog state shared with the window. It carries the inputs and also the results m_ok,
		/// m_result and, after a successful new thread, m_datno.
		/// </summary>
		VAL_RESWRITE m_val;
		/// <summary>
		/// Preview window, or null when none is open; openpreviewwindow, closepreviewwindow and
		/// clearprevuc keep this rule.
		/// </summary>
		DLG_PREVIEW m_prevuc;
		RESPANE m_respane;
		THREADPANE m_threadpane;

		// sendlog.xml / sendlog.txt のファイル名 (拡張子は除く) 
		const string FILE_SENDLOG = "sendlog";

		// 書き込み成功チェック文字列 
		const string STR_WRITEOK0 = "2ch_X:OK";
		/// <summary>
		/// writecommon searches the response for both markers plus the user's configured success
		/// strings; any single hit counts as success.
		/// </summary>
		const string STR_WRITEOK1 = "<title>書きこみました。</title>";

		// 書き込み失敗チェック文字列 
		const string STR_WRITEERR = "<title>ERROR!</title>";



		// 通常スレ 
		public RESWRITE(RESTAB tgt, RESPANE parent) {
			// The board's setting text is read once, when the dialog state is built. The pane not
			// passed in is taken from App, so both panes are always set.
			// 読めなかった時(null)は板の既定値のSETTINGTXTを使う 
			SETTINGTXT settingtxt = tgt.getboardclass().readsettingtxt(false, true) ?? tgt.getboardclass().m_settingtxt;
			m_val = new VAL_RESWRITE(this, tgt, settingtxt);
			// The same list object is shared, so entries added by addsendlogxml are visible to
			// searchsendlog without reloading.
			m_val.m_sendhist = m_sendlog;
			m_respane = parent;
			m_threadpane = App.m_threadpane;
		}

		// 新規スレ 
		public RESWRITE(THREADTAB tgt, THREADPANE parent) {
			// Same fallback as the reply constructor, but the board comes from getboardinfo.
			SETTINGTXT settingtxt = tgt.getboardinfo().readsettingtxt(false, true) ?? tgt.getboardinfo().m_settingtxt;
			m_val = new VAL_RESWRITE(this, tgt, settingtxt);
			m_val.m_sendhist = m_sendlog;
			m_threadpane = parent;
			m_respane = App.m_respane;
		}


		//
		// 書き込みウィンドウ 
		//
		// static bool状態問い合わせ 
		public static bool isbusy() {
			// writeexec polls this after closing the window to wait until onclosedialog has
			// cleared m_uc.
			if (m_uc == null)
				return false;
			return true;
		}

		// 強制的に閉じさせる (確認なしで閉じる。onclosedialog は Window_Closing から呼ばれる) 
		public static void forceclose() {
			if (m_uc == null)
				return;
			m_uc.closewindow(true);
		}

		// modeless明示呼び出し 
		public bool dialog() {
			// The new window replaces the static m_uc, which searchsendlog and writeexec then
			// reach through this field.
			m_uc = new DLG_RESWRITE(this, m_val);
			m_uc.Show();

			//
			App.m_respane.settitle(App.m_respane.getselected());

			// 書き込み履歴メニュー: 引数はisnewthread
			App.m_threadpane.updateuibutton(false);

			//
			return true;
		}

		// DLG_RESWRITEからの結果取得
		public void onclosedialog(bool cancel) {
			// OK
			if (!cancel)
				m_val.savesetting();

			//
			m_uc = null;

			// 書き込み先
			if (m_val.m_isnewthread)
				m_threadpane.onclosenewthread(m_val);
			else
				m_respane.onclosereswrite();
		}


		//
		// 書き込み履歴管理ファイル操作
		//
		// 一式
		public static bool readsendlogxml() {
			// A missing file is not an error: an empty list is created and true returned. If
			// deserializing throws, a message is shown, false is returned and m_sendlog keeps
			// whatever value it had before.
			bool ret;
			string fn = App.Setting.m_settingdir + FILE_SENDLOG + ".xml";
			if (!File.Exists(fn)) {
				m_sendlog = new SENDLOG_BASE();
				return true;
			}

			FileStream r = null;
			ret = false;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(SENDLOG_BASE));
				r = new FileStream(fn, FileMode.Open);
				m_sendlog = (SENDLOG_BASE)serializer.Deserialize(r);
				if (m_sendlog == null)
					m_sendlog = new SENDLOG_BASE();
				ret = true;
			} catch (System.Exception ex) {
				ret = false;
				MessageBox.Show(
					"書き込み履歴の取得に失敗しました\n(" + fn + ")\n\n" +
					ex.Message + "\n" + ex.GetType(),
					"z1v"
				);
			}
			// Closing after the try/catch releases the file on both the success and the failure
			// path.
			if (r != null)
				r.Close();

			//
			return ret;
		}

		public static bool writesendlogxml() {
			bool ret;
			string fn = App.Setting.m_settingdir + FILE_SENDLOG + ".xml";
			FileStream r = null;
			ret = false;

			try {
				XmlSerializer serializer = new XmlSerializer(typeof(SENDLOG_BASE));
				// FileMode.Create replaces any existing sendlog.xml with the serialized list.
				r = new FileStream(fn, FileMode.Create);
				serializer.Serialize(r, m_sendlog);
				ret = true;
			} catch (System.Exception ex) {
				ret = false;
				MessageBox.Show(
					"書き込み履歴の出力に失敗しました\n(" + fn + ")\n\n" +
					ex.Message + "\n" + ex.GetType(),
					"z1v"
				);
			} 
			if (r != null)
				r.Close();
			if (!ret)
				return false;

			//
			return true;
		}


		// 表示される書込み履歴に追加する
		// regtime:        書き込みを登録した時間
		// isnewthread:    新規スレか 
		// writeerror:     書き込みに失敗したか
		public void addsendlogxml(DateTime regtime, bool isnewthread, bool writeerror) {
			// 書き込みエラーを記録するかどうか 
			if (writeerror && !App.Setting.m_storewriteerror)
				return;

			// Values are read from m_val when this runs, after the post; for a new thread m_datno
			// is then the number writecommon stored on success.
			string bbsname = m_val.m_bbsname;
			string boardid = m_val.m_boardid;
			ulong datno = m_val.m_datno;
			string boardname = m_val.m_boardname;
			string title = m_val.m_title;
			string hn = m_val.m_hn;
			string mail = m_val.m_mail;
			bool sage = m_val.m_sage;
			string res = m_val.m_res;

			// 名無し不許可板では名無しさんが空文字になるので、その時は初期値の名無しさんを設定 
			if (hn == null || hn.Length == 0)
				hn = m_val.m_boardconfig.m_defnoname;

			// 挿入
			m_sendlog.m_sendres.Insert(0, new SENDLOG(bbsname, boardid, datno, boardname, title, regtime, hn, mail, sage, res, isnewthread, writeerror));
		}

		//
		public static SENDLOG_BASE getsendlogbase() {
			return m_sendlog;
		}


		//
		// 設定ディレクトリのsendlog.txtに今回の書き込み内容を先頭に追加する
		//
		public bool writesendlogtxt(DateTime regtime, bool isnewthread) {
			// The backup sits in the temp directory under the log's base name, e.g. sendlog.txt in
			// the settings directory is backed up as tmpdir + sendlog.bak.
			string fn = App.Setting.m_settingdir + FILE_SENDLOG + ".txt";
			string bak = Path.GetFileNameWithoutExtension(fn);
			bak += ".bak";
			bak = App.Setting.m_tmpdir + bak;

            // バックアップ
            bool ok;
			// Backup is taken only when the log already exists; if copying fails, answering Yes
			// continues without a fresh backup and No aborts with false.
			if (File.Exists(fn)) {
				ok = true;
				try {
					File.Copy(fn, bak, true);
				} catch (System.Exception ex) {
					//
					if (MessageBox.Show(
						"書き込みログのバックアアップに失敗しました\nこのまま続行しますか\n\n" +
						ex.Message + "\n" + ex.GetType(),
						"z1v",
						MessageBoxButton.YesNo
					) == MessageBoxResult.Yes)
						ok = true;
					else
						ok = false;
				}
				if (!ok)
					return false;
			}

			//
			string header = "";

			// Entry layout: an optional new-thread line, then board name, title and time separated
			// by tabs, then name and mail, a tab, [sage] for sage posts, a blank line, the body
			// and a dashed separator line.
			if (isnewthread)
				header += "【新規スレッド】\r\n";

			header += m_val.m_boardname;
			header += "\t";

			header += m_val.m_title;
			header += "\t";

			header += regtime.ToString("yyyy/MM/dd HH:mm:ss");
			header += "\t";

			// An empty name falls back to the board's default name, the same rule addsendlogxml
			// applies.
			if (m_val.m_hn != null && m_val.m_hn.Length > 0)
				header += m_val.m_hn;
			else
				header += m_val.m_boardconfig.m_defnoname;
			// Mail is appended directly after the name with no separator between them.
			header += m_val.m_mail;
			header += "\t";

			if (m_val.m_sage)
				header += "[sage]";
			header += "\r\n\r\n";
			header += m_val.m_res;

			header += "\r\n";
			header += "---------------------------------------------------------------------------------------------------\r\n";
			StreamReader sr = null;

			// 既存のsendlog.txtの取得 
			ok = false;
			string file = null;
			// If reading fails and the user answers Yes, file stays null; appending null adds
			// nothing, so the rewritten log holds only the new entry.
			if (File.Exists(fn)) {
				try {
					sr = new StreamReader(fn, App.m_encoding);
					file = sr.ReadToEnd();
					ok = true;
				} catch (System.Exception ex) {
					ok = false;
					// 強制書き込みするか
					if (MessageBox.Show(
						"書き込みログの取得に失敗しました。続行しますか\n(続行した場合、今までのログは残りません\n\n" +
						ex.Message + "\n" + ex.GetType(),
						"z1v",
						MessageBoxButton.YesNo,
						MessageBoxImage.Asterisk,
						MessageBoxResult.No
					) == MessageBoxResult.Yes)
						ok = true;
				}
				if (sr != null)
					sr.Close();
				if (!ok)
					return false;
			}

			// now書き込みを含めたログの作成
			header += file;
			// Retries the write as long as the user asks to. On a declined retry it copies the
			// backup back over the log and leaves the loop with ok false.
			while (true) {
				StreamWriter sw = null;
				ok = false;
				bool retr = false;
				try {
					// false means overwrite: the whole log is rewritten with the new entry
					// followed by the old contents, so the newest entry is always first.
					sw = new StreamWriter(fn, false, App.m_encoding);
					sw.Write(header);
					ok = true;
				} catch (System.Exception ex) {
					ok = false;

					// 再試行
					if (MessageBox.Show(
						"書き込みログの出力に失敗しました\n再試行しますか\n\n" +
						ex.Message + "\n" + ex.GetType(),
						"z1v",
						MessageBoxButton.YesNo
						) == MessageBoxResult.Yes) {
						retr = true;
					} else {
						retr = false;
					}
				}
				// 始末
				if (sw != null)
					sw.Close();

				// 失敗
				if (!ok) {
					// 再試行
					if (retr)
						continue;

					// バックアップから回復
					try {
						File.Copy(bak, fn, true);
					} catch (System.Exception ex) {
						MessageBox.Show(
							"書き込みログバックアップからの復元に失敗しました\n処理を中止します\n\n" +
							ex.Message + "\n" + ex.GetType(),
							"z1v"
						);
					}
				}
				// Reached after a successful write or after the restore attempt; either way the
				// method returns ok.
				break;
			}

			//
			return ok;
		}


		// 書込み履歴検索
		public void searchsendlog(string target, bool dirup, bool regular, int pos) {
			// pos >= 0 means continue after that index: the first pass steps before checking. A
			// negative pos starts at the top (down) or bottom (up) and checks that entry first.
			// Example with 5 entries: pos -1 going down checks 0,1,2…; pos 2 going down checks
			// 3,4, then asks to wrap to 0.
			if (target == null || target.Length == 0)
				return;
			int cnt;
			int lmax = m_val.m_sendhist.m_sendres.Count;
			if (lmax == 0)
				return;

			// 初期位置が0以上なら指定された位置から検索 
			bool firstloop;
			if (pos >= 0) {
				firstloop = true;
			} else {
				// -1以下なら選択状態から開始し、最上段or最下段に移動して検索 
				if (!dirup) {
					pos = 0;
				} else {
					pos = lmax - 1;
				}
				firstloop = false;
			}

			// 上or下
			SENDLOG entry = null;
			bool find = false;
			// At most lmax entries are examined per call, so even with wraparound each entry is
			// checked at most once.
			for (cnt = 0; cnt < lmax; cnt++) {
				// 検索開始時のアイテム移動処理(最初 or pos=-1(選択状態から開始) の場合は移動しない)
				if (firstloop == false) {
					// 二回目以降
					firstloop = true;
				} else if (!dirup) {
					// 順方向
					pos++;

					// 最下段
					if (pos >= lmax) {
						if (MessageBox.Show(
							"最下段まで検索しました\n最上段に移動して検索を続行しますか",
							"z1v",
							MessageBoxButton.YesNo,
							MessageBoxImage.Question,
							MessageBoxResult.Yes
						) != MessageBoxResult.Yes) break;
						pos = 0;
					}
				} else {
					// 逆方向
					pos--;

					// 最上段
					if (pos < 0) {
						if (MessageBox.Show(
							"最上段まで検索しました\n最下段に移動して検索を続行しますか",
							"z1v",
							MessageBoxButton.YesNo,
							MessageBoxImage.Question,
							MessageBoxResult.Yes
						) != MessageBoxResult.Yes) break;
						pos = lmax - 1;
					}
				}

				// posが移動、その先が検索対象
				entry = m_val.m_sendhist.m_sendres[pos];

				//
				find = GENERAL.searchstring(regular, entry.m_ref0, target, true, true, false);
				if (find != true) {
					find = GENERAL.searchstring(regular, entry.m_ref1, target, true, true, false);
				}

				//
				if (find) {
					// Selecting the row needs the write window to be open, since the list belongs
					// to m_uc.
					m_uc.LV_SENDLOG.SelectedIndex = pos;
					m_uc.LV_SENDLOG.ScrollIntoView(entry);
					break;
				}
			}

			// 見つからない 
			if (find == false)
				MessageBox.Show("見つかりませんでした", "z1v");
		}


		// 書き込みメイン 
		public bool writeexec() {
			// 本文が空なら虫
			if (m_val.m_res.Length == 0)
				return false;

			// トリムした本文が空なら虫 
			string trimmedtxt = m_val.m_res;
			// モナーフォントでは全角スペースが通ってしまう 
			trimmedtxt = trimmedtxt.Replace("　", "");
			// The stripped copy is used only for this emptiness check; writeres and createthread
			// send m_res unchanged. Example: a body of a full-width space, a space and CRLF strips
			// to an empty string and is rejected.
			trimmedtxt = trimmedtxt.Replace(" ", "");
			trimmedtxt = trimmedtxt.Replace("\r", "");
			trimmedtxt = trimmedtxt.Replace("\n", "");
			if (trimmedtxt.Length == 0) {
				MessageBox.Show("本文が無効です", "z1v");
				return false;
			}

			// スレ立てならスレタイが空なら虫 
			// 全角スペースもスペースを含める(半角とはスペースの長さが違う) 
			if (m_val.m_isnewthread) {
				bool hastitle = false;
				if (m_val.m_title != null) {
					// Unlike the body check, line breaks are not removed from the title, only
					// half-width and full-width spaces.
					trimmedtxt = m_val.m_title.Replace(" ", "");
					trimmedtxt = trimmedtxt.Replace("　", "");

					if (trimmedtxt.Length > 0)
						hastitle = true;
				}

				//
				if (!hastitle) {
					MessageBox.Show("スレタイをつけてください", "z1v");
					return false;
				}
			}

			// 新規スレ 
			if (m_val.m_isnewthread) {
				// The check runs only when a thread-list tab is selected; a different board id or
				// BBS name asks for confirmation, with No as the default.
				THREADTAB selectedtab = App.m_threadpane.getselected();
				if (selectedtab != null &&
					(m_val.m_boardid != selectedtab.getboardid() || m_val.m_bbsname != selectedtab.getbbsname())
				) {
					string txt = "現在選択中の板と書き込み先が違います\n";
					txt += "(スレ立て先 : " + NGWORD.ngwboardname(m_val.m_bbsname, m_val.m_boardname) + ")\n\n";
					txt += "このままスレッドを立てますか";
					if (GENERAL.confirm(txt, "z1v", MessageBoxResult.No, MessageBoxButton.YesNo, MessageBoxImage.None) == MessageBoxResult.No)
						return false;
				}
			}

			// レス
			else {
				// For replies only the thread number is compared with the selected reply tab.
				RESTAB selectedtab = App.m_respane.getselected();
				if (selectedtab != null &&
					m_val.m_datno != selectedtab.getdatno()) {
					string txt = "現在選択中のスレッドと書き込み先が違います\n";
					txt += "(書き込み先 : " + NGWORD.ngwtitle(m_val.m_title, m_val.m_bbsname, true) + "@" + NGWORD.ngwboardname(m_val.m_bbsname, m_val.m_boardname) + ")\n\n";
					txt += "このまま書き込みますか";
					if (GENERAL.confirm(txt, "z1v", MessageBoxResult.No, MessageBoxButton.YesNo, MessageBoxImage.None) == MessageBoxResult.No)
						return false;
				}
			}

			//
			writeexec_sub();

			//
			m_val.m_ok = true;
			// The window is closed through its normal path, which ends in onclosedialog; m_ok is
			// set first so that state is already in place.
			m_uc.closewindow(false);

			//
			for (int cnt = 0; cnt < 1000; cnt++) {
				// Waits up to 1000 × 10 ms, about 10 seconds, for m_uc to become null, then pumps
				// UI events twice with a 100 ms pause between.
				if (!isbusy())
					break;
				Thread.Sleep(10);
			}
			GENERAL.doevents(true);
			Thread.Sleep(100);
			GENERAL.doevents(true);

			// レススレで成功していればスレを開く 
			if (!m_val.m_isnewthread && m_val.m_result) {
				// The thread is reopened only when a reply tab for it is already found, which
				// refreshes it after the post.
				RESTAB tab = m_respane.searchrestab(m_val.m_bbsname, m_val.m_boardid, m_val.m_datno);
				if (tab != null) {
					m_respane.openthread(m_val.m_bbsname, m_val.m_boardid, m_val.m_datno, m_val.m_title);
				}
			}

			//
			return true;
		}

		//
		void writeexec_sub() {
			bool ok;
			DateTime dt;
			// 書込みが成功したら現在指定中の板で開いているスレを再更新させる 
			List<THREADTAB> taba = new List<THREADTAB>();
			// Collects the open thread-list tabs for the target board before posting; they are
			// reloaded after a new thread and their rows updated after any success.
			m_threadpane.isopenedbyboardid(m_val.m_bbsname, m_val.m_boardid, taba, true);

			THREADDATA td;
			ulong datno;
			string log;
			// NG-filtered title and board name, used only in the log pane messages.
			string f1 = NGWORD.ngwtitle(m_val.m_title, m_val.m_bbsname, true);
			string f2 = NGWORD.ngwboardname(m_val.m_bbsname, m_val.m_boardname);

			// 書き込み結果を表示
			if (m_val.m_isnewthread) {
				// 新規スレ
				ok = createthread(true, out datno, false);
				m_val.m_result = ok;//writeexec内でスレタブを開く為に必要

				if (ok) {
					// 成功
					log = string.Format("新規スレッドを作成しました ({0}@{1})", f1, f2);
					App.m_logpane.addlog(log, true);

					// 板を再読み込み
					foreach (THREADTAB t in taba) {
						if (!t.issearchresult())
							t.reload();
					}
				} else {
					// 失敗
					log = string.Format("新規スレッド作成に失敗しました ({0}@{1})", f1, f2);
					App.m_logpane.addlog(log, true);
				}
			} else {
				// スレ
				ok = writeres();
				m_val.m_result = ok;

				if (ok) {
					// 成功
					log = string.Format("スレッドへの書き込みが完了しました ({0}@{1})", f1, f2);
					App.m_logpane.addlog(log, true);
				} else {
					// 失敗
					log = string.Format("スレッドへの書き込みに失敗しました ({0}@{1})", f1, f2);
					App.m_logpane.addlog(log, true);
				}
			}

			// 書き込み履歴に今回の結果を加える
			dt = App.m_writehist.regist(m_val.m_bbsname, m_val.m_boardid, m_val.m_datno, m_val.m_title, m_val.m_isnewthread);

			// [書き込み履歴]xml
			if (ok) {
				// 成功
				addsendlogxml(dt, m_val.m_isnewthread, false);
			} else {
				// 失敗
				addsendlogxml(dt, m_val.m_isnewthread, true);
			}

			// [sendlog]txt
			if (ok == true)
				writesendlogtxt(dt, m_val.m_isnewthread);

			// レススレ
			if (ok) {
				// The last-post time is saved into the inf only for replies; a new thread has no
				// inf here.
				if (!m_val.m_isnewthread) {
					// infに最終書き込み時間を書き込み 
					m_val.m_infinfo.setsendtime(dt);
					RESTAB.makeinf(m_val.m_infinfo);
				}

				// スレ覧情報の更新
				foreach (THREADTAB tg in taba) {
					// For a new thread m_datno was replaced by writecommon, so the new thread's
					// row is updated only if the list already contains it.
					td = tg.m_threadlist.FirstOrDefault(t => t.m_datno == m_val.m_datno);
					if (td != null) {
						td.m_lastwritten = dt.ToString("yyyy/MM/dd HH:mm:ss");
						// The matching thread row is marked as posted to (THATTR_ADDRES) and gets the post time.
						td.m_status = THREADDATA.THATTR_ADDRES;
					}
				}
			}
		}

		// レス書き込み
		bool writeres(bool inrecursive = false) {
			// The server name is looked up from the board id; 2ch.sc uses plain http and every
			// other BBS name is sent to open2ch over https.
			string bbsname = m_val.m_bbsname;
			string boardid = m_val.m_boardid;
			string servername = App.m_boardclass.getservernamebyid(boardid, bbsname, false);
			if (servername == null || servername.Length == 0) {
				MessageBox.Show("RESWRITE::RESWRITE()\n\nサーバー名を取得できませんでした" + "\n" + "(" + bbsname + "/" + boardid + ")", "z1v");
				return false;
			}

			string url = null;
			if (bbsname == "2ch.sc") {
				url = "http://" + servername + ".2ch.sc/test/bbs.cgi";
			} else {
				url = "https://" + servername + ".open2ch.net/test/bbs.cgi";
			}

			// 送信データ 
			string postData = "";
			postData += "submit=" + GENERAL.urlencode("書き込む");
			// key is the thread number the reply goes to.
			postData += "&bbs=" + boardid + "&key=" + m_val.m_datno.ToString();

			// 名前 
			postData += "&FROM=" + GENERAL.urlencode(m_val.m_hn);

			// メール欄 
			postData += "&mail=";
			if (m_val.m_sage)
				postData += "sage";
			// With sage on, the word sage is placed before the user's mail text, e.g. mail x gives
			// mail=sagex.
			postData += GENERAL.urlencode(m_val.m_mail);

			// 本文(トリムなしで送信) 
			postData += "&MESSAGE=" + GENERAL.urlencode(m_val.m_res);

			// 時刻
			postData += "&time=" + (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

			//
			HttpWebRequest webReq = null;
			try {
				webReq = (HttpWebRequest)(WebRequest.Create(url));

				// プロキシを使う
				if (App.Setting.m_useproxyw)
					webReq.Proxy = new WebProxy(App.Setting.m_proxyurlw);
			} catch (System.Exception ex) {
				webReq = null;
				MessageBox.Show("HttpWebRequestの生成に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
			}
			if (webReq == null)
				return false;

			webReq.Method = "POST";
			webReq.ProtocolVersion = HttpVersion.Version10;
			webReq.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, */*";
			webReq.UserAgent = "Monazilla/1.00 (z1v/1.00)";
			// The length is taken from the string's character count, and the Shift-JIS bytes
			// written at the request step must match it for the request to complete.
			webReq.ContentLength = postData.Length;
			webReq.KeepAlive = false;
			webReq.ContentType = "application/x-www-form-urlencoded";
			if (bbsname == "2ch.sc") {
				webReq.Host = servername + ".2ch.sc";
				webReq.Referer = "http://" + servername + ".2ch.sc/" + boardid + "/";
			} else {
				webReq.Host = servername + ".open2ch.net";
				webReq.Referer = "https://" + servername + ".open2ch.net/" + boardid + "/";
			}
			webReq.Headers[HttpRequestHeader.AcceptLanguage] = "ja";
			webReq.ServicePoint.Expect100Continue = false;
			// Redirects are not followed, so a 303 from the server reaches the switch below and
			// triggers the authentication step.
			webReq.AllowAutoRedirect = false;

			// cookie
			string cookie = "";
			if (App.m_boardclass != null) {
				var supportbbsinfo = App.m_boardclass.getsupportbbsbyname(m_val.m_bbsname);
				if (supportbbsinfo != null) 
					cookie = supportbbsinfo.getcookie(true);//ユーザーのcookie情報を取得
				else
					cookie = "";
			}

			// The cookie header is built as a NAME cookie with the encoded name plus the stored
			// cookie string, joined by a comma as SetCookies expects.
			if (cookie != null && cookie.Trim().Length > 0) {//cookieがnullじゃなく、trim(空白を削除)した長さが1以上なら
				CookieContainer myCont = new CookieContainer();
				myCont.SetCookies(new Uri(url), "NAME=" + GENERAL.urlencode(m_val.m_hn) + "," + cookie);
				webReq.CookieContainer = myCont;
			}

			// CreateRequestParameter
			byte[] postDataBytes = Encoding.GetEncoding("shift-jis").GetBytes(postData);
			Stream reqStream = null;
			bool ok = false;
			try {
				// The request stream is closed right after writing, on both paths, so the body is
				// complete before GetResponse is called.
				reqStream = webReq.GetRequestStream();
				reqStream.Write(postDataBytes, 0, postDataBytes.Length);
				ok = true;
			} catch (System.Exception ex) {
				ok = false;
				MessageBox.Show("リクエストの取得に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
			}
			if (reqStream != null) {
				reqStream.Close();
				reqStream = null;
			}
			if (!ok)
				return false;

			//
			HttpWebResponse webRes = null;
			try {
				// HttpWebRequest throws on error statuses, so those end up in this catch; only
				// non-error statuses reach the switch.
				webRes = (HttpWebResponse)(webReq.GetResponse());
				ok = true;
			} catch (System.Exception ex) {
				ok = false;
				MessageBox.Show("書き込みレスポンスの取得に失敗しました(#0)\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
			}
			if (!ok) {
				if (webRes != null) {
					webRes.Close();
					webRes = null;
				}
				return false;
			}

			switch (webRes.StatusCode) {




				case HttpStatusCode.OK:
					// 2ch書き込みレスポンス
					if (writecommon(webRes, false) > 0) {
						ok = true;
					} else {
						ok = false;
					}
					break;

				case HttpStatusCode.SeeOther:
					// アク禁・認証レスポンス
					if (!inrecursive) {
						// recaptcha shows the authentication page and stores the cookie it yields;
						// on success the whole request is rebuilt once with inrecursive true, and
						// a second 303 is reported as a cookie failure.
						ok = recaptcha(webRes);
						if (ok) {
							if (webRes != null) {
								webRes.Close();
								webRes = null;
							}
							ok = writeres(true);
						} else {
							// 認証キャンセル 
							MessageBox.Show("書き込みを中止しました", "z1v");
						}
					} else {
						// cookie設定失敗 
						ok = false;
						MessageBox.Show("cookieが設定出来ませんでした", "z1v");
					}
					break;

				default:
					//
					ok = false;
					MessageBox.Show("書き込みエラーが発生しました\n(status=" + webRes.StatusCode + ")", "z1v");
					break;
			}

			//
			if (webRes != null) {
				webRes.Close();
				webRes = null;
			}

			//
			return ok;
		}

		// スレ立て 
		bool createthread(bool isbbscgi, out ulong datno, bool inrecursive = false) {
			// Builds the same kind of form as writeres without key and with subject; isbbscgi
			// picks the submit caption, and the callers in this class pass true.
			datno = 0;
			string bbsname = m_val.m_bbsname;
			string boardid = m_val.m_boardid;
			string servername = App.m_boardclass.getservernamebyid(boardid, bbsname, false);
			if (servername == null || servername.Length == 0) {
				MessageBox.Show("RESWRITE::RESWRITE()\n\nサーバー名を取得できませんでした" + "\n" + "(" + bbsname + "/" + boardid + ")", "z1v");
				return false;
			}

			string url = null;
			if (bbsname == "2ch.sc") {
				url = "http://" + servername + ".2ch.sc/test/bbs.cgi";
			} else {
				url = "https://" + servername + ".open2ch.net/test/bbs.cgi";
			}

			// 送信データ 
			string postData = "bbs=" + boardid;

			// 名前
			postData += "&FROM=" + GENERAL.urlencode(m_val.m_hn);

			// メール欄 
			postData += "&mail=";
			if (m_val.m_sage)
				postData += "sage";
			postData += GENERAL.urlencode(m_val.m_mail);

			// 本文(トリムなしで送信) 
			postData += "&MESSAGE=" + GENERAL.urlencode(m_val.m_res);

			// 送信ボタン
			string submitcaption;
			if (isbbscgi)
				submitcaption = "新規スレッド作成";
			else
				submitcaption = "全責任を負うことを承諾して書き込む";
			postData += "&submit=" + GENERAL.urlencode(submitcaption);

			// スレッドタイトル 
			postData += "&subject=" + GENERAL.urlencode(m_val.m_title);

			// 時刻
			postData += "&time=" + (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

			//
			HttpWebRequest webReq = null;
			try {
				webReq = (HttpWebRequest)(WebRequest.Create(url));

				// プロキシを使う
				if (App.Setting.m_useproxyw)
					webReq.Proxy = new WebProxy(App.Setting.m_proxyurlw);
			} catch (System.Exception ex) {
				webReq = null;
				MessageBox.Show("HttpWebRequestの生成に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
			}
			if (webReq == null)
				return false;

			webReq.Method = "POST";
			webReq.ProtocolVersion = HttpVersion.Version10;
			webReq.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, */*";
			webReq.UserAgent = "Monazilla/1.00 (z1v/1.00)";
			webReq.ContentLength = postData.Length;
			webReq.KeepAlive = false;
			webReq.ContentType = "application/x-www-form-urlencoded";
			if (bbsname == "2ch.sc") {
				webReq.Host = servername + ".2ch.sc";
				webReq.Referer = "http://" + servername + ".2ch.sc/" + boardid;
			} else {
				webReq.Host = servername + ".open2ch.net";
				webReq.Referer = "https://" + servername + ".open2ch.net/" + boardid;
			}
			webReq.Headers[HttpRequestHeader.AcceptLanguage] = "ja";
			webReq.ServicePoint.Expect100Continue = false;
			webReq.AllowAutoRedirect = false;
			
			// cookie
			string cookie = "";
			if (App.m_boardclass != null) {
				var supportbbsinfo = App.m_boardclass.getsupportbbsbyname(m_val.m_bbsname);
				if (supportbbsinfo != null) 
					cookie = supportbbsinfo.getcookie(true);//ユーザーのcookie情報を取得
				else
					cookie = "";
			}
	
			if (cookie != null && cookie.Trim().Length > 0) {//cookieがnullじゃなく、trim(空白を削除)した長さが1以上なら
				CookieContainer myCont = new CookieContainer();
				myCont.SetCookies(new Uri(url), "NAME=" + GENERAL.urlencode(m_val.m_hn) + "," + cookie);
				webReq.CookieContainer = myCont;
			}

			// CreateRequestParameter
			byte[] postDataBytes = Encoding.GetEncoding("shift-jis").GetBytes(postData);
			Stream reqStream = null;
			bool ok = false;
			try {
				reqStream = webReq.GetRequestStream();
				reqStream.Write(postDataBytes, 0, postDataBytes.Length);
				reqStream.Close();
				ok = true;
			} catch (System.Exception ex) {
				ok = false;
				MessageBox.Show("RequestStreamの取得に失敗しました\n" + ex.Message, "z1v");
			}
			if (reqStream != null) {
				reqStream.Close();
			}
			if (!ok)
				return false;

			//
			HttpWebResponse webRes = null;
			try {
				webRes = (HttpWebResponse)(webReq.GetResponse());
				ok = true;
			} catch (System.Exception ex) {
				ok = false;
				MessageBox.Show("書き込みレスポンスの取得に失敗しました(#0)\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
			}
			if (!ok) {
				if (webRes != null) {
					webRes.Close();
					webRes = null;
				}
				return false;
			}

			// 一次レスポンスチェック
			switch (webRes.StatusCode) {
				case HttpStatusCode.OK:
					// 書き込みレスポンスチェック
					datno = writecommon(webRes, true);
					if (datno != 0){
						ok = true;
					}else{
						ok = false;
					}
					break;
				case HttpStatusCode.SeeOther:
					// アク禁・認証レスポンス
					if (!inrecursive) {
						ok = recaptcha(webRes);
						if (ok) {
							if (webRes != null) {
								webRes.Close();
								webRes = null;
							}
							// The retry keeps isbbscgi and fills datno through the recursive call.
							ok = createthread(isbbscgi, out datno, true);
						} else {
							// 認証キャンセル 
							MessageBox.Show("書き込みを中止しました", "z1v");
						}
					} else {
						// cookie設定失敗 
						ok = false;
						MessageBox.Show("cookieが設定出来ませんでした", "z1v");
					}
					break;
				default:
					//
					ok = false;
					MessageBox.Show("書き込みエラーが発生しました\n(status=" + webRes.StatusCode + ")", "z1v");
					break;
			}

			//
			if (webRes != null) {
				webRes.Close();
				webRes = null;
			}

			//
			return ok;
		}

		// statuscode == 200
		ulong writecommon(HttpWebResponse wr, bool isthread) {
			// Returns the thread number parsed from the response, or 0. Reads the body as
			// Shift-JIS line by line, dumps it with a timestamp to response.txt in the temp
			// directory, extracts the number from a read.cgi link, checks for a success marker and
			// updates the name and mail histories.
			ulong datno = 0;

			// ヘッダー内容を取得
			Dictionary<string, string> headers = new Dictionary<string, string>();
            foreach (string key in wr.Headers.AllKeys) {
				headers.Add(key, wr.Headers.Get(key));
            }

			// コンテンツを取得 
			StreamReader sr = null;
			try {
				sr = new StreamReader(wr.GetResponseStream(), Encoding.GetEncoding("shift-jis"));
			} catch (System.Exception ex) {
				sr = null;
				MessageBox.Show("書き込みレスポンスの取得に失敗しました(#1)\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
			}
			if (sr != null) {
				List<string> html = new List<string>();
				while (sr.Peek() >= 0) {
					html.Add(sr.ReadLine());
				}
				sr.Close();
				string tmpfile = App.Setting.m_tmpdir + "response.txt";
				string file = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
				foreach (string s in html) {
					file += "\r\n";
					file += s;
				}
				try {
					// A failed dump is ignored; it does not affect the result.
					File.WriteAllText(tmpfile, file, App.m_encoding);
				} catch {
				}

				// 書き込みに成功しているとread.cgi/の返信が返ってくる
				string readcgi = "/test/read.cgi/" + m_val.m_boardid + "/";
				int p;
				string t;
				foreach (string s in html) {
					p = s.IndexOf(readcgi);
					if (p >= 0) {
						// Example: with board news, a line containing
						// /test/read.cgi/news/1234567890/ leaves 1234567890/…, which is cut at the
						// slash and parsed as 1234567890.
						t = s.Substring(p + readcgi.Length);
						p = t.IndexOf("/");
						if (p >= 0) {
							t = t.Remove(p);
						}

						// An unparseable value resets to 0 and the scan continues; the first line
						// that parses ends it, and only a new thread writes the number back.
						if (!ulong.TryParse(t, out datno)) {
							datno = 0;
						} else if (isthread) {
							// スレ立て
							m_val.m_datno = datno;
							break;
						} else {
							// レス
							break;
						}
					}
				}

				// 結果文字列からの判定(成功時は文字が見つかる)
				List<string> resultstring = new List<string>();
				// true means the post was accepted; false leads to the unknown-response dialog below.
				bool found = false;
				resultstring.Add(STR_WRITEOK0);
				resultstring.Add(STR_WRITEOK1);
				foreach (string s in App.Setting.m_resresult_ok.m_dic) {
					resultstring.Add(s);
				}
				foreach (string s in resultstring) {
					t = GENERAL.searchstring(false, html, s, true, true, false);
					if (t != null) {
						found = true;
						break;
					}
				}

				//
				if (m_val.m_savehn) {
					string hn = m_val.m_hn;
					if (hn != null && hn.Length > 0) {
						if (m_val.m_hnhist.IndexOf(hn) >= 0)
							m_val.m_hnhist.Remove(hn);
						m_val.m_hnhist.Insert(0, hn);
					}
					string mail = m_val.m_mail;
					if (mail != null && mail.Length > 0) {
						if (m_val.m_mailhist.IndexOf(mail) >= 0)
							m_val.m_mailhist.Remove(mail);
						m_val.m_mailhist.Insert(0, mail);
					}
				}

				// Without a success marker the raw response is shown in a dialog and 0 is returned
				// even if a number was parsed.
				if (!found) {
					// 知らない文字列
					string file2 = "";
					foreach (string s in html)
						file2 += s;
					DLG_RESPONSE_VAL val = new DLG_RESPONSE_VAL("書き込みエラーが発生しました", file2, wr.ResponseUri.AbsoluteUri);
					new DLG_RESPONSE(App.m_main, val);
					datno = 0;
				}
			}

			//
			return datno;
		}

		// 認証 
		//
		bool recaptcha(HttpWebResponse wr) {
			Dictionary<string, string> headers = new Dictionary<string, string>();
			foreach (string key in wr.Headers.AllKeys) {
				headers.Add(key, wr.Headers.Get(key));
			}

			//
			bool ok;
			if (!headers.ContainsKey("Location")) {
				ok = false;
			} else {
				string url = headers["Location"];
				if (!url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)) {
					url = "http:" + url; 
				}
				DLG_RESPONSE_VAL val = new DLG_RESPONSE_VAL(this, url, "");
				new DLG_RESPONSE(App.m_main, val);
				// val.m_ok and val.m_cookie are read right after the dialog is constructed; the
				// cookie is saved only when the dialog reports success.
				if (val.m_ok) {
					ok = true; 
					// cookieのファイル保存 
					storecookiefile(val.m_cookie);
				} else {
					ok = false;
				}
			}

			//
			return ok;
		}

		// cookieのファイル保存 
		public int storecookiefile(string cookiestr) {
			// Returns -1 when the BBS name has no entry, otherwise stores the cookie on it, writes
			// its cookie file and returns 0.
			SUPPORTBBS supportbbs;
			supportbbs = App.m_boardclass.getsupportbbsbyname(m_val.m_bbsname);
			if (supportbbs == null)
				return -1;
			// cookie書き込み
			supportbbs.m_cookie = cookiestr;
			supportbbs.writecookiefile();
			return 0;
		}


		//
		// プレビューウィンドウ 
		//
		public void openpreviewwindow() {
			// Only one preview is opened; the current body is rendered before showing it and focus
			// goes back to the write window.
			if (m_prevuc != null)
				return;
			m_prevuc = new DLG_PREVIEW(this, m_val);
			updatepreview(m_val.m_res);
			m_prevuc.Show();
			if (m_uc != null)
				m_uc.Focus();
		}

		public void closepreviewwindow() {
			if (m_prevuc == null)
				return;
			m_prevuc.closewindow();
			m_prevuc = null;
		}

		// (前の処理で閉じられることで)ウィンドウが閉じてる時にnullを設定するとき用 
		public void clearprevuc() {
			// Clears the reference without closing, for a window that has already closed itself.
			m_prevuc = null;
		}

		// "現在のフォント"を含めたhtmlを作成し、WebBrowserコントロールに設定する 
		public void updatepreview(string orgmes) {
			if (m_prevuc == null)
				return;

			// The body is HTML-escaped before line breaks become <br>, so the inserted tags are
			// not escaped. Example: a<b, CRLF, c becomes a&lt;b<br>c. null or empty text yields an
			// empty body.
			string beforetxt = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\">" +
				"<HTML><HEAD>" +
				"<META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=utf-8\">" +
				"</HEAD><BODY>";
			// The font name from the settings is inserted into the FONT tag as is.
			string beforetxt2 = "<FONT FACE=\"" + App.Setting.m_fontface + "\">";
			string aftertxt = "</FONT></BODY></HTML>";
			string tmpstr = orgmes;
			if (tmpstr != null && tmpstr.Length > 0) {
				// & → &amp、< → &lt、> → &gt、" → &quot;
				tmpstr = tmpstr.Replace("&", "&amp;");
				tmpstr = tmpstr.Replace("<", "&lt;");
				tmpstr = tmpstr.Replace(">", "&gt;");
				tmpstr = tmpstr.Replace("\"", "&quot;");

				// \r\n, \r, \n → <br>
				tmpstr = tmpstr.Replace("\r\n", "<br>");
				tmpstr = tmpstr.Replace("\r", "<br>");
				tmpstr = tmpstr.Replace("\n", "<br>");
			}
			tmpstr = beforetxt + beforetxt2 + tmpstr + aftertxt;

			// 現在のフォントが
			//   HG創英角ﾎﾟｯﾌﾟ体 の場合、HTML中でフォント名に半角カナを含む場合エラーとなる。
			//    その場合は、HEADタグ内にhttp-equivのMETAタグを挿入し、utf-8に変更する。
			try {
				m_prevuc.WB_PREVIEW.NavigateToString(tmpstr);
			} catch (System.Exception ex) {
				MessageBox.Show(
					"プレビューウィンドウへの送信に失敗しました\n\n" +
					ex.Message + "\n" + ex.GetType(),
					"z1v"
				);
			}
		}
	}
}
