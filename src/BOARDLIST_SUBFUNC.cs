using System;
using System.Windows;

namespace  talrinix
{
    public partial class BOARDLIST
    {
        /// <summary>
        /// An older copy of the global WEBINFO. ASSIST.readhtml takes the global one, so BOARDLIST
        /// names it as global::WEBINFO.
        /// </summary>
        public class WEBINFO
        {
            public UInt32 m_byte;
            public bool m_fupdate;
            public string m_text;
            public string m_lastmodified;
            public bool m_fileexist;
            public DateTime m_locallinktime;
            public string m_errmes;
            public System.Net.HttpStatusCode m_status;
            public string m_statusdescription;
            public int m_timeout;
            public int m_tryunit;
            public string m_ua;
            public int m_makelog;
            public string m_backup;
            public string m_backupenc;
            public string m_orgtext;

            /// <summary>
            /// appname is not used. Every field is set by clear().
            /// </summary>
            public WEBINFO(string appname)
            {
                clear();
            }
            public void clear()
            {
                m_byte = 0;
                m_orgtext = null;
                m_backup = null;
                m_fupdate = false;
                // 0 is not a valid HTTP status, so it means no response has been recorded.
                m_status = 0;
                m_statusdescription = "";
                // m_text is an empty string, not null, after clear(), while m_orgtext is null.
                m_text = "";
                m_lastmodified = null;
                m_locallinktime = DateTime.MinValue;
                m_errmes = "";
                m_timeout = 0;
                m_tryunit = 0;
                m_ua = null;
                m_makelog = 0;
                m_backupenc = "";
                m_fileexist = false;
                return;
            }
        }
    }
}
