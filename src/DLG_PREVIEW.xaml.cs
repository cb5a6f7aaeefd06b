/*
 * Shows a preview window next to a RESWRITE editor and shares its VAL_RESWRITE values. The
 * window's size and position are read from App.Setting.m_previewpos at open and written back on
 * close. When the user closes it, m_val.m_preview is cleared and the parent's clearprevuc is
 * called; when the parent closes it through closewindow, that step is skipped. Key shortcuts act
 * on the parent: Ctrl+P closes, Alt+G toggles sage, and Ctrl+Enter calls writeexec.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace talrinix {
	/// <summary>
	/// RESWRITEで呼び出されるプレビューダイアログ
	/// </summary>
	public partial class DLG_PREVIEW : Window {

		private RESWRITE m_parent;
		private VAL_RESWRITE m_val;
		/// <summary>
		/// Set only by closewindow, so Window_Closing can tell a close from the parent apart from
		/// one by the user.
		/// </summary>
		private bool m_closefromparent;

		//==============================================================================
		//
		// 　コンストラクタ・初期化処理
		//
		//==============================================================================

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="val"></param>
		public DLG_PREVIEW(RESWRITE parent, VAL_RESWRITE val) {
			InitializeComponent();

			m_parent = parent;
			m_val = val;
			m_closefromparent = false;

			// The saved rectangle goes through adjustinscreen with 300 and 300 as further
			// arguments, and the returned rectangle sets both position and size.
			Int32Rect r = GENERAL.adjustinscreen(App.Setting.m_previewpos, 300, 300);
			Left = r.X;
			Top = r.Y;
			this.Width = r.Width;
			this.Height = r.Height;

			//ウインドウタイトル
			Title = "プレビュー";
		}

		//==============================================================================
		//
		// 　処理系
		//
		//==============================================================================

		/// <summary>
		/// 親側から送られてきたらウインドウを閉じる
		/// </summary>
		public void closewindow() {
			// Must be set before Close, because Close raises Window_Closing, which reads this
			// flag.
			m_closefromparent = true;
			Close();
		}
		
		//==============================================================================
		//
		// 　イベント処理
		//
		//==============================================================================

		/// <summary>
		/// ウインドウがクローズするときに捕捉
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

			//座標を記録
			App.Setting.m_previewpos.X = (int)Left;
			App.Setting.m_previewpos.Y = (int)Top;
			App.Setting.m_previewpos.Width = (int)Width;
			App.Setting.m_previewpos.Height = (int)Height;

			//自分で閉じるとき
			if (m_closefromparent == false) {
				// Only on a user close is the shared preview flag cleared and the parent notified.
				m_val.m_preview = false;
				m_parent.clearprevuc();
			}
		}

		/// <summary>
		/// Ctrl-Pでもウインドウを閉じられるように
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_KeyDown(object sender, KeyEventArgs e) {
			//'p'キー
			if (e.Key == Key.P) {
				//'ctrlキー'プレビューを閉じる
				if (GENERAL.isctrl() == true) {
					Close();
					e.Handled = true;
					return;
				}
			//'g'キー
			} else if ((e.Key == Key.System ? e.SystemKey : e.Key) == Key.G) {	// Altを押していると Key.System で届く
				//'altキー'sage入力欄へのショートカット
				if (GENERAL.isalt() == true) {
					// Alt+G flips m_sage on the shared value object and leaves the preview open.
					if (m_val.m_sage == true) {
						m_val.m_sage = false;	//sage解除
					} else {
						m_val.m_sage = true;	//sage
					}
				}
			//'enter'キー
			} else if (e.Key == Key.Return) {
				//'ctrlキー'書き込む
				if (GENERAL.isctrl() == true) {
					m_parent.writeexec();
				}
			}
		}
	}
}
