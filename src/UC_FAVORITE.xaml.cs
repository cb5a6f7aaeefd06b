/*
 * A WPF user control for the favorites pane: it shows a shared tree of FAVORITE_THREAD items and
 * passes search, selection, new folder, delete, move and comment editing to the owning FAVORITE
 * object, while boards and threads open through the App panes. The constructor must run before the
 * tree is drawn, because it fills the static icon fields that CONVERTER_FAVORITE_TVICON reads.
 * Dragging is a small state machine: a left press on an item's text or icon prepares a drag, and a
 * mouse move past the threshold starts DoDragDrop. During the drag, DragOver writes a marker type
 * into the item under the pointer, and Drop reads it to place the item beside or inside a folder.
 * The converters at the end turn these model values into brushes, icons and a button enabled
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;

namespace talrinix
{
    /// <summary>
    /// UC_FAVORITE.xaml の相互作用ロジック
    /// </summary>
    public partial class UC_FAVORITE : UserControl
    {
        /// <summary>
        /// The owner that carries out favorites operations: search, select, new folder, delete,
        /// move and comment editing.
        /// </summary>
        private FAVORITE m_parent;
        private FAVORITE_VAL m_val;
        /// <summary>
        /// Tree data supplied by the caller and bound as ItemsSource, so changes the owner makes to
        /// it appear in the tree.
        /// </summary>
        public ObservableCollection<FAVORITE_THREAD> m_list;
        /// <summary>
        /// Search history bound to the search combo box; the owner adds an entry only after a
        /// successful search.
        /// </summary>
        public LISTEX<string> m_favhist;

        // アイコン
        public IMAGESOURCEEX m_newdirimg;
        public IMAGESOURCEEX m_deleteimg;

        /// <summary>
        /// These are static so the icon converter can reach them without an instance; they stay
        /// null until the first UC_FAVORITE is constructed, and each new instance replaces them.
        /// </summary>
        public static IMAGESOURCEEX m_foldericono;
        public static IMAGESOURCEEX m_foldericonc;
        public static IMAGESOURCEEX m_threadicon;
        public static IMAGESOURCEEX m_updateicon;
        public static IMAGESOURCEEX m_droppedicon;
        public static IMAGESOURCEEX m_boardicon;

        // 選択時の情報
        private FAVORITE_THREAD m_selitem;

        // ドラッグ
        private uint m_dragmode;
        /// <summary>
        /// Drag state: NONE until a left press on an enabled item sets PREPARE, then DRAGGING once
        /// the pointer passes the drag threshold; a move with the left button up returns it to
        /// NONE.
        /// </summary>
        private const uint DRAG_NONE = 0;
        private const uint DRAG_PREPARE = 1;
        private const uint DRAG_DRAGGING = 2;
        private FAVORITE_THREAD m_dragitem;
        /// <summary>
        /// Position relative to TV_FAVORITE at the press, compared with later positions to detect
        /// the start of a drag.
        /// </summary>
        private Point m_dragstartpos;

        // コンテキストメニューのタグ
        public const string MENU_OPENFAV = "openfav";
        /// <summary>
        /// These tag values, with MENU_OPENFAV above, are compared with MenuItem.Tag in
        /// TV_FAVORITE_onopencontextmenu to enable or disable menu entries.
        /// </summary>
        public const string MENU_FAVGREP = "favgrep";
        public const string MENU_FAVOPENBOARD = "favopenboard";
        public const string MENU_FAVSELBOARD = "favselectboard";

        /// <summary>
        /// Stores the shared objects, loads icons, binds data and finally adds itself to the given
        /// grid, so the caller must not add it to another panel as well.
        /// </summary>
        public UC_FAVORITE(FAVORITE parent ,Grid target, FAVORITE_VAL val ,ObservableCollection<FAVORITE_THREAD> list, LISTEX<string> hist)
        {
            InitializeComponent();

            m_parent = parent;
            m_val = val;
            m_list = list;
            m_favhist = hist;

            // Each image gets a path under the configured resource directory, with a relative res
            // path as its second argument.
            string resdir = App.Setting.m_resdir;

            // 画像
            m_newdirimg = new IMAGESOURCEEX(resdir + "fav_newfolder.png", "res\\fav_newfolder.png");
            m_deleteimg = new IMAGESOURCEEX(resdir + "fav_delete.png", "res\\fav_delete.png");
            m_foldericono = new IMAGESOURCEEX(resdir + "fav_folderopen.png", "res\\fav_folderopen.png");
            m_foldericonc = new IMAGESOURCEEX(resdir + "fav_folderclose.png", "res\\fav_folderclose.png");
            m_threadicon = new IMAGESOURCEEX(resdir + "fav_thread.png", "res\\fav_thread.png");
            m_updateicon = new IMAGESOURCEEX(resdir + "fav_threadupdate.png", "res\\fav_threadupdate.png");
            m_droppedicon = new IMAGESOURCEEX(resdir + "fav_threaddropped.png", "res\\fav_threaddropped.png");
            m_boardicon = new IMAGESOURCEEX(resdir + "fav_board.png", "res\\fav_board.png");

            IMG_BTN_NEWDIR.Source = m_newdirimg.getsource();
            IMG_BTN_DELETE.Source = m_deleteimg.getsource();

            BTN_NEWDIR.ToolTip = "フォルダ新規作成";
            BTN_DELETE.ToolTip = "フォルダ及びお気に入りの削除";

            // デフォルトバインド
            DataContext = m_val;
            TV_FAVORITE.ItemsSource = m_list;

            CMB_SEARCH.ItemsSource = m_favhist;

            // ツールチップ
            BTN_NEWDIR.ToolTip = "新規フォルダ作成";
            BTN_DELETE.ToolTip = "フォルダ削除";
            CMB_SEARCH.ToolTip = "検索語句を入力します\n(検索対象は名前固定です)";
            BTN_SEARCH.ToolTip = "検索を行います\n(SHIFT同時押しで上方検索)";

            // TV直下クリック(イベント奪取)
            TV_FAVORITE.AddHandler(TreeViewItem.MouseLeftButtonDownEvent, new MouseButtonEventHandler(TV_FAVORITE_MouseLeftButtonDown), true);

            // Canvas位置の初期化(設定で消される可能性あり)
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);

            // Canvas.SetLeft and SetTop only take effect if the control is later placed in a
            // Canvas; here it is added to a Grid.
            target.Children.Add(this);
        }

        //=====================================================================================
        // 機能部分
        //=====================================================================================

        // 選択状態の除去
        public void clearselected()
        {
            // Clears only the m_select flag on the last selected favorite; the TreeView's own
            // selection is left as it is.
            if (m_selitem != null) { m_selitem.m_select = false; }
        }

        // ワードによるアイテムサーチ
        private void searchword()
        {
            string word = CMB_SEARCH.Text;
            // Empty or null text does nothing, and no history entry is made.
            if (word == null || word.Length == 0) { return; }

            bool down;
            // Holding Shift searches upward, otherwise downward, starting from the owner's current
            // selection.
            if (GENERAL.isshift()) { down = false; } else { down = true; }

            // サーチ
            FAVORITE_THREAD item = m_parent.searchitem(word, m_parent.getselected(), down);

            if (item != null) 
            {
                m_parent.selectitem(item);
                m_parent.addfavsearchhist(word); // 成功のみ
                TV_FAVORITE.BringIntoView();
            }
            else
            {
                // A failed search only shows a message box and leaves the history unchanged.
                MessageBox.Show("見つかりませんでした", "z1v");
            }
        }
        
        //=====================================================================================
        // ウィジット経由
        //=====================================================================================

        // 新規フォルダ
        private void BTN_NEWDIR_Click(object sender, RoutedEventArgs e)
        {
            // 未選択時はnull 選択時はFAVORITE_THREADで来る
            FAVORITE_THREAD item;
            // A selection that is not a FAVORITE_THREAD is treated like no selection, so newdirui
            // receives either a favorite or null.
            if (TV_FAVORITE.SelectedItem == null)
            {
                item = null;
            }
            else if ((TV_FAVORITE.SelectedItem is FAVORITE_THREAD) != true)
            {
                item = null;
            }
            else
            {
                item = (FAVORITE_THREAD)TV_FAVORITE.SelectedItem;
            }
            m_parent.newdirui(item);
        }

        // お気に入り削除
        private void BTN_DELETE_Click(object sender, RoutedEventArgs e)
        {
            if (TV_FAVORITE.SelectedItem == null) { return; }
            // Items of type TV_NONE are never deleted from here; the true argument is passed on to
            // delfavorite.
            if (((FAVORITE_THREAD)TV_FAVORITE.SelectedItem).m_type == FAVORITE_THREAD.TV_NONE) { return; }
            m_parent.delfavorite((FAVORITE_THREAD)TV_FAVORITE.SelectedItem, true);
        }

        // シーク
        private void BTN_SEARCH_Click(object sender, RoutedEventArgs e)
        {
            searchword();
        }
        private void CMB_SEARCH_KeyDown(object sender, KeyEventArgs e)
        {
            bool flag = false;
            // Return and F3 both search, and Shift reverses the direction inside searchword.
            if (e.Key == Key.Return) { flag = true; }
            if (e.Key == Key.F3) { flag = true; }
            if (flag) { searchword(); e.Handled = true; return; }
        }
        
        // 選択変更
        private void TV_FAVORITE_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // 未選択時はnull
            FAVORITE_THREAD item = null;

            // m_selitem follows the tree selection and becomes null when nothing, or something
            // other than a favorite, is selected.
            if (sender is TreeView)
            {
                TreeView tv = (TreeView)sender;
                if ((tv.SelectedItem is FAVORITE_THREAD) && tv.SelectedItem != null)
                {
                    item = (FAVORITE_THREAD)tv.SelectedItem;
                }
            }
            m_selitem = item;
        }

        //=====================================================================================
        // ドラッグ用
        //=====================================================================================

        // ドラッグ用(TVの直下クリック)
        private void TV_FAVORITE_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Textblock または Imageの上でないか識別
            bool flag = false;
            // A press on anything other than a TextBlock or an Image, such as blank tree space,
            // clears the selection flag and starts no drag.
            DependencyObject obj = e.OriginalSource as DependencyObject;
            if (obj is TextBlock) { flag = true; }
            else if (obj is Image) { flag = true; }
            if (flag != true) { clearselected(); return; }

            // お気に入り取得
            FAVORITE_THREAD item = (FAVORITE_THREAD)((TreeView)sender).SelectedItem;
            if (item == null) { return; }
            // Items whose m_enable is false cannot be dragged.
            if (item.m_enable != true) { return; }

            // 準備
            m_dragmode = DRAG_PREPARE;
            m_dragitem = item;
            m_dragstartpos = e.GetPosition(TV_FAVORITE);
        }

        // ドラッグ用
        private void TV_FAVORITE_ITEM_onMouseRightButtonDown(object sender, MouseEventArgs e)
        {
            // Selecting on a right press makes TV_FAVORITE.SelectedItem the clicked item, which
            // the context-menu opening handler relies on.
            if ((sender is TreeViewItem) != true) { return; }
            ((TreeViewItem)sender).IsSelected = true;
            e.Handled = true;
        }

        // ドラッグ用
        private void TV_FAVORITE_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragmode == DRAG_NONE) { return; }

            // ドラッグ条件
            if (e.LeftButton != MouseButtonState.Pressed) 
            {
                // 条件を満たしていないなら取り消し
                m_dragmode = DRAG_NONE;
                m_dragitem = null;
            }
            else if (m_dragmode != DRAG_DRAGGING) // すでにドラッグ中なら何もしない
            {
                Point nowpos = e.GetPosition(TV_FAVORITE);
                // GENERAL.isstartdragging compares the start and current positions; until it
                // returns true the state stays PREPARE.
                if (GENERAL.isstartdragging(m_dragstartpos, nowpos, null))
                {
                    m_dragmode = DRAG_DRAGGING;
                    // DoDragDrop runs the drag until a drop or a cancel, carrying m_dragitem as
                    // the FAVORITE_THREAD data that the DragOver and Drop handlers read.
                    DragDrop.DoDragDrop(this, m_dragitem, DragDropEffects.Move);
                }
            }

            // The move is marked handled whenever a drag is prepared or running, including the
            // move that cancels it.
            e.Handled = true;
        }
        
        // ドラッグ中の表示用
        private void TV_FAVORITE_ITEM_onDragOver(object sender, DragEventArgs e)
        {
            // ドラッグ中のデータがFAVORITE_THREADでないなら
            if (e.Data.GetDataPresent(typeof(FAVORITE_THREAD)) != true) { return; }

            TreeViewItem item;
            FAVORITE_THREAD favth = null;
            // Stays DRAGOVER_NONE unless the hovered item is a favorite; the result is stored on
            // the model, so the bound converter redraws the marker and Drop can read the last
            // value.
            int overtype = FAVORITE_THREAD.DRAGOVER_NONE;

            // ドロップ先の検出
            if (sender is TreeViewItem)
            {
                item = (TreeViewItem)sender;

                if (item.DataContext is FAVORITE_THREAD) // contextが違うのか
                {
                    favth = (FAVORITE_THREAD)item.DataContext;

                    // 表示タイプの取得
                    if (favth != null)
                    {
                        // Non-folders and open folders always show the insert-beside marker (DRAGOVER_NORM);
                        // only a closed folder can take the drop-into marker (DRAGOVER_INDIR).
                        if (favth.m_dir != true || favth.m_expand)
                        {
                            overtype = FAVORITE_THREAD.DRAGOVER_NORM;
                        }
                        else if (e.GetPosition(item).X < 48)
                        {
                            overtype = FAVORITE_THREAD.DRAGOVER_NORM;
                        }
                        else
                        {
                            overtype = FAVORITE_THREAD.DRAGOVER_INDIR; // 閉じたフォルダの右側は中へ
                        }
                    }
                }
            }

            // 設定
            if (favth != null) { favth.m_dragovertype = overtype; }
            e.Handled = true;
        }
        
        // ドラッグ解除時の表示用
        private void TV_FAVORITE_ITEM_onDragLeave(object sender, DragEventArgs e)
        {
            if ((sender is TreeViewItem) != true) { return; }

            TreeViewItem item = (TreeViewItem)sender;

            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;
            // Clearing the marker when the pointer leaves keeps only the item under the pointer
            // marked.
            if (fav == null) { return; }

            // 無表示！
            fav.m_dragovertype = FAVORITE_THREAD.DRAGOVER_NONE;
        }

        // ドロップ
        private void TV_FAVORITE_ITEM_onDropped(object sender, DragEventArgs e)
        {
            // ドラッグ中のデータがFAVORITE_THREADでないなら
            if (e.Data.GetDataPresent(typeof(FAVORITE_THREAD)) != true) { return; }

            FAVORITE_THREAD source;
            TreeViewItem item;
            FAVORITE_THREAD target = null;

            // ドロップ先の検出
            if ((sender is TreeViewItem) != true) { return; }
            item = (TreeViewItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            target = (FAVORITE_THREAD)item.DataContext;
            if (target == null) { return; }

            // ドロップ元の検出
            source = (FAVORITE_THREAD)e.Data.GetData(typeof(FAVORITE_THREAD));
            // Dropping an item onto itself does nothing.
            if (target != source)
            {
                bool into;
                // The item goes next to a non-folder and inside an expanded folder; it goes inside
                // a closed folder only when the last DragOver set DRAGOVER_INDIR, so a closed
                // folder last hovered at X 30 gives into false.
                if (target.m_dir != true) { into = false; }
                else if (target.m_expand) { into = true; }
                else if (target.m_dragovertype == FAVORITE_THREAD.DRAGOVER_INDIR) { into = true; }
                else { into = false; }

                m_parent.movefavitem(source, target, into);

            }

            // The marker is reset even when source and target are the same item; m_dragmode is
            // left for the next mouse move to reset.
            target.m_dragovertype = FAVORITE_THREAD.DRAGOVER_NONE;
            m_dragitem = null;
            e.Handled = true;
        }

        // ドラッグスクロール抑制
        private void TV_FAVORITE_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Handling every bring-into-view request stops the tree from scrolling on its own to a
            // selected or focused item, for example while dragging.
            e.Handled = true;
        }

        //=====================================================================================
        // contextmenu用
        //=====================================================================================

        // 開く
        private void TV_FAVORITE_ITEM_onMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 左クリック以外は省く
            if (e.ChangedButton != MouseButton.Left) { return; }

            // 送り手がTreeViewItemでないなら
            if ((sender is TreeViewItem) != true) { return; }

            TreeViewItem item = (TreeViewItem)sender;

            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            // フォルダは開かない
            if (fav.m_dir) { return; }

            // 不正データ
            if (fav.m_type == FAVORITE_THREAD.TV_NONE) { return; }

            // データによって分岐
            if (fav.m_type == FAVORITE_THREAD.TV_BOARD)
            {
                // Boards open in the thread pane, and every other non-folder type opens as a
                // thread in the response pane using its dat number and name.
                App.m_threadpane.openboard(fav.m_bbsname, fav.m_boardid);
            }
            else
            {
                App.m_respane.openthread(fav.m_bbsname, fav.m_boardid, fav.m_datno, fav.m_name);
            }
        }

        // コンテキストメニュー (右クリックした対象を操作する事)
        private void TV_FAVORITE_onopencontextmenu(object sender, RoutedEventArgs e)
        {
            if ((sender is TreeViewItem) != true) { return; }

            TreeViewItem item = (TreeViewItem)sender;
            if (item == null) { return; }
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; }

            // コンテキスト表示時は、右クリックは選択状態とするので
            if (TV_FAVORITE.SelectedItem == null) { return; }
            if ((TV_FAVORITE.SelectedItem is FAVORITE_THREAD) != true) { return; }
            FAVORITE_THREAD selitem = (FAVORITE_THREAD)TV_FAVORITE.SelectedItem;
            if (selitem.m_type == FAVORITE_THREAD.TV_NONE) { e.Handled = true; return; } // 不正データはコンテキストを出さない

            // コンテキストのタグに付けれてる内容で選択されたものをenable制御する
            foreach (object mi in item.ContextMenu.Items)
            {
                if ((mi is MenuItem) == false) { continue; }
                MenuItem i = (MenuItem)mi;
                if ((i.Tag is string) == false) { continue; }
                string div = (string)i.Tag;
                switch (div)
                {
                    // グレップ
                    case MENU_FAVGREP: // タイプがBOARD以外は余り意味が無いので い～かな？

                        // Grep is enabled only for board favorites whose board data is found and
                        // for which isexistlog returns true.
                        if (selitem.m_type != FAVORITE_THREAD.TV_BOARD) { i.IsEnabled = false; break; }

                        // log.datが存在しないならディスエーブル
                        BOARDDATA bdgrep = App.m_boardclass.getboarddatabyid(selitem.m_boardid, selitem.m_bbsname);
                        if (bdgrep == null) { i.IsEnabled = false; break; }
                        if (bdgrep.isexistlog()) { i.IsEnabled = true; break; }
                        i.IsEnabled = false;

                        break;

                    // 親板を開く
                    case MENU_FAVOPENBOARD:

                        // Opening the parent board is enabled only for thread favorites.
                        if (selitem.m_type != FAVORITE_THREAD.TV_THREAD) { i.IsEnabled = false; break; }
                        i.IsEnabled = true;
                        break;

                    // お気に入りを開く
                    case MENU_OPENFAV:

                        // Open is enabled for every type except folders.
                        if (selitem.m_type != FAVORITE_THREAD.TV_FOLDER) { i.IsEnabled = true; break; }
                        i.IsEnabled = false;
                        break;

                    // 板選択
                    case MENU_FAVSELBOARD:

                        // Selecting the board is enabled only for board favorites.
                        if (selitem.m_type != FAVORITE_THREAD.TV_BOARD) { i.IsEnabled = false; break; }
                        i.IsEnabled = true;

                        break;

                    default:
                        break;
                }



            }
        }

        // 開く
        private void contextmenu_openfavorite(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) != true) { return; }

            MenuItem item = (MenuItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            // The favorite comes from the menu item's DataContext, not from the tree selection.
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            // フォルダは開かない
            if (fav.m_dir) { return; }

            // データによって分岐
            if (fav.m_type == FAVORITE_THREAD.TV_BOARD)
            {
                App.m_threadpane.openboard(fav.m_bbsname, fav.m_boardid);
            }
            else
            {
                App.m_respane.openthread(fav.m_bbsname, fav.m_boardid, fav.m_datno, fav.m_name);
            }


        }

        // 削除
        private void contextmenu_deletefavorite(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) != true) { return; }

            MenuItem item = (MenuItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            // Makes the same delete call as the delete button, for the favorite the menu item is
            // bound to.
            m_parent.delfavorite(fav, true);
        }

        // コメント
        private void contextmenu_comment(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) != true) { return; }

            MenuItem item = (MenuItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            // The owner handles the comment editing for this favorite.
            m_parent.editcomment(fav);
        }

        // 親板を開く
        private void contextmenu_openparentboard(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) != true) { return; }

            MenuItem item = (MenuItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            if (fav == null) { return; }

            // Opens the board the thread belongs to, using the favorite's BBS name and board id.
            App.m_threadpane.openboard(fav.m_bbsname, fav.m_boardid);
        }

        // 板グレップ
        private void contextmenu_ongrepboard(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) != true) { return; }

            MenuItem item = (MenuItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            // A blank or whitespace-only BBS name or board id stops the grep before the dialog
            // opens.
            if (fav.m_bbsname == null || fav.m_bbsname.Trim().Length == 0) { return; }
            if (fav.m_boardid == null || fav.m_boardid.Trim().Length == 0) { return; }

            GREPVAL val = new GREPVAL(fav.m_bbsname, fav.m_boardid);

            // The dialog is modal and owned by the main window, so this handler returns only after
            // it closes.
            DLG_GREP wnd = new DLG_GREP(App.m_main, val);
            wnd.ShowDialog();
        }

        // 板選択
        private void contextmenu_onfavselectboard(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) != true) { return; }

            MenuItem item = (MenuItem)sender;
            if ((item.DataContext is FAVORITE_THREAD) != true) { return; } // contextが違うのか
            FAVORITE_THREAD fav = (FAVORITE_THREAD)item.DataContext;

            if (fav.m_bbsname == null || fav.m_bbsname.Trim().Length == 0) { return; }
            if (fav.m_boardid == null || fav.m_boardid.Trim().Length == 0) { return; }

            // Selects the board in the board list from the favorite's BBS name and board id, after
            // the same blank checks as grep.
            App.m_boardclass.selectboard(fav.m_bbsname, fav.m_boardid);
        }
    }

    /// <summary>
    /// UC_favorite用のコンバータ ドラッグした時のカーソルマークの表示色
    /// </summary>
    public class CONVERTER_FAVORITE_DRAGOVER : IValueConverter
    {
        public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // A non-int value gives null; DRAGOVER_NONE gives transparent, DRAGOVER_NORM black,
            // and any other int, such as DRAGOVER_INDIR, red.
            if ((value is int) != true) { return null; }

            int sel = (int)value;

            if (sel == FAVORITE_THREAD.DRAGOVER_NONE) { return Brushes.Transparent; }
            if (sel == FAVORITE_THREAD.DRAGOVER_NORM) { return Brushes.Black; }
            return Brushes.Red;
        }
        public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// UC_favorite用のコンバータ 詳しくはFAVORITE_THREADの定義を参照の事
    /// </summary>
    public class CONVERTER_FAVORITE_TVICON : IValueConverter
    {
        public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            // Maps LOGICALTYPE values to the static icons; an unknown value gives null, so no
            // image is shown.
            if ((value is int) != true) { return null; }

            int sel = (int)value;
            WriteableBitmap bm = null;

            switch (sel)
            {
                case (int)FAVORITE_THREAD.LOGICALTYPE.DIR_OPEN:   { bm = UC_FAVORITE.m_foldericono.getsource(); break; }                  
                case (int)FAVORITE_THREAD.LOGICALTYPE.DIR_CLOSE:  { bm = UC_FAVORITE.m_foldericonc.getsource(); break; }
                case (int)FAVORITE_THREAD.LOGICALTYPE.THREAD:     { bm = UC_FAVORITE.m_threadicon.getsource(); break; }
                case (int)FAVORITE_THREAD.LOGICALTYPE.THREAD_UPD: { bm = UC_FAVORITE.m_updateicon.getsource(); break; }
                case (int)FAVORITE_THREAD.LOGICALTYPE.THREAD_DROP:{ bm = UC_FAVORITE.m_droppedicon.getsource(); break; }
                case (int)FAVORITE_THREAD.LOGICALTYPE.BOARD:      { bm = UC_FAVORITE.m_boardicon.getsource(); break; }
                default:                                               { bm = null; break; }
            }

            return bm;
        }
        public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// UC_favorite用のコンバータ お気に入り削除ボタンの有効状態変換
    /// </summary>
    public class CONVERTER_FAVORITE_DELBTN : IValueConverter
    {
        /// <summary>
        /// Any non-null value enables the button and null disables it.
        /// </summary>
        public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return false; }
            return true;
        }
        public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }


}
