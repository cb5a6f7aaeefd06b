/*
 * Shows an image by building a small HTML page and handing it to the browser control of the parent
 * dialog. It can also dispose a System.Drawing image held in m_img. The parent passed to the
 * constructor must be a DLG_RESWRITE, because loadimage casts it to that type. m_tgt is stored but
 * not read here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace talrinix
{
    /// <summary>
    /// 画像表示用のウインドウ
    /// </summary>
    public class IMGVIEW : UserControl
    {
        /// <summary>
        /// 表示する画像
        /// </summary>
        public System.Drawing.Image m_img;
        /// <summary>
        /// 親ウインドウ
        /// </summary>
        private Window m_parent;
        /// <summary>
        /// 表示先のグリッド
        /// </summary>
        private Grid m_tgt;

        // コンストラクタ
        public IMGVIEW(Window parent, Grid tgt)
        {
            m_parent = parent;
            m_tgt = tgt;
            m_img = null;
        }

        /// <summary>
        /// 指定した画像ファイルを親ダイアログのブラウザに表示します。
        /// </summary>
        public void loadimage(string filename)
        {
            // ブラウザ表示使う版
            DLG_RESWRITE dlg = (DLG_RESWRITE)m_parent;

            string st;
            st = @"<html><head>";
            // The page declares charset x-sjis, so the browser reads the markup with that
            // encoding.
            st += @"<META HTTP-EQUIV=""Content-Type"" CONTENT=""text/html; charset=x-sjis"">";
            st += @"</head><body>";
            st += @"<center><img src=""" + filename + @"""></center>";
            st += @"</body></html>";
            // NavigateToString renders the string as the whole page, so each call replaces
            // whatever the browser showed before.
            dlg.WB_BANNER.NavigateToString(st);
        }

        /// <summary>
        /// 画像リソース解放
        /// </summary>
        public void releaseimage()
        {
            if (m_img != null)
            {
                m_img.Dispose();
            }
            // Clearing the reference after disposal makes a second call do nothing.
            m_img = null;
        }

        private delegate void OnFrameChangedDelegate();
    }
}
