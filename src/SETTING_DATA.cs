/*
 * Holds the application settings that XmlSerializer reads from and writes to setting.xml, with
 * each public field mapped to the element named in its attribute. The field initializers supply
 * the defaults that remain whenever an element is absent from the file. The constructor fills the
 * ID color table with a built-in set of entries, and the static initidcolor that does this can
 * also be called again to restore that table.
 */
using System.Windows;
using System.Xml.Serialization;

namespace talrinix
{
    /// <summary>
    /// 設定ファイル(setting.xml)の内容
    /// </summary>
    public class SETTING_DATA
    {

        /// <summary>
        /// Field initializers run before this body, so m_idcolorlist already exists and its m_list
        /// can be refilled here.
        /// </summary>
        public SETTING_DATA()
        {
            initidcolor(m_idcolorlist.m_list);
        }



        /// <summary>
        /// Resets an ID color list to its built-in entries. tgt is cleared first, so any existing
        /// entries are lost and the result never depends on what was there before.
        /// </summary>
        public static void initidcolor(LISTEX<IDCOLORDATA> tgt, IDCOLORDATA maxstore = null)
        {
            tgt.Clear();
            // The four fixed entries go in ascending order of their first argument (2, 5, 8, 11),
            // and each is added with false as its last argument.
            tgt.Add(new IDCOLORDATA(2, "#000000", false));
            tgt.Add(new IDCOLORDATA(5, "#802000", false));
            tgt.Add(new IDCOLORDATA(8, "#FF8C00", false));
            tgt.Add(new IDCOLORDATA(11, "#FF0000", false));
            // With no maxstore, a fifth entry with count -1, color "#FF0000" and bold true is
            // appended, so tgt ends with five entries and the method returns early.
            if (maxstore == null)
            {
                tgt.Add(new IDCOLORDATA(-1, "#FF0000", true));
                return;
            }
            // When maxstore is given, it receives the same -1 / "#FF0000" / bold values in place
            // of a fifth entry, so tgt keeps four entries and the caller holds that entry
            // separately.
            maxstore.m_count = -1;
            maxstore.m_color = "#FF0000";
            maxstore.m_isbold = true;
        }


        /// <summary>
        /// Defaults to 0, which a file without a version element will also produce after loading.
        /// </summary>
        [XmlElement("version")]
        public int m_settingversion = 0;

        /// <summary>
        /// Window position and size; with no saved values the window is 640 by 480 at position 0,0,
        /// and m_windowst starts at the enum's zero value.
        /// </summary>
        [XmlElement("windowx0")]
        public int m_windowx0;
        [XmlElement("windowxd")]
        public int m_windowxd = 640;
        [XmlElement("windowy0")]
        public int m_windowy0;
        [XmlElement("windowyd")]
        public int m_windowyd = 480;
        [XmlElement("window_state")]
        public WindowState m_windowst;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        [XmlElement("window_savelayout")]
        public bool m_laysave = true;

        [XmlElement("boardlist_fontsize")]
        public double m_boardfontsize = 14;
        [XmlElement("boardlist_search_name")]
        public bool m_boardsearchname = true;
        [XmlElement("boardlist_search_regular")]
        public bool m_boardsearchregular = false;
        [XmlElement("boardlist_search_id")]
        public bool m_boardsearchid = false;
        [XmlElement("boardlist_search_server")]
        public bool m_boardsearchserver = false;
        [XmlElement("boardlist_tooltip")]
        public bool m_boardtooltip = true;
        /// <summary>
        /// The initial display mode is taken from a constant on BOARDLIST rather than from a
        /// literal.
        /// </summary>
        [XmlElement("boardlist_dispmode")]
        public int m_boarddispmode = BOARDLIST.BOARDDISPMODE_ID;
        [XmlElement("boardlist_search_hist")]
        public STRINGLIST m_boardhist = new STRINGLIST();

