/*
 * A write history that reuses OPENHIST's list and view with its own file, passing true where
 * OPENHIST's constructor and regist take a flag. It can also look up a history entry's post in
 * RESWRITE's send log.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace talrinix
{
	// スレッド書き込み履歴管理（既読スレと同じ一覧・表示、ファイルは writehist.xml）
	public class WRITEHIST : OPENHIST
	{
		// ファイル名定義
		private const string FILE_WRITEHIST = "writehist.xml";

		public WRITEHIST(MainWindow main, Grid target) : base(main, target, FILE_WRITEHIST, true)
		{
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
					// The first send entry that matches all four fields and the time is returned.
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
			// When nothing matches, a message box appears only if showerror is set; null is
			// returned either way.
			if(showerror)
			{
				MessageBox.Show("書き込み内容が見つかりません", "z1v");
			}
			return null;
		}
	}
}
