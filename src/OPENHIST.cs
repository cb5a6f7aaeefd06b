/*
 * Loads the thread viewing history from an XML file in the settings folder, hands it to a list
 * control, and writes it back on close. A missing or unreadable file leaves an empty history. A
 * loaded history gets blank board-system names filled in, every entry stamped with this list's
 * write-history flag, and its entries renumbered. Saving runs only when entries or the list header
 * changed, and copies the old file to the temp folder first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;


namespace talrinix
{
	// スレッド閲覧履歴管理
	public class OPENHIST
	{
												// UIモデル
		private UC_OPENHIST		m_uc;
		public THREADHIST_BASE	m_val;
		private string			m_lasterrorstr;
		private Type			m_lasterrortype;

		// ファイル名定義
		private const string FILE_OPENHIST = "openhist.xml";
		private string m_file;				// 履歴ファイル名（書込履歴は別ファイル）
		private bool m_iswritehist;			// 書込履歴の一覧か

		// コンストラクタ＆デストラクタ

		public OPENHIST(MainWindow main, Grid target) : this(main, target, FILE_OPENHIST, false)
		{
		}

		/// <summary>
		/// Lets a derived list reuse the same load, show and save steps with another file and the
		/// write-history flag set; the control is built only once m_val is non-null.
		/// </summary>
		protected OPENHIST(MainWindow main, Grid target, string file, bool iswritehist)
		{
			m_file = file;
			m_iswritehist = iswritehist;
			if(!loadopenhist())
			{
				m_val = new THREADHIST_BASE();
			}
			m_uc = new UC_OPENHIST(this, target, m_val);
		}

		// 終了（設定ファイルのセーブ）
		public bool close()
		{
			return saveopenhist();
		}

		// リストへの新規追加
		public bool regist(string bbsname, string boardid, ulong datno, string title)
		{
			m_val.regist(bbsname, boardid, datno, title, false, false);
			return true;
		}

		// リストからセレクトファイル検索
		public void search(string text, bool dirup, bool regular)
		{
			// The search starts from the list's current selection, and a negative result means no
			// match; the search box keeps the text either way.
			int pos = m_val.search(text, dirup, m_uc.getselectedindex());
			if(pos < 0)
			{
				MessageBox.Show("指定した語句は見つかりませんでした", "z1v");
			}
			else
			{
				m_uc.selectindex(pos);
			}
			m_uc.CMB_SEARCH.Text = text;
		}

		// ファイルのオープン
		public void openlog(THREADHIST_DATA target)
		{
			App.m_respane.openthread(target.m_bbsname, target.m_boardid, target.m_datno, target.m_title);
		}

		// スレッド閲覧履歴のロード
		private bool loadopenhist()
		{
			string filename = App.Setting.m_settingdir + m_file;
			// A missing file returns false without throwing, so the constructor creates an empty
			// history.
			if(!File.Exists(filename))										// 第一にファイルが存在するか
			{
				MessageBox.Show("スレッド閲覧履歴ファイルが見つかりません。新規作成します\n(" + filename + ")", "z1v");
				return false;
			}

			bool ret = false;
			FileStream file = null;
			try
			{
				file = new FileStream(filename, FileMode.Open);					// ファイルがあるなら続いてオープン
				XmlSerializer xmlsr = new XmlSerializer(typeof(THREADHIST_BASE));
				m_val = (THREADHIST_BASE)xmlsr.Deserialize(file);				// デシリアライズ
				file.Close();
				file = null;
				ret = true;
			}
			catch(Exception e)
			{
				MessageBox.Show("スレッド閲覧履歴ファイルが読み込めませんでした。新規作成します\n(" + filename + ")\n\n" + e.Message + "\n" + e.GetType(), "z1v");
				m_lasterrorstr = e.Message;
				m_lasterrortype = e.GetType();
				if(file != null)
				{
					file.Close();
					file = null;
				}
			}

			// m_val is still null here when deserialization threw, so the fix-ups are skipped and
			// false is returned.
			if(m_val == null){ return false; }

			foreach(THREADHIST_DATA th in m_val.m_list)
			{
				// Entries with a null or whitespace-only board-system name get a fixed default
				// name.
				if(th.m_bbsname == null || th.m_bbsname.Trim().Length == 0)
				{
					th.m_bbsname = "2ch.sc";
				}
			}

			foreach(THREADHIST_DATA th in m_val.m_list)
			{
				// The write-history flag is not saved; it is set on load from the list the file
				// belongs to.
				th.m_iswritehist = m_iswritehist;
			}
			m_val.updateseqno();

			return ret;
		}

		// スレッド閲覧履歴のセーブ
		private bool saveopenhist()
		{
			// The header check runs on every close, so a header-only change still forces a save
			// when no entry was modified.
			bool headerchanged = m_uc.updateheaderxd();

			if(!m_val.m_modified && !headerchanged){ return true; }

			string filename = App.Setting.m_settingdir + m_file;
			try
			{
				// When the history file does not exist yet, the copy throws and only a warning is
				// shown; the write below still runs.
				File.Copy(filename, App.Setting.m_tmpdir + m_file, true);
			}
			catch(Exception e)
			{
				MessageBox.Show("閲覧履歴のバックアップに失敗しました\n(" + e.Message + ")", "z1v");
			}

			FileStream file = null;
			bool ret = false;
			try
			{
				file = new FileStream(filename, FileMode.Create);
				XmlSerializer xmlsr = new XmlSerializer(typeof(THREADHIST_BASE));
				xmlsr.Serialize(file, m_val, App.m_xmlns);		// シリアライズ
				file.Close();
				file = null;
				ret = true;
			}
			catch(Exception e)
			{
				m_lasterrorstr = e.Message;
				m_lasterrortype = e.GetType();
				if(file != null)
				{
					file.Close();
					file = null;
				}
				MessageBox.Show("スレッド閲覧履歴ファイルの保存に失敗しました\n(" + filename + ")\n\n" + e.Message + "\n" + e.GetType(), "z1v");
			}
			return ret;
		}
	}
}
