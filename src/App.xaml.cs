/*
 * Holds the application-wide static state: the settings, the text encoding, the main window, each
 * pane object, the window icon and the quit flag. Every field starts null except m_debugsw, which
 * holds ten false entries, so code that reads a field before it is assigned gets null. geticon
 * dereferences m_icon, so seticon must run before geticon is first called.
 */
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace talrinix
{
	// アプリ全体で共有する値（MainWindow.startapp で設定されます）
	public partial class App : Application
	{
		public static SETTING_DATA Setting;
		public static MainWindow m_main;
		public static Encoding m_encoding;
		public static XmlSerializerNamespaces m_xmlns;
		public static bool[] m_debugsw = new bool[10];
		public static string m_appdir;
		public static IMAGESOURCEEX m_menuicon;

		public static STATUSBAR m_statusbar;
		public static LOG m_logpane;
		public static BOARDLIST m_boardclass;
		public static OPENHIST m_openhist;
		public static WRITEHIST m_writehist;
		public static THREADPANE m_threadpane;
		public static RESPANE m_respane;
		public static FAVORITE m_favpane;

		private static IMAGESOURCEEX m_icon;
		// メインウインドウが閉じ始めたら true（スレ一覧の読み込みスレッドからも読まれます）
		public static volatile bool m_requestquit;

		public static void seticon(IMAGESOURCEEX icon)
		{
			m_icon = icon;
		}

		public static object geticon()
		{
			return m_icon.getsource();
		}

		public static bool isrequestquit()
		{
			return m_requestquit;
		}
	}
}
