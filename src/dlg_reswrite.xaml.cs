using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Interop;

namespace talrinix {
	/// <summary>
	/// res書き込みダイアログ
	/// </summary>
	public partial class DLG_RESWRITE : Window {
		// 親クラス
		private RESWRITE		m_parent;
		// 値
		private VAL_RESWRITE	m_val;
		// バナー表示
		private IMGVIEW			m_banner;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="parent">親クラス</param>
		/// <param name="val">書き込み要求</param>
		public DLG_RESWRITE(RESWRITE parent , VAL_RESWRITE val) {
			InitializeComponent();

			m_parent		= parent;
			m_val			= val;
			// The checkboxes and the reply text bind to fields of m_val, so it must be the data
			// context before the window is shown.
			DataContext		= m_val;
			LV_SENDLOG.ItemsSource	= m_val.m_sendhist.m_sendres;
			CMB_HN.ItemsSource		= m_val.m_hnhist;
			CMB_MAIL.ItemsSource	= m_val.m_mailhist;

			m_banner	= new IMGVIEW(this , null);
			BANNERINFO info = new BANNERINFO();
			string bannerfn = val.m_boardconfig.pickbanner(info);
			// The browser is sized to the banner height plus a 40 pixel margin, for example a 60
			// pixel banner gives 100.
			WB_BANNER.Height = info.m_filexdyd.Height + 40;
			m_banner.loadimage(bannerfn);

			string wtitle;
			// A reply shows the thread title and board name; a new thread shows only the board.
			if (!m_val.m_isnewthread) {
				string boardname;
				string threadtitle;
				threadtitle = NGWORD.ngwtitle(m_val.m_title , m_val.m_bbsname , true);
				threadtitle += " / ";
				boardname = App.m_boardclass.getboardnamebyid(m_val.m_boardid , m_val.m_bbsname , true , true);
				wtitle = "書き込み : " + threadtitle + boardname;
			} else {
				string boardname;
				boardname = App.m_boardclass.getboardnamebyid(m_val.m_boardid , m_val.m_bbsname , true , true);
				wtitle = "新規スレッド @" + boardname;
			}
			Title			= wtitle;

			LB_MAXCHR.Text	= "文字バイト数";
			LB_MAXLINE.Text	= "行数";

			// カレントページ設定
			TI_RES.Header			= "書き込み";
			TB_NAME.Text			= "名前：";
			CHK_SAVEHN.Content		= "このハンドルを保存";
			TB_MAIL.Text			= "メール";
			CHK_SAGE.Content		= "SAGE";
			BTN_WRITE.Content		= "書き込み";

			// 書き込みログ
			TI_LOG.Header			= "書き込みログ";
			TB_SEARCH.Text			= "検索文字列";
			BTN_UP.Content			= "↑";
			BTN_DW.Content			= "↓";
			CHK_REGULAR.Content		= "正規検索";

			// 看板
			TI_SETTING.Header		= "板設定と看板";

			switch (val.m_bbsname) {
				case "2ch.sc": {
					TXT_BBS.Foreground	= Brushes.Blue;
					break;
				}
				case "open2ch": {
					TXT_BBS.Foreground	= Brushes.Green;
					break;
				}
				// Boards other than the two listed still get the name text, but it is drawn
				// transparent.
				default: {
					TXT_BBS.Foreground	= Brushes.Transparent;
					break;
				}
			}
			TXT_BBS.FontWeight	= FontWeights.Bold;
			TXT_BBS.Text		= NGWORD.ngwbbsname(val.m_bbsname);


			// When preview was on at the last close, the preview window is reopened together with
			// the dialog.
			if (m_val.m_preview) {
				// プレビューモード
				m_parent.openpreviewwindow();
			}

			// ウィンドウ位置
			Int32Rect pos = GENERAL.adjustinscreen(App.Setting.m_writepos , 600 , 400);
			Left		= pos.X;
			Top			= pos.Y;
			Width		= pos.Width;
			Height		= pos.Height;

			if (!m_val.m_isnewthread) {
				BTN_WRITE.ToolTip	= "書き込みを行います\n([CTRL]+[RETURN]でも書き込み可能)";
				BTN_WRITE.Content	= "書き込み";
			} else {
				BTN_WRITE.ToolTip	= "新規スレッドを立てます\n([CTRL]+[RETURN]でも書き込み可能)";
				BTN_WRITE.Content	= "スレ立て";
			}

			TBX_RES.Focus();
		}

		/// <summary>
		/// ウィンドウを閉じる
		/// </summary>
		/// <param name="forceclose">強制終了</param>
		public void closewindow(bool forceclose) {
			// This flag is set before Close so that Window_Closing skips the discard confirmation.
			// The banner image and the preview window are released there, once the close goes ahead.
			m_val.m_forceclose	= forceclose;
			Close();
		}

		/// <summary>
		/// ウィンドウロード完了
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void WINDOW_Loaded(object sender , RoutedEventArgs e) {
			// Thread pane buttons are refreshed on open and again on close.
			App.m_threadpane.updateuibutton(false);
			// A null caption with id 0 adds a separator; each entry goes to the top of the menu.
			GENERAL.addtitlebarmenu(this , null , 0);
			GENERAL.addtitlebarmenu(this , "ウィンドウ初期化(位置とサイズ)" , MENU_INITPOSSIZE);
			GENERAL.addtitlebarmenu(this , "ウィンドウ初期化(位置のみ)" , MENU_INITPOS);
		}

