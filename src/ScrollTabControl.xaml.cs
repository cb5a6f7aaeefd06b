/*
 * Code-behind for a resource dictionary that styles the scrolling tab strip. ontabmenu forces the
 * clicked menu item to checked, and onloaded puts images and Japanese tooltips on the two scroll
 * RepeatButtons and on the MENU_LIST menu item as they load.
 */
using System;

using System.Security.Cryptography;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Web;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Layout;

namespace talrinix
{
    /// <summary>
    /// ScrollTabControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ScrollTabControl : ResourceDictionary
    {
        public ScrollTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only ever sets IsChecked to true, so clicking an already checked item leaves it checked
        /// rather than toggling it.
        /// </summary>
        public virtual void ontabmenu(object sender, RoutedEventArgs e)
        {
            var item = ((MenuItem)sender);

            if (!item.IsChecked)
            {
                item.IsChecked = true;
            }
        }
        /// <summary>
        /// Dispatches on the sender's type and Name; elements of any other type, or MenuItems with
        /// other names, are left unchanged.
        /// </summary>
        public virtual void onloaded(Object sender, RoutedEventArgs e)
        {
            if (sender is RepeatButton)
            {
                var btn = (RepeatButton)sender;
                // Only the name "rightButton" is tested, so every other RepeatButton using this
                // handler gets the left image.
                if (btn.Name == "rightButton")
                {
                    btn.Content = new Image() { Source = ASSIST.m_tabright.getsource() };
                    btn.ToolTip = "タブを左にスクロール";
                }
                else
                {
                    btn.Content = new Image() { Source = ASSIST.m_tableft.getsource() };
                    btn.ToolTip = "タブを右にスクロール";
                }
            }
            else if (sender is MenuItem)
            {
                var item = (MenuItem)sender;
                if (item.Name == "MENU_LIST")
                {
                    // The image height follows the item's ActualHeight at load time minus 2, so it
                    // does not track later size changes.
                    item.Header = new Image() { Source = ASSIST.m_tabdrop.getsource(), Height = item.ActualHeight - 2 };
                    item.ToolTip = "開いているタブの一覧";
                }
            }
        }
    }
}
