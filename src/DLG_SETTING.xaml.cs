/*
 * Application settings dialog that edits a shared DLG_SETTING_VAL object in place, since that
 * object is also the WPF DataContext for the bound controls. Folder and browser paths come from
 * WinForms browse dialogs or from drag-and-drop onto stack panels, and each is written straight
 * into the matching m_val field. The ID colour list is edited through add, delete and reset
 * buttons, and it is re-sorted after each add. OK checks the proxy settings before setting
 * m_val.m_ok; every way of closing goes through Window_Closing, which writes the window geometry
 * back to m_val.m_pos.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace talrinix
{
	/// <summary>
	/// DLG_SETTING.xaml の相互作用ロジック
	/// </summary>
	public partial class DLG_SETTING : System.Windows.Window
	{
		MainWindow			m_parent;
		/// <summary>
		/// Owned by the caller and changed in place, so edits stay visible there even when the
		/// dialog is cancelled; only m_ok tells OK apart from Cancel.
		/// </summary>
		DLG_SETTING_VAL		m_val;            //パラメータ

		/// <summary>
		/// Tags for which m_val folder field a browse button fills; TYPE_NONE marks an unknown
		/// button.
		/// </summary>
		const int			TYPE_NONE = 0;          //フォルダ種別なし
		const int			TYPE_LOGDIR = 1;        //ログ格納先
		const int			TYPE_TMPDIR = 2;        //作業フォルダ
		const int			TYPE_SETTINGDIR = 3;    //設定ファイル保存先

		/// <summary>
		/// Static choice lists shared by every dialog instance; each entry pairs the stored integer
		/// with its label, so 0 means delete and 1 means move to the recycle bin.
		/// </summary>
		public static List<INTSTRING>	m_delloglist = new List<INTSTRING>(){new INTSTRING(0,"削除する"),new INTSTRING(1,"ごみ箱に移動する")};
		public static List<INTSTRING>	m_anchortomaxlist = new List<INTSTRING>(){new INTSTRING(0,"最大値を登録する"),new INTSTRING(1,"登録を行わない")};


		//コンストラクタ
		public DLG_SETTING(MainWindow parent, DLG_SETTING_VAL val)
		{
			m_parent = parent;
			m_val = val;
			// Set before InitializeComponent so bindings declared in XAML resolve against m_val as
			// they are created.
			this.DataContext = m_val;
			InitializeComponent();

			//位置の設定
			Left = m_val.m_pos.X;
			// Restores the geometry that savepos stored the last time the dialog closed.
			Top = m_val.m_pos.Y;
			this.Width = m_val.m_pos.Width;
			this.Height = m_val.m_pos.Height;

			//選択肢の設定
			CMB_DELLOG.ItemsSource = m_delloglist;
			// The banner and ID colour lists are m_val's own collections, so edits through these
			// controls change the caller's data directly.
			CMB_BANNER_TARGETBBS.ItemsSource = m_val.m_ignorebannerlist;
			CBX_ANCHORTOMAX.ItemsSource = m_anchortomaxlist;
			LV_IDCOLOR.ItemsSource = m_val.m_idcolorlist;

			GRID_ANCHORTOMAX.ToolTip = "それぞれのレスのアンカー元判定の際、アンカーだらけのレスを除外します";


			Title = "アプリ設定";                        //タイトル
		}


		//ダイアログを終了する
		void closedialog()
		{
			this.Close();
		}

		//ダイアログの位置を保存
		void savepos()
		{
			// Values are truncated to int, so fractional WPF sizes lose their fraction.
			m_val.m_pos.X = (int)Left;
			m_val.m_pos.Y = (int)Top;
			m_val.m_pos.Width = (int)Width;
			m_val.m_pos.Height = (int)Height;
		}

		//IDの個数順に並べ替え、個数が負のものは後にまわす
		void sortidcount()
		{
			// Sentinel that pushes negative counts to the end of the ascending sort and is then
			// turned back into -1; for counts 3, -1, 2 the sort gives 2, 3, 9999999, which is
			// restored as 2, 3, -1.
			int minusnumber = 9999999;
			// The copy holds the same item references, so the sentinel writes below also change
			// the items in m_idcolorlist.
			List<IDCOLORDATA> list = new List<IDCOLORDATA>(m_val.m_idcolorlist);
			foreach(IDCOLORDATA d in list)
			{
				if(d.m_count < 0)
				{
					d.m_count = minusnumber;
				}
			}
			list.Sort(
				(a, b) =>
				{
					// Subtraction gives an ascending order; the counts stay far below int
					// overflow, so the difference is safe as a comparer result.
					return a.m_count - b.m_count;
				}
			);
			foreach(IDCOLORDATA d in list)
			{
				if(d.m_count == minusnumber)
				{
					d.m_count = -1;
				}
			}

			// The bound collection is refilled with copies in sorted order so the ListView shows
			// the new order.
			m_val.m_idcolorlist.Clear();
			foreach(IDCOLORDATA d in list)
			{
				m_val.m_idcolorlist.Add(new IDCOLORDATA(d));
			}
		}

		//OKボタンを押した
		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
			// A proxy URL is required only when its checkbox is on; an empty URL keeps the dialog
			// open with m_ok unchanged.
			if(m_val.m_useproxyr)
			{
				if(m_val.m_proxyurlr == null || m_val.m_proxyurlr.Length == 0)
				{
					MessageBox.Show("読み込みプロクシを設定してください", "z1v");
					return;
				}
			}
			if(m_val.m_useproxyw)
			{
				if(m_val.m_proxyurlw == null || m_val.m_proxyurlw.Length == 0)
				{
					MessageBox.Show("書き込みプロクシを設定してください", "z1v");
					return;
				}
			}

			// The flag the caller can read after the dialog closes to tell OK apart from Cancel.
			m_val.m_ok = true;
			closedialog();
		}

		//CANCELボタンを押した
		private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			m_val.m_ok = false;
			closedialog();
		}

		//フォントボタンを押した
		//フォントは、System.Drawing.Font で初期化しないと駄目なので、
		//Winform用のライブラリに任せる。
		private void BTN_FONT_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
			fd.ShowDialog();
		}

		//終了する
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs on every close path, including OK, Cancel and Escape, so the geometry is always
			// saved.
			savepos();                                   //ダイアログの位置を保存
		}

		//キーを押した
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Escape)                      //[ESC]
			{
				// Escape closes without touching m_ok.
				closedialog();
			}
		}

		//テキストボックスにドロップできるようにする
		private void TXT_PreviewDragOver(object sender, DragEventArgs e)
		{
			if(e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Marking the drag event handled lets file drops reach controls, such as text
				// boxes, that would otherwise handle the drag themselves.
				e.Handled = true;
			}
		}

		//参照ボタンが押された
		private void BTN_DIR_Click(object sender, RoutedEventArgs e)
		{
			if(!(sender is Button))
			{
				return;
			}

			string					title;
			string					path;
			int						type;

			// The button's XAML name chooses the target field, so a new browse button needs a case
			// here and in the second switch below.
			switch(((Button)sender).Name)
			{
			case "BTN_LOGDIR":
				type = TYPE_LOGDIR;
				title = "ログ格納先フォルダの選択";
				path = m_val.m_logdir;
				break;

			case "BTN_TMPDIR":
				type = TYPE_TMPDIR;
				title = "作業フォルダの選択";
				path = m_val.m_tmpdir;
				break;

			case "BTN_SETTINGDIR":
				type = TYPE_SETTINGDIR;
				title = "設定ファイル保存先フォルダの選択";
				path = m_val.m_settingdir;
				break;

			default:
				title = "";
				path = "";
				type = TYPE_NONE;
				MessageBox.Show("フォルダのストア先が見つかりません", "z1v");
				return;
			}

			if(path == null || path.Length == 0)
			{
				// An empty stored path starts the browser at the application folder.
				path = App.m_appdir;  //アプリの実行場所に設定する
			}

			if(type == TYPE_NONE)
			{
				return;
			}

			//フォルダを開く
			System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
			fb.Description = title;
			fb.SelectedPath = path;
			fb.ShowNewFolderButton = true;
			if(fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The chosen path is passed through GENERAL.pathaddbackslash before storing, as
				// the folder drop handler also does.
				path = GENERAL.pathaddbackslash(fb.SelectedPath);
				switch(type)
				{
				case TYPE_LOGDIR:
					m_val.m_logdir = path;
					break;
				case TYPE_TMPDIR:
					m_val.m_tmpdir = path;
					break;
				case TYPE_SETTINGDIR:
					m_val.m_settingdir = path;
					break;
				}
			}
			fb = null;
		}

		//外部ブラウザ
		private void BTN_EXTBROWSER_Click(object sender, RoutedEventArgs e)
		{
			string filename, dirname;
			if(m_val.m_extbrowserpath == null || m_val.m_extbrowserpath.Length == 0)
			{
				filename = "";
				dirname = @"c:\";
			}
			else
			{
				// The existing browser path is split so the dialog opens in its folder with its
				// file name preselected; with no path it starts at c:\ instead.
				dirname = System.IO.Path.GetDirectoryName(m_val.m_extbrowserpath);
				filename = System.IO.Path.GetFileName(m_val.m_extbrowserpath);
			}

			GENERAL.EXTDETAIL ed = new GENERAL.EXTDETAIL();
			string tmpdetail;
			// A return value of 0 is taken as success and the system description for .exe becomes
			// the filter label; otherwise, or when that text is blank, a fixed label is used.
			if(GENERAL.getextinfo(".exe", ed) == 0)
			{
				tmpdetail = ed.m_detail;
			}
			else
			{
				tmpdetail = "";
			}
			if(tmpdetail == null || tmpdetail.Trim().Length == 0)
			{
				tmpdetail = "実行ファイル";
			}
			System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
			fd.AddExtension = false;
			fd.CheckFileExists = true;
			fd.CheckPathExists = true;
			fd.DefaultExt = ".exe";
			fd.FileName = filename;
			fd.Filter = tmpdetail + "(*.exe)|*.exe|全てのファイル(*.*)|*.*";
			fd.FilterIndex = 0;
			fd.InitialDirectory = dirname;
			fd.Multiselect = false;
			fd.ShowHelp = false;
			fd.Title = "外部ブラウザの指定";

			if(fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				m_val.m_extbrowserpath = fd.FileName;
			}
			fd = null;
		}
        
        //ディレクトリをドロップした
        //どこにドロップされたか判らないので、パラメーターで判定する
        private void SP_DIR_Drop(object sender, DragEventArgs e)
        {
            if(!(sender is StackPanel))
            {
                return;
            }
            
            if(e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The drop can hold many items; the first one that is an existing directory is
                // used and the rest are ignored.
                string[] dropfiles = (string[])e.Data.GetData(DataFormats.FileDrop);  //ファイル一覧が入る 
                string path = null;
                foreach( string p in dropfiles)
                {
                    if(System.IO.Directory.Exists(p))
                    {
                        path = p;
                        break;
                    }
                }
                
                if(path == null)
                {
                    MessageBox.Show("ドロップされたアイテムはフォルダではありません", "z1v");
                    return;
                }
                path = GENERAL.pathaddbackslash(path);
                
                // The panel's XAML name picks which m_val folder field receives the dropped path.
                switch(((StackPanel)sender).Name)
                {
                case "SP_LOGDIR":
                    m_val.m_logdir = path;
                    break;
                    
                case "SP_TMPDIR":
                    m_val.m_tmpdir = path;
                    break;
                    
                case "SP_SETTINGDIR":
                    m_val.m_settingdir = path;
                    break;
                    
                default:
                    MessageBox.Show("フォルダのストア先が見つかりません", "z1v");
                    return;
                }
            }
        }
        
        //外部ブラウザ用
        private void SP_EXTBROWSER_Drop(object sender, DragEventArgs e)
        {
            if(!(e.Data.GetDataPresent(DataFormats.FileDrop)))
            {
                return;
            }
            
            string[] dropfiles = (string[])e.Data.GetData(DataFormats.FileDrop);  //ファイル一覧が入る 
            string path = null;
            foreach( string p in dropfiles)
            {
                // The first existing file whose extension is .exe in any letter case is taken;
                // other dropped items are ignored.
                if(System.IO.File.Exists(p) && System.IO.Path.GetExtension(p).ToLower()==".exe")
                {
                    path = p;
                    break;
                }
            }
            
            if(path == null)
            {
                MessageBox.Show("実行ファイルをドロップしてください", "z1v");
                return;
            }
            
            m_val.m_extbrowserpath = path;
        }
        
		//バナー画像の選択
		private void BTN_BANNER_ALL_Click(object sender, RoutedEventArgs e)
		{
			// m_bannerlistselected is null when no board is selected in the banner combo box, and
			// then the button does nothing.
			if(m_val.m_bannerlistselected == null)
			{
				return;
			}
			// Sets the switch on every entry of the selected board's list; the clear button below
			// does the reverse.
			foreach(BOARDENABLELIST d in m_val.m_bannerlistselected.m_list)
			{
				d.m_sw = true;
			}
		}

        //バナー画像の選択解除
        private void BTN_BANNER_CLEAR_Click(object sender, RoutedEventArgs e)
        {
            if(m_val.m_bannerlistselected == null)
            {
                return;
            }
            foreach(BOARDENABLELIST d in m_val.m_bannerlistselected.m_list)
            {
                d.m_sw = false;
            }
        }
        
		//idカラーデータ消去
		private void BTN_IDCOLORDEL_Click(object sender, RoutedEventArgs e)
		{
			if(LV_IDCOLOR.SelectedItem == null)
			{
				return;
			}
			if(!(LV_IDCOLOR.SelectedItem is IDCOLORDATA))
			{
				return;
			}
			IDCOLORDATA color = (IDCOLORDATA)LV_IDCOLOR.SelectedItem;

			// The confirmation defaults to No, so pressing Enter keeps the entry.
			if(MessageBox.Show("この設定を消去しますか", "z1v", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
			{
				return;
			}
			m_val.m_idcolorlist.Remove(color);
		}

		//idカラーデータ追加
		private void BTN_IDCOLORNEW_Click(object sender, RoutedEventArgs e)
		{
			IDCOLORDATA color = new IDCOLORDATA();

			if(m_val.m_idcolorlist.Count > 0)
			{
				// The list stays sorted, so the last entry usually holds the largest count and the
				// new entry proposes one more; if the last entry is a negative count of -1, the
				// proposal becomes 0.
				color.m_count = m_val.m_idcolorlist[m_val.m_idcolorlist.Count - 1].m_count + 1;
			}
			else
			{
				color.m_count = 2; //1人しか見つからなかったパターンはないであろうと
			}
            
			// The constructor shows the entry dialog, which fills color, and color.m_ok is read
			// afterwards to see whether it was confirmed.
			new DLG_NEWIDCOLOR(m_parent, this, m_val, color);
			if(!color.m_ok)
			{
				return;
			}
			// A copy is added so that later edits of color cannot reach the list, and the list is
			// then re-sorted into count order.
			m_val.m_idcolorlist.Add(new IDCOLORDATA(color));
			sortidcount();
   		}
    
		//idカラーデータ初期化
		private void BTN_IDCOLORINI_Click(object sender, RoutedEventArgs e)
		{
			if(MessageBox.Show("設定を初期化しますか", "z1v", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
			{
				return;
			}

			// Refills the bound list in place using m_idcolormax, so the ListView updates without
			// a new ItemsSource.
			SETTING_DATA.initidcolor(m_val.m_idcolorlist, m_val.m_idcolormax);
		}
	}
}
