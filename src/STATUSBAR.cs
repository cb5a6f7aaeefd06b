/*
 * Writes text to and reads text from the two status bar items of a MainWindow, chosen by an
 * integer region constant. The constructor keeps the window and clears both items, so each item's
 * Content is a string before the first call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;

namespace talrinix
{
    public class STATUSBAR : VMBASE
    {
        public const int STATUSBAR_PROGRESS = 0;
        public const int STATUSBAR_DETAIL = 1;

        private MainWindow m_main;

        public STATUSBAR(MainWindow main)
        {
            m_main = main;

            //表示を初期化
            main.STATUSBAR_DETAIL.Content = "";
            main.STATUSBAR_PROGRESS.Content = "";
        }

        /// <summary>
        /// Returns true only when the text was actually replaced; an unknown region or text equal
        /// to the current content returns false and leaves the item unchanged.
        /// </summary>
        public bool statusbar(int region,string mes)
        {
            StatusBarItem sbar = null;
            switch(region)
            {
                case STATUSBAR_PROGRESS:
                    sbar = m_main.STATUSBAR_PROGRESS;
                    break;
                case STATUSBAR_DETAIL:
                    sbar = m_main.STATUSBAR_DETAIL;
                    break;
            }
            if(sbar == null)
            {
                return false;
            }
            // The content is compared as text, so repeating the current message causes no update.
            if (sbar.Content.ToString() == mes)
            {
                //同じ文字列なら更新しない
                return false;
            }
            sbar.Content = mes;

            return true;
        }
        /// <summary>
        /// Returns the current content as text, or "" for a region other than the two constants.
        /// </summary>
        public string getstatusbarstr(int region)
        {
            StatusBarItem sbar = null;
            switch (region)
            {
                case STATUSBAR_PROGRESS:
                    sbar = m_main.STATUSBAR_PROGRESS;
                    break;
                case STATUSBAR_DETAIL:
                    sbar = m_main.STATUSBAR_DETAIL;
                    break;
            }
            if (sbar == null)
            {
                return "";
            }
            return sbar.Content.ToString();
        }
    }
}
