using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Web;
using System.ComponentModel;
using System.Windows.Threading;

namespace talrinix
{
	// メインウインドウから呼ばれるダイアログを定義するクラスです


	/// <summary>
	/// ＮＧワード設定のDLG
	/// </summary>
	public partial class DLG_NGWORD : Window
	{
		
		// メンバ変数
		public VAL_NGWORDDLG m_val;
		/// <summary>
		/// Not referenced in this class; the process choices come from NGWORD.m_processlist
		/// instead.
		/// </summary>
		public List<INTSTRING> m_processlist;
		private MainWindow m_main;

		//==============================================================================
		//
		// 　コンストラクタ・初期化処理
		//
		//==============================================================================

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="val">親ウインドウからの値引数</param>
		public DLG_NGWORD(VAL_NGWORDDLG val, MainWindow main)
		{
			InitializeComponent();
			// Restores the saved dialog position and size, using 600x500 when none is stored; the
			// position is saved again in Window_Closing.
			GENERAL.setwindowpos(this, App.Setting.m_ngwdialogpos, 600, 500);
			m_val = val;
			m_main = main;
			// The XAML bindings (m_selected, m_selectedbbs) resolve against m_val, so it must be
			// the DataContext before the grid's items are set.
			this.DataContext = m_val;

			//データリストの設定
			DG_LIST.ItemsSource = m_val.m_list;
			// Starts with nothing selected, which leaves the delete button disabled through
			// CONVERTER_BTN_REMOVE_ISENABLED.
			DG_LIST.SelectedIndex = -1;

			//処理リストの設定
			CMB_PROCESS.ItemsSource = NGWORD.m_processlist;

			//板別適用のリスト
			CBX_BBS.ItemsSource = m_val.m_tgtboard;

			//ボタン類の表記
			Title = "ＮＧワード設定";
			BTN_TB_OK.Text = "OK";
			BTN_TB_CANCEL.Text = "Cancel";

			//ラジオボタン、チェックボックスの表記
			TB_PLACE.Text = "適用箇所";
			CHK_BOARDNAME.Content = "板名";
			CHK_THREADTITLE.Content = "スレタイ";
			CHK_IDHANDLE.Content = "HN・日時・ID・メール";
			CHK_RES.Content = "書き込み内容";

			TB_NGWORD.Text = "対象語句";
			CHK_SAMEZH.Content = "全角半角同一視";
			CHK_SAMEUL.Content = "大文字小文字同一視";
			CHK_REGULAR.Content = "正規表現";
			TB_PROCESS.Text = "処理内容";
			TB_REPL.Text = "置きかえ文字列";
			BTN_TXT_NEW.Text = "新既登録";

			
			DGC_ENABLE.Header = "有効";
			DGC_TITLE.Header = "定義名";

			//ツールチップの表示
			GRP_TARGETBOARD.ToolTip = "全て非選択の場合、全板が対象となります";
		}

		//==============================================================================
		//
		// 　処理系
		//
		//==============================================================================


		/// <summary>
		/// 新規ＮＧワード定義を作成
		/// </summary>
		private void newdata()
		{
			m_val.m_list.Add(new NGWORDDATA());			//リストに新規を追加
			// The new entry is always the last element, so it is read back by index Count - 1.
			NGWORDDATA ngw = m_val.m_list[m_val.m_list.Count - 1];
			// The number is the new entry's zero-based index: with two entries already present,
			// the title ends in "#2".
			ngw.m_title = "新規NGワード #" + (m_val.m_list.Count - 1).ToString();		//タイトル付与
			ngw.m_enable = true;						//デフォルトは有効
			// Sequence numbers are renumbered after every add and delete so they stay in list
			// order.
			m_val.updateseqno();
			m_val.m_selected = ngw;						//今の編集対象を登録
			// The edit fields show the new entry at once, even though the grid selection is not
			// changed here.
			m_val.setbindingtarget(ngw);				//編集対象を作る定義を表示する
		}

		//==============================================================================
		//
		// 　イベント処理
		//
		//==============================================================================


