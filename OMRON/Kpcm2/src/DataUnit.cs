/*
 * Keeps the state shared by the unit's tool functions: the connected port name, cached firmware
 * version strings, and four fixed-size groups of DataSelectFile entries for backup, restore,
 * firmware update and linked data. Each group is exposed both as the whole array and through
 * index-based get/set accessors that only assert the index. Three directory properties remember
 * where backup, firmware and linked-data files are kept. Each getter falls back to a system folder
 * when the stored path is unusable.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

// 各機能実装部共通情報用クラス定義
namespace OMRON
{
    public class DataUnit : IDisposable
    {
        // メンバ変数
        private string m_PortName;

        // バックアップ
        private DataSelectFile[] m_Backups;

        // リストア
        private DataSelectFile[] m_Restores;

        // ファームウェア更新
        private DataSelectFile[] m_Updates;

        // 連動データ
        private DataSelectFile[] m_SaveData;

        private string m_Version;               // ユニットのファームウェアバージョンのキャッシュ
        private string m_VersionOs;             // ユニットのバージョン(OS)
        private string m_VersionGui;            // ユニットのバージョン(GUI)
        private string m_BackupDir;             // バックアップファイル保存ディレクトリ
        private string m_UpdateDir;             // ファームファイル保存ディレクトリ
        private string m_SaveDataDir;           // 連動データ保存ディレクトリ

        /// <summary>
        /// The array sizes fix the valid indices: two backup, two restore, three update and five
        /// linked-data entries. Each slot starts as an unselected entry with a null file name, so
        /// Select can be read without a null check unless a caller stores null into a slot.
        /// </summary>
        public DataUnit()
        {
            // バックアップ
            m_Backups = new DataSelectFile[]
            {
                // 一般設定
                new DataSelectFile(), 
                // その他設定
                new DataSelectFile()
            };

            // リストア
            m_Restores = new DataSelectFile[]
            {
                // 一般設定
                new DataSelectFile(),    
                // その他設定
                new DataSelectFile()   
            };

            // ファームウェア更新
            m_Updates = new DataSelectFile[]
            {
                // IFW
                new DataSelectFile(), 
                // ファームウェア
                new DataSelectFile(), 
                 // GUIアプリ
                new DataSelectFile()
            };

            // 連動データ
            m_SaveData = new DataSelectFile[]
            {
                // 履歴通信
                new DataSelectFile(),               
                // 設定通信
                new DataSelectFile(),                 
                // リアルタイム通信
                new DataSelectFile(),           
                // 温度判定
                new DataSelectFile(), 
                // データ選択
                new DataSelectFile()
            };
            
            // バックアップファイル・ファームウェアファイル・連動データファイル用ディレクトリを取得
            m_BackupDir     = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );
            // Backup and firmware directories default to the desktop and linked data to the
            // Personal folder; the same folders are the fallbacks used by the getters below.
            m_UpdateDir     = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );
            m_SaveDataDir   = Environment.GetFolderPath( Environment.SpecialFolder.Personal );

            // The firmware version stays null until something assigns it; VersionOs and VersionGui
            // are also left null by default.
            m_Version       = null;
        }

        //*************************************************
        // プロパティ
        //*************************************************
        // 接続中ポート
        public string PortName
        {
            get
            {
                return m_PortName;
            }
            set
            {
                m_PortName = value;
            }
        }
        //***************************************
        // バックアップ
        //***************************************
        public DataSelectFile[] Backups
        {
            // Returns the internal array itself, so element changes made through it are seen by
            // this object and by the indexed accessors.
            get { return m_Backups; }
        }
        public DataSelectFile GetBackups( int idx )
        {
            // Debug.Assert checks only the upper bound and only in debug builds; in release an
            // index of 2 or more, or a negative one, throws IndexOutOfRangeException from the
            // array access instead.
            Debug.Assert( m_Backups.Length > idx );
            return m_Backups[idx];
        }
        public void SetBackups( int idx, DataSelectFile value )
        {
            Debug.Assert( m_Backups.Length > idx );
            m_Backups[idx] = value;
        }
        //***************************************
        // リストア
        //***************************************
        public DataSelectFile[] Restores
        {
            // Restore slots start as objects separate from the backup slots, so selecting a backup
            // entry does not select its restore counterpart.
            get { return m_Restores; }
        }
        public DataSelectFile GetRestores( int idx )
        {
            Debug.Assert( m_Restores.Length > idx );
            return m_Restores[idx];
        }
        public void SetRestores( int idx, DataSelectFile value )
        {
            Debug.Assert( m_Restores.Length > idx );
            m_Restores[idx] = value;
        }
        //***************************************
        // ファームウェア更新
        //***************************************
        public DataSelectFile[] Updates
        {
            get { return m_Updates; }
        }
        public DataSelectFile GetUpdates( int idx )
        {
            Debug.Assert( m_Updates.Length > idx );
            return m_Updates[idx];
        }
        public void SetUpdates( int idx, DataSelectFile value )
        {
            Debug.Assert( m_Updates.Length > idx );
            m_Updates[idx] = value;
        }

        //***************************************
        // 連動データ
        //***************************************
        public DataSelectFile[] SaveData
        {
            get { return m_SaveData; }
        }
        /// <summary>
        /// The class indexer reaches only the five linked-data entries, so unit[4] is the last
        /// SaveData slot; the other groups need their Get/Set methods.
        /// </summary>
        public DataSelectFile this[int idx]
        {
            get
            {
                Debug.Assert( m_SaveData.Length > idx );
                return m_SaveData[idx];
            }
            set
            {
                Debug.Assert( m_SaveData.Length > idx );
                m_SaveData[idx] = value;
            }
        }

        //***************************************
        // ファームウェア更新
        //***************************************
        public string Version {
            get {
                return m_Version;
            }
            set{
                m_Version = value;
            }
        }
        public string VersionOs {
            get {
                return m_VersionOs;
            }
            set{
                m_VersionOs = value;
            }
        }
        public string VersionGui {
            get {
                return m_VersionGui;
            }
            set{
                m_VersionGui = value;
            }
        }
        //*************************************************
        // バックアップファイル保存ディレクトリ
        //*************************************************
        public string BackupDir
        {
            get
            {
                string path = "";

                // The stored path is used only when the directory currently exists and is shorter
                // than 234 characters; otherwise the desktop is returned. The field is left
                // unchanged, so a path set to a missing folder takes effect once that folder
                // exists. A null value falls back too, because Directory.Exists(null) returns
                // false and the length check is then skipped.
                if ( Directory.Exists( m_BackupDir ) && 234 > m_BackupDir.Length )
                {
                    path    = m_BackupDir;
                }
                else
                {
                    path    = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );
                }

                return path;
            }
            set
            {
                // The setter does no validation; the checks run on every read.
                m_BackupDir = value;
            }
        }

        //*************************************************
        // ファームファイル保存ディレクトリ
        //*************************************************
        public string UpdateDir
        {
            get
            {
                string path = "";

                // Same rule as BackupDir: an existing directory under 234 characters, otherwise
                // the desktop.
                if ( Directory.Exists( m_UpdateDir ) && 234 > m_UpdateDir.Length )
                {
                    path    = m_UpdateDir;
                }
                else
                {
                    path    = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );
                }

                return path;
            }
            set
            {
                m_UpdateDir = value;
            }
        }

        //*************************************************
        // 連動データ保存ディレクトリ
        //*************************************************
        public string SaveDataDir
        {
            get
            {
                string path = "";

                // Same rule again, but the fallback is the Personal folder, matching the
                // constructor default.
                if ( Directory.Exists( m_SaveDataDir ) && 234 > m_SaveDataDir.Length )
                {
                    path = m_SaveDataDir;
                }
                else
                {
                    path = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
                }

                return path;
            }
            set
            {
                m_SaveDataDir = value;
            }
        }

        //*************************************************
        // メソッド
        //*************************************************

        //*************************************************
        // デストラクタ処理(IDisポーザブルインターフェース実装用)
        //
        //引数：bool(0:呼出種別)
        //戻値：無し
        //*************************************************
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
        {
        }

        //*************************************************
        // 解放処理
        //
        //引数：無し
        //戻値：無し
        //*************************************************
        public void Dispose()
        {
            // The Dispose(bool) hook is empty, so disposing only suppresses finalization and
            // leaves the arrays and strings to the garbage collector.
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
