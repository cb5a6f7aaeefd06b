/*
 * Code-behind for a tooltip UserControl whose layout lives in XAML; its constructor just calls
 * InitializeComponent to build it.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// スレ一覧のツールチップ（ログあり: 取得・書込日時）
	//=================================================================================
	public partial class TOOLTIP_THREAD_LOGGED : UserControl {
		public TOOLTIP_THREAD_LOGGED() {
			InitializeComponent();
		}
	}
}
