/*
 * Code-behind for a tooltip UserControl whose content is defined entirely in XAML; the constructor
 * only builds that markup.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// 既読スレ履歴のツールチップ
	//=================================================================================
	public partial class TOOLTIP_OPENHIST : UserControl {
		public TOOLTIP_OPENHIST() {
			this.InitializeComponent();
		}
	}
}
