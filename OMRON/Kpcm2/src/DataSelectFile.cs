/*
 * Holds one selectable file entry: a flag saying whether it is chosen, and the file name it refers
 * to. Both are plain read/write properties. Dispose releases nothing because the Dispose(bool)
 * hook is empty.
 */
using System;
using System.Runtime.InteropServices;

// ファイル選択フラグ用クラス定義
namespace OMRON
{
    public class DataSelectFile : IDisposable
    {
        private bool m_bSelect;
        private string m_FileName;
        public DataSelectFile() {
            m_bSelect = false;
            m_FileName = null;
        }

        //*************************************************
        // プロパティ
        //*************************************************
        public bool Select {
            // The U1 attributes marshal the flag as a single byte when the property is reached
            // through interop, instead of the default four-byte Win32 BOOL.
            [return: MarshalAs( UnmanagedType.U1 )]
            get {
                return m_bSelect;
            }
            [param: MarshalAs( UnmanagedType.U1 )]
            set {
                m_bSelect = value;
            }
        }
        public string FileName {
            get {
                return m_FileName;
            }
            set {
                m_FileName = value;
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
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing ) {
        }

        //*************************************************
        // 解放処理
        //
        //引数：無し
        //戻値：無し
        //*************************************************
        public void Dispose() {
            // Calls the empty virtual hook, which a subclass can override to release resources,
            // then suppresses finalization; no finalizer is declared here.
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
