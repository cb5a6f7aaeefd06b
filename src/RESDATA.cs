/*
 * RESDATA stores one raw string alongside empty slots for its text pieces, display flags and two
 * lists of anchor numbers. POSTEDID pairs an id string with a list of res numbers. Both types are
 * plain data holders with no logic of their own.
 */
using System.Collections.Generic;

namespace talrinix
{
    public class RESDATA
    {
        public string m_orgdata;
        public string m_datetime;
        public string m_mail;
        public string m_title;
        public string m_res;
        public string m_hn;

        public string m_id;
        public string m_be;
        public int m_scrollpos;

        //表示されているか
        public bool m_disp;
        public bool m_transparent;
        public bool m_from2chnet;

        public List<int> m_anchorfrom;
        public List<int> m_anchorto;

        /// <summary>
        /// Only m_orgdata is filled here, and the other text fields start as null until something
        /// assigns them. m_disp starts true, and both anchor lists start empty rather than null, so
        /// callers can call Add on them at once.
        /// </summary>
        public RESDATA(string res)
        {
            m_orgdata = res;
            m_res = null;
            m_mail = null;
            m_title = null;
            m_hn = null;
            m_datetime = null;
            m_id = m_be = null;
            m_disp = true;
            m_transparent = false;
            m_scrollpos = 0;
            m_from2chnet = false;
            m_anchorfrom = new List<int>();
            m_anchorto = new List<int>();
        }
    }

    public class POSTEDID
    {
        public string m_id;
        public List<int> m_resno;

        public POSTEDID()
        {
            m_resno = new List<int>();
        }

        /// <summary>
        /// Starts the list with the given resno as its only element.
        /// </summary>
        public POSTEDID(string id, int resno)
        {
            m_id = id;
            m_resno = new List<int>();
            m_resno.Add(resno);
        }
    }

}