		/// <summary>
		/// ウィンドウプロシージャ登録
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);
			HwndSource s = PresentationSource.FromVisual(this) as HwndSource;
			if(s != null) s.AddHook(wndproc);
		}

		/// <summary>
		/// メニュー選択
		/// </summary>
		private const uint		MENU_INITPOS				= 0x4000;
		private const uint		MENU_INITPOSSIZE			= 0x4001;

		/// <summary>
		/// メニュー選択
		/// </summary>
		private IntPtr wndproc(IntPtr hwnd , int msg , IntPtr wParam , IntPtr lParam , ref bool handled) {
			switch (msg) {
				case 0x0112: {
					// WM_SYSCOMMAND
					switch ((uint)wParam.ToInt32()) {
						case MENU_INITPOS: {
							Left			= 0;
							Top				= 0;
							break;
						}
						case MENU_INITPOSSIZE: {
							Left			= 0;
							Top				= 0;
							// The reset size is 400 wide by 600 tall, unlike the 600 by 400 used
							// for the default in the constructor.
							Width			= 400;
							Height			= 600;
							break;
						}
					}
					break;
				}
			}
			// Returning zero without setting handled lets the default processing still run for
			// every message.
			return IntPtr.Zero;
		}

		/// <summary>
		/// ウィンドウを閉じる
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void Window_Closing(object sender , CancelEventArgs e) {
			// 確認ダイアログ
			if (!(m_val.m_ok || m_val.m_forceclose)) {
				if (null != m_val.m_res && 0 < m_val.m_res.Length) {
					if (MessageBoxResult.No == GENERAL.confirm("書き込みを中止しますか" , "z1v" , MessageBoxResult.No , MessageBoxButton.YesNo , MessageBoxImage.None)) {
						e.Cancel		= true;
						return;
					}
				}
			}

			// 閉じると決まってから看板とプレビューを解放する
			m_banner.releaseimage();
			m_parent.closepreviewwindow();

			// ウィンドウ位置とサイズ
			App.Setting.m_writepos.X		= (int)Left;
			App.Setting.m_writepos.Y		= (int)Top;
			App.Setting.m_writepos.Width	= (int)Width;
			App.Setting.m_writepos.Height	= (int)Height;

			m_parent.onclosedialog(false);
			App.m_threadpane.updateuibutton(false);
			App.m_respane.settitle(App.m_respane.getselected());
		}

		/// <summary>
		/// ウィンドウを閉じた
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void Window_Closed(object sender, EventArgs e) {
			GENERAL.doevents(true);
		}

		/// <summary>
		/// プレビュー表示 click
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void CHK_PREVIEW_Click(object sender , RoutedEventArgs e) {
			if (true == CHK_PREVIEW.IsChecked) {
				m_parent.openpreviewwindow();
			} else {
				m_parent.closepreviewwindow();
			}
		}

		/// <summary>
		/// 書き込み実行
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void BTN_WRITE_Click(object sender , RoutedEventArgs e) {
			m_parent.writeexec();
		}

		/// <summary>
		/// キー入力 (Ctrl+P, Ctrl+Enter)  
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void Window_KeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.P: {
					// Ctrl+P toggles preview and keeps m_preview in step with the window, as the
					// checkbox click does.
					if (GENERAL.isctrl()) {
						if (m_val.m_preview) {
							m_parent.closepreviewwindow();
							m_val.m_preview	= false;
						} else {
							m_parent.openpreviewwindow();
							m_val.m_preview	= true;
						}
					}
					break;
				}
				case Key.Return: {
					if (GENERAL.isctrl()) {
						BTN_WRITE_Click(sender , null);
					}
					break;
				}
			}
		}

		/// <summary>
		/// sageメール  
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void Window_AccessKeyPressed(object sender , AccessKeyPressedEventArgs e) {
			if (e.Key == "G") {
				// Alt+G flips the bound SAGE flag directly, wherever the focus is.
				m_val.m_sage		= m_val.m_sage ? false : true;
			}
		}

		/// <summary>
		/// 書き込みログ検索↑  
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void BTN_UP_Click(object sender , RoutedEventArgs e) {
			// The search starts from the current selection, which is -1 when nothing is selected.
			int pos		= LV_SENDLOG.SelectedIndex;
			m_parent.searchsendlog(CMB_SEARCH.Text , true , m_val.m_regular , pos);
		}

		/// <summary>
		/// 書き込みログ検索↓  
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void BTN_DW_Click(object sender , RoutedEventArgs e) {
			int pos		= LV_SENDLOG.SelectedIndex;
			m_parent.searchsendlog(CMB_SEARCH.Text , false , m_val.m_regular , pos);
		}

		/// <summary>
		/// 書き込みログ検索キー入力  
		/// </summary>
		/// <param name="sender">イベントオブジェクト</param>
		/// <param name="e">引数</param>
		private void CMB_SEARCH_KeyDown(object sender , KeyEventArgs e) {
			if (e.Key != Key.Return) {
			    return;
			}
			int pos		= LV_SENDLOG.SelectedIndex;
			// Holding Shift while pressing Enter searches upward, as the up button does.
			m_parent.searchsendlog(CMB_SEARCH.Text , GENERAL.isshift() , m_val.m_regular , pos);
		}
	}
}
