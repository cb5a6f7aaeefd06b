/*
 * Shared data types for a WPF application: small serializable value holders (string lists,
 * number–name pairs, 2D and 3D points, dates, window geometry, language tables) whose property
 * setters raise change notifications through the VMBASE base. The file also holds helpers for
 * loading images, carrying HTTP fetch state and recording exceptions. XmlSerializer attributes on
 * fields and properties fix the XML shape these types take when saved and loaded. A set of
 * IValueConverter classes lets XAML bindings turn strings, objects and bools into Visibility,
 * IsEnabled, Opacity, colours, brushes and font weights. DATEEX validates dates and computes
 * weekdays with its own arithmetic, and LISTEX is the ObservableCollection the list-holding types
 * use, so bound views see inserts and removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using System.IO;
using System.Net;

//
// zaloz の共通クラス
//
// 変更通知が必要なクラスは VMBASE を継承してください。
// プロパティの set で OnPropertyChanged(() => メンバ) を呼ぶと、PropertyChanged イベントの
// PropertyChangedEventArgs.PropertyName に変更されたメンバ名が入ります。
//


//
// 任意の型のリストを保持するクラス
//
public class DICLIST<T>
{
    /// <summary>
    /// Because XmlElement is placed on a collection, each item is written as a sibling &lt;list&gt;
    /// element with no wrapping element around them.
    /// </summary>
    [XmlElement("list")]
    public LISTEX<T> m_list = new LISTEX<T>();

}


//
//
// 文字列をリストで持つクラス
//
//
public class STRINGLIST : VMBASE                  // 文字列リスト
{

    /// <summary>
    /// Serialized as one &lt;str&gt; element per string with no wrapper. Being a LISTEX, inserts
    /// and removals reach bindings, but this auto-property setter raises nothing, so replacing the
    /// whole list is not announced.
    /// </summary>
    [XmlElement("str")]
    public LISTEX<string> m_dic { get; set; }         // データ本体 1個ごとがランダムアクセスできる実体

    public STRINGLIST() : base()
    {
        // The list must exist before use because adddic and copyto dereference m_dic without a
        // null check.
        m_dic = new LISTEX<string>();
    }

    /// <summary>
    /// Adds str at the front when top is true, otherwise at the end. When enabledup is false an
    /// existing copy is removed first, so the string moves instead of repeating. Returns whether
    /// str was present before the call: with [a,b], adddic("b", true, false) leaves [b,a] and
    /// returns true.
    /// </summary>
    public bool adddic(string str, bool top, bool enabledup)
    {
        bool ret = m_dic.Contains(str);
        // Remove drops only the first match, so if duplicates were stored earlier with enabledup
        // true, older copies remain.
        if (!enabledup && ret) m_dic.Remove(str);

        if (top) m_dic.Insert(0, str);  // 直列先頭に記録
        else m_dic.Add(str);            // 直列末尾に記録

        return ret;                     // 重複した場合は true を返す。
    }

    /// <summary>
    /// Overwrites dst with the strings in their current order; a null dst is ignored. Clear
    /// followed by Add makes dst raise a Reset notification, then one Add notification per item.
    /// </summary>
    public void copyto(LISTEX<string> dst)
    {
        if (dst == null) return;
        dst.Clear();                    // 消す
        foreach (var a in m_dic)        // 全件
        {
            dst.Add(a);                 // 複製する
        }
    }
}


//
//
// 整数と文字列を一組にして保持するクラス
//
//
public class INTSTRING : VMBASE                   // 整数の一組
{
    private int _no__;
    [XmlAttribute("no")]
    public int m_no             // 見出し番号
    {
        get
        {
            return _no__;
        }
        // The setter raises PropertyChanged on every assignment, even when the new value equals
        // the old one; the other setters in this file behave the same way.
        set
        {
            _no__ = value;
            OnPropertyChanged(() => m_no);
        }
    }

    private string _name__;
    [XmlAttribute("name")]
    public string m_name        // 見出し名
    {
        get
        {
            return _name__;
        }
        set
        {
            _name__ = value;
            OnPropertyChanged(() => m_name);
        }
    }

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to create instances while reading XML.
    /// </summary>
    public INTSTRING() : base() {}
    /// <summary>
    /// Assigns through the properties, so two PropertyChanged events fire during construction.
    /// </summary>
    public INTSTRING(int no, string name) : base()
    {
        m_no = no;
        m_name = name;
    }
}


//
//
// 10進数と文字列を一組にして保持するクラス
//
//
public class DOUBLESTRING : VMBASE                // 実数の一組
{
    /// <summary>
    /// Same shape as INTSTRING but the number is a double; XmlSerializer writes it in
    /// culture-invariant form, so files read the same on any locale.
    /// </summary>
    private double _no__;
    [XmlAttribute("no")]
    public double m_no          // 見出し番号
    {
        get
        {
            return _no__;
        }
        set
        {
            _no__ = value;
            OnPropertyChanged(() => m_no);
        }
    }

    private string _name__;
    [XmlAttribute("name")]
    public string m_name        // 見出し名
    {
        get
        {
            return _name__;
        }
        set
        {
            _name__ = value;
            OnPropertyChanged(() => m_name);
        }
    }

    public DOUBLESTRING() : base() { }
    public DOUBLESTRING(double no, string name) : base()
    {
        m_no = no;
        m_name = name;
    }
}


//
// 2D 座標
//
public class POINTXY : VMBASE
{
    private double _x__;
    /// <summary>
    /// X and Y are written as child elements, unlike INTSTRING and DOUBLESTRING, which use
    /// attributes.
    /// </summary>
    [XmlElement("X")]
    public double m_x
    {
        get
        {
            return _x__;
        }
        set
        {
            _x__ = value;
            OnPropertyChanged(() => m_x);
        }

    }

    private double _y__;
    [XmlElement("Y")]
    public double m_y
    {
        get
        {
            return _y__;
        }
        set
        {
            _y__ = value;
            OnPropertyChanged(() => m_y);
        }

    }

    public POINTXY() : base() { }

    public POINTXY(double x, double y) : base()
    {
        m_x = x;
        m_y = y;
    }

    /// <summary>
    /// Copy constructor; a null f throws NullReferenceException because copyto is called on it.
    /// </summary>
    public POINTXY(POINTXY f) : base()
    {
        f.copyto(this);
    }

    /// <summary>
    /// Uses exact double comparison, so values that differ only by rounding are unequal: 0.1+0.2
    /// and 0.3 compare as different.
    /// </summary>
    public bool isequal(POINTXY dst)
    {
        if (m_x != dst.m_x) return false;
        if (m_y != dst.m_y) return false;
        return true;
    }

    public void copyto(POINTXY dst)
    {
        dst.m_x = this.m_x;
        dst.m_y = this.m_y;
    }

    /// <summary>
    /// Same as from.copyto(this); both set the properties, so this instance raises PropertyChanged
    /// for X and Y.
    /// </summary>
    public void copyfrom(POINTXY from)
    {
        from.copyto(this);
    }
}


//
// 3D 座標
//
public class POINTXYZ : POINTXY
{
    /// <summary>
    /// Z is added as a third child element; X and Y come from POINTXY.
    /// </summary>
    private double _z__;
    [XmlElement("Z")]
    public double m_z
    {
        get
        {
            return _z__;
        }
        set
        {
            _z__ = value;
            OnPropertyChanged(() => m_z);
        }

    }
    public POINTXYZ() : base() { }

    public POINTXYZ(double x, double y, double z) : base()
    {
        this.m_x = x;
        this.m_y = y;
        this.m_z = z;
    }

    /// <summary>
    /// Because f is typed POINTXYZ, overload resolution picks the three-axis copyto, so Z is copied
    /// too.
    /// </summary>
    public POINTXYZ(POINTXYZ f) : base()
    {
        f.copyto(this);
    }

    /// <summary>
    /// This is an overload, not an override: when either point is typed as POINTXY, the base
    /// isequal runs and Z is ignored.
    /// </summary>
    public bool isequal(POINTXYZ dst)
    {
        if (m_x != dst.m_x) return false;
        if (m_y != dst.m_y) return false;
        if (m_z != dst.m_z) return false;
        return true;
    }

    /// <summary>
    /// Also an overload; a call through a POINTXY-typed reference copies only X and Y.
    /// </summary>
    public void copyto(POINTXYZ dst)
    {
        dst.m_x = this.m_x;
        dst.m_y = this.m_y;
        dst.m_z = this.m_z;
    }
    public void copyfrom(POINTXYZ from)
    {
        from.copyto(this);
    }
}

//
// マトリクス
//
public class MATRIX
{
    /// <summary>
    /// Sixteen public doubles with no methods; it does not derive from VMBASE, so changing a field
    /// sends no notification.
    /// </summary>
    public double _11, _12, _13, _14;
    public double _21, _22, _23, _24;
    public double _31, _32, _33, _34;
    public double _41, _42, _43, _44;

    public MATRIX() : base() { }
}


//
//
// 年月日クラス
//
public class DATEEX : VMBASE
{
    /// <summary>
    /// 西暦
    /// </summary>
    private int _year__ = -1;
    /// <summary>
    /// -1 in year, month, date or weekday marks the value as unset; the constructors and clear both
    /// fall back to it.
    /// </summary>
    [XmlAttribute("year")]
    public int m_year
    {
        get { return _year__; }
        set
        {
            _year__ = value;
            OnPropertyChanged(() => m_year);
        }
    }

    /// <summary>
    /// 月
    /// </summary>
    private int _month__ = -1;
    [XmlAttribute("month")]
    public int m_month
    {
        get { return _month__; }
        set
        {
            _month__ = value;
            OnPropertyChanged(() => m_month);
        }
    }

    /// <summary>
    /// 日付
    /// </summary>
    private int _date__ = -1;
    [XmlAttribute("date")]
    public int m_date
    {
        get { return _date__; }
        set
        {
            _date__ = value;
            OnPropertyChanged(() => m_date);
        }
    }

    /// <summary>
    /// 曜日
    /// </summary>
    private int _week__ = -1;
    [XmlAttribute("dayofweek")]
    public int m_week
    {
        get { return _week__; }
        set
        {
            _week__ = value;
            OnPropertyChanged(() => m_week);
        }
    }

    // 各月の最大日数。年月日の判定に使います
    private static int[] tbl_month = new[]
    {

        31, 29, 31, 30, 31, 30, 31, 31,30, 31,30, 31
        //1月、2月、3月、4月、5月、6月、7月、8月、9月、10月、11月、12月
    };
 
    /// <summary>
    /// Writes the backing fields directly, so no PropertyChanged fires here.
    /// </summary>
    public DATEEX() : base() // 初期化
    {
        _year__ = _month__ = _date__ = _week__ = -1;
    }

    /// <summary>
    /// Fills all four fields; the weekday comes from DateTime.DayOfWeek, whose 0 is Sunday, the
    /// same numbering calcweek returns.
    /// </summary>
    public DATEEX(DateTime dt) : base()
    {
        store(dt);
    }

    /// <summary>
    /// storedatefromstring writes nothing when parsing or validation fails, so the fields keep
    /// their -1 initial values; clear then resets them explicitly and raises PropertyChanged for
    /// each. For example, 2023/2/29 leaves all four at -1.
    /// </summary>
    public DATEEX(string dt) : base()
    {
        storedatefromstring(dt, this);
        if (isvalidate() == false)
            clear();
    }

    public void clear()
    {
        // The chained assignment runs right to left, setting m_week first and m_year last, with
        // one PropertyChanged per property.
        m_year = m_month = m_date = m_week = -1;
    }

    public void copyto(DATEEX dst)
    {
        dst.m_year = m_year;
        dst.m_month = m_month;
        dst.m_date = m_date;
        dst.m_week = m_week;
    }

    public void store(DateTime dt)
    {
        m_year = dt.Year;
        m_month = dt.Month;
        m_date = dt.Day;
        m_week = (int)dt.DayOfWeek;
    }

    /// <summary>
    /// The weekday is compared as well, so a date whose m_week is still -1 does not equal the same
    /// date built from a DateTime; calling update first fills m_week.
    /// </summary>
    public bool isequal(DATEEX dst)
    {
        if (dst.m_year != m_year) return false;
        if (dst.m_month != m_month) return false;
        if (dst.m_date != m_date) return false;
        if (dst.m_week != m_week) return false;
        return true;
    }

    /// <summary>
    /// Compares year, then month, then day; the weekday is ignored and equal dates return false.
    /// For 2024/3/1 against 2024/2/29 the years tie and 3 &gt; 2 decides true. Unset fields (-1)
    /// sort before any real date.
    /// </summary>
    public bool isafter(DATEEX dst)
    {
        if (m_year > dst.m_year) return true;
        else if (m_year < dst.m_year) return false;

        if (m_month > dst.m_month) return true;
        else if (m_month < dst.m_month) return false;

        if (m_date > dst.m_date) return true;

        return false;
    }

    public bool isvalidate()
    {
        return isvalidate(m_year, m_month, m_date);
    }

    /// <summary>
    /// Recomputes only the weekday from the current year, month and date. When the date is invalid
    /// it returns false and leaves m_week unchanged.
    /// </summary>
    public bool update()
    {
        if (!isvalidate()) return false;
        m_week = calcweek(m_year, m_month, m_date);
        return true;
    }

    //////////////////////////////////////////////////////////////////////
    //
    // 静的メソッド
    //

    /// <summary>
    /// 文字列の年月日を dst にストアする
    /// </summary>
    /// <param name="dt">X/X/X形式で年月日が格納された文字列</param>
    /// <param name="dst">ストア先</param>
    public static bool storedatefromstring(string dt, DATEEX dst)
    {
        // Returns true only for a valid date, and dst may be null to just test a string. Parts
        // after the third are ignored, so 2024/1/2/extra is accepted. Invalid input leaves dst
        // untouched.
        bool ret = false;
        if (dt != null)
        {
            string[] dtarray = dt.Split('/');
            if (dtarray.Length >= 3)
            {
                int year, month, date;
                if (int.TryParse(dtarray[0], out year) &&
                    int.TryParse(dtarray[1], out month) &&
                    int.TryParse(dtarray[2], out date))
                {
                    if (isvalidate(year, month, date))
                    {
                        int wd = calcweek(year, month, date);

                        if (dst != null)
                        {
                            dst.m_year = year;
                            dst.m_month = month;
                            dst.m_date = date;
                            dst.m_week = wd;
                        }

                        ret = true;
                    }
                }
            }
        }
        return ret;
    }


    /// <summary>
    /// 年月日が正しいかを返す
    /// </summary>
    /// <param name="year"></param>
    /// <param name="month"></param>
    /// <param name="date"></param>
    /// <returns></returns>
    public static bool isvalidate(int year, int month, int date)
    {
        // Year 0 and above pass. The month range check comes before the table lookup, so the index
        // is always 0 to 11. February passes the table up to 29, and day 29 then needs a leap
        // year: divisible by 4, and not by 100 unless also by 400. So 1900/2/29 fails, 2000/2/29
        // passes, and 2023/2/29 fails.
        if (year < 0) return false;
        if (month < 1 || month > 12) return false;
        if (date < 1 || date > 31) return false;
        if (date > tbl_month[month - 1]) return false;
        if (month != 2) return true;
        if (date < 29) return true;
        if (year % 4 != 0) return false;
        if (year % 100 != 0) return true;
        if (year % 400 == 0) return true;
        return false;
    }

    /// <summary>
    /// 年月日に対応した曜日 0～6 を返す
    /// </summary>
    /// <param name="year"></param>
    /// <param name="month"></param>
    /// <param name="date"></param>
    /// <returns></returns>
    public static int calcweek(int year, int month, int date)
    {
        // １月と２月を前年の１３月と１４月とする
        if (month < 3)
        {
            // January and February count as months 13 and 14 of the previous year, so a leap day
            // falls at the end of the counted year. Example 2024/1/1: month 13, year 2023;
            // 2023+505-20+5+(177/5=35)+1 = 2549, and 2549 % 7 = 1 (Monday). For 2024/3/1:
            // 2024+506-20+5+9+1 = 2525, % 7 = 5 (Friday).
            month += 12;
            year--;
        }

        // 曜日を求める。 0:Sun, 1:Mon, 2:Tue, 3:Wed, 4:Thu 5:Fri, 6:Sat
        return (year + year / 4 - year / 100 + year / 400 + (13 * month + 8) / 5 + date) % 7;
    }

}


//
// List 拡張版
//
//   変更を通知する ObservableCollection<T> そのもの
//
public class LISTEX<T> : ObservableCollection<T>
{

    ///////////////////////////////////////////////////////////
    //
    // コンストラクタ
    //

    // 空のリスト
    public LISTEX() : base() { }

    // 要素をコピーして作る
    public LISTEX(System.Collections.Generic.List<T> tgt) : base(tgt) { }

    // 要素をコピーして作る
    public LISTEX(System.Collections.Generic.IEnumerable<T> tgt) : base(tgt) { }
}


//
// WINDOW の座標、サイズを保存するクラス
//
//  XML にシリアライズできる
//

public class WINDOWPOS : VMBASE{

    /// <summary>
    /// Saved as attributes. getpos fills x0 and y0 from Left and Top, and xd and yd from Width and
    /// Height.
    /// </summary>
    [XmlAttribute("windowx0")]
    public int m_windowx0 = 0;
    [XmlAttribute("windowy0")]
    public int m_windowy0 = 0;
    [XmlAttribute("windowxd")]
    public int m_windowxd = 0;
    [XmlAttribute("windowyd")]
    public int m_windowyd = 0;
    /// <summary>
    /// XmlIgnore keeps the live Window out of XML. After loading, call settarget or pass a window
    /// to getpos or setpos, or those methods do nothing.
    /// </summary>
    [XmlIgnore]
    public Window m_tgt = null;

    public WINDOWPOS() : base() { }

    public WINDOWPOS(Window tgt) : base() {
        m_tgt = tgt;
    }

    /// <summary>
    /// 対象の WINDOW を tgt にします
    /// </summary>
    /// <param name="tgt"></param>
    public void settarget(Window tgt)
    {
        m_tgt = tgt;
    }

    /// <summary>
    /// WINDOWの位置、サイズを、このインスタンスに記録する
    /// </summary>
    /// <param name="tgt"></param>
    public void getpos(Window tgt=null)
    {
        // Passing a window also replaces the stored target for later parameterless calls.
        if(tgt!=null)
            m_tgt = tgt;
        if(m_tgt==null)
            return;

        // 現在の位置を保存
        m_windowx0 = (int)m_tgt.Left;
        // The int casts truncate, so a Left of 100.7 is stored as 100.
        m_windowy0 = (int)m_tgt.Top;
        m_windowxd = (int)m_tgt.Width;
        m_windowyd = (int)m_tgt.Height;
    }

    /// <summary>
    /// このインスタンスの値をもとに WINDOW の位置、サイズを戻す
    /// </summary>
    /// <param name="tgt"></param>
    public void setpos(Window tgt=null)
    {
        if (tgt != null)
            m_tgt = tgt;
        if (m_tgt == null)
            return;

        // 保存した位置を戻す
        m_tgt.Left = m_windowx0;
        // Position is applied before size.
        m_tgt.Top = m_windowy0;
        // Sizes of zero or less, as in a freshly created instance, become 256. They are written
        // back into the fields, so a later save also records 256.
        if (m_windowxd <= 0)
            m_windowxd = 256;
        if (m_windowyd <= 0)
            m_windowyd = 256;
        m_tgt.Width = m_windowxd;
        m_tgt.Height = m_windowyd;
    }

}

//
// 画像表示の管理をするクラス
//
public class IMAGESOURCEEX
{
    ////////////////////////////////////////////////////////
    //
    // 本体

    public string m_filename;                 // m_res の元になったファイル名を記録
    /// <summary>
    /// Set only after a successful decode, either of the file or of the fallback resource;
    /// otherwise null.
    /// </summary>
    public WriteableBitmap m_res;           // 取り込んだ画像の領域（IMAGE型）
    public byte[] m_imgdata;                // 読み込んだファイルの中身
    public string m_errmes;                 // ロードエラー時のメッセージ

    /// <summary>
    /// readimg returns 0 on success and one of these negative codes on failure.
    /// </summary>
    public const int ERR_NOTFOUND = -1;     // エラー時の返却値
    public const int ERR_READERR = -2;
    public const int ERR_CONVERTERR = -3;
    public const int ERR_INVALID = -4;

    ////////////////////////////////////////////////////////
    //
    // コンストラクタ、リリース
    public IMAGESOURCEEX() {
        init();
    }

    // 画像も読み込む
    public IMAGESOURCEEX(string filename, string defimg = null) {
        init();
        // The return code is discarded; callers check getsource() for null and read m_errmes to
        // learn the outcome.
        readimg(filename, defimg, false);
    }

    // 内部変数の初期化を行います
    public void init() {

        m_res = null;
        m_errmes = null;
        m_imgdata = null;
        m_filename = null;
    }

    // 取り込んだ画像の領域を解放
    public void release() {
        // Only drops the references for the garbage collector; m_filename and m_errmes are kept.
        if (m_imgdata != null) m_imgdata = null;
        if (m_res != null) m_res = null;
    }



    ////////////////////////////////////////////////////////
    //
    // メソッド

    // 指定した場所から画像を読み込む。読めないときは defimg 指定のリソース画像を読む
    // errdisp: 未使用
    public int readimg(string filename, string defimg, bool errdisp = false)
    {

        // Resetting first means a failed call never leaves the previous image behind.
        m_imgdata = null;
        m_filename = null;
        m_res = null;

        // ERR_NOTFOUND remains the result when the file is missing or has zero length, since
        // neither case reaches the decode step.
        int ret = IMAGESOURCEEX.ERR_NOTFOUND;

        if (System.IO.File.Exists(filename))
        {

            //////////////////////////////////////////////
            //
            // ファイルが存在する場合

            m_filename = filename;

            // ディスクの画像ファイルを読む
            try
            {
                // Reads the whole file into memory; the bytes are kept in m_imgdata after a
                // successful decode.
                m_imgdata = System.IO.File.ReadAllBytes(filename);

            }
            catch (Exception exception)
            {
                // A read failure leaves m_imgdata null, so decoding is skipped and control goes on
                // to the defimg fallback with ERR_READERR as the pending result.
                ret = IMAGESOURCEEX.ERR_READERR;
                m_imgdata = null;
                m_filename = null;
                m_errmes = string.Format("画像ファイルの読み込みに失敗しました\n({0})\n\n{1}\n{2}", filename, exception.Message, exception.GetType());
            }

            // 読んだ画像➙ビットマップに変換する
            if (m_imgdata != null && m_imgdata.Length > 0)
            {
                System.IO.MemoryStream memStream = null;
                try
                {
                    // BitmapFrame.Create detects the image format from the bytes, and wrapping it
                    // in a WriteableBitmap gives a separate, modifiable bitmap.
                    memStream = new System.IO.MemoryStream(m_imgdata);
                    m_res = new System.Windows.Media.Imaging.WriteableBitmap(
                            System.Windows.Media.Imaging.BitmapFrame.Create(memStream));

                    if (m_res != null)
                    {
                        ret = 0;
                    }
                    else
                    {
                        ret = IMAGESOURCEEX.ERR_INVALID;
                    }

                }
                catch (Exception exception)
                {
                    ret = IMAGESOURCEEX.ERR_CONVERTERR;
                    m_res = null;
                    m_imgdata = null;
                    m_filename = null;
                    m_errmes = string.Format("画像の変換に失敗しました\n({0})\n\n{1}\n{2}", filename, exception.Message, exception.GetType());

                }
                finally
                {
                    // The stream is disposed whether or not decoding succeeded.
                    if (memStream != null)
                    {
                        memStream.Dispose();
                        memStream = null;
                    }
                }

                if (m_res != null)
                {
                    // A decoded file returns at once, so defimg is only used when the file path
                    // did not yield an image.
                    return 0;
                }
            }
        }


        // Without a fallback name the caller gets ERR_NOTFOUND, ERR_READERR or ERR_CONVERTERR from
        // the file attempt.
        if (defimg == null || defimg.Length == 0)
        {
            return ret;
        }

        //////////////////////////////////////////////
        //
        // 内部リソース画像の読込

        try
        {
            // defimg is a path inside the application's resources, turned into a WPF pack URI by
            // prefixing the application authority.
            m_res = new System.Windows.Media.Imaging.WriteableBitmap(
               System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/" + defimg, UriKind.RelativeOrAbsolute)));

            if (m_res != null)
            {
                ret = 0;
            }
            else
            {
                ret = IMAGESOURCEEX.ERR_INVALID;
            }

        }
        catch (Exception exception)
        {
            // A failed fallback sets ERR_CONVERTERR and replaces any message from the file attempt
            // with this one.
            ret = IMAGESOURCEEX.ERR_CONVERTERR;
            m_res = null;
            m_errmes = string.Format("内部組み込み画像の変換に失敗しました\n({0})\n\n{1}\n{2}", defimg, exception.Message, exception.GetType());
        }

        return ret;
    }

    /// <summary>
    /// 取り込んだ画像を Image の ImageSource に代入できる型で返す
    /// </summary>
    /// <returns></returns>
    public WriteableBitmap getsource()
    {
        return m_res;
    }


    /// <summary>
    /// 画像の横幅を返す。浮動小数点で返却されるので注意
    /// </summary>
    public double getwidth()
    {
        // -1.0 signals that no image is loaded.
        if (m_res == null)
            return -1.0;

        // Width is in device-independent units; it equals PixelWidth only for images stored at 96
        // DPI.
        return m_res.Width;
    }

    /// <summary>
    /// 画像の高さを返す。浮動小数点で返却されるので注意
    /// </summary>
    public double getheight()
    {
        if (m_res == null)
            return -1.0;

        return m_res.Height;
    }

    /// <summary>
    /// 画像の横幅を返す
    /// </summary>
    public int getwidthi()
    {
        // Truncates toward zero, so 99.9 becomes 99 and the -1.0 sentinel becomes -1.
        return (int)getwidth();
    }

    /// <summary>
    /// 画像の高さを返す
    /// </summary>
    public int getheighti()
    {
        return (int)getheight();
    }
}        



//
// 変数の値で Visibility プロパティを決めるためのコンバータ
//  変数の値が null か 空文字の時 Hidden、そうでないとき Visible を返します
//
public class CONVERTER_STRINGTOVISIBILITY : IValueConverter{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // A non-string value throws InvalidCastException; null passes the cast and is handled
        // below.
        string tmp = (string)value;
        // Hidden keeps the element's layout space, unlike Collapsed.
        if (tmp == null || tmp.Length == 0) return Visibility.Hidden;
        return Visibility.Visible;
    }
    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // Returning null makes this converter usable only for one-way bindings; the other
        // converters that return null here behave the same.
        return null;
    }
}

//
// 変数の値で IsEnabled プロパティを決めるためのコンバータ
//  変数の値が null か 空文字の時 false を、そうでないとき true を返します
//
public class CONVERTER_STRINGTOENABLED : IValueConverter{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        string tmp = (string)value;
        if (tmp == null || tmp.Length == 0) return false;
        return true;
    }
    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}

//
// 文字列の半角、全角の空白を除いて判定し
// 変数の値で IsEnabled プロパティを決めるためのコンバータ
//  変数の値が null か 空白 か 空文字の時 false を、そうでないとき true を返します
//
public class CONVERTER_STRINGTOENABLEDWITHSPC : IValueConverter
{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        string tmp = (string)value;
        if (tmp == null || tmp.Length == 0) return false;

        // Removes half-width spaces, full-width spaces and tabs. Other whitespace such as newlines
        // still counts as content, so a string of only spaces and tabs gives false, while " a "
        // gives true.
        tmp = tmp.Replace(" ", "");
        tmp = tmp.Replace("　", "");
        tmp = tmp.Replace("\t", "");

        if (tmp.Length == 0) return false;

        return true;
    }
    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}

//
// 文字列の色を色型に変換
//
public class CONVERTER_STRINGTOCOLOR : IValueConverter
{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        string tmp = (string)value;
        // An empty or null string maps to a fully transparent colour.
        if (tmp == null || tmp.Length == 0) return System.Windows.Media.Brushes.Transparent.Color;

        // BrushConverter accepts named colours and hex forms, and the result is cast to
        // SolidColorBrush. A string it cannot parse throws, and the exception reaches the binding.
        return ((System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(tmp)).Color;
    }

    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // Color.ToString produces #AARRGGBB, so alpha is kept on the way back.
        return ((System.Windows.Media.Color)value).ToString();
    }
}

//
// 文字列の色を色型に変換。戻すときは #RRGGBB 形式の文字列にする
//
public class CONVERTER_STRINGTOCOLOR24 :IValueConverter
{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        string tmp = (string)value;
        if (tmp == null || tmp.Length == 0) return System.Windows.Media.Brushes.Transparent.Color;

        return ((System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(tmp)).Color;
    }

    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {

        System.Windows.Media.Color col = (System.Windows.Media.Color)value;
        // Alpha is dropped. A colour with A=80, R=12, G=AB, B=00 in hex comes back as #12AB00.
        return string.Format("#{0:X2}{1:X2}{2:X2}", col.R, col.G, col.B);
    }
}

//
// 文字列の色をブラシ型に変換
//
public class CONVERTER_STRINGTOBRUSH : IValueConverter
{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        string tmp = (string)value;
        if (tmp == null || tmp.Length == 0) return System.Windows.Media.Brushes.Transparent;

        return (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(tmp);
    }

    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // SolidColorBrush.ToString returns the brush colour as a #AARRGGBB string.
        return ((System.Windows.Media.SolidColorBrush)value).ToString();
    }
}


//
// 変数の値で IsEnabled プロパティを決めるためのコンバータ
//  変数の値が null の時 false を、そうでないとき true を返します
//
public class CONVERTER_OBJECTTOENABLED : IValueConverter{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // Any non-null value, including an empty string or false, enables the control.
        if (value == null) return false;
        return true;
    }
    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}


//
// 変数の値で Opacity を決めるためのコンバータ
//  変数が null の時は 0.2、そうでないとき 1.0 を返します
//
public class CONVERTER_OBJECTTOOPACITY : IValueConverter
{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // A null value dims the element to 0.2 opacity; any other value leaves it fully opaque.
        if (value == null) return 0.2;
        return 1.0;
    }

    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}


//
// bool の値で FontWeight を決めるためのコンバータ
//  true → FontWeight.Bold
//  false→ FontWeight.Normal
//
   public class CONVERTER_BOOLTOBOLD : IValueConverter
{
    public object Convert(object value, System.Type type, object Parameter, System.Globalization.CultureInfo culture)
    {

        if (value is bool)
        {
            // A non-bool value, including null, falls through to Normal.
            return (bool)value ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
        }

        return System.Windows.FontWeights.Normal;
    }

    public object ConvertBack(object value, System.Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        if (value is FontWeight)
        {

            // Any weight other than Normal maps back to true, so SemiBold or Light also read as
            // true.
            return (FontWeight)value == FontWeights.Normal ? false : true;
        }

        return false;
    }
}

//
// bool の値を反転するためのコンバータ
//
public class CONVERTER_REVBOOL : IValueConverter
{
    public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        // A non-bool value returns false in both directions, so null does not become true.
        if (!(value is bool)) return false;

        return ((bool)value == true) ? false : true;
    }

    public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
    {
        if (!(value is bool)) return false;

        // The same inversion applies when converting back, so two-way bindings stay consistent.
        return ((bool)value == true) ? false : true;
    }
}


//
// Web の情報を固めるクラス
//
public class WEBINFO
{
    // 作業用
    public string m_text;           // 取ってきた文章
    /// <summary>
    /// Set to 0 by clear, which is not one of the defined HttpStatusCode values.
    /// </summary>
    public HttpStatusCode m_status; // HTTPリクエスト応答値
    /// <summary>
    /// Copied entry by entry in copyto, so two instances never share the same dictionary.
    /// </summary>
    public Dictionary<string, string> m_reqheader;       // HTTPリクエストヘッダに入れる値
    public string m_errmes;         // エラー文字列
    public string m_phase;          // エラー発生フェーズ
    public string m_appname;        // アプリ名

    // いっしょに来たやつ
    public string m_orgtext;
    public string m_backup;         // 取ってくるときの名前
    public Encoding m_encode;       // 文字列内コードの情報
    public bool m_fileexist;
    public DateTime m_lastread;
    public bool m_urlexist;
    public string m_bbsname;
    public string m_boardid;
    public ulong m_datno;
    public bool m_backuptoaborn;


    // 発生した例外
    public string m_exceptionmes;           // 例外のメッセージ
    public System.Type m_exceptiontype;     // 例外の型

    /// <summary>
    /// clear sets m_appname to null, so the name has to be assigned after it.
    /// </summary>
    public WEBINFO(string appname) : base() {
        this.clear();
        m_appname = appname;
    }

    /// <summary>
    /// clear gives this instance a fresh, empty header dictionary, so the Add calls in copyto
    /// cannot meet existing keys here.
    /// </summary>
    public WEBINFO(WEBINFO copyfrom)
    {
        this.clear();
        copyfrom.copyto(this);
    }

    public void clear(){
        m_text = null;
        m_appname = null;
        m_status = (HttpStatusCode)0;
        m_phase = null;
        m_errmes = null;

        m_backup = null;
        // Each clear replaces the dictionary, dropping every header set before.
        m_reqheader = new Dictionary<string, string>();
        // The default text encoding is Shift_JIS until a caller replaces it.
        m_encode = Encoding.GetEncoding("shift_jis");
        m_fileexist = false;
        // Zero ticks equals DateTime.MinValue.
        m_lastread = new DateTime(0);
        m_urlexist = false;

        m_bbsname = m_boardid = null;
        m_datno = 0;
        m_backuptoaborn = false;

        m_exceptionmes = null;
        m_exceptiontype = null;
    }

    public void copyto(WEBINFO dst){

        // Reference fields are copied as references, so both instances share the same Encoding and
        // Type objects.
        dst.m_text = m_text;
        dst.m_status = m_status;
        dst.m_errmes = m_errmes;
        dst.m_phase = m_phase;
        dst.m_appname = m_appname;

        dst.m_orgtext = m_orgtext;
        dst.m_backup = m_backup;
        dst.m_encode = m_encode;
        dst.m_fileexist = m_fileexist;
        dst.m_lastread = m_lastread;
        dst.m_urlexist = m_urlexist;

        dst.m_bbsname = m_bbsname;
        dst.m_boardid = m_boardid;
        dst.m_datno = m_datno;
        dst.m_backuptoaborn = m_backuptoaborn;

        dst.m_exceptionmes = m_exceptionmes;
        dst.m_exceptiontype = m_exceptiontype;

        // Headers are added into dst's own dictionary; entries dst already had are kept.
        if (dst.m_reqheader == null) dst.m_reqheader = new Dictionary<string, string>();
        foreach (var a in m_reqheader)
        {
            dst.m_reqheader.Add(a.Key, a.Value);
        }
    }

    //
    // 接続モジュールに渡すリクエストヘッダに値を追加します
    // 同じ値があると False を返します。Try 構文で例外発生しないように対策
    //
    public bool setreqheader(string key, string value)
    {
        bool ret = true;
        try
        {
            // Dictionary.Add throws on a duplicate or null key, and both cases are caught and
            // reported as false. The stored value is not replaced: after setreqheader("A","1"), a
            // call with ("A","2") returns false and "A" stays "1".
            m_reqheader.Add(key, value);
        }
        catch
        {
            ret = false;
        }
        return ret;

    }

}

//
// 発生した例外の情報
//
public class EXCEPTIONINFO
{
    public string m_message;    // Message
    public System.Type m_type;  // GetType()

    public EXCEPTIONINFO() : base(){ }
    /// <summary>
    /// Keeps only the message and the exception type, not the stack trace or inner exception.
    /// </summary>
    public EXCEPTIONINFO(Exception e) : base()
    {
        this.m_message = e.Message;
        this.m_type = e.GetType();
    }

    /// <summary>
    /// Overwrites both fields, so one instance can be reused for the latest exception.
    /// </summary>
    public void store(Exception e)
    {
        this.m_message = e.Message;
        this.m_type = e.GetType();
    }

}

//
// もし多言語化する場合
//
public static class LANG
{

    /// <summary>
    /// A single static list shared by the whole application.
    /// </summary>
    static public System.Collections.Generic.List<LANGSECTION> m_lang
        = new System.Collections.Generic.List<LANGSECTION>();

    static public bool readlang(string filename)
    {
        if (System.IO.File.Exists(filename) == false)
        {
            return false;
        }

        return true;
    }

}


/// <summary>
/// In XML, a section name is held in the section attribute, and the entries appear as repeated
/// &lt;data&gt; child elements with no wrapper.
/// </summary>
public class LANGSECTION
{
    [XmlAttribute("section")]
    public string m_section;

    [XmlElement("data")]
    public System.Collections.Generic.List<LANGDATA> m_langlist;

}

/// <summary>
/// Each entry is one element carrying both its key number and its text as attributes.
/// </summary>
public class LANGDATA
{
    [XmlAttribute("keyno")]
    public int m_keyno;

    [XmlAttribute("text")]
    public string m_text;

}