		/// <summary>
		/// ＮＧワードリストの表示が変わったとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DG_LIST_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//newitemのときは通さない
			if (!(sender is DataGrid))
			{
				return;
			}
			// Skips events where the new selection is not a definition, such as a cleared
			// selection after a delete.
			if (!(((DataGrid)sender).SelectedItem is NGWORDDATA))
			{
				return;
			}
			//直前に選択してたものをバインドオブジェクトの内容で更新する。
			if (e.RemovedItems != null && e.RemovedItems.Count > 0 && e.RemovedItems[0] is NGWORDDATA)
			{
				NGWORDDATA oldselect = (NGWORDDATA)e.RemovedItems[0];
				// Edits in the shared fields are written back to the entry being left before the
				// fields are rebound; if this ran after setbindingtarget, the old entry would
				// receive the new entry's values.
				m_val.storefrombindingtarget(oldselect, false);
			}
			//選択が変わったので、バインド対象を変える
			if (m_val.m_selected != null)
			{
				// By this point the SelectedItem binding has already set m_selected to the newly
				// selected row.
				m_val.setbindingtarget(m_val.m_selected);
			}
		}

		/// <summary>
		/// ESCキーで閉じられるように
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Escape)
			{
				return;
			}
			// Goes through Window_Closing, so unsaved edits still prompt before the dialog closes.
			Close();
		}

		/// <summary>
		/// ウインドウがクローズするときに捕捉
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// When OK was pressed the edits are accepted, so no comparison is made and no prompt
			// is shown.
			if (!m_val.m_ok)
			{
				//編集中だったＮＧワードの処理
				if (m_val.m_selected != null)
				{
					// Stores the pending field edits first so the comparison below includes them.
					m_val.storefrombindingtarget(m_val.m_selected, false);
				}
				//編集中のものがあれば、保存するかどうか聞く
				bool changed = true;
				//件数が同じなら、同じかどうかを調べて同じなら閉じる
				if (m_val.m_ngwdef.m_list.Count == m_val.m_list.Count)
				{
					int i;
					for (i = 0; i < m_val.m_list.Count; i++)
					{
						if (!m_val.m_list[i].isequal(m_val.m_ngwdef.m_list[i], true))
						{
							break;
						}
					}
					// i reaches Count only when every pair matched, and this also holds for two
					// empty lists.
					if (i >= m_val.m_list.Count)
					{		//最後までヒットしなかったら、同じ情報だった
						changed = false;
					}
				}
				if (changed)
				{
					if (MessageBox.Show($"編集を破棄し、ダイアログを閉じますか", "z1v", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
					{
						// Cancelling keeps the dialog open and skips saving the window position.
						e.Cancel = true;
						return;
					}
				}
			}
			//ウインドウの座標の保存
			GENERAL.getwindowpos(this, ref App.Setting.m_ngwdialogpos);
		}

		/// <summary>
		/// 板別適用の全クリア
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTN_CLR_Click(object sender, RoutedEventArgs e)
		{
			if (m_val.m_selectedbbs == null)
			{
				return;
			}
			foreach (BOARDENABLELIST x in m_val.m_selectedbbs.m_list)
			{
				x.m_sw = false;
			}
		}

		/// <summary>
		/// 板別適用のリバース
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTN_REV_Click(object sender, RoutedEventArgs e)
		{
			if (m_val.m_selectedbbs == null)
			{
				return;
			}
			foreach (BOARDENABLELIST x in m_val.m_selectedbbs.m_list)
			{
				// Flips every board's switch; clear and reverse act only on the board list chosen
				// in the combo box.
				if (x.m_sw)
				{
					x.m_sw = false;
				}
				else
				{
					x.m_sw = true;
				}
			}
		}

		/// <summary>
		/// 追加ボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTN_ADD_Click(object sender, RoutedEventArgs e)
		{
			//反映ボタンで登録するが、そのあと新規にすると使われないので、先に登録を行う。
			NGWORDDATA ngw = m_val.m_selected;
			if (ngw != null)
			{
				// Stores edits to the current entry before newdata() rebinds the fields to the new
				// one; without this they would be lost.
				m_val.storefrombindingtarget(ngw, false);
			}
			//新規追加
			newdata();
		}

		/// <summary>
		/// 削除ボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTN_DEL_Click(object sender, RoutedEventArgs e)
		{
			NGWORDDATA ngw = m_val.m_selected;
			if (ngw == null)
			{
				return;
			}
			//削除の確認ダイアログ
			if (MessageBox.Show("[" + ngw.m_title + "]を削除します\nよろしいですか", "z1v", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
			{
				return;
			}
			// Removed by reference, so the list must still contain the same object that m_selected
			// points to.
			m_val.m_list.Remove(ngw);		//定義を削除
			m_val.updateseqno();
			m_val.m_selected = null;		//今の編集対象を削除
			// Resets the edit fields so they are no longer bound to the deleted entry.
			m_val.clear();					//編集欄をクリアする
		}

		/// <summary>
		/// OKボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
			//編集中だったＮＧワードの処理
			if (m_val.m_selected != null)
			{
				// Writes back the entry being edited, since field edits are not stored until the
				// selection changes or this step runs.
				m_val.storefrombindingtarget(m_val.m_selected, false);
			}
			// Must be set before Close() so that Window_Closing skips the discard prompt.
			m_val.m_ok = true;
			Close();
		}

		/// <summary>
		/// Cancel
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			// With m_ok false, closing still prompts if the list differs from m_ngwdef.
			m_val.m_ok = false;
			Close();
		}
	}

	// Value Converter

	/// <summary>
	/// 置きかえ句が有効かどうかのConverter
	/// </summary>
	public class CONVERTER_CMB_REPL_ISENABLED : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// 置きかえ句が有効な条件
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 置きかえであれば有効
			if ((int)value==NGWORD.PROCESS_REPLACE)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 参考：逆変換は今回は使いません
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 使わない
			return value;
		}
	}

	/// <summary>
	/// 置きかえ句の文字色のConverter
	/// </summary>
	public class CONVERTER_TBX_REPL_TXTCOLOR : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// 置きかえ句が有効な条件
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 置きかえであれば有効
			if ((int)value== NGWORD.PROCESS_REPLACE)
			{
				return Brushes.Black;
			}
			else
			{
				return Brushes.Gray;
			}
		}

		/// <summary>
		/// 参考：逆変換は今回は使いません
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 使わない
			return value;
		}
	}


	/// <summary>
	/// 適用部分がHN・日時・ID・メールに入っていればチェックOnにする
	/// </summary>
	public class CONVERTER_CHK_ID_ISCHECKED : System.Windows.Data.IValueConverter
	{
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 適用部分判定
			ushort tgtpart = (ushort)value;
			// Mask 48 tests two bits (16 | 32), so the box is checked if either part is set.
			ushort partid = 48;
			if ((tgtpart & partid) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 参考：逆変換は今回は使いません
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 使わない
			return value;
		}
	}


	/// <summary>
	/// 適用部分が板名に入っていればチェックOnにする
	/// </summary>
	public class CONVERTER_CHK_BOARDNAME_ISCHECKED : System.Windows.Data.IValueConverter
	{
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 適用部分判定
			ushort tgtpart = (ushort)value;
			if ((tgtpart & NGWORD.PLACE_BOARDNAME) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 参考：逆変換は今回は使いません
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 使わない
			return value;
		}
	}

	/// <summary>
	/// 適用部分が書き込みに入っていればチェックOnにする
	/// </summary>
	public class CONVERTER_CHK_RES_ISCHECKED : System.Windows.Data.IValueConverter
	{
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 適用部分判定
			ushort tgtpart = (ushort)value;
			if ((tgtpart & NGWORD.PLACE_WRITERES) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 参考：逆変換は今回は使いません
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 使わない
			return value;
		}
	}

	/// <summary>
	/// 選択しているものがなければ削除ボタンを押せなくする
	/// </summary>
	public class CONVERTER_BTN_REMOVE_ISENABLED : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// 選択しているものがなければ削除ボタンを押せなくする
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// SelectedIndex is -1 when nothing is selected, which disables the delete button.
			if ((int)value < 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// 参考：逆変換は今回は使いません
		/// </summary>
		/// <param name="value"></param>
		/// <param name="type"></param>
		/// <param name="Parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// 使わない
			return value;
		}
	}
}
