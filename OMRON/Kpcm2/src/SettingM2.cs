/*
 * Holds five PowerCons node entries, five display-unit entries each with a six-byte display ID,
 * and a wireless channel, and converts them to and from a string of ASCII hex digits. GetData
 * writes every value as two uppercase hex digits in a fixed order. SetData reads that order back,
 * checks ranges as it goes and returns false at the first bad field. The NodeData objects and ID
 * arrays are created once here and SetData updates them in place, so references taken earlier see
 * the new values.
 */
using System;
using System.Globalization;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;

// M2機能設定情報用クラス定義
namespace OMRON
{
    public class SettingM2 : IDisposable
    {
        private NodeData[] m_PowerCons;
        private NodeData[] m_DispUnits;
        private byte[][]   m_DispIDs;
        private int        m_WirelessCH;

        /// <summary>
        /// All three groups have exactly five slots; the loops in GetData and SetData hard-code 5
        /// and 6, so changing a size here needs matching changes there.
        /// </summary>
        public SettingM2()
        {
            // 接続ノード情報
            m_PowerCons = new NodeData[]
            {
                new NodeData(), new NodeData(),new NodeData(), new NodeData(),new NodeData()
            };

            // 表示単位情報
            m_DispUnits = new NodeData[]
            {
                new NodeData(), new NodeData(),new NodeData(), new NodeData(),new NodeData()
            };

            // 表示器ID
            m_DispIDs = new byte[5][];
            for ( int i = 0 ; i < this.m_DispIDs.Length ; i++ ) {
                // Each display ID starts as six zero bytes; SetData writes into these arrays
                // rather than replacing them.
                this.m_DispIDs[i] = new byte[6] { 0, 0, 0, 0, 0, 0 };
            }

            // 無線通信チャンネル
            m_WirelessCH = 1;
        }

        // インデクサ
        public NodeData GetPowerCons( int idx ) {
            Debug.Assert( m_PowerCons.Length > idx );
            return m_PowerCons[idx];
        }
        public void SetPowerCons( int idx, NodeData value ) {
            Debug.Assert( m_PowerCons.Length > idx );
            m_PowerCons[idx] = value;
        }

        public NodeData GetDispUnits( int idx ) {
            Debug.Assert( m_DispUnits.Length > idx );
            return m_DispUnits[idx];
        }
        public void SetDispUnits( int idx, NodeData value ) {
            Debug.Assert( m_DispUnits.Length > idx );
            m_DispUnits[idx] = value;
        }
        public NodeData[] PowerCons { get { return m_PowerCons; } }
        public NodeData[] DispUnits { get { return m_DispUnits; } }
        public byte[][] DispIDs { get { return m_DispIDs; } }
        public byte[] this[int idx] {
            get {
                Debug.Assert( m_DispIDs.Length > idx );
                return this.m_DispIDs[idx];
            }
            set {
                Debug.Assert( m_DispIDs.Length > idx );
                m_DispIDs[idx] = value;
            }
        }

        // 無線CH
        public int WirelessCH {
            get {
                return m_WirelessCH;
            }
            set {
                m_WirelessCH = value;
            }
        }

        //*************************************************
        // データ取得
        //
        //引数：無し
        //戻値：byte[](設定データ)
        //*************************************************
        public byte[] GetData()
        {
            string getData = "";
            int    i, j;
            byte   bconnect   = 0x00;  // 接続ノード

            // 接続ノード情報
            for( i = 0; i < 5; i++ ) {
                if( m_PowerCons[i].Connect == 1 ) {
                    // Bit i is set when node i has Connect == 1; for example, nodes 0 and 2
                    // connected give 0x05, written as 05.
                    bconnect = (byte)( bconnect | ( 1 << i ) );
                }
            }
            getData = getData + string.Format( "{0:X2}", bconnect );

            // Simple
            for( i = 0; i < 5; i++ ) {
                // Five two-digit unit numbers follow the mask; SetData stores only values up to
                // 100 here, which fit in two digits.
                getData = getData + string.Format( "{0:X2}", m_PowerCons[i].UnitNo );
            }

            // Simple＆Compact表示単位情報・Compact表示ID
            for( i = 0; i < 5; i++ ) {
                // Compact表示単位・アドレス
                if ( m_DispUnits[i].Connect == 0 ) {
                    // An unconnected display unit has its UnitNo reset to 0 in the stored object,
                    // so reading the data also changes state.
                    m_DispUnits[i].UnitNo   = 0;
                }

                // 表示単位情報取得
                getData = getData + string.Format( "{0:X2}{1:X2}", m_DispUnits[i].Connect, m_DispUnits[i].UnitNo );

                // 表示器IDを取得する
                for ( j = 0; j < 6; j++ ) {
                    // After Connect and UnitNo come the six ID bytes, so each display unit takes
                    // 16 hex characters.
                    getData = getData + string.Format( "{0:X2}", m_DispIDs[i][j] );
                }
            }

            // 無線CH
            getData = getData + string.Format( "{0:X2}", m_WirelessCH );

            // CH
            getData = getData + string.Format( "{0:X2}", m_WirelessCH );

            // The string has 2 + 10 + 5×16 + 2 + 2 = 96 characters, with the channel appearing
            // twice at the end; SetData parses only the first channel field.
            return UnicodeEncoding.ASCII.GetBytes( getData );
        }

