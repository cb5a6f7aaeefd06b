/*
 * Supports a board and thread reader: it recognises thread URLs on the supported bbs hosts, builds
 * and creates the per-board log folder tree, and downloads pages with HttpWebRequest so that
 * thread dat files are fetched incrementally. readhtml reads the local file and uses RESPROCESS to
 * split off its last line so that only later bytes are requested. It merges the reply or asks the
 * user what to do on other statuses, may call itself for a full reload, and saves the text stamped
 * with the server Date. The folder getters nest, each starting from the one above it. WPF
 * converters at the end turn NG-word entry fields into display text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;

namespace talrinix
{
	/// <summary>
	/// スレッド一覧、個別スレッド内ブラウザから呼び出される機能
	/// </summary>
	public class ASSIST
	{
		private const string DIR_LOGSETTING = "setting";    //ログルート直下の設定フォルダ
		private const string DIR_REMOVE = @"remove\";       //板設定フォルダ内のスレ削除情報保存フォルダ名
		private const string DIR_BANNER = @"banner\";       //板設定フォルダ内の板看板保存フォルダ
		private const string DIR_THINFO = @"thinfo\";       //板設定フォルダ内のスレ情報保存フォルダ
		private const string DIR_BACKUP = @"backup\";       //板設定フォルダ内の独自バックアップフォルダ
		private const string DIR_ABORN = @"aborn\";         //板設定フォルダ内のBackup\あぼーんスレッド待避先

		/// <summary>
		/// Shared tab arrow images, which stay null until init assigns them.
		/// </summary>
		public static IMAGESOURCEEX m_tableft;
		public static IMAGESOURCEEX m_tabright;
		public static IMAGESOURCEEX m_tabdrop;

		/// <summary>
		/// リソースイメージの初期化
		/// </summary>
		/// <param name="resdir"></param>
		public static void init(string resdir)
		{
			// resdir is concatenated without a separator, so it needs a trailing backslash, as
			// getresdir supplies.
			m_tableft = new IMAGESOURCEEX(resdir + @"tab_leftarrow.png", @"res\tab_leftarrow.png");
			m_tabright = new IMAGESOURCEEX(resdir + @"tab_rightarrow.png", @"res\tab_rightarrow.png");
			m_tabdrop = new IMAGESOURCEEX(resdir + @"tab_dropdown.png", @"res\tab_dropdown.png");
		}

		/// <summary>
		/// 2chのURLかどうか判定
		/// </summary>
		/// <param name="url"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public static bool isurl2ch(string url, List<object> info)
		{
			// Clearing first means a false return leaves info empty, and true means it holds
			// exactly three entries: board id (string), dat number (ulong) and bbs name.
			info.Clear();
			//
			int n = url.IndexOf("//");
			// "//" must come at index 5 or 6, as after "http:" or "https:"; only that position is
			// checked, not the scheme name.
			if (n != "http:".Length && n != "https:".Length)
			{
				return false;
			}
			//
			string[] pm = url.Split('/');
			if (pm.Length < 6)
			{
				return false;
			}
			//
			int n2ch = pm[2].IndexOf("2ch.sc");
			int n2chnet = pm[2].IndexOf("2ch.net");
			int n5chnet = pm[2].IndexOf("5ch.net");
			int nopen2ch = pm[2].IndexOf("open2ch.net");
			if (n2ch < 0 && n2chnet < 0 && n5chnet < 0 && nopen2ch < 0)
			{
				return false;
			}
			//
			ulong dt;
			//対象のサーバが2ch.scかopen2ch
			string bbs;
			// Every matched host other than open2ch, including 2ch.net and 5ch.net hosts, is
			// looked up under the "2ch.sc" bbs name.
			if (nopen2ch >= 0)
			{
				bbs = "open2ch";
			}
			else
			{
				bbs = "2ch.sc";
			}
			//
			if (pm.Length >= 7 && ulong.TryParse(pm[6], out dt))
			{
				if (App.m_boardclass.getboarddatabyid(pm[5], bbs) != null)
				{
					info.Add(pm[5]);
					info.Add(dt);
					info.Add(bbs);
				}
			}
			//
			if (info.Count == 3)
			{
				return true;
			}
			//
			//dat取得URL
			if (pm.Length == 6 && pm[4] == "dat")
			{
				if (App.m_boardclass.getboarddatabyid(pm[3], bbs) != null)
				{
					if (pm[5].EndsWith(".dat"))
					{
						if (ulong.TryParse(pm[5].Remove(pm[5].Length - ".dat".Length), out dt))
						{
							info.Add(pm[3]);
							info.Add(dt);
							info.Add(bbs);
						}
					}
				}
			}
			//
			if (info.Count == 3)
			{
				return true;
			}
			//
			return false;
		}

		/// <summary>
		/// 有効なURLかどうか
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool isvalidurl(string url)
		{
			// Only these three prefixes are rejected; any other string, including an empty one,
			// counts as valid. A null url throws here.
			if (url.StartsWith("about:"))
			{
				return false;
			}
			if (url.StartsWith("mailto:"))
			{
				return false;
			}
			if (url.StartsWith("zonu://"))
			{
				return false;
			}
			//
			return true;
		}

		/// <summary>
		/// スレッドの絶対パスを取得
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <param name="datno"></param>
		/// <returns></returns>
		public static string getdatfilefullpath(string bbsname, string boardid, ulong datno)
		{
			// Passes create=false, so the board folder is not made; the result is the board log
			// folder plus, for example, "1234567890.dat".
			return getboardlogdir(bbsname, boardid, false) + datno.ToString() + ".dat";
		}

		/// <summary>
		/// スレッドのdat番号を取得
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static ulong getdatnofromfile(string filename)
		{
			// Null or blank names give 0, as do names whose stem is not a ulong, so 0 means "no
			// number". For example, "1234567890.dat" gives 1234567890.
			if (filename == null || filename.Trim().Length == 0)
			{
				return 0;
			}
			//
			ulong ret;
			try
			{
				if (ulong.TryParse(System.IO.Path.GetFileNameWithoutExtension(filename), out ret) == false)
				{
					ret = 0;
				}
			}
			catch (Exception)
			{
				// Any exception from path parsing also yields 0 instead of propagating.
				ret = 0;
			}
			//
			return ret;
		}

		/// <summary>
		/// 板IDから板名称を取得
		/// </summary>
		public static string getboardnamefromid(string bbsname, string boardid, bool ngw)
		{
			// The board class takes the id before the bbs name; the last argument is fixed to true
			// here.
			return App.m_boardclass.getboardnamebyid(boardid, bbsname, ngw, true);
		}

		/// <summary>
		/// ログフォルダのルートディレクトリを返却・作成
		/// </summary>
		/// <returns></returns>
		public static string getlogroot()
		{
			string ret = App.Setting.m_logdir;
			// A trailing backslash is ensured so that callers can append folder and file names
			// directly.
			ret = GENERAL.pathaddbackslash(ret);
			//
			if (System.IO.Directory.Exists(ret) == false)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					// Failure is only reported; the path is still returned, so later file
					// operations under it may fail.
					MessageBox.Show("ログフォルダの作成に失敗しました\n(" + ret + ")\n\n" + e.Message + "\n" + e.GetType(), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// 板設定フォルダを返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getboardlogdir(string bbsname, string boardid, bool create)
		{
			// Resolves the bbs name to its SUPPORTBBS entry, and a null result takes the error
			// branch of the overload below.
			return getboardlogdir(App.m_boardclass.gettgtbbsbyname(bbsname), boardid, create);
		}
		public static string getboardlogdir(SUPPORTBBS tgtbbs, string boardid, bool create)
		{
			//
			string ret = ASSIST.getlogroot();
			//
			if (tgtbbs != null)
			{
				// The result is log root + the bbs log subfolder + board id + "\"; m_logdir is
				// appended as is.
				ret += tgtbbs.m_logdir;
				ret += boardid + @"\";
			}
			else
			{
				// Unknown bbs: the path becomes a relative name stamped with the current time, not
				// under the log root, and callers append their subfolders to it.
				ret = "error_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
			}
			//
			if (System.IO.Directory.Exists(ret) == false && create)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("ログフォルダの作成に失敗しました\n({0})\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// 板設定スレッドディレクトリを返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getboardsettingdir(string bbsname, string boardid, bool create)
		{
			// create is passed down so the board folder is handled first; CreateDirectory would
			// also make any missing parents.
			string ret = getboardlogdir(bbsname, boardid, create);
			ret += DIR_LOGSETTING + @"\";
			//
			if (System.IO.Directory.Exists(ret) == false && create)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("板設定フォルダの作成に失敗しました\n{0}\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// 板看板設定ディレクトリを返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getbannerdir(string bbsname, string boardid)
		{
			// Always creates the setting folder and this subfolder, unlike getboardbackupdir,
			// which honours create.
			string ret = getboardsettingdir(bbsname, boardid, true);
			ret += DIR_BANNER;
			//
			if (System.IO.Directory.Exists(ret) == false)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("板看板フォルダの作成に失敗しました\n{0}\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// スレッド削除情報ディレクトリを返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getthreadremovedir(string bbsname, string boardid)
		{
			// Same always-create pattern as getbannerdir, for the remove subfolder.
			string ret = getboardsettingdir(bbsname, boardid, true);
			ret += DIR_REMOVE;
			//
			if (System.IO.Directory.Exists(ret) == false)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("スレッド削除情報フォルダの作成に失敗しました\n{0}\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// スレッド情報ディレクトリを返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getthreadinfodir(string bbsname, string boardid)
		{
			// Same always-create pattern, for the thinfo subfolder.
			string ret = getboardsettingdir(bbsname, boardid, true);
			ret += DIR_THINFO;
			//
			if (System.IO.Directory.Exists(ret) == false)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("スレッド情報フォルダの作成に失敗しました\n{0}\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// バックアップ先を返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getboardbackupdir(string bbsname, string boardid, bool create)
		{
			// Honours create at both levels, so with false it only builds the path.
			string ret = getboardsettingdir(bbsname, boardid, create);
			ret += DIR_BACKUP;
			//
			if (System.IO.Directory.Exists(ret) == false && create)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("バックアップフォルダの作成に失敗しました\n{0}\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// あぼーんスレッド待避先を返却・作成
		/// </summary>
		/// <param name="bbsname"></param>
		/// <param name="boardid"></param>
		/// <returns></returns>
		public static string getaborndir(string bbsname, string boardid)
		{
			string ret = getboardsettingdir(bbsname, boardid, true);
			// The aborn folder lies inside backup, giving setting\backup\aborn\; CreateDirectory
			// makes backup as well if it is missing.
			ret += DIR_BACKUP;
			ret += DIR_ABORN;
			//
			if (System.IO.Directory.Exists(ret) == false)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("あぼーんスレッド待避フォルダの生成に失敗しました\n({0})\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// リソース場所を返却・作成
		/// </summary>
		/// <returns></returns>
		public static string getresdir()
		{
			string ret = App.Setting.m_resdir;
			//
			if (ret == null || ret.Length == 0)
			{
				// An empty or null setting falls back to the res folder under the application
				// directory.
				ret = App.m_appdir + @"res\";
			}
			//
			ret = GENERAL.pathaddbackslash(ret);
			//
			if (System.IO.Directory.Exists(ret) == false)
			{
				try
				{
					System.IO.Directory.CreateDirectory(ret);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format("リソースフォルダの作成に失敗しました\n({0})\n\n{1}\n{2}", ret, e.Message, e.GetType()), "z1v");
				}
			}
			//
			return ret;
		}

		/// <summary>
		/// HttpWebRequestラッパ
		/// </summary>
		/// <param name="url">取得URL</param>
		/// <param name="targetfile">保存ファイル相対名</param>
		/// <param name="isdat">ダウンロードするデータがdatファイルかどうか / trueの場合、差分取得を行う</param>
		/// <param name="info">サーバ応答及びエラー情報</param>
		/// <param name="enableretry">ステータスの各エラー時ユーザ確認のうえリトライを行う</param>
		/// <returns></returns>
		public static bool readhtml(string url, string targetfile, bool isdat, bool enablesince, WEBINFO info, bool enableretry)
		{
			// orgtext holds the current local file. It serves as the base for a diff and as the
			// text returned whenever the download fails or is declined.
			string orgtext = null;
			RESPROCESS prdat;
			//RANGEの有効化 / isdat==trueでファイルが存在、且つスレdatを取得したときだけtrue
			bool enablerange = false;
			prdat = null;
			DateTime lastlocalwritetime = new DateTime(0);
			//
			if (isdat)
			{
				// dat downloads never send If-Modified-Since; they rely on Range instead.
				enablesince = false;
			}
			//
			if (System.IO.File.Exists(targetfile) == false)
			{
				//ダウンロードファイルが存在しない場合、全取得を行う
				enablerange = false;
				enablesince = false;
			}
			else
			{
				// m_fileexist later gates the check for threads that have fallen out of the list.
				info.m_fileexist = true;
				//既存ファイルを文字列に取得
				try
				{
					// Read with App.m_encoding, the same encoding used to decode the reply and to
					// count prefix bytes, so the Range offset lines up.
					orgtext = global::System.IO.File.ReadAllText(targetfile, App.m_encoding);
				}
				catch (Exception e)
				{
					orgtext = null;
					enablerange = false;
					enablesince = false;
					info.m_phase = "ReadAllText()";
					// A failed read is recorded but not fatal: the download proceeds as a full
					// fetch.
					info.m_errmes = string.Format("差分元の取得に失敗しました\n全取得を行います\n({0})\n\n{1}\n{2}", targetfile, e.Message, e.GetType());
					info.m_exceptionmes = e.Message;
					info.m_exceptiontype = e.GetType();
				}
				// Kept so that readhtml_backupdat can save the pre-download text after a reload.
				info.m_orgtext = orgtext;
				//
				if (orgtext != null && orgtext.Length > 0)
				{
					//2chのdatならば、最終行を除いた残りをRangeとする
					if (isdat)
					{
						// Range is enabled only if the local text has a non-empty last line to
						// compare against the reply.
						prdat = new RESPROCESS(orgtext);
						if (prdat.m_lastres != null && prdat.m_lastres.Length > 0)
						{
							enablerange = true;
						}
					}
					//
					if (enablesince)
					{
						System.IO.FileInfo localinfo = null;
						try
						{
							// The local write time becomes If-Modified-Since. Saving below sets it
							// to the server Date, so the comparison uses the server clock.
							localinfo = new global::System.IO.FileInfo(targetfile);
							if (localinfo != null)
							{
								lastlocalwritetime = localinfo.LastWriteTime;
							}
						}
						catch (Exception e)
						{
							enablesince = false;
							enablerange = false;
							string mes = "ローカルファイルの日付取得に失敗しました\nIfModifiedSince及びRangeを無効にして続行します";
							mes += "\n\n" + e.Message;
							MessageBox.Show(mes, "z1v");
						}
						localinfo = null;
					}
				}
			}
			//
			//スレッド一覧に存在しない場合、dat落ちの確認
			if (isdat)
			{
				List<SUBJECTANALYZE> subjects = new List<SUBJECTANALYZE>();
				string subjectmes = App.m_boardclass.readsubjectfromnet(info.m_bbsname, info.m_boardid, subjects);
				// The question is asked only if the subject list was fetched (non-null message),
				// the thread is missing from it, and a local file exists. Answering No returns
				// true with the local text, without any request or save.
				if (subjectmes != null && subjects.Find(t => t.m_datno == info.m_datno) == null && info.m_fileexist)
				{
					string checkmes = "指定したスレッドはdat落ちしている可能性があります\n読み込みを続行しますか\n([いいえ]の場合はローカルに保持してあるデータを表示します)";
					if (MessageBox.Show(checkmes, "z1v", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
					{
						info.m_text = orgtext;
						return true;
					}
				}
			}
			//
			string responsemes;
			System.Net.HttpWebRequest objWebReq;
			System.Net.HttpWebResponse objWebRes;
			System.IO.StreamReader sr;
			bool ret;
			bool retry;
			int resultcode;
			WEBINFO retryinfo;
			System.Net.HttpStatusCode httpstatus;
			Dictionary<string, string> webheader = new Dictionary<string, string>();
			//
			objWebReq = null;
			objWebRes = null;
			sr = null;
			responsemes = null;
			System.Net.IWebProxy proxy = null;
			//
			//	0	全て成功
			//	1	パラメータエラー
			//	2	ファイルＩ／Ｏエラー
			//	3	ＨＴＴＰエラー
			//
			ret = false;
			// ret decides whether info.m_text is written to targetfile, and resultcode 0 decides
			// the return value. For example, 304 gives ret false and resultcode 0: true without
			// rewriting.
			retry = false;
			resultcode = 0;
			retryinfo = null;
			// Set only when a Date header was parsed; it controls the timestamp update after
			// saving.
			bool readheader = false;
			DateTime webdate = new DateTime(0);
			//
			try
			{
				//HttpObjの生成
				objWebReq = (HttpWebRequest)WebRequest.Create(url);
				//
				//ユーザエージェントの設定
				objWebReq.UserAgent = "Monazilla/1.00";
				//
				//TimeOutの設定
				objWebReq.Timeout = 10000;           //TimeOut:10秒
				//
				//圧縮形式を設定
				objWebReq.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
				//
				//要求レンジの指定 / diffの場合RangeをdatSize以降とする
				if (enablerange)
				{
					// Requests from byte m_prsize to the end, so the reply should begin with the
					// old last line again. For example, local "a\nb\n" gives prefix "a\n", offset
					// 2, and the reply "b\nc\n".
					objWebReq.AddRange(prdat.m_prsize);
				}
				//
				//差分取得の場合、IfModifiedSinceを追記
				if (enablesince)
				{
					objWebReq.IfModifiedSince = lastlocalwritetime;
				}
				//
				//プロキシ
				if (App.Setting.m_useproxyr)
				{
					proxy = new WebProxy(App.Setting.m_proxyurlr);
					objWebReq.Proxy = proxy;
				}
				//
				//Responseを取得する
				objWebRes = (HttpWebResponse)objWebReq.GetResponse();
				//
				//取得したHtmlデータを取得するためにStreamReaderを使用する
				sr = new System.IO.StreamReader(objWebRes.GetResponseStream(), App.m_encoding);
				//
				//取得したHtmlデータ(Html全体を読みこむ場合、これだけでOK)
				responsemes = sr.ReadToEnd();
				//
				//応答ヘッダ取得
				foreach (string h in objWebRes.Headers.AllKeys)
				{
					webheader.Add(h, objWebRes.Headers.Get(h));
				}
				//
				//応答ステータス取得
				httpstatus = objWebRes.StatusCode;
				info.m_status = httpstatus;
				//
				//サーバ日付反映
				if (webheader.ContainsKey("Date"))
				{
					// A Date value that Convert cannot parse throws into the general catch below,
					// and the download then counts as failed.
					webdate = System.Convert.ToDateTime(webheader["Date"]);
					readheader = true;
				}
				//
				//結果コード設定
				resultcode = 0;
			}
			catch (WebException e)
			{
				// Non-2xx statuses arrive as WebException; when a response is attached, its status
				// is kept and handled by the switch below like any other status, and the response
				// is closed at the end like a successful one.
				if (e.Response != null)
				{
					objWebRes = (System.Net.HttpWebResponse)e.Response;
					info.m_status = objWebRes.StatusCode;
					resultcode = 0;
				}
				else
				{
					// No response at all: local text, resultcode 3, and retry stays false, so the
					// end block falls back to orgtext.
					info.m_text = orgtext;
					ret = false;
					resultcode = 3;
					info.m_phase = "HttpWebResponse.GetResponse() WebException";
					info.m_errmes = string.Format("レスポンスの取得に失敗しました#1\n\n{0}\n{1}", e.Message, e.GetType());
					info.m_exceptionmes = e.Message;
					info.m_exceptiontype = e.GetType();
				}
			}
			catch (Exception e)
			{
				info.m_text = orgtext;
				ret = false;
				resultcode = 3;
				info.m_phase = "HttpWebResponse.GetResponse()";
				info.m_errmes = string.Format("レスポンスの取得に失敗しました\n\n{0}\n{1}", e.Message, e.GetType());
				info.m_exceptionmes = e.Message;
				info.m_exceptiontype = e.GetType();
			}
			// Either the server date or DateTime(0) when no Date header was read.
			info.m_lastread = webdate;
			//
			if (resultcode == 0)
			{
				//200 : OK (ネットから取得できた場合の正しい応答)
				//206 : PartialContent (Rangeで取得できた場合の正しい応答)
				//304 : NotModified (IfModifiedSince)
				switch (info.m_status)
				{
					case System.Net.HttpStatusCode.OK:
						// Rejects HTML pages and too-short dat bodies; see readhtml_isvalidthread.
						if (readhtml_isvalidthread(responsemes, isdat) == false)
						{
							if (enableretry == false)
							{
								resultcode = 3;
								retry = false;
								goto jump;
							}
							//
							responsemes = "読み込みに失敗しました。リトライしますか";
							if (orgtext != null && orgtext.Length > 0)
							{
								responsemes += "\nリトライを行わない場合、ローカルのデータを読み込みます";
							}
							responsemes += "\n\n(status=200 OK)";
							// The dialog defaults to No. Yes marks a retry, which the end block
							// performs as a full reload.
							if (GENERAL.confirm(responsemes, "z1v", MessageBoxResult.No) == MessageBoxResult.No)
							{
								retry = false;
							}
							else
							{
								retry = true;
							}
							ret = false;
							resultcode = 3;
							goto jump;
						}
						// A full 200 body replaces the text entirely, even when Range was sent.
						info.m_text = responsemes;
						info.m_urlexist = true;
						ret = true;
						resultcode = 0;
						retry = false;
						goto jump;
					case System.Net.HttpStatusCode.PartialContent:
						//差分取得でなかった場合ダイアログ確認
						if (prdat == null)
						{
							responsemes = "差分の取得に失敗しました\nスレッドを読み直しますか";
							responsemes += "\n\n(status=206 PartialContent)";
							if (GENERAL.confirm(responsemes, "z1v", MessageBoxResult.No) == MessageBoxResult.Yes)
							{
								retry = true;
							}
							else
							{
								retry = false;
							}
							resultcode = 3;
							ret = false;
							goto jump;
						}
						//差分の最終行が一致していないならばスレッド全体を取得し直す
						if (responsemes.StartsWith(prdat.m_lastres) == false)
						{
							responsemes = "あぼーんされたレスが存在する可能性があります\nスレッドを読み直しますか";
							responsemes += "\n\n(status=206 PartialContent)";
							if (GENERAL.confirm(responsemes, "z1v", MessageBoxResult.No) == MessageBoxResult.Yes)
							{
								retry = true;
							}
							else
							{
								retry = false;
							}
							resultcode = 3;
							ret = false;
							//元ファイルのバックアップ処理
							if (retry && isdat)
							{
								// Flags that the old text should be saved to the aborn folder once
								// the reload succeeds.
								info.m_backuptoaborn = true;
							}
							goto jump;
						}
						//
						info.m_text = prdat.m_prres + responsemes;
						info.m_urlexist = true;
						ret = true;
						resultcode = 0;
						retry = false;
						goto jump;
					case System.Net.HttpStatusCode.NotModified:
						// Unchanged on the server: the local text is returned, and ret false skips
						// rewriting the file.
						responsemes = orgtext;
						info.m_text = orgtext;
						info.m_urlexist = true;
						ret = false;
						resultcode = 0;
						retry = false;
						goto jump;
					case System.Net.HttpStatusCode.NotFound:
						if (enableretry == false)
						{
							resultcode = 3;
							goto jump;
						}
						//
						responsemes = "ページが見つかりません\nリトライしますか";
						responsemes += "\n\n(status=404 NotFound)";
						// Unlike the other prompts, this one defaults to Yes.
						if (GENERAL.confirm(responsemes, "z1v", MessageBoxResult.Yes) == MessageBoxResult.Yes)
						{
							resultcode = 3;
							retry = true;
							goto jump;
						}
						info.m_text = orgtext;
						ret = false;
						resultcode = 3;
						retry = false;
						goto jump;
					case System.Net.HttpStatusCode.RequestedRangeNotSatisfiable:
						// 416 means the offset lies past the end of the server file, for example
						// when the server copy got shorter.
						responsemes = "あぼーんされたレスが存在する可能性があります\n現在のスレッドを保存しスレッドを読み直しますか";
						responsemes += "\n\n(status=416 RequestRangeNotSatisfiable)";
						if (GENERAL.confirm(responsemes, "z1v", MessageBoxResult.No) == MessageBoxResult.Yes)
						{
							resultcode = 3;
							ret = false;
							retry = true;
							//ここでファイルをバックアップ処理
							if (isdat == false)
							{
								goto jump;
							}
							info.m_backuptoaborn = true;
							goto jump;
						}
						// Declined: the local text is kept and treated as a success without
						// saving.
						responsemes = orgtext;
						info.m_text = orgtext;
						resultcode = 0;
						ret = false;
						retry = false;
						goto jump;
					default:
						// Without enableretry, no dialog appears and the local text is used.
						if (enableretry)
						{
							responsemes = string.Format("不明なエラーが発生しました(code={0})\nリトライしますか", info.m_status);
							if (GENERAL.confirm(responsemes, "z1v", MessageBoxResult.Yes) == MessageBoxResult.Yes)
							{
								retry = true;
							}
							else
							{
								retry = false;
							}
						}
						ret = false;
						resultcode = 3;
						goto jump;
				}
			}
			//
		jump:
			//
			//リソース開放
			if (sr != null)
			{
				// Both the reader and the response are closed on every path, including responses
				// taken from a WebException.
				sr.Close();
				sr = null;
			}
			//
			//リソース開放
			if (objWebRes != null)
			{
				objWebRes.Close();
				objWebRes = null;
			}
			//
			if (resultcode != 0)
			{
				//再取得要求がない場合は現在のデータを返却
				if (retry == false)
				{
					// With local text, the call still returns true, but ret false means nothing is
					// saved; without it, the text is empty and the result false.
					if (orgtext != null && orgtext.Length > 0)
					{
						info.m_text = orgtext;
						resultcode = 0;
					}
					else
					{
						info.m_text = "";
					}
					ret = false;
				}
				//リトライ要求がある場合はステータス無効にしてリトライ
				else
				{
					// The retry clones info, clears its error fields and calls with targetfile
					// null and isdat false. This means a full download, no dat-fall check, and no
					// save inside the nested call.
					retryinfo = new WEBINFO(info);
					retryinfo.m_errmes = null;
					retryinfo.m_exceptionmes = null;
					retryinfo.m_exceptiontype = null;
					if (readhtml(url, null, false, false, retryinfo, false))
					{
						info.m_text = retryinfo.m_text;
						info.m_lastread = retryinfo.m_lastread;
						info.m_urlexist = retryinfo.m_urlexist;
						//
						//あぼーんの可能性がある場合、元テキストのバックアップを作成
						if (info.m_backuptoaborn && isdat)
						{
							// The old text is saved only after the reload succeeded; the new text
							// is written to targetfile below.
							readhtml_backupdat(targetfile, info);
						}
						//
						ret = true;
						resultcode = 0;
					}
					else
					{
						// Failed reload: the local text is shown, and resultcode stays nonzero, so
						// the call returns false.
						info.m_text = orgtext;
						ret = false;
						retry = false;
						//
						string mes;
						if (orgtext != null && orgtext.Length > 0)
						{
							mes = "読み込みに失敗しました\n保存してあるdatを表示します";
						}
						else
						{
							mes = "読み込みに失敗しました";
						}
						MessageBox.Show(mes, "z1v");
					}
				}
			}
			//バックアップファイル保存終了
			if (ret && targetfile != null && targetfile.Length > 0)
			{
				bool backup = false;
				// The copy is made only for non-dat files with a backup path set, and before the
				// overwrite, so it holds the previous version.
				if (ret && targetfile != null && targetfile.Length > 0 && System.IO.File.Exists(targetfile) && isdat == false && info.m_backup != null && info.m_backup.Length > 0)
				{
					backup = true;
				}
				//
				if (backup)
				{
					try
					{
						System.IO.File.Copy(targetfile, info.m_backup, true);
					}
					catch (Exception e)
					{
						info.m_errmes = string.Format("ファイルのバックアップに失敗しました\n({0})\n\n{1}\n{2}", info.m_backup, e.Message, e.GetType());
						MessageBox.Show(info.m_errmes, info.m_appname);
					}
				}
				try
				{
					//ファイルを文字列で保存
					System.IO.File.WriteAllText(targetfile, info.m_text, info.m_encode);
				}
				catch (Exception e)
				{
					// A save failure makes the call return false even though info.m_text holds the
					// downloaded text.
					resultcode = 2;
					readheader = false;
					info.m_errmes = string.Format("ページの保存に失敗しました\n({0})\n\n{1}\n{2}", targetfile, e.Message, e.GetType());
					info.m_exceptionmes = e.Message;
					info.m_exceptiontype = e.GetType();
					MessageBox.Show(info.m_errmes, info.m_appname);
				}
				if (readheader)
				{
					System.IO.FileInfo localinfo = null;
					try
					{
						localinfo = new global::System.IO.FileInfo(targetfile);
						// Stamping the server Date lets the next If-Modified-Since request compare
						// against server time.
						localinfo.LastWriteTime = webdate;
					}
					catch (Exception e)
					{
						MessageBox.Show(string.Format("タイムスタンプの書き変えに失敗しました\n\n{0}\n{1}", e.Message, e.GetType()), "z1v");
					}
					if (localinfo != null)
					{
						localinfo = null;
					}
				}
			}
			//
			return resultcode == 0;
		}

		/// <summary>
		/// 現在あるdatファイルをバックアップしあぼーんされた状態に対応する
		/// </summary>
		private static bool readhtml_backupdat(string targetfile, WEBINFO info)
		{
			// The name is the dat number, an underscore, and the local time as yyyyMMdd_HHmmss,
			// with .dat, inside the aborn folder.
			string abornpath = getaborndir(info.m_bbsname, info.m_boardid);
			abornpath += info.m_datno.ToString();
			abornpath += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
			abornpath += ".dat";
			bool ret = false;
			try
			{
				// Writes m_orgtext, the text read before this download, not the file now on disk.
				System.IO.File.WriteAllText(abornpath, info.m_orgtext, App.m_encoding);
				ret = true;
			}
			catch (Exception e)
			{
				ret = false;
				MessageBox.Show(string.Format("元ファイルの保存に失敗しました\n({0})\n\n{1}\n{2}", abornpath, e.Message, e.GetType()), "z1v");
			}
			return ret;
		}

		/// <summary>
		/// 取得したページがスレッドかどうか判定
		/// </summary>
		/// <param name="thstr"></param>
		/// <returns></returns>
		private static bool readhtml_isvalidthread(string thstr, bool isdat)
		{
			//508 Resource Limit Is Reachedはdatとなるがスレタイトルが含まれ不正なdatを生成してしまうので判定から除外
			if (thstr.IndexOf("<!DOCTYPE", StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				//DOCTYPE宣言文字列があった場合は不正なdatにしない
				return false;
			}
			//レス数が4つない場合もdatではないと判定
			if (isdat)
			{
				// Dat fields are separated by "<>"; for example, one line "n<>m<>d<>b<>t" splits
				// into five pieces and passes, while fewer than four pieces fail.
				string[] pm = thstr.Split(new string[] { "<>" }, StringSplitOptions.None);
				if (pm == null || pm.Length < 4)
				{
					return false;
				}
			}
			//
			return true;
		}

		//
		/// <summary>
		/// 文字列内htmlエスケープ解除
		/// </summary>
		public static string htmldecode(string org)
		{
			// Null or blank input is returned as given.
			if (org == null || org.Trim().Length == 0)
			{
				return org;
			}
			//
			string ret = org;
			try
			{
				// Turns entities into characters, for example "&amp;" into "&"; on failure, the
				// original is kept and the error logged.
				ret = System.Web.HttpUtility.HtmlDecode(org);
			}
			catch (Exception e)
			{
				ret = org;
				App.m_logpane.addlog("タイトルのエスケープ処理に失敗) : " + e.Message, true);
			}
			return ret;
		}

		/// <summary>
		/// 自動消去時間の年が1000年未満なら2000年を加算
		/// </summary>
		public static string adjustyear(string date)
		{
			// Strings without at least two slashes are returned unchanged.
			string[] pm = date.Split('/');
			if (pm == null || pm.Length < 3)
			{
				return date;
			}
			//
			bool ret;
			DateTime adjest = new DateTime(0);
			ret = true;
			try
			{
				// Parsed with the current culture; unparsable input is returned unchanged.
				adjest = System.Convert.ToDateTime(date);
			}
			catch
			{
				ret = false;
			}
			//
			if (ret == false)
			{
				return date;
			}
			//
			if (adjest.Year < 1000)
			{
				// For example, year 5 becomes 2005.
				adjest = adjest.AddYears(2000);
			}
			// Successful input is always reformatted, even when the year needed no change.
			return adjest.ToString("yyyy/MM/dd HH:mm:ss");
		}

		/// <summary>
		/// URLを外部ブラウザから開く
		/// </summary>
		/// <param name="url"></param>
		public static void openextbrowser(string url)
		{
			string browserpath = App.Setting.m_extbrowserpath;
			// Only the existence of the browser file is checked before starting it.
			if (System.IO.File.Exists(browserpath) == false)
			{
				MessageBox.Show("指定したブラウザが見つかりません\n" + browserpath, "z1v");
				return;
			}
			//
			string arg = url == null ? null : "\"" + url.Replace("\"", "%22") + "\"";
			System.Diagnostics.Process.Start(browserpath, arg);
		}
	}

	//
	/// <summary>
	/// 最後に受信したレス情報
	/// </summary>
	public class RESPROCESS
	{
		/// <summary>
		/// m_lastres is the final line with its newline, m_prres is everything before it, and
		/// m_prsize is m_prres's byte count in App.m_encoding, which is used as the Range offset.
		/// </summary>
		public string m_lastres;
		public string m_prres;
		public int m_prsize;

		public RESPROCESS(string orgmes)
		{
			m_lastres = m_prres = null;
			m_prsize = 0;
			if (orgmes == null || orgmes.Length < 2)
			{
				return;
			}
			// The search starts at Length-2 to skip the trailing newline. For "a\nb\n", it finds
			// index 1, giving "b\n", "a\n" and size 2 with one byte per character.
			int last = orgmes.LastIndexOf('\n', orgmes.Length - 2);
			// Single-line text, or text under two characters, leaves the fields null and 0, so
			// readhtml sends no Range.
			if (last >= 0)
			{
				m_lastres = orgmes.Substring(last + 1);
				m_prres = orgmes.Remove(last + 1);
				m_prsize = App.m_encoding.GetByteCount(m_prres);
			}
		}
	}

	/// <summary>
	/// NGワード登録削除コンテキストメニュー用コンバータ
	/// </summary>
	public class CONVERTER_NGWDATETIME : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// ソースオブジェクトをターゲットオブジェクトに加工処理 / 例外発生時は例外を返却
		/// </summary>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			if (value is string == false)
			{
				// Non-string values display as empty text.
				return "";
			}
			string datetime = (string)value;
			return NGWORD.ngwdatetime(datetime);
		}

		/// <summary>
		/// ターゲットオブジェクトをソースオブジェクトに戻す処理 / 例外発生時は例外を返却
		/// </summary>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// One-way converter; nothing is converted back.
			return null;
		}
	}

	/// <summary>
	/// NGワード登録削除コンテキストメニュー用コンバータ
	/// </summary>
	public class CONVERTER_NGWBBSNAME : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// ソースオブジェクトをターゲットオブジェクトに加工処理 / 例外発生時は例外を返却
		/// </summary>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				// A null bbs name displays as "2ch.sc", while other non-string values give empty
				// text.
				return "2ch.sc";
			}
			if (value is string == false)
			{
				return "";
			}
			string bbsname = (string)value;
			return NGWORD.ngwbbsname(bbsname);
		}

		/// <summary>
		/// ターゲットオブジェクトをソースオブジェクトに戻す処理 / 例外発生時は例外を返却
		/// </summary>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

	/// <summary>
	/// NGワード登録削除コンテキストメニュー用コンバータ
	/// </summary>
	public class CONVERTER_NGWBOARDIDTOBOARDNAME : System.Windows.Data.IMultiValueConverter
	{
		/// <summary>
		/// ソースオブジェクトをターゲットオブジェクトに加工処理 / 例外発生時は例外を返却
		/// </summary>
		public object Convert(object[] value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.Length < 2)
			{
				return "";
			}
			// Expects bbs name and board id, in that order, both as strings.
			if ((value[0] is string) == false || (value[1] is string) == false)
			{
				return "";
			}
			string bbsname = (string)value[0];
			string boardid = (string)value[1];
			// Note the id-first argument order; a board with no name shows as empty text.
			string boardname = App.m_boardclass.getboardnamebyid(boardid, bbsname, true, false);
			if (boardname == null)
			{
				return "";
			}
			return boardname;
		}

		/// <summary>
		/// ターゲットオブジェクトをソースオブジェクトに戻す処理 / 例外発生時は例外を返却
		/// </summary>
		public object[] ConvertBack(object value, Type[] type, object Parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

	/// <summary>
	/// NGワード登録削除コンテキストメニュー用コンバータ
	/// </summary>
	public class CONVERTER_NGWTITLE : System.Windows.Data.IMultiValueConverter
	{
		/// <summary>
		/// ソースオブジェクトをターゲットオブジェクトに加工処理 / 例外発生時は例外を返却
		/// </summary>
		public object Convert(object[] value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.Length < 2)
			{
				return "";
			}
			if ((value[0] is string) == false || (value[1] is string) == false)
			{
				return "";
			}
			string bbsname = (string)value[0];
			string title = (string)value[1];
			// Expects bbs name and title, in that order; NGWORD takes the title first.
			return NGWORD.ngwtitle(title, bbsname, true);
		}

		/// <summary>
		/// ターゲットオブジェクトをソースオブジェクトに戻す処理 / 例外発生時は例外を返却
		/// </summary>
		public object[] ConvertBack(object value, Type[] type, object Parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
