/*
 * Hosts the main window of the z1v application. The constructor takes a named mutex so that only
 * one instance runs; if that fails it shows a message and closes. Otherwise startapp builds the
 * shared state on App in a fixed order (settings, NG words, send log, icons, panes), and closeapp
 * tears it down and writes settings unless m_dontsave is set. Menu handlers show, hide and focus
 * the AvalonDock panes, kept in step through m_panedic. A WndProc hook serves two items added to
 * the system menu that reset the window's position and size.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

using Xceed.Wpf.AvalonDock.Layout;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Media;

namespace talrinix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Full argument list from Environment.GetCommandLineArgs; element 0 is the executable
        /// path.
        /// </summary>
        public string [] m_cmdline;
        /// <summary>
        /// Mirrors the "initialise layout" menu check and is passed to SETTING.writesetting at
        /// close.
        /// </summary>
        public bool m_initlayout;

        private IntPtr m_hwnd;				// ウインドウハンドル
        private Mutex m_mutex;				// 多重起動判定用のミューテックスオブジェクト
        private bool m_abort;				// アプリ起動失敗判定フラグ
        private bool m_dontsave;			// 設定保存しないフラグ

        /// <summary>
        /// Kept in a field so the HwndSource the hook was added to stays referenced.
        /// </summary>
        private HwndSource hwndsrc;

        // インポートする関数の定義を行います
 	    [DllImport("user32.dll")]
	        private static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);
 	    [DllImport("user32.dll")]
	        private static extern int InsertMenu(IntPtr hMenu, uint uPosition,uint uFlags, uint IDNewItem, string lpNewItem);
 	    [DllImport("user32.dll")]
	        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Maps each MENU_DISP item's Name to the ContentId of its pane; filled once by
        /// makepanedic.
        /// </summary>
        private  Dictionary<string, string> m_panedic = new Dictionary<string,string>();	// メニュー→ペイン

        /// <summary>
        /// Command IDs given to the system menu items; wndproc compares WM_SYSCOMMAND's wParam
        /// against these.
        /// </summary>
        private const uint MENU_INITPOS = 0x4000;
        private const uint MENU_INITPOSSIZE = 0x4001;

        /// <summary>
        /// Tag values of the folder menu items, matched in MENU_TOOL_FOLDER_Click.
        /// </summary>
        public const string MENU_APPDIR = "MENU_APPDIR";
        public const string MENU_RESDIR = "MENU_RESDIR";
        public const string MENU_TMPDIR = "MENU_TMPDIR";
        public const string MENU_LOGDIR = "MENU_LOGDIR";
        public const string MENU_SETDIR = "MENU_SETDIR";

        public MainWindow()
        {
	        bool f;
            string s = null;

	        try  {
		        // Requests initial ownership of the mutex named "z1v"; f comes back false when
		        // another process already created it, which is treated as a second launch.
		        m_mutex = new Mutex(true, "z1v", out f);
	        } catch(System.Exception e)  {
		        // A failed check also counts as a second launch, but s is set so the error text
		        // replaces the "already running" message.
		        f = false;
		        s = "多重起動の判定に失敗しました\n";
		        s += "アプリを終了します\n";
		        s += '\n' + e.Message + '\n' + e.GetType();
	        }
	        if(!f)  {
		        if(s == null)  {
			        s = "既に起動中です\n";
			        s += "この起動は中止します";
		        }
		        MessageBox.Show(s, "z1v");
		        // Tells Window_Closing to skip closeapp, since startapp never ran and the App
		        // panes do not exist.
		        m_abort = true;
		        Close();
		        return;
	        }
            InitializeComponent();
            // Must run after InitializeComponent, because it reads named XAML elements such as the
            // menu items and the AV_ panes.
            startapp();
        }

        private void startapp()
        {
	        App.m_main = this;
            // Fixed Shift_JIS encoding shared through App by the code that reads and writes files.
            App.m_encoding = Encoding.GetEncoding("shift_jis");
            App.m_xmlns = new XmlSerializerNamespaces();
            // An empty prefix and namespace pair makes XmlSerializer omit the default xsi/xsd
            // namespace declarations.
            App.m_xmlns.Add(String.Empty, String.Empty);

	        m_initlayout = false;
            // Every debug switch starts off; updatedebugswmenu later copies these values to the
            // menu checks.
            for(int i = 0; i < App.m_debugsw.Length; i++)  App.m_debugsw[i] = false;

	        m_cmdline = Environment.GetCommandLineArgs();

            App.m_appdir = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            // Adds a trailing backslash so later concatenations such as appdir + "log\\" produce
            // valid paths, e.g. "dir" becomes "dir\".
            if(App.m_appdir[App.m_appdir.Length - 1] != '\\')  {
		        App.m_appdir += "\\";
	        }
	        // Settings must load first: the NG word, send log, resource and log paths below all
	        // come from App.Setting.
	        App.Setting = SETTING.readsetting(App.m_appdir);

            NGWORD.readngwordxml(App.Setting.m_settingdir + "ngword.xml");
            RESWRITE.readsendlogxml();
            string resdir = App.Setting.m_resdir;
            App.seticon(new IMAGESOURCEEX(resdir + "icon.png", @"res\icon.png"));

            ASSIST.init(resdir);

	        // initvar depends on both App.Setting and App.m_appdir, so it cannot move above the
	        // settings read.
	        initvar();
	        initmenubar();

	        Icon = (ImageSource)App.geticon();

	        // Saved geometry is applied here; the saved WindowState is applied later, in
	        // dockingManager_Loaded, once the layout has been restored.
	        this.Left = App.Setting.m_windowx0;
	        this.Top = App.Setting.m_windowy0;
	        this.Width = App.Setting.m_windowxd;
	        this.Height = App.Setting.m_windowyd;

            // Builds "z1v version 1.22a": 22 formatted with "D2" is "22", and PadLeft(2) leaves it
            // unchanged.
            Title = "z1v version " + 1 + '.' + 22.ToString("D2").PadLeft(2) + "a";

            readres();

            // Pane objects are created after readres so App.m_menuicon exists; the board list must
            // come before the NG word conversion below.
            App.m_statusbar = new STATUSBAR(this);
	        App.m_logpane = new LOG(this, WINDOW_LOG);
	        App.m_boardclass = new BOARDLIST(this, WINDOW_BOARD);
	        // NGワードの板指定は板一覧ができてから読み込んだ板リストに変換する
	        foreach(NGWORDDATA ngw in NGWORD.m_ngword.m_list)  ngw.converttoenableboard();
	        App.m_openhist = new OPENHIST(this, WINDOW_OPENLOG);
	        App.m_writehist = new WRITEHIST(this, WINDOW_SENDLOG);
	        App.m_threadpane = new THREADPANE(this, WINDOW_THREAD);
	        App.m_respane = new RESPANE(this, WINDOW_RES);
	        App.m_favpane = new FAVORITE(this, WINDOW_FAVORITE);
        }

        /// <summary>
        /// Returns false only when confirm is true and the user answers No (the default button);
        /// Window_Closing then cancels the close.
        /// </summary>
        private bool closeapp(bool confirm = false)
        {
            if ( confirm && MessageBox.Show("z1vを終了します。よろしいですか", "z1v",
                 MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.No ) return false;

            // Thread reading is stopped first, before the res and board panes it feeds are closed.
            App.m_boardclass.quitthreadread(null);
	        App.m_respane.close();
	        App.m_boardclass.close();

	        // Geometry and state are copied into App.Setting even when saving is skipped, but only
	        // writesetting persists them.
	        App.Setting.m_windowx0 = (int)this.Left;
	        App.Setting.m_windowy0 = (int)this.Top;
	        App.Setting.m_windowxd = (int)this.Width;
	        App.Setting.m_windowyd = (int)this.Height;
	        App.Setting.m_windowst = WindowState;
	        // Set by the Abort menu item so that favourites, send log, NG words, histories and
	        // settings are all left unwritten.
	        if(!m_dontsave)  {
		        App.m_favpane.close();
		        RESWRITE.writesendlogxml();
                NGWORD.writengwordxml(App.Setting.m_settingdir + "ngword.xml");

		        App.m_openhist.close();
		        App.m_writehist.close();

		        SETTING.writesetting(App.m_appdir, App.Setting, dockingManager, m_initlayout);
	        }

	        GENERAL.doevents(true);

	        return true;
        }

        private void initvar()
        {
	        // An empty or null log folder setting falls back to "log\" under the application
	        // folder.
	        if(App.Setting.m_logdir == null || App.Setting.m_logdir.Length == 0)  {
		        App.Setting.m_logdir = App.m_appdir + "log\\";
	        }

	        if(!Directory.Exists(App.Setting.m_logdir))  {
                MessageBox.Show("ログフォルダが見つかりません\n[" + App.Setting.m_logdir + "] を生成します", "z1v");
                try  {
                    Directory.CreateDirectory(App.Setting.m_logdir);
		        } catch(Exception e)  {
                    // A failed creation is only reported; startup goes on with the folder missing.
                    MessageBox.Show("ログフォルダの生成に失敗しました\n[" + App.Setting.m_logdir + "] \n" + e.Message, "z1v");
		        }
	        }
        }

        private void readres()
        {
	        App.m_menuicon = null;

	        // Loads the menu image from the resource folder; the second argument is the other path
	        // IMAGESOURCEEX is given for the same image.
	        App.m_menuicon = new IMAGESOURCEEX(App.Setting.m_resdir + "menu.png", @"res\menu.png");
        }

        private void initmenubar()
        {
            MENU_SETTING_SAVELAYOUT.IsChecked = App.Setting.m_laysave;
	        // Starts unchecked to match m_initlayout, which startapp sets to false.
	        MENU_SETTING_INITLAYOUT.IsChecked = false;
            MENU_DISP_BOARD.DataContext = AV_BOARD;
	        updatedebugswmenu();
        }

        private void updatedebugswmenu()
        {
	        // Indexes 0 through 9 must exist in App.m_debugsw; each check mirrors one switch.
	        MENU_HELP_DEBUG_0.IsChecked = App.m_debugsw[0];
	        MENU_HELP_DEBUG_1.IsChecked = App.m_debugsw[1];
	        MENU_HELP_DEBUG_2.IsChecked = App.m_debugsw[2];
	        MENU_HELP_DEBUG_3.IsChecked = App.m_debugsw[3];
	        MENU_HELP_DEBUG_4.IsChecked = App.m_debugsw[4];
	        MENU_HELP_DEBUG_5.IsChecked = App.m_debugsw[5];
	        MENU_HELP_DEBUG_6.IsChecked = App.m_debugsw[6];
	        MENU_HELP_DEBUG_7.IsChecked = App.m_debugsw[7];
	        MENU_HELP_DEBUG_8.IsChecked = App.m_debugsw[8];
	        MENU_HELP_DEBUG_9.IsChecked = App.m_debugsw[9];
        }

        /// <summary>
        /// Before the display menu opens, refreshes each item's check from the pane's current
        /// IsHidden state.
        /// </summary>
        private void MENU_DISP_onpreviewmenuclick(object sender, MouseEventArgs e)
        {
	        LayoutAnchorable anc;

            if ( m_panedic.Count == 0 ) makepanedic();
            foreach ( MenuItem m in MENU_DISP.Items )
            {
                // Each item in MENU_DISP needs an entry in m_panedic; an unregistered name throws
                // here, outside the try.
                string tag = m_panedic[m.Name];
	            try
                {
                    // Single throws when no pane, or more than one pane, has this ContentId; the
                    // catch then reports it and leaves the item's check unchanged.
                    anc = dockingManager.Layout.Descendents().OfType<LayoutAnchorable>().Single(p => p.ContentId == tag);
                }
                catch ( System.Exception err )
                {
                    anc = null;
                    MessageBox.Show("表示状態の取得エラー\n\n" + err.Message+ '\n' + err.GetType(), "z1v");
                }
                if ( anc != null ) m.IsChecked = !anc.IsHidden;
	        }
        }

        public void updatemenucheck()
        {
	        updatemenucheck(AV_BOARD, MENU_DISP_BOARD);
	        updatemenucheck(AV_FAVORITE, MENU_DISP_FAVORITE);
	        updatemenucheck(AV_SENDLOG, MENU_DISP_SENDLOG);
	        updatemenucheck(AV_OPENLOG, MENU_DISP_OPENLOG);
	        updatemenucheck(AV_THREAD, MENU_DISP_THREAD);
	        updatemenucheck(AV_RES, MENU_DISP_RES);
	        updatemenucheck(AV_LOG, MENU_DISP_LOG);
        }

        /// <summary>
        /// With change true the pane is toggled and the check takes the new visibility; otherwise
        /// the check just mirrors dst.IsHidden.
        /// </summary>
        public void updatemenucheck(LayoutAnchorable dst, MenuItem item, bool change = false)
        {
	        if(change)  {
		        item.IsChecked = togglewindow(dst.ContentId);
		        return;
	        }

	        if(!dst.IsHidden)  {
		        item.IsChecked = true;
	        } else  {
		        item.IsChecked = false;
	        }
        }

	    private void MENU_DISP_Click(object sender, RoutedEventArgs e)
	    {
            if ( !(sender is MenuItem) ) return;

            MenuItem mi = (MenuItem)sender;
            LayoutAnchorable anc;

			// Item names that match no pane are ignored.
			switch ( mi.Name )
			{
			case "MENU_DISP_BOARD":    anc = AV_BOARD;    break;
			case "MENU_DISP_FAVORITE": anc = AV_FAVORITE; break;
			case "MENU_DISP_OPENLOG":  anc = AV_OPENLOG;  break;
			case "MENU_DISP_SENDLOG":  anc = AV_SENDLOG;  break;
			case "MENU_DISP_THREAD":   anc = AV_THREAD;   break;
			case "MENU_DISP_RES":      anc = AV_RES;      break;
			case "MENU_DISP_LOG":      anc = AV_LOG;      break;
			default:                   anc = null;        break;
			}

            if ( anc != null ) updatemenucheck(anc, mi, true);
        }

        private void MENU_HELP_VERSION_Click(object sender, RoutedEventArgs e)
        {
            new DLG_ABOUT(this);
        }

		private void MENU_HELP_DEBUG_Click(object sender, RoutedEventArgs e)
		{
            MenuItem mn = (MenuItem)sender;
			int id = -1;
			// The header text "#0" to "#9" selects the switch index; any other header leaves id at
			// -1 and nothing changes.
			switch ( mn.Header.ToString() )
			{
			case "#0": id = 0; break;
			case "#1": id = 1; break;
			case "#2": id = 2; break;
			case "#3": id = 3; break;
			case "#4": id = 4; break;
			case "#5": id = 5; break;
			case "#6": id = 6; break;
			case "#7": id = 7; break;
			case "#8": id = 8; break;
			case "#9": id = 9; break;
			}
			if ( id < 0 ) return;
			App.m_debugsw[id] = !App.m_debugsw[id];
			mn.IsChecked = App.m_debugsw[id];
		}

		private void MENU_HELP_TEST_Click(object sender, RoutedEventArgs e)
		{
			THREADTAB thtab = null;
			THREADDATA thd = null;
			ulong datno = 0;

			// Reads the selected thread tab, then its selected thread, and looks that thread up
			// again by its dat number; a dat number of 0 counts as no selection.
			thtab = App.m_threadpane.getselected();
			if ( thtab == null ) return;

			thd = thtab.getselected();
			if ( thd == null ) return;
			datno = thd.getdatno();

			if ( thtab != null && datno != 0 )
			{
				THREADDATA pdat = thtab.searchthreadex(datno);
				if ( pdat == null )
				{
					// Shown when searchthreadex returns null for the dat number.
					MessageBox.Show("エラー", "z1v");
					return;
                }
				MessageBox.Show("thread : " + pdat.gettitle(), "z1v");
			}
		}

        private void WINDOW_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
	        m_hwnd = source.Handle;

            // Each InsertMenu call inserts at position 0, so the order from the top ends up:
            // position-only item, position-and-size item, separator.
            IntPtr hMenu = GetSystemMenu(m_hwnd, 0x0000);
            InsertMenu(hMenu, 0, 0x00000C00, 0, null);
            InsertMenu(hMenu, 0, 0x00000400, MENU_INITPOSSIZE, "ウィンドウ初期化(位置とサイズ)");
            InsertMenu(hMenu, 0, 0x00000400, MENU_INITPOS, "ウィンドウ初期化(位置のみ)");

            // Registers the menu-to-pane map once the window and its named elements exist.
            makepanedic();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if ( m_abort ) return;
            // Set before closeapp so that code watching App.m_requestquit sees that the
            // application is quitting.
            App.m_requestquit = true;
            if ( !closeapp() ) e.Cancel = true;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            App.m_respane.closepopup();
        }

        private void dockingManager_Loaded(object sender, RoutedEventArgs e)
        {
 	        // Restores the saved docking layout once the manager is loaded, then applies the saved
 	        // WindowState.
 	        SETTING.readlayout(App.Setting.m_settingdir, dockingManager, this);
	        WindowState = App.Setting.m_windowst;
       }

        private void MENU_FILE_CLOSE_Click(object sender, RoutedEventArgs e)
        {
	        // Clears the flag so a normal close saves everything, even if Abort was chosen
	        // earlier.
	        m_dontsave = false;
            Close();
        }

        private void MENU_FILE_ABORT_Click(object sender, RoutedEventArgs e)
        {
	        m_dontsave = true;
            Close();
        }

		private void MENU_KEYBOARD_BOARD_PANE_Click(object sender, RoutedEventArgs e)
		{
			AV_BOARD.IsSelected = true;	// 他のタブの裏にあれば前に出し、表示してからフォーカスする
			// Forces a layout pass so the newly selected pane is arranged before it is asked to
			// take focus.
			UpdateLayout();
			App.m_boardclass.focuspane();
		}

		private void MENU_KEYBOARD_BOARD_LIST_Click(object sender, RoutedEventArgs e)
		{
			AV_BOARD.IsSelected = true;
			UpdateLayout();
			App.m_boardclass.focuslist();
		}

		private void MENU_KEYBOARD_FAVORITE_PANE_Click(object sender, RoutedEventArgs e)
		{
			AV_FAVORITE.IsSelected = true;
			UpdateLayout();
			App.m_favpane.focuspane();
		}

		private void MENU_KEYBOARD_FAVORITE_LIST_Click(object sender, RoutedEventArgs e)
		{
			AV_FAVORITE.IsSelected = true;
			UpdateLayout();
			App.m_favpane.focuslist();
		}

        private void MENU_SETTING_LAYOUT_DEFAULT_Click(object sender, RoutedEventArgs e)
        {
            Stream st = null;
            try
            {
                // Reads the default layout embedded in the assembly; the call gives null when no
                // resource has this name.
                st = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("talrinix.res.layout.xml");
                if ( st == null ) MessageBox.Show("デフォルトレイアウトが見つかりません", "z1v");
            }
            catch ( Exception err )
            {
                st = null;
                MessageBox.Show("デフォルトレイアウトの取得に失敗しました\n\n" + err.Message+ '\n' + err.GetType(), "z1v");
            }
            if ( st == null ) return;

            SETTING.readlayout(st, dockingManager, this);
            // The stream is closed only after readlayout has finished with it.
            st.Close();
        }

        private void MENU_SETTING_LAYOUT_INIT_Click(object sender, RoutedEventArgs e)
        {
            // Only records the choice; it takes effect when closeapp passes m_initlayout to
            // writesetting.
            if ( MENU_SETTING_INITLAYOUT.IsChecked ) m_initlayout = true;
            else                                     m_initlayout = false;
        }

		private void MENU_SETTING_SAVELAYOUT_Click(object sender, RoutedEventArgs e)
		{
			if(MENU_SETTING_SAVELAYOUT.IsChecked)
                App.Setting.m_laysave = true;
			else
                App.Setting.m_laysave = false;
		}

        private void MENU_SETTING_NGWORD_Click(object sender, RoutedEventArgs e)
        {
            NGWORD.ngwdialog();
        }

        private void MENU_SETTING_OPTION_Click(object sender, RoutedEventArgs e)
        {
			// The dialog edits a working copy filled from the current settings, and the copy is
			// written back once the dialog closes.
			DLG_SETTING_VAL val = new DLG_SETTING_VAL();
			val.copyfromsetting();
			DLG_SETTING dlg = new DLG_SETTING(this, val);
			dlg.ShowDialog();
			val.copytosetting();
        }

        private void MENU_TOOL_FOLDER_Click(object sender, RoutedEventArgs e)
        {
            if ( !(sender is  MenuItem) ) return;
            MenuItem item = (MenuItem)sender;
            if ( !(item.Tag is string) ) return;

            string s = "";
            // The item's Tag picks which folder to open; an unknown tag, or an empty or null path,
            // does nothing.
            switch ( (string)item.Tag )
            {
            case MENU_APPDIR: s = App.m_appdir; break;
            case MENU_RESDIR: s = App.Setting.m_resdir; break;
            case MENU_TMPDIR: s = App.Setting.m_tmpdir; break;
            case MENU_LOGDIR: s = App.Setting.m_logdir; break;
            case MENU_SETDIR: s = App.Setting.m_settingdir; break;
            default: s = null; break;
            }
            if ( s == null || s.Length == 0 ) return;

            if ( !Directory.Exists(s) )
            {
                MessageBox.Show("対象フォルダが見つかりません", "z1v");
                return;
            }
            // Passes the folder path to Process.Start so the shell opens the folder.
            System.Diagnostics.Process.Start(s);
        }

		private void MENU_TOOL_GREP_Click(object sender, RoutedEventArgs e)
		{
			GREPVAL val = new GREPVAL();
			DLG_GREP dlg = new DLG_GREP(this, val);
			dlg.ShowDialog();
		}

        //---------------------------
        // WndProc OverRide処理
        //---------------------------
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

			// The HWND exists only from here on, so this is the earliest point where the hook can
			// be attached.
			hwndsrc = PresentationSource.FromVisual(this) as HwndSource;
			if ( hwndsrc != null ) {
				hwndsrc.AddHook(new HwndSourceHook(wndproc));
		    }
		}

        private IntPtr wndproc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg) {
            // Only the two custom system menu IDs are acted on; every message falls through with
            // handled left false, so default processing still runs.
            case 0x112: // WM_SYSCOMMAND
                switch ( (uint)wParam ) {
					case MENU_INITPOS:       // ウィンドウ位置だけ元に戻す
						this.Left = 0;
						this.Top = 0;
						break;
					case MENU_INITPOSSIZE:		// ウィンドウサイズと位置を戻す
						// Moves the window to the screen origin and gives it a 640 by 480 size.
						this.Left = 0;
						this.Top = 0;
						this.Width = 640;
						this.Height = 480;
						break;
					default:                  break;
                }
                break;
            }
            return IntPtr.Zero;
        }

		private bool togglewindow(string windowname)
		{
			bool ret = false;

			// Single throws when the ContentId is missing or duplicated, so callers get an
			// exception rather than a false return in that case.
			LayoutAnchorable win = dockingManager.Layout.Descendents().OfType<LayoutAnchorable>().
					Single(p => p.ContentId == windowname);
			if ( win == null ) return false;
			if ( win.IsHidden )
			{
				win.Show();
				ret = true;
			}
			else
			{
				// Returns the pane's new visibility: true after Show, false after Hide.
				win.Hide(true);
				ret = false;
			}
			return ret;
		}

        private void makepanedic()
        {
            // The guard makes repeat calls from Loaded and from the menu preview harmless; a
            // second Add of the same key would throw.
            if ( m_panedic.Count > 0 ) return;
            try
            {
                m_panedic.Add(MENU_DISP_BOARD.Name,    AV_BOARD.ContentId);
                m_panedic.Add(MENU_DISP_FAVORITE.Name, AV_FAVORITE.ContentId);
                m_panedic.Add(MENU_DISP_OPENLOG.Name,  AV_OPENLOG.ContentId);
                m_panedic.Add(MENU_DISP_SENDLOG.Name,  AV_SENDLOG.ContentId);
                m_panedic.Add(MENU_DISP_THREAD.Name,   AV_THREAD.ContentId);
                m_panedic.Add(MENU_DISP_RES.Name,      AV_RES.ContentId);
                m_panedic.Add(MENU_DISP_LOG.Name,      AV_LOG.ContentId);
            }
            catch ( System.Exception e )
            {
                // On any failure the map is emptied rather than left half filled, so the next menu
                // preview tries again.
                m_panedic.Clear();
                MessageBox.Show("ペイン辞書の登録に失敗しました\n\n" + e.Message + '\n' + e.GetType(), "z1v");
            }
        }
    }
}
