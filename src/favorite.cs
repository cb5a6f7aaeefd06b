/*
 * Keeps the favorites tree: it loads the tree from an XML file in the settings directory into an
 * observable root list, lets the UI add, delete, move, find and step through entries, and writes
 * the tree back on close. readfavorite fills both m_val, the serialized container, and m_list, the
 * list handed to UC_FAVORITE, so the constructor must run it before building that control. Edits
 * touch only m_list and set m_val.m_modify; writefavorite rebuilds m_val.m_thread from m_list and
 * saves only when that flag is set. Root index 0 of m_list holds an empty placeholder entry, so
 * real root entries start at index 1. The search history is copied in from the settings at
 * construction and copied back in close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace talrinix
{
	/// <summary>
	/// One instance per favorites pane. Every member shares m_val, m_list and m_favhist, and
	/// lookups walk the tree down through m_child and up through m_parent.
	/// </summary>
	public class FAVORITE
	{
		/// <summary>
		/// Only a name; it is joined to App.Setting.m_settingdir by plain string concatenation in
		/// both the constructor and close.
		/// </summary>
		private const string FILE_FAVORITE = "favorite.xml";    // お気に入りファイル名

		/// <summary>
		/// Its m_thread mirrors m_list only at load and save time, while m_modify acts as the
		/// unsaved-changes flag.
		/// </summary>
		public FAVORITE_VAL m_val;      //	コンフィグ値
		/// <summary>
		/// Newest first, because addfavsearchhist puts each word at index 0.
		/// </summary>
		public LISTEX<string> m_favhist;
		private MainWindow m_main;
		/// <summary>
		/// getselected and the focus methods reach the tree view through this control.
		/// </summary>
		private UC_FAVORITE m_uc;

		public FAVORITE( MainWindow main, Grid target )
		{
			m_main = main;
			m_val = null;

			// Starts as a copy of the history kept in the settings; close writes it back.
			m_favhist = new LISTEX<string>( App.Setting.m_favhist.m_dic );
			// Must come before the control is built, because it assigns both m_val and m_list.
			readfavorite( App.Setting.m_settingdir + FILE_FAVORITE );
			m_uc = new UC_FAVORITE( this, target, m_val, m_list, m_favhist );
		}

		public void close()
		{
			// With forceovw false, nothing is written unless some edit set m_val.m_modify.
			writefavorite( App.Setting.m_settingdir + FILE_FAVORITE, false );
			// The settings history is replaced wholesale, keeping m_favhist's order.
			App.Setting.m_favhist.m_dic.Clear();
			foreach( string hist in m_favhist )
			{
				App.Setting.m_favhist.m_dic.Add( hist );
			}
			return;
		}
		/// <summary>
		/// Root list of the tree; index 0 is the placeholder and real entries follow it.
		/// </summary>
		public ObservableCollection<FAVORITE_THREAD> m_list { get; set; }

		//-----------------------------------------------------------------------------
		// Summary     : お気に入りファイルの読み込み
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		private bool readfavorite( string filename )
		{
			System.IO.FileStream fs;
			System.Xml.Serialization.XmlSerializer serializer;
			bool ret = false;

			// A missing file is not an error: it starts with an empty container and a root list
			// holding only the placeholder, and reports success.
			if( !System.IO.File.Exists( filename ) )
			{
				m_val = new FAVORITE_VAL();
				m_list = new ObservableCollection<FAVORITE_THREAD>();
				m_list.Add( new FAVORITE_THREAD() );
				return true;
			}

			fs = null;
			serializer = null;
			ret = false;
			try
			{
				// The stream is closed after the try/catch, so it is released on both success and
				// failure.
				fs = new System.IO.FileStream( filename, System.IO.FileMode.Open );
				serializer = new System.Xml.Serialization.XmlSerializer( typeof( FAVORITE_VAL ) );
				m_val = (FAVORITE_VAL)serializer.Deserialize( fs );
				ret = true;
			}
			catch( System.Exception e )
			{
				// A failed read is reported and replaced by an empty container, so m_val is never
				// left null.
				System.Windows.MessageBox.Show( string.Format( "お気に入りの読み込みに失敗しました\n({0})\n\n{1}\n{2}", filename, e.Message, e.GetType() ), "z1v" );
				ret = false;
				m_val = new FAVORITE_VAL();
			}
			if( fs != null )
			{
				fs.Close();
			}

			// 古いフォーマットの解消
			adjustoldformat( null );

			// WPFツリー用の終端アイテムを加える（フォルダリスト終了＆一番最下段の＋記号用）
			m_list = new ObservableCollection<FAVORITE_THREAD>();
			// The placeholder goes in first, which is why insert positions elsewhere use index 1
			// for the top.
			m_list.Add( new FAVORITE_THREAD() );

			// 登録データを一つづつ追加
			foreach( FAVORITE_THREAD th in m_val.m_thread )
			{
				// Root entries are rebuilt with a null parent, so m_list holds new objects rather
				// than the deserialized ones.
				m_list.Add( new FAVORITE_THREAD( th, null ) );
			}

			// False after a read failure, although m_list is still built, from the empty
			// container.
			return ret;
		}

		//-----------------------------------------------------------------------------
		// Summary     : お気に入りファイルの書き込み
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		private bool writefavorite( string filename, bool forceovw )
		{
			System.IO.FileStream fs;

			// forceovw bypasses the dirty check; close passes false.
			if( !m_val.m_modify && !forceovw )
			{
				return true;
			}

			// m_val.m_thread is rebuilt from the root list on each save, so edits made only to
			// m_list reach the file here.
			m_val.m_thread.Clear();

			foreach( FAVORITE_THREAD fav in m_list )
			{
				// Root entries whose m_enable is false are left out of the file.
				if( fav.m_enable )
				{
					m_val.m_thread.Add( new FAVORITE_THREAD( fav, null ) );
				}
			}

			fs = null;
			try
			{
				// FileMode.Create truncates an existing file before writing.
				fs = new System.IO.FileStream( filename, System.IO.FileMode.Create );
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer( typeof( FAVORITE_VAL ) );
				serializer.Serialize( fs, m_val, App.m_xmlns );
			}
			catch( System.Exception e )
			{
				System.Windows.MessageBox.Show( string.Format( "お気に入りの出力に失敗しました\n({0})\n\n{1}\n{2}", filename, e.Message, e.GetType() ), "z1v" );
			}
			if( fs != null )
			{
				fs.Close();
			}

			m_val.m_modify = false;

			return true;
		}

		//-----------------------------------------------------------------------------
		// Summary     : 古いフォルダフォーマットの書き変え
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		private void adjustoldformat( FAVORITE_THREAD basedir )
		{
			ObservableCollection<FAVORITE_THREAD> nudir;
			// A null basedir starts at the container root; recursion passes each folder in turn.
			if( basedir == null ) { nudir = m_val.m_thread; }
			else { nudir = basedir.m_child; }

			foreach( FAVORITE_THREAD nuval in nudir )
			{
				// Entries with children are treated as folders: they are descended into and not
				// fixed themselves.
				if( ( nuval.m_child != null ) && ( nuval.m_child.Count > 0 ) )
				{
					adjustoldformat( nuval );
					continue;
				}

				// Only the four thread and board types get a default; every other type is skipped.
				switch( nuval.m_type )
				{
				case FAVORITE_THREAD.TV_THREAD:
				case FAVORITE_THREAD.TV_UPDATE:
				case FAVORITE_THREAD.TV_DROPPED:
				case FAVORITE_THREAD.TV_BOARD:
					break;

				default:
					continue;
				}
				// A null, empty or whitespace-only name is replaced by a fixed default bbs name.
				if( ( nuval.m_bbsname == null ) || ( nuval.m_bbsname.Trim().Length == 0 ) )
				{
					nuval.m_bbsname = "2ch.sc";
				}
			}

			return;
		}

		//-----------------------------------------------------------------------------
		// Summary     : お気に入りにスレッド追加
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public FAVORITE_THREAD addfavoritethread( string bbsname, string boardid, ulong datno, string title, FAVORITE_THREAD sel, bool addtochild, bool checkdup )
		{
			FAVORITE_THREAD dup, newth;
			int idx;
			ObservableCollection<FAVORITE_THREAD> nudir;

			// 重複確認
			if( checkdup )
			{
				// Null create and title act as wildcards, so a match needs the same bbs, board and
				// dat number anywhere in the tree.
				dup = checkduplicate( null, null, bbsname, boardid, datno, null );
				if( dup != null )
				{
					string dupplace;
					// The location text prefixes each ancestor name: a duplicate inside folder B
					// under folder A reads A-B- with a trailing hyphen.
					if( dup.m_parent == null )
					{
						dupplace = "ルート";
					}
					else
					{
						FAVORITE_THREAD basedir = dup.m_parent;
						dupplace = "";
						while( basedir != null )
						{
							dupplace = basedir.m_name + "-" + dupplace;
							basedir = basedir.m_parent;
						}
					}
					// Answering No cancels and returns null; Yes falls through and adds a second
					// copy.
					if( System.Windows.MessageBox.Show( string.Format( "このスレッドは既に登録されています\n(場所:{0})\n\n重複して登録しますか", dupplace ), "z1v", System.Windows.MessageBoxButton.YesNo ) == System.Windows.MessageBoxResult.No )
					{
						return null;
					}
				}
			}

			newth = null;
			// With no selection, the entry goes to the root list.
			if( sel == null )
			{
				if( App.Setting.m_favregtop )
				{
					// Index 1 is the first slot after the placeholder, so adding at the top keeps
					// m_list[0] in place.
					m_list.Insert( 1, new FAVORITE_THREAD( bbsname, boardid, datno, title, null ) );
					newth = m_list[1];
				}
				else
				{
					m_list.Add( new FAVORITE_THREAD( bbsname, boardid, datno, title, null ) );
					newth = m_list[m_list.Count - 1];
				}
			}
			else if( sel.m_dir && addtochild )
			{
				// フォルダ選択状態: フォルダの中に追加する
				sel.m_child.Add( new FAVORITE_THREAD( bbsname, boardid, datno, title, sel ) );
				// The new child gets sel as its parent and goes at the end of the folder.
				newth = sel.m_child[sel.m_child.Count - 1];
			}
			else
			{
				// A selected thread gets the new entry right after it, as a sibling with the same
				// parent. A selected folder with addtochild false matches no branch, so newth
				// stays null.
				if( !sel.m_dir )
				{
					// スレッド選択状態
					if( sel.m_parent == null ) { nudir = m_list; }
					else { nudir = sel.m_parent.m_child; }

					idx = nudir.IndexOf( sel );
					// When sel is not found in its sibling list, the entry is appended instead.
					if( idx < 0 )
					{
						nudir.Add( new FAVORITE_THREAD( bbsname, boardid, datno, title, sel.m_parent ) );
						newth = nudir[nudir.Count - 1];
					}
					else
					{
						nudir.Insert( idx + 1, new FAVORITE_THREAD( bbsname, boardid, datno, title, sel.m_parent ) );
						newth = nudir[idx + 1];
					}
				}
			}

			// Every path that reaches here marks the favorites dirty and shows the done message.
			m_val.m_modify = true;
			System.Windows.MessageBox.Show( "お気に入りに登録しました", "z1v" );

			return newth;
		}

		/// <summary>
		/// Reads the fields from the RESTAB and delegates to the overload above.
		/// </summary>
		public FAVORITE_THREAD addfavoritethread( RESTAB thread, FAVORITE_THREAD sel, bool addtochild, bool checkdup )
		{
			ulong datno;
			string bbsname, boardid, title;

			bbsname = thread.getbbsname( false );
			boardid = thread.getboardid();
			datno = thread.getdatno();
			title = thread.gettitle( false );

			return addfavoritethread( bbsname, boardid, datno, title, sel, addtochild, checkdup );
		}

		//-----------------------------------------------------------------------------
		// Summary     : お気に入りに板追加
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public FAVORITE_THREAD addfavoriteboard( string bbsname, string boardid, string boardname, FAVORITE_THREAD sel, bool addchild, bool checkdup )
		{
			FAVORITE_THREAD dup, newth;

			// 重複確認
			if( checkdup )
			{
				// checkduplicate compares m_datno exactly in its loops, so datno 0 matches entries
				// stored with dat number 0 and the same bbs and board.
				dup = checkduplicate( null, null, bbsname, boardid, 0, null );
				if( dup != null )
				{
					string dupplace;
					if( dup.m_parent == null )
					{
						dupplace = "ルート";
					}
					else
					{
						FAVORITE_THREAD basedir = dup.m_parent;
						dupplace = "";
						while( basedir != null )
						{
							dupplace = basedir.m_name + "-" + dupplace;
							basedir = basedir.m_parent;
						}
					}
					if( System.Windows.MessageBox.Show( string.Format( "この板は既に登録されています\n(場所:{0})\n\n重複して登録しますか", dupplace ), "z1v", System.Windows.MessageBoxButton.YesNo ) == System.Windows.MessageBoxResult.No )
					{
						return null;
					}
				}
			}

			newth = null;
			if( sel == null )
			{
				if( App.Setting.m_favregtop )
				{
					m_list.Insert( 1, new FAVORITE_THREAD( bbsname, boardid, boardname, null ) );
					newth = m_list[1];
				}
				else
				{
					m_list.Add( new FAVORITE_THREAD( bbsname, boardid, boardname, null ) );
					newth = m_list[m_list.Count - 1];
				}
			}
			else
			{
				// Only a non-folder selection places the board after it; with a folder selected
				// nothing is inserted and null is returned.
				if( !sel.m_dir )
				{
					ObservableCollection<FAVORITE_THREAD> nudir;
					int idx;

					// スレッド選択状態
					if( sel.m_parent == null ) { nudir = m_list; }
					else { nudir = sel.m_parent.m_child; }

					idx = nudir.IndexOf( sel );
					if( idx < 0 )
					{
						nudir.Add( new FAVORITE_THREAD( bbsname, boardid, boardname, sel.m_parent ) );
						newth = nudir[nudir.Count - 1];
					}
					else
					{
						nudir.Insert( idx + 1, new FAVORITE_THREAD( bbsname, boardid, boardname, sel.m_parent ) );
						newth = nudir[idx + 1];
					}
				}
			}

			m_val.m_modify = true;
			System.Windows.MessageBox.Show( "お気に入りに登録しました", "z1v" );

			return newth;
		}

		/// <summary>
		/// Reads the fields from the THREADTAB and delegates to the overload above.
		/// </summary>
		public FAVORITE_THREAD addfavoriteboard( THREADTAB board, FAVORITE_THREAD sel, bool addchild, bool checkdup )
		{
			string boardid, boardname, bbsname;
			boardid = board.getboardid();
			boardname = board.getboardname( false );
			bbsname = board.getbbsname();
			return addfavoriteboard( bbsname, boardid, boardname, sel, addchild, checkdup );
		}

		//-----------------------------------------------------------------------------
		// Summary     : お気に入り項目削除
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public bool delfavorite( FAVORITE_THREAD tgt, bool confirm )
		{
			string msg;
			ObservableCollection<FAVORITE_THREAD> nudir;

			if( confirm )
			{
				msg = null;

				if( tgt.m_dir )
				{
					// The folder prompt notes when the folder has no children. Every branch sets a
					// non-empty msg, so the check below always reaches the dialog.
					if( ( tgt.m_child == null ) || ( tgt.m_child.Count == 0 ) )
					{
						msg = string.Format( "フォルダ[{0}]を削除しますか\n(子要素は存在しません)", tgt.m_name );
					}
					else
					{
						msg = string.Format( "フォルダ[{0}]を削除しますか", tgt.m_name );
					}
				}
				else
				{
					msg = string.Format( "このスレッドを削除しますか\n[{0}]", tgt.m_name );
				}

				if( ( msg != null ) && ( msg.Length > 0 ) )
				{
					// 確認メッセージ
					if( System.Windows.MessageBox.Show( msg, "z1v", System.Windows.MessageBoxButton.YesNo ) == System.Windows.MessageBoxResult.No )
					{
						return false;
					}
				}
			}

			// The entry is removed from the list that owns it; a folder's children go with it
			// because they live in its m_child.
			if( tgt.m_parent == null ) { nudir = m_list; }
			else { nudir = tgt.m_parent.m_child; }

			nudir.Remove( tgt );
			m_val.m_modify = true;
			System.Windows.MessageBox.Show( "お気に入りから削除しました", "z1v" );

			return true;
		}

		//-----------------------------------------------------------------------------
		// Summary     : お気に入りアイテム移動
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public void movefavitem( FAVORITE_THREAD dragged, FAVORITE_THREAD drop, bool addtochildtop )
		{
			ObservableCollection<FAVORITE_THREAD> nudir, nbdir;
			FAVORITE_THREAD parent;
			// A snapshot is taken before removal; the item inserted later is built from it with
			// the new parent.
			FAVORITE_THREAD tmpitem = new FAVORITE_THREAD( dragged, null );

			if( dragged.m_parent == null )
			{
				nbdir = m_list;
			}
			else
			{
				nbdir = dragged.m_parent.m_child;
			}
			// Removal comes first, so the drop index below is read after it. With root
			// [placeholder, A, B, C], dropping A on C removes A, finds C at 2 and inserts at 3,
			// giving [placeholder, B, C, A].
			nbdir.Remove( dragged );

			int index;
			// A folder with addtochildtop takes the item as its first child; anything else takes
			// it as the next sibling of drop.
			if( ( drop.m_dir ) && ( addtochildtop ) )
			{
				// フォルダに対して子要素に追加で登録
				nudir = drop.m_child;
				index = 0;
				parent = drop;
			}
			else
			{
				// アイテムに対して親に登録
				if( drop.m_parent == null )
				{
					nudir = m_list;
				}
				else
				{
					nudir = drop.m_parent.m_child;
				}

				// ドロップされたアイテムの index + 1 の位置で挿入　
				index = nudir.IndexOf( drop );
				// IndexOf gives -1 when drop is not in that list, such as when drop is the dragged
				// item just removed; the item is then appended.
				if( index >= 0 ) { index++; }

				parent = drop.m_parent;
			}

			if( index >= 0 )
			{
				nudir.Insert( index, new FAVORITE_THREAD( tmpitem, parent ) );
			}
			else
			{
				nudir.Add( new FAVORITE_THREAD( tmpitem, parent ) );
			}
			m_val.m_modify = true;
		}

		//-----------------------------------------------------------------------------
		// Summary     : 重複登録チェック
		// Attention   : なし
		// Report      : 2017/03/17	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public FAVORITE_THREAD checkduplicate( string create, string title, string bbsname, string boardid, ulong datno, FAVORITE_THREAD basedir )
		{
			ObservableCollection<FAVORITE_THREAD> nudir;
			FAVORITE_THREAD ret = null;

			// A null basedir starts at the root list. Otherwise basedir itself is tested first,
			// with datno 0 as a wildcard, and its children are searched only when it is a folder.
			if( basedir == null ) { nudir = m_list; }
			else
			{
				// 選択項目確認
				if( ( create == null || basedir.m_createtime == create )
				 && ( title == null || basedir.m_name == title )
				 && ( bbsname == null || basedir.m_bbsname == bbsname )
				 && ( boardid == null || basedir.m_boardid == boardid )
				 && ( datno == 0 || basedir.m_datno == datno ) )
				{
					ret = basedir;
				}
				if( ret != null )
				{
					return basedir;
				}

				if( !basedir.m_dir )
				{
					return null;
				}
				nudir = basedir.m_child;
				if( nudir == null )
				{
					return null;
				}
			}

			foreach( FAVORITE_THREAD nuitem in nudir )
			{
				// Here datno must match exactly, unlike the basedir test, so 0 finds only entries
				// whose m_datno is 0.
				ret = null;
				// Child要素考慮なしの場合確認
				if( ( create == null || nuitem.m_createtime == create )
				 && ( title == null || nuitem.m_name == title )
				 && ( bbsname == null || nuitem.m_bbsname == bbsname )
				 && ( boardid == null || nuitem.m_boardid == boardid )
				 && ( nuitem.m_datno == datno ) )
				{
					ret = nuitem;
				}
				if( ret != null )
				{
					break;
				}
	
				// Depth first: each entry is tested, then a folder is searched through the
				// recursive call, and the first match ends the search.
				if( nuitem.m_dir )
				{
					//  子要素の重複チェック
					ret = checkduplicate( create, title, bbsname, boardid, datno, nuitem );
					if( ret != null )
					{
						break;
					}
				}
			}
			return ret;
		}

		//-----------------------------------------------------------------------------
		// Summary     : 板の登録確認
		// Attention   : なし
		// Report      : 2017/07/02	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public FAVORITE_THREAD isregisteredboard( string bbsname, string boardid, FAVORITE_THREAD basedir, bool searchchild=true )
		{
			ObservableCollection<FAVORITE_THREAD> nudir;

			if( basedir == null )
			{
				nudir = m_list;
			}
			else
			{
				nudir = basedir.m_child;
			}

			// An empty or missing list returns null right away.
			if( ( nudir == null ) || ( nudir.Count == 0 ) )
			{
				return null;
			}

			FAVORITE_THREAD ret = null;

			foreach( FAVORITE_THREAD nuitem in nudir )
			{
				// An entry with children is searched as a folder and is never compared itself;
				// with searchchild false it is skipped entirely.
				if( ( nuitem.m_child != null ) && ( nuitem.m_child.Count > 0 ) )
				{
					// 子フォルダのサーチ
					if( !searchchild )
					{
						continue;
					}
					ret = isregisteredboard( bbsname, boardid, nuitem, searchchild );
					if( ret == null )
					{
						continue;
					}
					break;
				}

				// 項目一致確認
				if( ( nuitem.m_type == FAVORITE_THREAD.TV_BOARD ) && ( nuitem.m_bbsname == bbsname ) && ( nuitem.m_boardid == boardid ) )
				{
					// Matches only board-type entries with equal bbs and board ids; the first one
					// found wins.
					ret = nuitem;
					break;
				}
			}

			return ret;
		}

		//-----------------------------------------------------------------------------
		// Summary     : UI側のアイテム選択要求
		// Attention   : なし
		// Report      : 2017/05/18  暫定対応にて作成
		//-----------------------------------------------------------------------------
		public void selectitem( FAVORITE_THREAD tgt )
		{
			if( tgt == null )
			{
				return;
			}

			// Sets the selection flag, then sets m_expand on every ancestor up to the root; tgt's
			// own m_expand is left as is.
			tgt.m_select = true;
			FAVORITE_THREAD tmp = tgt;
			while( true )
			{
				if( tmp.m_parent == null )
				{
					break;
				}
				tmp.m_parent.m_expand = true;
				tmp = tmp.m_parent;
			}

			return;
		}

		//-----------------------------------------------------------------------------
		// Summary     : フォルダ新規追加ダイアログ
		// Attention   : なし
		// Report      : 2017/06/29 暫定対応にて作成
		//-----------------------------------------------------------------------------
		public bool newdirui( FAVORITE_THREAD tgt )
		{
			ObservableCollection<FAVORITE_THREAD> nudir;
			int index;
			FAVORITE_THREAD parent;

			// With no target, the folder goes to the root: index 1, right after the placeholder,
			// when adding at the top is on; otherwise -1, which means append.
			if( tgt == null )
			{
				nudir = m_list;
				parent = null;
				if( App.Setting.m_favregtop ) { index = 1; }
				else { index = -1; }
			}
			else
			{
				if( tgt.m_parent == null )
				{
					nudir = m_list;
				}
				else
				{
					nudir = tgt.m_parent.m_child;
				}
				parent = tgt.m_parent;
				// With a target, the folder goes right after it, as a sibling with the same
				// parent.
				index = nudir.IndexOf( tgt );
				if( index >= 0 ) { index++; }
			}

			// The dialog fills newdirval; its m_ok and m_name are read right after the dialog
			// object is built.
			DLG_NEWFAVDIR_VAL newdirval = new DLG_NEWFAVDIR_VAL();
			DLG_NEWFAVDIR dlg = new DLG_NEWFAVDIR( m_main, this, newdirval );

			// Cancel adds nothing and still returns true.
			if( !newdirval.m_ok ) { return true; }

			if( index >= 0 )
			{
				nudir.Insert( index, new FAVORITE_THREAD( newdirval.m_name, parent ) );
			}
			else
			{
				nudir.Add( new FAVORITE_THREAD( newdirval.m_name, parent ) );
			}
			m_val.m_modify = true;

			return true;
		}

		//-----------------------------------------------------------------------------
		// Summary     : 項目のサーチ
		// Attention   : なし
		// Report      : 2017/07/02	暫定対応にて作成
		//-----------------------------------------------------------------------------
		public FAVORITE_THREAD searchitem( string name, FAVORITE_THREAD searchfrom, bool dirdown )
		{
			// Counts every entry, including the placeholder and all nested ones; fewer than 2
			// means only the placeholder exists.
			int allitem = getitemcount( null );
			if( allitem < 2 )
			{
				return null;
			}

			// remain caps the steps at the total entry count, so a full lap with no match ends the
			// loop.
			int remain = allitem;
			FAVORITE_THREAD tgt = null;
			List<string> texts = new List<string>();
			while( remain > 0 )
			{
				// With no start, searching down begins at m_list[1] and searching up at the
				// deepest last entry. Otherwise the first step moves off searchfrom, so the start
				// itself is tested only after a wrap.
				if( searchfrom == null )
				{
					if( dirdown )
					{
						searchfrom = m_list[1];
					}
					else
					{
						searchfrom = previtem_bottom( m_list[m_list.Count - 1] );
					}
				}
				else
				{
					if( dirdown )
					{
						// At the bottom the user is asked whether to wrap to m_list[1]; No ends
						// the search with null.
						if( !isbottom( searchfrom ) )
						{
							searchfrom = nextitem( searchfrom );
						}
						else
						{
							if( System.Windows.MessageBox.Show( "最下段まで検索しました。最上段にジャンプしますか", "z1v", System.Windows.MessageBoxButton.YesNo ) == System.Windows.MessageBoxResult.No )
							{
								break;
							}
							searchfrom = m_list[1];
						}
					}
					else
					{
						// The upward case mirrors this: at the top, the same yes/no question wraps
						// to the deepest last entry.
						if( !istop( searchfrom ) )
						{
							searchfrom = previtem( searchfrom, false );
						}
						else
						{
							if( System.Windows.MessageBox.Show( "最下段まで検索しました。最上段にジャンプしますか", "z1v", System.Windows.MessageBoxButton.YesNo ) == System.Windows.MessageBoxResult.No )
							{
								break;
							}
							searchfrom = previtem_bottom( m_list[m_list.Count - 1] );
						}
					}
				}

				texts.Clear();
				BOARDDATA boarddata = App.m_boardclass.getboarddatabyid( searchfrom.m_boardid, searchfrom.m_bbsname );
				if( m_val.m_searchtitle ) { texts.Add( searchfrom.m_name ); }
				// The board name is taken from the global board table. Folders and unknown boards
				// have no board data and are matched on the other fields only.
				if( m_val.m_searchboardname && boarddata != null ) { texts.Add( boarddata.m_boardname ); }
				// m_regular is passed through with the collected texts; a non-null result counts
				// as a hit.
				if( GENERAL.searchstring( m_val.m_regular, texts, name, true, true, true ) != null )
				{
					tgt = searchfrom;
					break;
				}
				// remain drops only on a miss.
				remain--;
			}

			return tgt;
		}

		public void addfavsearchhist( string searchword )
		{
			// Removing an earlier copy first keeps the words unique: with [a, b, c], adding b
			// gives [b, a, c].
			if( m_favhist.IndexOf( searchword ) >= 0 ) { m_favhist.Remove( searchword ); }
			m_favhist.Insert( 0, searchword );
			// Marks the favorites dirty, so close rewrites the file as well.
			m_val.m_modify = true;
			return;
		}

		public int getitemcount( ObservableCollection<FAVORITE_THREAD> dir )
		{
			int ret = 0;
			if( dir == null ) { dir = m_list; }
			foreach( FAVORITE_THREAD nuval in dir )
			{
				ret++;
				// Folders add their subtree: root [placeholder, folder holding 2 threads, thread]
				// counts 1 + 1 + 2 + 1 = 5.
				if( nuval.m_dir ) { ret += getitemcount( nuval.m_child ); }
			}

			return ret;
		}

		public FAVORITE_THREAD searchfolder( string name, ObservableCollection<FAVORITE_THREAD> basedir )
		{
			FAVORITE_THREAD ret = null;
			if( basedir == null ) { basedir = m_list; }
			// Searches depth first by exact name; only folders are compared and descended into,
			// and the first match wins.
			foreach( FAVORITE_THREAD nuval in basedir )
			{
				if( nuval.m_dir )
				{
					if( nuval.m_name == name )
					{
						ret = nuval;
						break;
					}
					if( ( nuval.m_child != null ) && ( nuval.m_child.Count != 0 ) )
					{
						ret = searchfolder( name, nuval.m_child );
						if( ret != null ) { break; }
					}
				}
			}

			return ret;
		}

		public FAVORITE_THREAD getselected()
		{
			// Casts the tree's current selection; the result is null when nothing is selected.
			return (FAVORITE_THREAD)m_uc.TV_FAVORITE.SelectedItem;
		}

		public FAVORITE_THREAD nextitem( FAVORITE_THREAD nowitem, bool ignorechild=false )
		{
			// With only the placeholder present, there is no next item.
			if( m_list.Count < 2 )
			{
				return null;
			}

			FAVORITE_THREAD next = null;
			ObservableCollection<FAVORITE_THREAD> searchbase;
			int idx;
			while( true )
			{
				// 下位カテゴリがあれば下位カテゴリを優先
				if( ( nowitem.m_dir ) && ( nowitem.m_child.Count != 0 ) && ( !ignorechild ) )
				{
					next = nowitem.m_child[0];
				}
				if( next != null )
				{
					break;
				}

				// 下位カテゴリがなければ、おにいちゃんを探して検索する
				if( nowitem.m_parent == null )
				{
					idx = m_list.IndexOf( nowitem );
					if( idx < 0 )
					{
						break;
					}
					if( idx == m_list.Count - 1 )
					{
						next = m_list[0];
					}
					else
					{
						next = m_list[idx + 1];
					}
				}
				else
				{
					searchbase = nowitem.m_parent.m_child;
					idx = searchbase.IndexOf( nowitem );
					if( idx < 0 )
					{
						break;
					}
					if( idx < searchbase.Count - 1 )
					{
						next = searchbase[idx + 1];
					}
					else
					{
						next = nextitem( nowitem.m_parent, true );
					}
				}
			}

			if( !next.m_enable )
			{
				next = nextitem( next, false );
			}
			next = null;
			// Depth-first successor: a folder with children, unless ignorechild is set, yields its
			// first child; otherwise the next sibling comes next. A last child climbs to its
			// parent with ignorechild set, so the parent's next sibling follows. For root
			// [placeholder, F(a, b), t], next of F is a and next of b is t.
			if( ( nowitem.m_dir ) && ( nowitem.m_child.Count > 0 ) && ( !ignorechild ) )
			{
				next = nowitem.m_child[0];
			}
			else
			{
				if( nowitem.m_parent == null )
				{
					searchbase = m_list;
				}
				else
				{
					searchbase = nowitem.m_parent.m_child;
				}
				idx = searchbase.IndexOf( nowitem );
				if( idx < 0 )
				{
					next = null;
				}
				else if( idx + 1 < searchbase.Count )
				{
					next = searchbase[idx + 1];
				}
				else
				{
					// 子要素を探しに戻る場合
					next = nextitem( nowitem.m_parent, true );
				}
			}
			return next;
		}

		public FAVORITE_THREAD previtem( FAVORITE_THREAD nowitem, bool ignorechild )
		{
			FAVORITE_THREAD prev = null;
			ObservableCollection<FAVORITE_THREAD> nudir;
			int idx;
			// At the root, the previous entry is the deepest last item of the previous sibling;
			// from index 0 it wraps to the deepest last item of the whole root list.
			if( nowitem.m_parent == null )
			{
				nudir = m_list;
				idx = nudir.IndexOf( nowitem );
				if( idx >= 0 )
				{
					if( idx == 0 )
					{
						prev = previtem_bottom( nudir[nudir.Count - 1] );
					}
					else
					{
						prev = previtem_bottom( nudir[idx - 1] );
					}
				}
			}
			else
			{
				idx = nowitem.m_parent.m_child.IndexOf( nowitem );
				if( idx >= 0 )
				{
					// The first child of a folder steps back to the folder itself: in root
					// [placeholder, F(a, b), t], prev of a is F and prev of t is b.
					if( idx == 0 )
					{
						prev = nowitem.m_parent;
					}
					else
					{
						prev = previtem_bottom( nowitem.m_parent.m_child[idx - 1] );
					}
				}
			}
			if( prev == null )
			{
				return null;
			}

			// Disabled entries are passed over by stepping back again from them.
			if( !prev.m_enable )
			{
				prev = previtem( prev, ignorechild );
			}
			return prev;
		}

		public bool istop( FAVORITE_THREAD tgt )
		{
			// 最上段が空き状態ならは最上段扱いとする
			if( m_list[0] == tgt )
			{
				return true;
			}
			// 空き状態が下の場合、空き状態の前の項目が最上段扱いとする
			if( m_list.Count < 2 )
			{
				return false;
			}
			// Index 1 also counts as the top, because index 0 holds the placeholder.
			if( m_list[1] == tgt )
			{
				return true;
			}
			return false;
		}

		public bool isbottom( FAVORITE_THREAD tgt )
		{
			// The bottom is the deepest last entry reached from the final root entry, not merely
			// the final root entry.
			if( previtem_bottom( m_list[m_list.Count - 1] ) == tgt )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This descends through last children to the deepest last item. An empty folder is its
		/// own deepest item.
		/// </summary>
		private FAVORITE_THREAD previtem_bottom( FAVORITE_THREAD tgt )
		{
			// For F(a, G(x, y)) this returns y.
			if( !tgt.m_dir || tgt.m_child.Count == 0 )
			{
				return tgt;
			}

			return previtem_bottom( tgt.m_child[tgt.m_child.Count - 1] );
		}

		public int editcomment( FAVORITE_THREAD fav )
		{
			if( fav == null )
			{
				// Returns -1 only for a null entry; both OK and cancel return 0.
				return -1;
			}

			// The old text is kept so the dirty flag is set only on a real change.
			string oldcomment = fav.m_comment;

			DLG_FAVORITE_COMMENT_VAL newval;
			newval = new DLG_FAVORITE_COMMENT_VAL( fav );
			DLG_FAVORITE_COMMENT dlg = new DLG_FAVORITE_COMMENT( m_main, this, newval );
			if( !newval.m_ok )
			{
				return 0;
			}
			// The edited text is applied only after OK.
			newval.setcomment();

			if( fav.m_comment != oldcomment )
			{
				m_val.m_modify = true;
			}

			return 0;
		}

		public void focuspane()
		{
			// UC_FAVORITE自体はフォーカスを持てないので、ペインの最初のコントロールへ
			m_uc.MoveFocus( new System.Windows.Input.TraversalRequest( System.Windows.Input.FocusNavigationDirection.First ) );
		}

		public void focuslist()
		{
			m_uc.TV_FAVORITE.Focus();
		}
	}

	//-----------------------------------------------------------------------------
	// お気に入り
	//-----------------------------------------------------------------------------
	public class FAVORITE_VAL : VMBASE
	{
		/// <summary>
		/// A runtime-only dirty flag; XmlIgnore keeps it out of the file, so it starts false after
		/// each load.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool m_modify;

		/// <summary>
		/// Stored as the regular attribute and defaults to false. Each setter here raises
		/// OnPropertyChanged after storing the value.
		/// </summary>
		private bool _regular__ = false;
		[System.Xml.Serialization.XmlAttribute( "regular" )]
		public bool m_regular
		{
			get { return _regular__; }
			set {
				_regular__ = value;
				OnPropertyChanged( () => m_regular );
			}
		}

		/// <summary>
		/// Title and board name are both searched by default.
		/// </summary>
		private bool _searchtitle__ = true;
		[System.Xml.Serialization.XmlAttribute( "searchtitle" )]
		public bool m_searchtitle
		{
			get { return _searchtitle__; }
			set {
				_searchtitle__ = value;
				OnPropertyChanged( () => m_searchtitle );
			}
		}

		private bool _searchboardname__ = true;
		[System.Xml.Serialization.XmlAttribute( "boardname" )]
		public bool m_searchboardname
		{
			get { return _searchboardname__; }
			set {
				_searchboardname__ = value;
				OnPropertyChanged( () => m_searchboardname );
			}
		}

		/// <summary>
		/// XmlElement on a collection writes each entry as its own threadlist element, with no
		/// wrapper element.
		/// </summary>
		[System.Xml.Serialization.XmlElement( "threadlist" )]
		public ObservableCollection<FAVORITE_THREAD> m_thread { get; set; }

		public FAVORITE_VAL()
		{
			// Never null after construction, so readfavorite and writefavorite can iterate and
			// clear it directly.
			m_thread = new ObservableCollection<FAVORITE_THREAD>();
		}
	}
}
