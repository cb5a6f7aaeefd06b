/*
 * Holds one thread's entry in a board's thread list: its number, dat number, response counts,
 * title, last-get and last-written times, dropped flag, status and scroll position. Each of these
 * properties raises a change notification only when its value actually changes. An entry is built
 * from explicit values, from a copy of another entry, or from a fixed-layout binary record whose
 * Shift_JIS title and packed date fields are decoded into strings. The sort keys and the log
 * status are computed from the stored fields on every read. THDATE parses the same date string
 * back into separate numeric fields, and INFANALYZE pairs an entry with a file name and a 256-byte
 * buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;

namespace talrinix
{
    public class THREADDATA : VMBASE
    {
        /// <summary>
        /// The four THATTR values are what m_status holds; m_statussort maps them to sort ranks.
        /// </summary>
        public const int THATTR_NONE = 0;
        public const int THATTR_ADDRES = 1;
        public const int THATTR_NEWTHREAD = 2;
        public const int THATTR_DROPPED = 3;

        private int _no__;
        public int m_no
        {
            set
            {
                if (this._no__ != value)
                {
                    this._no__ = value;
                    OnPropertyChanged(() => m_no);
                }
            }
            get { return _no__; }
        }
        /// <summary>
        /// Backing fields for m_scrollpos and m_status, whose properties are declared further down.
        /// </summary>
        private int _scrollpos__;
        private int _status__;

        private ulong _datno__;
        public ulong m_datno
        {
            set
            {
                if (this._datno__ != value)
                {
                    this._datno__ = value;
                    OnPropertyChanged(() => m_datno);
                }
            }
            get { return _datno__; }
        }

        private ushort _resmax__;
        public ushort m_resmax
        {
            set
            {
                if (this._resmax__ != value)
                {
                    this._resmax__ = value;
                    OnPropertyChanged(() => m_resmax);
                }
            }
            get { return _resmax__; }
        }

        private ushort _logged__;
        public ushort m_logged
        {
            set
            {
                if (this._logged__ != value)
                {
                    this._logged__ = value;
                    OnPropertyChanged(() => m_logged);
                    // m_logstatus has no backing field and is computed from m_logged and
                    // m_lastwritten, so changes to those fields also notify it.
                    OnPropertyChanged(() => m_logstatus);
                }
            }
            get { return _logged__; }
        }
        private ushort _newres__;
        public ushort m_newres
        {
            set
            {
                if (this._newres__ != value)
                {
                    this._newres__ = value;
                    OnPropertyChanged(() => m_newres);
                }
            }
            get { return _newres__; }
        }
        private string _title__;
        public string m_title
        {
            set
            {
                if (this._title__ != value)
                {
                    this._title__ = value;
                    OnPropertyChanged(() => m_title);
                }
            }
            get { return _title__; }
        }
        private string _lastget__;
        public string m_lastget
        {
            set
            {
                if (this._lastget__ != value)
                {
                    this._lastget__ = value;
                    OnPropertyChanged(() => m_lastget);
                    OnPropertyChanged(() => m_logstatus);
                }
            }
            get { return _lastget__; }
        }
        private string _lastwritten__;
        public string m_lastwritten
        {
            set
            {
                if (this._lastwritten__ != value)
                {
                    this._lastwritten__ = value;
                    OnPropertyChanged(() => m_lastwritten);
                    OnPropertyChanged(() => m_logstatus);
                }
            }
            get { return _lastwritten__; }
        }
        private bool _dropped__;

        public string m_infbbsname { get; set; }
        public string m_inforgurl { get; set; }

        public BOARDDATA m_board { get; set; }
        /// <summary>
        /// This flag is separate from m_status: the constructors set m_status to THATTR_DROPPED
        /// when dropped is true, but assigning m_dropped later leaves m_status as it was.
        /// </summary>
        public bool m_dropped
        {
            set
            {
                if (this._dropped__ != value)
                {
                    this._dropped__ = value;
                    OnPropertyChanged(() => m_dropped);
                }
            }
            get { return _dropped__; }
        }
        public int m_scrollpos
        {
            set
            {
                if (this._scrollpos__ != value)
                {
                    this._scrollpos__ = value;
                    OnPropertyChanged(() => m_scrollpos);
                }
            }
            get { return _scrollpos__; }
        }
        public int m_status
        {
            set
            {
                if (this._status__ != value)
                {
                    this._status__ = value;
                    OnPropertyChanged(() => m_status);
                }
            }
            get { return _status__; }
        }

        private bool _newthread__;
        public bool m_newthread
        {
            set
            {
                if (this._newthread__ != value)
                {
                    this._newthread__ = value;
                    OnPropertyChanged(() => m_newthread);
                }
            }
            get { return _newthread__; }
        }
        /// <summary>
        /// Sort rank read from m_status: new threads rank 0, threads with added responses 1,
        /// unchanged threads 2, dropped threads 10 and any other value 99, so ascending order lists
        /// new threads first. Assignments are ignored.
        /// </summary>
        public int m_statussort
        {
            set
            {

            }
            get
            {
                int ret = 999;
                switch (m_status)
                {
                    case THATTR_NEWTHREAD:
                        ret = 0;
                        break;
                    case THATTR_ADDRES:
                        ret = 1;
                        break;
                    case THATTR_NONE:
                        ret = 2;
                        break;
                    case THATTR_DROPPED:
                        ret = 10;
                        break;
                    default:
                        ret = 99;
                        break;
                }
                return ret;
            }
        }
        public int m_loggedsort
        {
            set
            {

            }
            get
            {
                // The logged check comes first, so a dropped thread with nothing logged gets 99,
                // not 1; logged dropped threads get 1 and other logged threads 0.
                if (this.m_logged == 0) { return 99; }
                if (this.m_status == THATTR_DROPPED) { return 1; }
                return 0;
            }
        }
        public const int THLOG_NOLOG = 0;
        public const int THLOG_LOGGED = 1;
        public const int THLOG_WRITTEN = 2;

        /// <summary>
        /// Computed fresh on each read: THLOG_NOLOG when m_logged is 0, THLOG_LOGGED when something
        /// is logged but m_lastwritten is null or empty, otherwise THLOG_WRITTEN. Assignments are
        /// ignored.
        /// </summary>
        public int m_logstatus
        {
            set
            {

            }
            get
            {
                if (this.m_logged == 0)
                { return THLOG_NOLOG; }
                if (m_lastwritten == null || m_lastwritten.Length == 0)
                { return THLOG_LOGGED; }
                return THLOG_WRITTEN;
            }
        }

        public THREADDATA()
        {
        }

        public THREADDATA(THREADDATA src)
        {
            // The copy goes through the destination's setters, so the new object raises
            // notifications for each field that differs from its defaults.
            src.copyto(this);
        }

        public THREADDATA(int no, ulong datno, ushort resmax, ushort logged, string title, string lastget, string lastwritten,  bool dropped)
        {
            m_no = no;
            m_datno = datno;
            m_resmax = resmax;
            m_logged = logged;
            // Only the title is HTML-decoded; the date strings are stored exactly as passed.
            // m_status stays THATTR_NONE (0) unless dropped is true.
            m_title = ASSIST.htmldecode(title);
            m_lastget = lastget;
            m_lastwritten = lastwritten;
            m_dropped = dropped;
            if (dropped == true)
            {
                m_status = THATTR_DROPPED;
            }
        }

        /// <summary>
        /// Reads a 232-byte little-endian record: a 192-byte title, an 8-byte dat number, 2 skipped
        /// bytes, three 16-bit counts (resmax, newres, logged), two 8-byte dates, 4 skipped bytes
        /// and a 32-bit scroll value that is read but not stored. An array shorter than this makes
        /// BinaryReader throw EndOfStreamException.
        /// </summary>
        public THREADDATA(byte[] stru, bool dropped)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(stru));
            m_title = convstring(br.ReadBytes(192));
            m_datno = br.ReadUInt64();
            br.ReadBytes(2); // unknown
            m_resmax = br.ReadUInt16();
            m_newres = br.ReadUInt16();
            m_logged = br.ReadUInt16();
            m_lastget = convdate(br.ReadBytes(8));
            m_lastwritten = convdate(br.ReadBytes(8));
            m_dropped = dropped;
            m_newthread = false;
            br.ReadBytes(4);// unknown
            br.ReadInt32(); // scroll
            br.BaseStream.Close();
            br.Dispose();
            br.Close();
            br = null;
            if (dropped == true)
            {
                m_status = THATTR_DROPPED;
            }


            // Newlines are removed before HTML decoding, and both dates are then passed through
            // ASSIST.adjustyear.
            m_title = m_title.Replace("\n", "");
            m_title = ASSIST.htmldecode(m_title);
            m_lastget = ASSIST.adjustyear(m_lastget);
            m_lastwritten = ASSIST.adjustyear(m_lastwritten);
        }

        public string convstring(byte[] title)
        {
            // Dropping NUL characters removes the zero padding that fills the unused end of the
            // fixed 192-byte title field.
            return Encoding.GetEncoding("shift_jis").GetString(title).Replace("\0", "");
        }

        /// <summary>
        /// Reads a 16-bit year followed by single bytes for month, day, hour, minute and second,
        /// zero-padded into "YYYY/MM/DD HH:MM:SS"; a month byte of 5 becomes "05". Only 7 of the 8
        /// bytes are read.
        /// </summary>
        public string convdate(byte[] date)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(date));
            string datestr = br.ReadUInt16().ToString("D4") + "/" + br.ReadByte().ToString("D2") + "/" + br.ReadByte().ToString("D2")
                + " " + br.ReadByte().ToString("D2") + ":" + br.ReadByte().ToString("D2") + ":" + br.ReadByte().ToString("D2");
            br.BaseStream.Close();
            br.Dispose();
            br.Close();
            br = null;

            // An all-zero field is treated as unset and becomes an empty string, which m_logstatus
            // then counts as no written time.
            if (datestr == "0000/00/00 00:00:00")
            { return ""; }

            return datestr;
        }

        public string getboardurl()
        {
            // These board accessors throw NullReferenceException when m_board has not been set.
            return this.m_board.m_url;
        }
        public string getbbsname()
        {
            return this.m_board.getbbsname();
        }

        public string getboardid()
        {
            return this.m_board.getboardid();
        }
        public ulong getdatno()
        {
            return this.m_datno;
        }
        public string gettitle()
        {
            return this.m_title;
        }
        public ushort getlogged()
        {
            return this.m_logged;
        }
        /// <summary>
        /// Copies through the destination's setters. m_board is shared by reference, not cloned,
        /// and m_infbbsname and m_inforgurl are left untouched on the destination.
        /// </summary>
        public void copyto(THREADDATA dst)
        {
            dst.m_no = m_no;
            dst.m_datno = m_datno;
            dst.m_resmax = m_resmax;
            dst.m_logged = m_logged;
            dst.m_newres = m_newres;
            dst.m_title = m_title;
            dst.m_lastget = m_lastget;
            dst.m_lastwritten = m_lastwritten;
            dst.m_dropped = m_dropped;
            dst.m_scrollpos = m_scrollpos;
            dst.m_status = m_status;
            dst.m_newthread = m_newthread;
            dst.m_board = m_board;
        }

        public bool islogged()
        {
            if (this.m_logged > 0)
            { return true; }
            return false;
        }


        /// <summary>
        /// Starts from the full response count and narrows it to the difference from the board's
        /// previous subject list when this thread appears in it. Without a board, a previous list
        /// or a match, every response counts as new.
        /// </summary>
        public void storenewres()
        {
            m_newres = m_resmax;
            if (m_board == null)
            {
                return;
            }
            if (m_board.m_lastsubject == null)
            {
                return;
            }
            // Matches on dat number and takes the first entry found.
            SUBJECTANALYZE lastsublt = m_board.m_lastsubject.FirstOrDefault(t => t.m_datno == this.m_datno);
            if (lastsublt == null)
            {
                return;
            }
            // Example: 120 responses now and 100 in the previous list gives m_newres = 20.
            m_newres = (ushort)(m_resmax - lastsublt.m_resmax);
        }
    }


    /// <summary>
    /// Field widths mirror the layout convdate reads: a 2-byte year, five single bytes and one
    /// padding byte, 8 bytes in all.
    /// </summary>
    public struct THDATE
    {
        public ushort m_year;
        public byte m_month;
        public byte m_date;
        public byte m_hour;
        public byte m_minute;
        public byte m_second;
        public byte _dummy;

        public void setdata(string s)//"YYYY/MM/DD HH:MM:SS"
        {
            // Every field is reset first, so null, empty or short input leaves an all-zero date.
            m_month = m_date = m_hour = m_minute = m_second = 0;
            m_year = 0;
            if (s == null || s.Length == 0)
            {
                return;
            }
            // Splitting on '/', ' ' and ':' turns "YYYY/MM/DD HH:MM:SS" into six parts and a
            // date-only "YYYY/MM/DD" into three.
            string[] st = s.Split(new char[] { '/', ' ', ':' });
            if (st.Length < 3)
            {
                return;
            }

            // A part that fails TryParse, or overflows the field type, sets that field to 0.
            UInt16.TryParse(st[0], out m_year);
            Byte.TryParse(st[1], out m_month);
            Byte.TryParse(st[2], out m_date);
            // With three to five parts only the date is filled; the time is set only when there
            // are exactly six parts.
            if (st.Length != 6)
            {
                return;
            }

            Byte.TryParse(st[3], out m_hour);
            Byte.TryParse(st[4], out m_minute);
            Byte.TryParse(st[5], out m_second);
        }
    }


    public class INFANALYZE
    {
        /// <summary>
        /// Starts with an empty entry, an empty file name and a zero-filled 256-byte buffer.
        /// </summary>
        public THREADDATA m_threaddata = new THREADDATA();
        public string m_filename = "";
        public Byte[] m_indexbin = new Byte[256];
        public INFANALYZE()
        {
            for (int i = 0; i < this.m_indexbin.Length; ++i)
            {
                this.m_indexbin[i] = 0;
            }
        }
    }
}