        [XmlElement("threadlist_fontsize")]
        public double m_threadfontsize = 13;
        /// <summary>
        /// Default widths of the thread list headers; the last three start at 128 and the first
        /// three at 64.
        /// </summary>
        [XmlElement("threadlist_headercount")]
        public double m_thlistheadercount= 64;
        [XmlElement("threadlist_headernew")]
        public double m_thlistheadernew = 64;
        [XmlElement("threadlist_headerlogged")]
        public double m_thlistheaderlogged = 64;
        [XmlElement("threadlist_headerread")]
        public double m_thlistheaderread = 128;
        [XmlElement("threadlist_headerwrite")]
        public double m_thlistheaderwrite = 128;
        [XmlElement("threadlist_headerdatno")]
        public double m_thlistheaderdatno = 128;
        /// <summary>
        /// Upper limits on threads in the list and on filter history entries; both are plain
        /// counts.
        /// </summary>
        [XmlElement("threadlist_maxthread")]
        public int m_threadmax = 200;
        [XmlElement("threadfilter_maxlist")]
        public int m_filterhistmax = 100;
        /// <summary>
        /// The filter type defaults to a constant defined on FILTER.
        /// </summary>
        [XmlElement("threadfilter_type")]
        public int m_filtertype = FILTER.FILTER_THREADNAME;
        [XmlElement("threadfilter_regular")]
        public bool m_filterregular = false;
        [XmlElement("threadfilter_hist")]
        public STRINGLIST m_filterhist = new STRINGLIST();
        [XmlElement("threadfilter_date")]
        public bool m_filterdatebound = false;
        [XmlElement("threadfilter_datno")]
        public bool m_filterdatnobound = false;

        [XmlElement("status_maxlogline")]
        public int m_statuslogline = 100;

        /// <summary>
        /// The default font name is a full-width Japanese string, and the XML element stores it as
        /// written.
        /// </summary>
        [XmlElement("res_fontname")]
        public string m_fontface = "ＭＳ Ｐゴシック";
        [XmlElement("res_idcolorenable")]
        public bool m_idcolorenable = true;
        [XmlElement("res_maxanchor")]
        public int m_anchormax = 10;
        [XmlElement("res_anchorpopup")]
        public bool m_respopup = true;
        [XmlElement("res_idpopup")]
        public bool m_idpopup = true;
        [XmlElement("res_popuphierarchy")]
        public bool m_popuphierarchy = true;
        [XmlElement("res_popupmaxlines")]
        public int m_popupmaxlines = 50;
        /// <summary>
        /// An unsigned field, so a negative number cannot be held here; m_anchortomaxtype beside it
        /// starts from a constant on SETTING.
        /// </summary>
        [XmlElement("res_anchortomax")]
        public uint m_anchortomax = 10;
        [XmlElement("res_anchortomaxtype")]
        public int m_anchortomaxtype = SETTING.ANCHORTOMAX_LIMIT;
        /// <summary>
        /// Filled by the constructor through initidcolor, so a new object already holds five ID
        /// color entries before any loading.
        /// </summary>
        [XmlElement("res_idcolordic")]
        public DICLIST<IDCOLORDATA> m_idcolorlist = new DICLIST<IDCOLORDATA>();
        /// <summary>
        /// Defaults to the SETTING.DELMODE_DEL constant.
        /// </summary>
        [XmlElement("res_delmode")]
        public int m_dellogmode = SETTING.DELMODE_DEL;
        [XmlElement("res_browsehist")]
        public STRINGLIST m_addrhist = new STRINGLIST();

