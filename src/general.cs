/*
 * Static helpers shared by the dialogs and windows. They cover string handling for board posts and
 * log search, little-endian byte writers, file deletion and registry lookups, and WPF/Win32 UI
 * utilities such as message pumping, menu building and keeping window rectangles on screen. Both
 * searchstring overloads pass the text and the search word through foldstring before matching, so
 * case, width and kana folding apply equally to both sides. setwindowpos relies on adjustinscreen
 * to clamp a saved rectangle, and getwindowpos produces the rectangle to save. The class keeps no
 * state of its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;

namespace talrinix
{
	// 共通関数
	public static class GENERAL
	{
		/// <summary>
		/// Win32 imports used only by addtitlebarmenu to reach and extend a window's system menu.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);
		[DllImport("user32.dll")]
		private static extern int InsertMenu(IntPtr hMenu, uint uPosition, uint uFlags, uint IDNewItem, string lpNewItem);

		// 拡張子の情報
		public class EXTDETAIL
		{
			public string m_detail;			// ファイルの種類の説明
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// 文字列
		///////////////////////////////////////////////////////////////////////////////////////

		// 掲示板へ送るフォームの値（Shift_JIS でエンコード）
		public static string urlencode(string s)
		{
			// Each byte of the Shift_JIS form is escaped, so a Japanese character becomes several
			// %XX sequences based on Shift_JIS bytes rather than UTF-8.
			return HttpUtility.UrlEncode(s, Encoding.GetEncoding("shift_jis"));
		}

		public static string pathaddbackslash(string s)
		{
			// Null and empty strings come back unchanged, so an empty path does not become a lone
			// backslash.
			if (s == null || s.Length == 0 || s[s.Length - 1] == '\\') return s;
			return s + "\\";
		}

		// バイト数（enc が null なら Shift_JIS）
		public static int getstrbytes(string s, Encoding enc)
		{
			if (s == null) return 0;
			// Counts encoded bytes rather than characters; under Shift_JIS a full-width kana
			// counts as 2.
			return (enc ?? Encoding.GetEncoding("shift_jis")).GetByteCount(s);
		}

		// 行数（空文字列も1行）
		public static int getstrlines(string s, string nl)
		{
			if (s == null) return 1;
			int n = 1;
			// Counts occurrences of nl and adds one. For example, "a\r\nb\r\n" with "\r\n" gives
			// 3, because the trailing break starts an empty last line.
			for (int pos = s.IndexOf(nl); pos >= 0; pos = s.IndexOf(nl, pos + nl.Length)) n++;
			return n;
		}

		// 末尾の文字を取り除く（chars が null なら空白）
		public static string strcuttail(string s, string chars)
		{
			if (s == null) return null;
			// TrimEnd with a null array trims whitespace, so passing null for chars removes
			// trailing blanks.
			return s.TrimEnd(chars == null ? null : chars.ToCharArray());
		}

		// 数字の値（hex で a-f、zen で全角数字も）、数字でなければ -1
		public static int isnumber(char c, bool hex, bool zen)
		{
			// Full-width digits are tried first when zen is set, so '７' gives 7; with hex set, 'B'
			// gives 11.
			if (zen && c >= '０' && c <= '９') return c - '０';
			if (c >= '0' && c <= '9') return c - '0';
			if (hex && c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (hex && c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1;
		}

		// URL に使える文字か
		public static bool isurlchar(char c)
		{
			if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9') return true;
			// Besides ASCII letters and digits, accepts the URI unreserved and reserved characters
			// plus '%' for escapes.
			return "-._~:/?#[]@!$&'()*+,;=%".IndexOf(c) >= 0;
		}

		// 検索語句に一致するか
		// ignorecase : 大文字小文字を同一視, ignorezh : 全角半角を同一視, ignorekana : ひらがなカタカナを同一視
		public static bool searchstring(bool regular, string target, string search, bool ignorecase, bool ignorezh, bool ignorekana)
		{
			// Null inputs and an empty search word never match.
			if (target == null || search == null || search.Length == 0) return false;
			target = foldstring(target, ignorezh, ignorekana);
			search = foldstring(search, ignorezh, ignorekana);
			if (regular)
			{
				try
				{
					// With regular set, the folded search word is used as the pattern, and an
					// invalid pattern simply counts as no match.
					return Regex.IsMatch(target, search, ignorecase ? RegexOptions.IgnoreCase : RegexOptions.None);
				}
				catch (ArgumentException)
				{
					return false;		// 正規表現として解釈できない語句は一致しない
				}
			}
			// Plain mode is an ordinal substring test, case-insensitive only when ignorecase is
			// set.
			return target.IndexOf(search, ignorecase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
		}

		// 一致した最初の対象を返す、なければ null
		public static string searchstring(bool regular, List<string> targets, string search, bool ignorecase, bool ignorezh, bool ignorekana)
		{
			// Returns the first matching string in list order. The list itself must not be null.
			foreach (string s in targets)
			{
				if (searchstring(regular, s, search, ignorecase, ignorezh, ignorekana)) return s;
			}
			return null;
		}

		private static string foldstring(string s, bool ignorezh, bool ignorekana)
		{
			if (ignorezh) s = s.Normalize(NormalizationForm.FormKC);		// 全角英数→半角、半角カナ→全角
			if (ignorekana)
			{
				char[] a = s.ToCharArray();
				for (int i = 0; i < a.Length; i++)
				{
					// Shifts each hiragana in the range by the fixed distance to its katakana
					// counterpart, so 'あ' becomes 'ア'. Other characters are left as they are.
					if (a[i] >= 'ぁ' && a[i] <= 'ゖ') a[i] = (char)(a[i] + ('ァ' - 'ぁ'));
				}
				s = new string(a);
			}
			return s;
		}

		public static string makesha256(byte[] b)
		{
			using (SHA256 sha = SHA256.Create())
			{
				// The result is 64 lowercase hex digits, with BitConverter's dashes removed.
				return BitConverter.ToString(sha.ComputeHash(b)).Replace("-", "").ToLower();
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// バイナリ（リトルエンディアン）
		///////////////////////////////////////////////////////////////////////////////////////
		public static void writeqword(ulong v, byte[] buf, int ofs)
		{
			// Writes the least significant byte first; writedword(0x12345678) stores 78 56 34 12.
			// buf must have room from ofs onward.
			for (int i = 0; i < 8; i++) buf[ofs + i] = (byte)(v >> (8 * i));
		}

		public static void writedword(uint v, byte[] buf, int ofs)
		{
			for (int i = 0; i < 4; i++) buf[ofs + i] = (byte)(v >> (8 * i));
		}

		public static void writeword(ushort v, byte[] buf, int ofs)
		{
			buf[ofs] = (byte)v;
			buf[ofs + 1] = (byte)(v >> 8);
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// ファイル
		///////////////////////////////////////////////////////////////////////////////////////

		// trash でごみ箱へ、silent でエラーを表示しない
		public static bool deletefile(string f, bool trash, bool silent)
		{
			try
			{
				if (trash)
				{
					// Uses the Visual Basic FileSystem API so the file can be sent to the recycle
					// bin.
					FileSystem.DeleteFile(f, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
				}
				else
				{
					File.Delete(f);
				}
				return true;
			}
			catch (Exception ex)
			{
				// With silent set, a failure is reported only through the false return value.
				if (!silent) MessageBox.Show("ファイルの削除に失敗しました\n[" + f + "]\n" + ex.Message, "z1v");
				return false;
			}
		}

		// 拡張子に関連付けられたファイルの種類（成功で0）
		public static int getextinfo(string ext, EXTDETAIL ed)
		{
			try
			{
				using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(ext))
				{
					// Two registry lookups: the extension key's default value names a file type,
					// and that type's own key's default value is the description.
					string type = k == null ? null : k.GetValue("") as string;
					if (type == null) return -1;
					using (RegistryKey t = Registry.ClassesRoot.OpenSubKey(type))
					{
						ed.m_detail = t == null ? null : t.GetValue("") as string;
					}
				}
				// Returns -1 when either key or value is missing or the registry access throws,
				// and 0 only when a description was found.
				return ed.m_detail == null ? -1 : 0;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public static string getimgextension(System.Drawing.Image img)
		{
			Guid f = img.RawFormat.Guid;
			if (f == System.Drawing.Imaging.ImageFormat.Jpeg.Guid) return ".jpg";
			if (f == System.Drawing.Imaging.ImageFormat.Png.Guid) return ".png";
			if (f == System.Drawing.Imaging.ImageFormat.Gif.Guid) return ".gif";
			if (f == System.Drawing.Imaging.ImageFormat.Bmp.Guid) return ".bmp";
			// Any other format yields an empty string.
			return "";
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// UI
		///////////////////////////////////////////////////////////////////////////////////////

		// 溜まっている UI の処理を済ませる（UI スレッド以外からは何もしない）
		public static void doevents(bool b)
		{
			if (Application.Current == null || !Application.Current.Dispatcher.CheckAccess()) return;
			// Pushes a nested dispatcher frame and queues a Background-priority callback that ends
			// it, so queued work of higher priority runs before the method returns.
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
				new DispatcherOperationCallback(o => { ((DispatcherFrame)o).Continue = false; return null; }), frame);
			Dispatcher.PushFrame(frame);
		}

		public static MessageBoxResult confirm(string mes, string title, MessageBoxResult def = MessageBoxResult.No, MessageBoxButton btn = MessageBoxButton.YesNo, MessageBoxImage img = MessageBoxImage.None)
		{
			// Defaults to Yes/No buttons with No preselected.
			return MessageBox.Show(mes, title, btn, img, def);
		}

		// header が null ならセパレータ
		public static MenuItem createmenuitem(string header, RoutedEventHandler h, ContextMenu menu, string name = null)
		{
			if (header == null)
			{
				// A null header adds a separator and returns null.
				menu.Items.Add(new Separator());
				return null;
			}
			MenuItem item = new MenuItem();
			item.Header = header;
			if (h != null) item.Click += h;
			if (name != null) item.Name = name;
			menu.Items.Add(item);
			return item;
		}

		// システムメニューの先頭に追加（text が null ならセパレータ）
		public static void addtitlebarmenu(Window w, string text, uint id)
		{
			IntPtr hmenu = GetSystemMenu(new WindowInteropHelper(w).Handle, 0);
			// Each call inserts at position 0, so later items land above earlier ones.
			InsertMenu(hmenu, 0, text == null ? 0x00000C00u : 0x00000400u, id, text);
		}

		// オプションメニュー：チェック項目を押してもメニューを閉じない
		public static void adjustmenu(MenuItem m)
		{
			foreach (object o in m.Items)
			{
				MenuItem mi = o as MenuItem;
				if (mi == null) continue;
				// Recurses into submenus, so checkable items at every depth stay open when
				// clicked.
				if (mi.IsCheckable) mi.StaysOpenOnClick = true;
				adjustmenu(mi);
			}
		}

		public static bool isshift()
		{
			return (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
		}

		public static bool isctrl()
		{
			return (Keyboard.Modifiers & ModifierKeys.Control) != 0;
		}

		public static bool isalt()
		{
			return (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
		}

		public static bool isstartdragging(Point start, Point now, object o)
		{
			// Dragging starts once the movement on either axis reaches the system's minimum drag
			// distance.
			return Math.Abs(now.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance
				|| Math.Abs(now.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;
		}

		public static double gettextwidth(string s, Control c)
		{
			// Measures the text using the control's font settings and the current culture; the
			// brush does not affect the width.
			FormattedText ft = new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface(c.FontFamily, c.FontStyle, c.FontWeight, c.FontStretch), c.FontSize, Brushes.Black);
			return ft.Width;
		}

		public static void setclipboard(string s)
		{
			Clipboard.SetText(s);
		}

		// 画面内に収める（幅・高さが0なら既定値）
		public static Int32Rect adjustinscreen(Int32Rect r, int defw, int defh)
		{
			// Sizes are fixed first, then the right and bottom edges are pulled in, then left and
			// top, so left and top take priority. For example, on a virtual screen 1920 wide
			// starting at 0, X 1800 with W 400 becomes X 1520.
			if (r.Width <= 0) r.Width = defw;
			if (r.Height <= 0) r.Height = defh;
			int sx = (int)SystemParameters.VirtualScreenLeft, sy = (int)SystemParameters.VirtualScreenTop;
			int sw = (int)SystemParameters.VirtualScreenWidth, sh = (int)SystemParameters.VirtualScreenHeight;
			if (r.Width > sw) r.Width = sw;
			if (r.Height > sh) r.Height = sh;
			if (r.X + r.Width > sx + sw) r.X = sx + sw - r.Width;
			if (r.Y + r.Height > sy + sh) r.Y = sy + sh - r.Height;
			if (r.X < sx) r.X = sx;
			if (r.Y < sy) r.Y = sy;
			return r;
		}

		public static void setwindowpos(Window w, Int32Rect r, int defw, int defh)
		{
			r = adjustinscreen(r, defw, defh);
			w.Left = r.X;
			w.Top = r.Y;
			w.Width = r.Width;
			w.Height = r.Height;
		}

		public static void getwindowpos(Window w, ref Int32Rect r)
		{
			// Doubles are truncated to ints, so fractional positions and sizes lose their
			// fraction.
			r = new Int32Rect((int)w.Left, (int)w.Top, (int)w.Width, (int)w.Height);
		}
	}
}
