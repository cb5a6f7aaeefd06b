using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;


namespace talrinix
{
	// スレッド書き込み履歴管理（表示は既読スレと同じUC_OPENHIST）
	public class WRITEHIST : THREADHIST_PARENT
	{
		private UC_OPENHIST		m_uc;
		public THREADHIST_BASE	m_val;

		// ファイル名定義
		private const string FILE_WRITEHIST = "writehist.xml";

		// コンストラクタ
		public WRITEHIST(MainWindow main, Grid target)
		{
			if(!loadwritehist())
			{
				m_val = new THREADHIST_BASE();
			}
			m_uc = new UC_OPENHIST(this, target, m_val);
		}

		// 終了（設定ファイルのセーブ）
		public void close()
		{
			savewritehist();
		}

		// リストへの新規追加（書き込み時刻を返す。送信ログの同じ時刻と対になる）
		public DateTime regist(string bbsname, string boardid, ulong datno, string title, bool isnewthread)
		{
			return m_val.regist(bbsname, boardid, datno, title, isnewthread, true);
		}

		// 書き込み履歴(RESWRITEの送信ログ)から該当する書き込みを探す
		public SENDLOG searchsendlog(string bbsname, string boardid, ulong datno, string title, string datetime, bool showerror)
		{
			SENDLOG_BASE sendlog = RESWRITE.getsendlogbase();
			if(sendlog != null)
			{
				foreach(SENDLOG send in sendlog.m_sendres)
				{
					if(send.m_bbsname != bbsname || send.m_boardid != boardid || send.m_datno != datno || send.m_title != title)
					{
						continue;
					}
					// 履歴の日付は秒までの文字列 (THREADHIST_DATA)
					if(send.m_datetime.ToString("yyyy/MM/dd HH:mm:ss") != datetime)
					{
						continue;
					}
					return send;
				}
			}
			if(showerror)
			{
				MessageBox.Show("書き込み内容が見つかりません", "z1v");
			}
			return null;
		}

		// リストからセレクトファイル検索
		public void search(string text, bool dirup, bool regular)
		{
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

		// 書き込み履歴のロード
		private bool loadwritehist()
		{
			string filename = App.Setting.m_settingdir + FILE_WRITEHIST;
			if(!File.Exists(filename))
			{
				return false;
			}

			FileStream file = null;
			try
			{
				file = new FileStream(filename, FileMode.Open);
				XmlSerializer xmlsr = new XmlSerializer(typeof(THREADHIST_BASE));
				m_val = (THREADHIST_BASE)xmlsr.Deserialize(file);				// デリアライズ
			}
			catch(Exception e)
			{
				MessageBox.Show("スレッド書き込み履歴ファイルが読み込めませんでした。新規作成します\n(" + filename + ")\n\n" + e.Message + "\n" + e.GetType(), "z1v");
			}
			if(file != null)
			{
				file.Close();
			}
			if(m_val == null){ return false; }

			foreach(THREADHIST_DATA th in m_val.m_list)
			{
				if(th.m_bbsname == null || th.m_bbsname.Trim().Length == 0)
				{
					th.m_bbsname = "2ch.sc";
				}
				// 保存されないフラグ。全項目が書き込み履歴（m_sendmesが送信ログを引く）
				th.m_iswritehist = true;
			}
			m_val.updateseqno();
			return true;
		}

		// 書き込み履歴のセーブ
		private bool savewritehist()
		{
			bool headerchanged = m_uc.updateheaderxd();
			if(!m_val.m_modified && !headerchanged){ return true; }

			string filename = App.Setting.m_settingdir + FILE_WRITEHIST;
			try
			{
				if(File.Exists(filename))
				{
					File.Copy(filename, App.Setting.m_tmpdir + FILE_WRITEHIST, true);
				}
			}
			catch(Exception e)
			{
				MessageBox.Show("書き込み履歴のバックアップに失敗しました\n(" + e.Message + ")", "z1v");
			}

			FileStream file = null;
			bool ret = false;
			try
			{
				file = new FileStream(filename, FileMode.Create);
				XmlSerializer xmlsr = new XmlSerializer(typeof(THREADHIST_BASE));
				xmlsr.Serialize(file, m_val, App.m_xmlns);		// シリアライズ
				ret = true;
			}
			catch(Exception)
			{
			}
			if(file != null)
			{
				file.Close();
			}
			return ret;
		}
	}
}
