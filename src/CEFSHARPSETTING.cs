using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Xaml;
using System.Windows.Markup;

using Microsoft.VisualBasic;

using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

using CefSharp;
using CefSharp.Wpf;


namespace talrinix
{
	// CefSharpの設定クラス
	public class CEFSHARPSETTING : CefSharp.CefSettingsBase{
	}
}