        [XmlElement("reswrite_regular")]
        public bool m_writeresregular = false;
        /// <summary>
        /// Dialog placements are stored as Int32Rect and start as an all-zero rectangle.
        /// </summary>
        [XmlElement("reswrite_dialog")]
        public Int32Rect m_writepos = new Int32Rect(0, 0, 0, 0);
        [XmlElement("reswrite_savehn")]
        public bool m_savehn = true;
        [XmlElement("reswrite_sage")]
        public bool m_sage = true;
        [XmlElement("reswrite_preview_show")]
        public bool m_preview = false;
        [XmlElement("reswrite_preview_window")]
        public Int32Rect m_previewpos = new Int32Rect(0, 0, 0, 0);
        /// <summary>
        /// Defaults to an empty string.
        /// </summary>
        [XmlElement("reswrite_ignorebanner")]
        public string m_ignorebanner = "";

        [XmlElement("reswrite_hnhist")]
        public STRINGLIST m_hnlist = new STRINGLIST();
        [XmlElement("reswrite_mailhist")]
        public STRINGLIST m_mailhist = new STRINGLIST();
        [XmlElement("reswrite_result_ok")]
        public STRINGLIST m_resresult_ok = new STRINGLIST();
        [XmlElement("reswrite_result_err")]
        public STRINGLIST m_resresult_err = new STRINGLIST();

        [XmlElement("appsetting_dialog")]
        public Int32Rect m_optiondialogpos = new Int32Rect(0, 0, 0, 0);
        /// <summary>
        /// The directory settings all start as empty strings.
        /// </summary>
        [XmlElement("appsetting_logdir")]
        public string m_logdir = "";
        [XmlElement("appsetting_tmpdir")]
        public string m_tmpdir = "";
        [XmlElement("appsetting_resdir")]
        public string m_resdir = "";
        [XmlElement("appsetting_settingdir")]
        public string m_settingdir = "";
        [XmlElement("appsetting_extbrowser_enable")]
        public bool m_useextbrowser = false;
        [XmlElement("appsetting_extbrowser_path")]
        public string m_extbrowserpath = "";
        /// <summary>
        /// Proxy use is configured separately for reading and for writing, each with its own flag
        /// and address.
        /// </summary>
        [XmlElement("appsetting_useproxy_read")]
        public bool m_useproxyr= false;
        [XmlElement("appsetting_proxyurl_read")]
        public string m_proxyurlr = "";
        [XmlElement("appsetting_useproxy_write")]
        public bool m_useproxyw = false;
        [XmlElement("appsetting_proxyurl_write")]
        public string m_proxyurlw = "";

        /// <summary>
        /// The category and board header strings are literal HTML fragments, kept alongside the
        /// menu address.
        /// </summary>
        [XmlElement("bbsmenu_url")]
        public string m_boardlisturl = "http://www.2ch.sc/bbsmenu.html";
        [XmlElement("bbsmenu_categoryheader")]
        public string m_categoryheader = "<br><br><b>";
        [XmlElement("bbsmenu_bbsheader")]
        public string m_boardheader = "<a href=";
        [XmlElement("bbsmenu_5ch")]
        public string m_bbsmenu5ch = "https://www.5ch.net/bbsmenu.html";
        [XmlElement("bbsmenu_enableopen2ch")]
        public bool m_enableopen2ch = false;
        /// <summary>
        /// This menu address is used only through this field; m_enableopen2ch defaults to false.
        /// </summary>
        [XmlElement("bbsmenu_open2ch_url")]
        public string m_boardlisturlo2 = "http://menuhost.example/z1v/bbsmenu_open2ch.html";

        [XmlElement("ngword_dialog")]
        public Int32Rect m_ngwdialogpos = new Int32Rect(0, 0, 0, 0);

        [XmlElement("favorite_regtop")]
        public bool m_favregtop = true;
        [XmlElement("favorite_hist")]
        public STRINGLIST m_favhist = new STRINGLIST();

        /// <summary>
        /// Defaults to 25.
        /// </summary>
        [XmlElement("writehist_prevmax")]
        public int m_writehistprevmax = 25;
        [XmlElement("writehist_storewriteerror")]
        public bool m_storewriteerror = true;
    }
}
