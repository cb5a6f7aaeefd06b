/*
 * Fetches and parses a board's SETTING.TXT key=value text, keeps the parsed values and the limits
 * derived from them, and keeps the board's banner images on disk. read gets the text, or builds a
 * fixed one for ID_OPEN2CH, and passes it to analyze. It then takes the line, byte and
 * default-name limits through getvalue and getstring, turns BBS_TITLE_PICTURE into URLs with
 * analyzebanner and, unless the board ignores banners, downloads missing ones with readbanner.
 * readbanner reconciles bannerlist.xml in the board's banner folder with the files present and the
 * URLs given. pickbanner later returns one stored banner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml.Serialization;

namespace talrinix
{
	// ◆設定ファイル
	public class SETTINGTXT : VMBASE
	{
		// 定義
		public string m_orgstr { get; set; }					// ファイル文字列

		// 定義キー
		public const string BBS_LINE_NUMBER = "BBS_LINE_NUMBER";
		public const string BBS_MESSAGE_COUNT = "BBS_MESSAGE_COUNT";
		public const string BBS_NAME_COUNT = "BBS_NAME_COUNT";
		public const string BBS_MAIL_COUNT = "BBS_MAIL_COUNT";
		public const string BBS_NONAME_NAME = "BBS_NONAME_NAME";
		public const string BBS_SUBJECT_COUNT = "BBS_SUBJECT_COUNT";
		public const string BBS_TITLE_PICTURE = "BBS_TITLE_PICTURE";

		// 定数
		public const string FNAME_BANNERINF = "bannerlist.xml";

		public Dictionary<string, string> m_configdata;			// 定義データ
		/// <summary>
		/// Starts at -1. Each successful read overwrites it with BBS_LINE_NUMBER, or 30 when that
		/// key is missing or not an integer; clear does not reset it.
		/// </summary>
		public int m_maxresline = -1;							// 板の1レスの最大行数
		/// <summary>
		/// Set by read from BBS_MESSAGE_COUNT, falling back to 4096 in the same way.
		/// </summary>
		public int m_maxresbyte = -1;							// 板の1レスの最大byte数
		/// <summary>
		/// Set by read from BBS_NONAME_NAME; an empty value in the file is kept as empty.
		/// </summary>
		public string m_defnoname = "名無しさん";				// 空名無し時の名前

		/// <summary>
		/// Created empty in the constructor and emptied by clear. readbanner replaces it with the
		/// object deserialized from bannerlist.xml.
		/// </summary>
		public BANNERLIST m_storedbanner;                       // 保持している板看板一覧
		/// <summary>
		/// Written only by read's catch block and reset by clear, so they describe the most recent
		/// failed read.
		/// </summary>
		public string m_exceptionmes;							// 例外発生時のメッセージ
		public string m_exceptiontype;							// 例外発生時のタイプ名

		/// <summary>
		/// Owning board; readbanner and pickbanner take the banner folder from it.
		/// </summary>
		private BOARDDATA m_parent;								// 所属板クラス

		/// <summary>
		/// parent must not be null, because its m_boardid is read here.
		/// </summary>
		public SETTINGTXT( BOARDDATA parent )
		{
			m_parent = parent;
			m_configdata = new Dictionary<string, string>();
			m_storedbanner = new BANNERLIST( parent.m_boardid );
			// clear uses m_configdata and m_storedbanner, so it runs only after both exist.
			this.clear();
		}

		// クリア処理
		public void clear()
		{
			m_orgstr = null;
			m_configdata.Clear();
			m_storedbanner.clear();
			m_exceptionmes = null;
			m_exceptiontype = null;
			return;
		}

		// 解析済みか？判定
		public bool isavailable()
		{
			// 元ファイルがない
			if (m_orgstr == null || m_orgstr.Length == 0) return false;

			// 解析済みデータがない
			if (m_configdata.Count == 0) return false;

			// Both checks pass only after analyze received non-empty text with at least one line
			// containing exactly one '='.
			return true;
		}

		// ★読み込み処理
		public bool read( string boardid, string bbsname, bool forceread, bool errmes )
		{
			// 強制読み込み指定無し時はクリアやめる
			if (this.isavailable() && !forceread) return true;

			// クリア
			this.clear();

			// URLを取得
			string url = App.m_boardclass.getsettingtxturl( boardid, bbsname );
			// A null or empty URL ends read with false and no message. clear has already wiped the
			// previous data at this point.
			if( url == null || url.Length == 0 ) return false;

			// 取得開始
			System.Net.WebClient web = null;
			// Declared outside the try so the catch block can close whichever of them is still
			// open.
			System.IO.StreamReader readfile = null;
			// Stays false unless every step, including the banner handling, finishes without
			// throwing.
			bool result = false;

			try
			{
				// ファイル文字列確保
				string orgstr;

				// open2chは取得せず、固定内容で代用する
				if( bbsname == SUPPORTBBS.ID_OPEN2CH )
				{
					// Boards of ID_OPEN2CH are not fetched. A fixed text with this board's name
					// and URL filled in is parsed instead, so the same limits and banner steps
					// apply.
					orgstr = "" +
						"BBS_TITLE=" + App.m_boardclass.getboardnamebyid( boardid, bbsname, false, false ) + "\n" +
						"BBS_TITLE_PICTURE=\n" +
						"BBS_TITLE_COLOR=#000000\n" +
						"BBS_TITLE_LINK=" + App.m_boardclass.getboardurlbyid( boardid, bbsname, false ) + "\n" +
						"BBS_BG_PICTURE=\n" +
						"BBS_BG_COLOR=#FFFFFF\n" +
						"BBS_MENU_COLOR=#CCFFCC\n" +
						"BBS_MAKETHREAD_COLOR=#CCFFCC\n" +
						"BBS_THREAD_COLOR=#EFEFEF\n" +
						"BBS_TEXT_COLOR=#000000\n" +
						"BBS_SUBJECT_COLOR=#FF0000\n" +
						"BBS_NAME_COLOR=#228811\n" +
						"BBS_LINK_COLOR=#0000FF\n" +
						"BBS_ALINK_COLOR=#FF0000\n" +
						"BBS_VLINK_COLOR=#660099\n" +
						"BBS_MENU_NUMBER=50\n" +
						"BBS_THREAD_NUMBER=20\n" +
						"BBS_CONTENTS_NUMBER=10\n" +
						"BBS_LINE_NUMBER=10\n" +
						"BBS_NONAME_NAME=カワイイ名無しさん\n" +
						"BBS_SUBJECT_COUNT=64\n" +
						"BBS_NAME_COUNT=64\n" +
						"BBS_MAIL_COUNT=32\n" +
						"BBS_MESSAGE_COUNT=2048\n" +
						"BBS_THREAD_TATESUGI=20\n" +
						"BBS_NAME_COOKIE=checked\n" +
						"BBS_MAIL_COOKIE=checked\n" +
						"BBS_DISP_ID=option\n" +
						"BBS_UNICODE=\n";
				}
				else
				{
					web = new System.Net.WebClient();
					// WebClient.OpenRead opens the download stream, and the whole body is decoded
					// as Shift_JIS.
					readfile = new StreamReader( web.OpenRead( url ), Encoding.GetEncoding( "Shift_JIS" ) );
					orgstr = readfile.ReadToEnd();
					// Each object is set to null right after release, so the catch block does not
					// close it a second time.
					readfile.Close();
					readfile = null;
					web.Dispose();
					web = null;
				}

				// ★解析内容を格納
				analyze(orgstr);

				// 操作
				m_maxresline = this.getvalue(BBS_LINE_NUMBER, 30);
				// analyze ignores empty text, so an empty download still gives the defaults and
				// read still returns true. Example: with BBS_LINE_NUMBER=10 and no
				// BBS_MESSAGE_COUNT, the limits become 10 and 4096.
				m_maxresbyte = this.getvalue(BBS_MESSAGE_COUNT, 4096);
				m_defnoname = this.getstring(BBS_NONAME_NAME, "名無しさん");

				// ★バナー解析
				List<string> files = new List<string>();
				// When BBS_TITLE_PICTURE is absent, files holds one empty string, and readbanner
				// does not download it.
				this.analyzebanner( files );

				// 板が読み込みを拒否していない
				bool readbanner = true;
				// The board is looked up again by id and BBS name rather than taken from m_parent.
				// A null result leaves banner reading on.
				BOARDDATA bd = App.m_boardclass.getboarddatabyid( boardid, bbsname );

				// 板側でバナーを無視する指定がされていない
				if (bd != null && bd.isignorebanner()) readbanner = false;

				// バナー取りに行く
				if( readbanner ) this.readbanner( files, null );

				// 終了
				result = true;
			}
			catch (System.Exception ex)
			{
				if (readfile != null)
				{
					readfile.Close();
					readfile = null;
				}
				if (web != null)
				{
					web.Dispose();
					web = null;
				}
				// Any failure in fetching, parsing or banner handling reaches this point. The
				// message and type are stored even when errmes suppresses the dialog.
				m_exceptionmes = ex.Message;
				m_exceptiontype = ex.GetType().ToString();
				if( errmes ) MessageBox.Show("[SETTING.TXT]の読み込みに失敗しました\n(" + url + ")\n\n" + m_exceptionmes + "\n" + m_exceptiontype, "z1v");
			}

			// 返却
			return result;
		}



		// ★解析処理
		public void analyze( string orgstr )
		{
			// 空なら何もしない
			if( orgstr == null || orgstr.Length == 0 ) return;

			// 原文格納
			m_orgstr = orgstr;

			// クリア処理
			m_configdata.Clear();

			// 解析
			StringReader reader = new StringReader(orgstr);
			// Peek returns -1 once the text is used up, which ends the loop.
			while (reader.Peek() >= 0)
			{
				string[] parts = null;
				parts = reader.ReadLine().Split(new char[] { '=' });
				// Each line is split at every '=' and kept only with exactly two parts.
				// BBS_TITLE=a=b is dropped, and KEY= stores an empty value.
				if (parts.Length == 2)
				{
					// A repeated key keeps its last value.
					m_configdata[parts[0]] = parts[1];
				}
			}
			reader.Close();
		}

		// 検索と返却
		public int getvalue( string key, int defval )
		{
			int tmp;
			// defval is returned unless parsed data exists, the key is present and its value
			// parses as Int32. For example, a value of abc gives defval.
			int retval = defval;

			// 解析結果がない
			if( !this.isavailable() ) return retval;

			// キーがない
			if( !m_configdata.ContainsKey( key ) ) return retval;

			// 変換失敗
			if (!Int32.TryParse( m_configdata[key], out tmp) ) return retval;

			// ヨシ
			retval = tmp;

			// 返却
			return retval;
		}

		// 検索と返却
		public string getstring( string key, string defval )
		{
			// Unlike getvalue, any stored value is returned as is, so KEY= yields an empty string,
			// not defval.
			string retval = defval;

			// 解析結果がない
			if( !this.isavailable() ) return retval;

			// キーがない
			if( !m_configdata.ContainsKey( key ) ) return retval;

			// 文字列でよい
			return m_configdata[key];
		}

		// ★バナー文字列解析
		// in  : files	- カレント板に存在するバナーのURL
		private void analyzebanner( List<string> files )
		{
			// クリア
			files.Clear();

			// 文字列分解
			string[] slist = this.getstring( BBS_TITLE_PICTURE, "" ).Split( new char[] { ',' } );

			// 1つならそのまま
			if (slist.Length == 1)
			{
				// A single entry is the whole URL. When the key is missing, that entry is an empty
				// string.
				files.Add( slist[0] );
				return;
			}

			// 複数ある（先頭がベースURL）
			string baseurl = slist[0];
			// With a comma list, the first item is only a prefix: base/,a.gif,b.gif gives
			// base/a.gif and base/b.gif, and the prefix itself is never fetched.
			for (int i = 1; i < slist.Length; i++)
			{
				files.Add( baseurl + slist[i] );
			}
		}

		// ★板看板取得
		// in   : files     - 取得対象の板看板URL
		//      : notfound  - 取得に失敗した板看板の情報を格納（null=格納しない）
		// ret  : bool      - true=板看板情報の読み書き成功 / false=失敗
		private bool readbanner( List<string> files, List<string> notfound )
		{
			int i;
			string fname;
			string dir = m_parent.getbannerdir();
			// Every path here is dir followed by a bare name, so dir must end with a separator.
			// The later trailing-backslash check relies on this too.
			string bannerinf = dir + FNAME_BANNERINF;
			// Reports only the reading and writing of bannerlist.xml; failed downloads leave it
			// unchanged.
			bool result = true;
			// Decides whether bannerlist.xml is rewritten at the end.
			bool changed;

			// 現在の板看板情報を読み込む
			if (!File.Exists( bannerinf ) )
			{
				// ファイルがない
				changed = true;
			}
			else
			{
				// 現在の板看板情報を解析する
				XmlSerializer serializer = null;
				FileStream fs = null;

				// With an index file present, result becomes true only if deserialization
				// succeeds.
				result = false;
				changed = false;
				try
				{
					serializer = new XmlSerializer( typeof( BANNERLIST ) );
					fs = new System.IO.FileStream( bannerinf, System.IO.FileMode.Open );
					// On failure the earlier m_storedbanner stays in place, and changed forces the
					// index to be rewritten from it.
					m_storedbanner = (BANNERLIST)serializer.Deserialize( fs );
					result = true;
				}
				catch (System.Exception ex)
				{
					result = false;
					changed = true;
					MessageBox.Show( "板看板情報の取得に失敗しました\n(" + bannerinf + ")\n\n" + ex.Message + "\n" + ex.GetType(), "z1v" );
				}
				if( fs != null ) fs.Close();
				fs = null;

				// 物理的に存在しないバナーは切る
				for( i = 0;i < m_storedbanner.m_banners.Count;)
				{
					// The index advances only for existing files, because RemoveAt shifts the next
					// entry into position i.
					if( File.Exists( dir + m_storedbanner.m_banners[ i ].m_filename ) ){ i++; continue; }
					m_storedbanner.m_banners.RemoveAt( i );
					changed = true;
				}
			}

			// 対象板がまだ格納していないバナーを読み込み、保持させる（bannerlist.xml）
			foreach (var bannerurl in files)
			{
				// 出力ファイル名を作る
				i = bannerurl.LastIndexOfAny( new char[] { '/', '\\' } );
				// istmp marks a URL without a file name. Its download is saved under a temporary
				// name and then renamed to its hash.
				bool istmp = false;
				string leaf;
				if (i < 0)
				{
					leaf = bannerurl;
				}
				else
				{
					// Keeps the text after the last slash or backslash: base/a.gif gives a.gif,
					// and base/ gives an empty string.
					leaf = bannerurl.Remove( 0, i + 1 );
				}

				// ドットだけの名前はフォルダを指すのでファイル名無しとして扱う
				if (leaf.Trim().Trim( '.' ).Trim().Length == 0) leaf = "";
				// With an empty leaf, fname equals dir, and the next check detects that by its
				// trailing backslash.
				fname = dir + leaf;

				// ファイル名が無い時は一時ファイル名を付与しておく
				if (fname.EndsWith( "\\" ))
				{
					istmp = true;
					fname += "tmpf.tmp";
				}

				// 既に保持している板看板は読み直さない
				BANNERINFO found = m_storedbanner.m_banners.Find( dst => dst.m_filename == Path.GetFileName( fname ) );
				// The lookup uses the bare file name, so a listed banner is not downloaded again.
				// A temporary name is never added to the list, because add is set only after the
				// rename succeeds.
				if (found == null)
				{
					// 板看板を取得する
					WebRequest request = null;
					WebResponse res = null;
					Stream stream = null;
					FileStream fileStream = null;
					bool abort = false;
					// i is reused as the byte count of the download; 0 afterwards means there is
					// nothing to analyze.
					i = 0;

					// 空文字は取得しない
					if( bannerurl != null && bannerurl.Trim().Length > 0 )
					{
						try
						{
							request = WebRequest.Create( bannerurl );
							// Each request gets a 2000 ms timeout. The proxy from settings is
							// applied only when m_useproxyr is set.
							request.Timeout = 2000;
							if( App.Setting.m_useproxyr ) request.Proxy = new WebProxy( App.Setting.m_proxyurlr );
							res = request.GetResponse();
							stream = res.GetResponseStream();
							byte[] readBuf = new byte[ 1024 * 16 ];
							// Create truncates a file left from an earlier download.
							fileStream = new FileStream( fname, FileMode.Create );
							while (true)
							{
								// Copies in 16 KB chunks until Read returns 0.
								int count = stream.Read( readBuf, 0, readBuf.Length );
								if (count == 0) break;				// 終了
								i += count;
								fileStream.Write( readBuf, 0, count );
							}
						}
						catch (System.Exception ex)
						{
							// Resetting the count skips analysis even if part of the file was
							// written.
							i = 0;	// 失敗

							// 失敗情報を格納
							if (notfound != null) notfound.Add( fname + "\n" + ex.Message + "\n" + ex.GetType() );

							// ネット切断時は中断が選べるようにする
							if( MessageBox.Show( "板看板の取得に失敗しました\n取得を続行しますか\n([いいえ]で取得を中止し書き込みダイアログを表示します)\n\n" + ex.Message + "\n" + ex.GetType(), "z1v", MessageBoxButton.YesNo ) == MessageBoxResult.No ) abort = true;
						}
						// Released outside the try so they close after both success and failure.
						if( fileStream != null )
						{
							fileStream.Close();
							fileStream.Dispose();
							fileStream = null;
						}
						if( stream != null )
						{
							stream.Close();
							stream.Dispose();
							stream = null;
						}
						if( res != null )
						{
							res.Close();
							res.Dispose();
							res = null;
						}
						if( request != null ) request = null;

						// 中断
						if( abort)
						{
							// Stops handling any further URLs; the bannerlist.xml update below
							// still runs with what was gathered.
							break;
						}

						// 失敗していなかったら
						if (i != 0)
						{
							// 読み込んだファイル情報を取得する
							System.Drawing.Image img = null;
							BANNERINFO bannerinfo = null;
							System.Drawing.ImageConverter ic = new System.Drawing.ImageConverter();

							// 解析
							string ext = null;
							bool add = false;	// この看板を保持データに足すか
							try
							{
								// The bytes are read once and used for the decoding, the size and
								// the hash, so all three describe the same file.
								byte[] binary = File.ReadAllBytes( fname );
								img = (System.Drawing.Image)ic.ConvertFrom( binary );
								// The extension comes from the decoded image and is used only when
								// renaming a temporary download.
								ext = GENERAL.getimgextension( img );

								// 取得
								Size size = new Size( img.Width, img.Height );
								ulong filesize = (ulong)binary.Length;
								string filehash = GENERAL.makesha256( binary );

								// インスタンス
								bannerinfo = new BANNERINFO( Path.GetFileName( fname ), filesize, filehash, size );
							}
							catch (System.Exception ex)
							{
								bannerinfo = null;
								MessageBox.Show( "板看板の解析に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v" );
							}
							if ( img != null )
							{
								img.Dispose();
								img = null;
							}

							if( bannerinfo != null )
							{
								// A named download already sits under its final name, so it is
								// added directly.
								if (!istmp)
								{
									add = changed = true;
								}
								else
								{
									// 読み込んだファイルがまだ格納されていなければ一時ファイルを本名にする
									bool found2 = false;
									// A temporary download is compared with stored entries by
									// size, hash and pixel dimensions, so the same image from a
									// nameless URL is stored only once.
									foreach( var ele in m_storedbanner.m_banners )
									{
										if( ele.m_filesize != bannerinfo.m_filesize ) continue;
										if( ele.m_filehash != bannerinfo.m_filehash ) continue;
										if( ele.m_filexdyd.Width != bannerinfo.m_filexdyd.Width ) continue;
										if( ele.m_filexdyd.Height != bannerinfo.m_filexdyd.Height ) continue;
										found2 = true;
										break;
									}

									// まだ保持してない
									if( !found2 )
									{
										// ハッシュ値＋拡張子をファイル名にして保存する
										try
										{
											// The hash plus the extension gives the same name for
											// the same content.
											File.Move( fname, dir + bannerinfo.m_filehash + ext );
											bannerinfo.m_filename = bannerinfo.m_filehash + ext;
											add = changed = true;
										}
										catch (System.Exception ex)
										{
											MessageBox.Show( "板看板の保存に失敗しました\n(" +fname + ")\n\n" + ex.Message + "\n" + ex.GetType(), "z1v" );
										}
									}
									// The temporary file is still present when it duplicated a
									// stored banner or the rename failed, and it is deleted in
									// both cases.
									if (System.IO.File.Exists(fname))
									{
										try
										{
											System.IO.File.Delete(fname);
										}
										catch (System.Exception ex)
										{
											MessageBox.Show("板看板作業ファイルの削除に失敗しました\n(" + fname + ")\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
										}
									}
								}

								// 新しい看板なら保持データを足す
								if (add)
								{
									// adddata stores a new instance built from bannerinfo's
									// fields.
									m_storedbanner.adddata( bannerinfo );
								}
							}
						}
					}
				}
			}

			// 板看板保持クラスに変更があったら出力
			if( changed )
			{
				XmlSerializer serializer = null;
				FileStream fs = null;

				result = true;
				try
				{
					serializer = new XmlSerializer( typeof( BANNERLIST ) );
					// FileMode.Create overwrites the old index with the whole current list,
					// including the removal of missing files.
					fs = new System.IO.FileStream( bannerinf, System.IO.FileMode.Create );
					serializer.Serialize( fs, m_storedbanner );
					result = true;
				}
				catch (System.Exception ex)
				{
					result = false;
					MessageBox.Show( "板看板情報の更新に失敗しました\n(" + bannerinf + ")\n\n" + ex.Message + "\n" + ex.GetType(), "z1v" );
				}
				if( fs != null ) fs.Close();
			}

			// 終了
			return result;
		}

		
		// ★看板を取得する
		// ret  : string   - nullで取得失敗。ファイル名が返ったら取得成功
		public string pickbanner(BANNERINFO info)
		{
			// Returns null for an empty list. Otherwise info receives the chosen entry through
			// copyto.
			int num = m_storedbanner.m_banners.Count;
			if (num == 0) return null;

			// 保持している看板から1つ選ぶ
			int pos = (int)((uint)DateTime.Now.Ticks % (uint)num);
			// The low 32 bits of the tick count pick the entry: with 3 banners and a low part of
			// 1000, 1000 % 3 gives index 1.
			if (pos < 0) pos = 0;

			// 返却情報の返却
			string ret = m_parent.getbannerdir() + m_storedbanner.m_banners[pos].m_filename;
			// The path is the banner folder plus the stored name. Entries were checked against the
			// disk only during the last readbanner.
			m_storedbanner.m_banners[pos].copyto( info );
			return ret;
		}
	}
}
