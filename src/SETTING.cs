/*
 * Loads and saves the application settings as XML and the AvalonDock window layout as a separate
 * XML file, showing a message box for each failure instead of throwing. readsetting rejects a
 * settings file whose m_settingversion is not 100, and writesetting stamps that value before
 * saving. When a settings file is rejected or unreadable, readsetting first copies it aside under
 * a timestamped name and then starts from new defaults. After loading, the temp, resource and log
 * folder settings are filled in or checked, which can create folders or ask the user. readlayout
 * rebuilds the docking layout from a folder or a stream and then refreshes the main window's menu
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows;
using System.IO;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Layout;

namespace talrinix
{
    public class SETTING
    {
        /// <summary>
        /// Both file names are appended straight onto a directory string with no separator added,
        /// so the directory must already end in one; readsetting passes basedir through
        /// GENERAL.pathaddbackslash before using it.
        /// </summary>
        static string SETTINGFILENAME = "setting.xml";
        static string LAYOUTFILENAME = "layout.xml";

        // 削除時の動作
        public const int DELMODE_DEL        = 0;    // ゴミ箱に入れず完全に消す
        public const int DELMODE_TRASH      = 1;    // ゴミ箱に入れる

        // 被アンカーが最大数を超えたときの扱い
        public const int ANCHORTOMAX_LIMIT  = 0;    // 最大数まで登録
        public const int ANCHORTOMAX_IGNORE = 1;    // 無視

        /// <summary>
        /// The settings file goes to basedir, but the layout file is deleted from or written to
        /// App.Setting.m_settingdir; clearlayout takes priority, so the layout is saved only when
        /// clearlayout is false and App.Setting.m_laysave is true.
        /// </summary>
        public static void writesetting(string basedir, SETTING_DATA settingstru, DockingManager dm, bool clearlayout)
        {
            // This stamp must equal the value readsetting checks, or every saved file is treated
            // as a foreign format on the next load.
            settingstru.m_settingversion = 100;
            // 設定ファイル
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SETTING_DATA));
                // FileMode.Create truncates an existing file, so a serialization error partway
                // through can leave a partial settings file on disk.
                using (var stream = new FileStream(basedir + SETTINGFILENAME, FileMode.Create))
                    serializer.Serialize(stream, settingstru, App.m_xmlns);
            }
            catch(Exception ex)
            {
                // The failure is only reported, so the layout step below still runs.
                MessageBox.Show("設定の保存に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
            }
            // レイアウトファイル
            if(clearlayout)
            {
                try
                {
                    // Deleting the layout file (where it is saved and read) makes the next start
                    // fall back to the default layout.
                    File.Delete(App.Setting.m_settingdir + LAYOUTFILENAME);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("レイアウトファイルの削除に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
                }
            }
            else if(App.Setting.m_laysave)
            {
                try
                {
                    // Writes the DockingManager's current layout through AvalonDock's
                    // XmlLayoutSerializer.
                    var serializer = new XmlLayoutSerializer(dm);
                    serializer.Serialize(App.Setting.m_settingdir + LAYOUTFILENAME);
                }
                catch(Exception ex)
                {
                    MessageBox.Show("レイアウトファイルの保存に失敗しました\n\n" + ex.Message + "\n" + ex.GetType(), "z1v");
                }
            }
        }
        /// <summary>
        /// Returns a settings object in every case: the deserialized one, or new defaults when the
        /// file is missing, unreadable or has the wrong version.
        /// </summary>
        public static SETTING_DATA readsetting(string basedir)
        {
            basedir = GENERAL.pathaddbackslash(basedir);

            string orgname = basedir + SETTINGFILENAME;
            // ファイルチェック
            if (!File.Exists(orgname))
            {
                // On this path only the temp and resource folders are checked; checklogdir is not
                // run for a fresh default object.
                MessageBox.Show("設定ファイルが見つかりません\n新規作成します", "z1v");
                SETTING_DATA ret_ = new SETTING_DATA();
                checktmpdir(basedir, ret_);
                checkresdir(basedir, ret_);
                return ret_;
            }
            XmlSerializer serializer = null;
            FileStream stream = null;
            SETTING_DATA ret = null;
            bool bNew = false;
            try
            {
                serializer = new XmlSerializer(typeof(SETTING_DATA));
                stream = new FileStream(orgname, FileMode.Open);
                // Any exception from opening or deserializing, including malformed XML, goes to
                // the catch below.
                ret = (SETTING_DATA)serializer.Deserialize(stream);
                stream.Close();

                // バージョンチェック
                if (ret.m_settingversion != 100)
                {
                    // The bad file is copied before defaults replace it, so the user's old
                    // settings remain on disk.
                    backup(basedir, orgname);
                    MessageBox.Show("設定ファイルのフォーマットが一致しません\n新規で作成します", "z1v");
                    bNew = true;
                }
            }
            catch(Exception ex)
            {
                backup(basedir, orgname);
                MessageBox.Show(string.Format("設定ファイルの読み込みに失敗しました\n新規で作成します({0})\n\n{1}\n{2}", orgname, ex.Message, ex.GetType()), "z1v");
                bNew = true;
            }
            // If Deserialize threw, the Close inside the try was never reached; this releases the
            // file handle in that case.
            if(stream != null)
            {
                stream.Close();
                stream = null;
            }
            if(serializer != null)
            {
                serializer = null;
            }
            // When bNew is set, the deserialized object is discarded even though it was read
            // successfully.
            if(bNew)
            {
                // 新規作成
                ret = new SETTING_DATA();
            }
            // ディレクトリチェック
            checktmpdir(basedir, ret);
            checkresdir(basedir, ret);
            // Runs on both the loaded and the new-default paths here; for new defaults it warns
            // that no log folder is set.
            checklogdir(ret);

            return ret;
        }

        /// <summary>
        /// source is a folder path (string) or a Stream; any other type is cast to Stream and
        /// throws inside the try, so it ends up as the error message.
        /// </summary>
        public static void readlayout(object source, DockingManager dm, MainWindow main)
        {
            string curlayout;
            try
            {
                var selected = new List<LayoutContent>();

                // source is either a folder path string or, otherwise, a Stream holding layout
                // XML.
                if(source is string)
                {
                    curlayout = (string)source + LAYOUTFILENAME;
                }
                else
                {
                    curlayout = null;
                }
                var serializer = new XmlLayoutSerializer(dm);
                // Each content's selection is cleared during deserialization and recorded, so
                // selection is reapplied only after the whole layout has been built.
                serializer.LayoutSerializationCallback += (s, e) =>
                            {
                                if (e.Model.IsSelected)
                                {
                                    e.Model.IsSelected = false;
                                    selected.Add(e.Model);
                                }
                            };
                // オブジェクトの生成を行う
                if (curlayout != null)
                {
                    serializer.Deserialize(curlayout);
                }
                else
                {
                    serializer.Deserialize((Stream)source);
                }
                // The layout is updated before the saved selections are restored in the loop
                // below.
                dm.UpdateLayout();

                foreach (var item in selected)
                {
                    item.IsSelected = true;
                }
            }
            catch(Exception ex)
            {
                // Errors are only shown; main.updatemenucheck below still runs whether or not the
                // layout loaded.
                MessageBox.Show("SETTING::readlayout()\n" + ex.Message, "z1v");
            }
            // 二つの設定を同時に行えないため、レイアウトを読み込めた後に行う
            main.updatemenucheck();
        }

        /// <summary>
        /// Copies orgname into basedir with a timestamp before its extension, e.g. setting.xml
        /// becomes setting_&lt;yyyyMMdd_HHmmss&gt;.xml; it does nothing when the file is missing.
        /// </summary>
        static void backup(string basedir, string orgname)
        {
            if (!File.Exists(orgname))
            {
                return;
            }
            string filename = Path.GetFileNameWithoutExtension(orgname);
            filename += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            filename += Path.GetExtension(orgname);
            try
            {
                // File.Copy without the overwrite flag throws if a copy with the same
                // second-resolution name already exists; that is caught and reported like any
                // other copy error.
                File.Copy(orgname, basedir + filename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("設定ファイルの待避に失敗しました\n\n{0}\n{1}", ex.Message, ex.GetType()), "z1v");
            }
        }

        /// <summary>
        /// Defaults an empty temp folder to basedir + "tmp\\" and offers to create it when it is
        /// missing.
        /// </summary>
        static void checktmpdir(string basedir, SETTING_DATA setting)
        {
            // tmp(認可クッキー用)
            if (setting.m_tmpdir == null || setting.m_tmpdir.Length == 0)
            {
                setting.m_tmpdir = basedir + "tmp\\";
            }
            if (!Directory.Exists(setting.m_tmpdir))
            {
                // If the user declines or creation fails, the path is still kept in m_tmpdir even
                // though the folder does not exist.
                if (GENERAL.confirm("作業用フォルダが見つかりません\n[" + setting.m_tmpdir + "]を新規で作成しますか", "z1v", MessageBoxResult.Yes, MessageBoxButton.YesNo, MessageBoxImage.None) == MessageBoxResult.Yes)
                {
                    try
                    {
                        Directory.CreateDirectory(setting.m_tmpdir);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("作業用フォルダの作成に失敗しました\n\n{0}\n{1}", ex.Message, ex.GetType()), "z1v");
                    }
                }
            }
            setting.m_tmpdir = GENERAL.pathaddbackslash(setting.m_tmpdir);
        }

        /// <summary>
        /// Only fills in the default basedir + "icon\\" path; unlike the temp and log folders, it
        /// is never checked for existence.
        /// </summary>
        static void checkresdir(string basedir, SETTING_DATA setting)
        {
            // res
            if (setting.m_resdir == null || setting.m_resdir.Length == 0)
            {
                setting.m_resdir = basedir + "icon\\";
            }
            setting.m_resdir = GENERAL.pathaddbackslash(setting.m_resdir);
        }

        /// <summary>
        /// An empty log folder setting is only reported and left as is; a set but missing folder is
        /// created without asking.
        /// </summary>
        static void checklogdir(SETTING_DATA setting)
        {
            // log
            if (setting.m_logdir == null || setting.m_logdir.Length == 0)
            {
                MessageBox.Show("ログフォルダが指定されていません\n[設定]-[アプリ設定]で指定を行ってください" , "z1v");
            }
            else
            {
                if (!Directory.Exists(setting.m_logdir))
                {
                    MessageBox.Show("ログフォルダが見つかりません\n新規作成します\n" + "(" + setting.m_logdir + ")", "z1v");
                    try
                    {
                        Directory.CreateDirectory(setting.m_logdir);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("ログフォルダの作成に失敗しました\n{0}\n\n{1}\n{2}", setting.m_logdir, ex.Message, ex.GetType()), "z1v");
                    }
                }
                // Applied only on the non-empty branch, so an empty m_logdir stays empty.
                setting.m_logdir = GENERAL.pathaddbackslash(setting.m_logdir);
            }
        }

        public SETTING()
        {}
    }
}