        //*************************************************
        // データ取得・設定
        //
        //引数：連動データ取得(byte[]配列)
        //戻値：bool(TRUE:データ取得正常完了 FALSE:データ取得異常)
        //*************************************************
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetData( byte[] datas )
        {
            int     idx = 0;
            byte    bbuffer, bmax;      // データ列取得バッファ
            int     i, j;

            // A null array makes GetString throw here, outside the try block, so the exception
            // reaches the caller instead of a false result.
            string sDat = Encoding.ASCII.GetString( datas );

            idx = 0;

            // Substring throws when the input is shorter than the 94 characters this method reads,
            // and the catch turns that into false. Fields parsed before a failure stay updated, so
            // a false result can leave the object partly changed.
            try
            {
                // 接続ノード情報
                if ( byte.TryParse( sDat.Substring( 0, 2 ), NumberStyles.AllowHexSpecifier, null, out bbuffer ) )
                {
                    for( i = 0; i < 5; i++ ) {
                        // Only bits 0 to 4 are used; higher bits are ignored, and every node's
                        // Connect is overwritten with 0 or 1.
                        if( ((1 << i) & bbuffer) != 0 ) {
                            m_PowerCons[i].Connect = 1;
                        } else {
                            m_PowerCons[i].Connect = 0;
                        }
                    }
                    idx = idx + 2;

                    // Simple
                    for ( i = 0; i < 5; i++ )
                    {
                        if ( !byte.TryParse( sDat.Substring( idx, 2 ), NumberStyles.AllowHexSpecifier, null, out bbuffer ) )
                        {
                            return false;
                        }
                        // A unit number above 100 (0x64) rejects the whole input.
                        if ( bbuffer > 100 )
                        {
                            return false;
                        }

                        m_PowerCons[i].UnitNo = bbuffer;
                        idx = idx + 2;
                    }

                    // Simple＆Compact表示単位情報・Compact表示ID取得
                    for ( i = 0; i < 5; i++ )
                    {
                        // 表示単位情報取得
                        bmax    = 98;          // Compact表示単位選択
                        // j serves first as the lower bound for UnitNo and later as the ID loop
                        // counter; these defaults of 1 to 98 stay in effect when Connect is 0.
                        j       = 1;
                        if ( !byte.TryParse( sDat.Substring( idx, 2 ), NumberStyles.AllowHexSpecifier, null, out bbuffer ) )
                        {
                            return false;
                        }

                        // Connect must be 0, 1 or 2, and it is stored before UnitNo is checked.
                        if ( bbuffer > 2 )
                        {
                            return false;
                        }
                        m_DispUnits[i].Connect = bbuffer;

                        // UnitNo設定
                        if ( bbuffer == 1 )
                        {
                            // Connect 1 narrows UnitNo to 2 to 63, while Connect 2 keeps 1 to 98.
                            bmax    = 63;    // Compact表示アドレス選択
                            j       = 2;
                        }
                        else if ( bbuffer == 2 )
                        {
                            bmax    = 98;     // Compact表示単位選択
                            j       = 1;
                        }

                        idx = idx + 2;
                        // UnitNo must lie within j to bmax, and 0 is also allowed when Connect is
                        // 0. For example, Connect 01 with UnitNo 01 fails since 1 < 2, while
                        // Connect 00 with UnitNo 00 passes.
                        if ( !byte.TryParse( sDat.Substring( idx, 2 ), NumberStyles.AllowHexSpecifier, null, out bbuffer ) )
                        {
                            return false;
                        }

                        // UnitNoが(bmin〜bmax)以外のとき、
                        if ( ( bbuffer < j || bbuffer > bmax ) &&
                             !( m_DispUnits[i].Connect == 0 && bbuffer == 0 ) )
                        {
                            return false;
                        }

                        m_DispUnits[i].UnitNo    = bbuffer;

                        idx = idx + 2;

                        // 表示器IDを取得する
                        byte[] dispID   = m_DispIDs[i];

                        // The ID bytes go into the existing array for slot i; if the indexer put
                        // an array shorter than six there, the indexing throws and the catch
                        // returns false.
                        for ( j = 0; j < 6; j++ )
                        {
                            if ( !byte.TryParse( sDat.Substring( idx, 2 ), NumberStyles.AllowHexSpecifier, null, out bbuffer ) )
                            {
                                return false;
                            }

                            dispID[j]   = bbuffer;

                            idx = idx + 2;
                        }
                    }

                    // 無線通信CH
                    if ( byte.TryParse( sDat.Substring( idx, 2 ), NumberStyles.AllowHexSpecifier, null, out bbuffer ) )
                    {
                        // Channels 0 to 19 are accepted; the constructor default is 1.
                        if ( bbuffer > 19 )
                        {
                            return false;
                        }

                        m_WirelessCH    = bbuffer;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch ( Exception )
            {
                return false;
            }
            return true;
        }

        // メソッド
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing ) {
        }
        public void Dispose() {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
