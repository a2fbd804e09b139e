// ---------------------------------------------------------------------------
/**
 *  @file
 *  @brief	KPCM2系通信データクラス
 *  @date	2013.10.XX	Ver1.02	初版
*/
// ---------------------------------------------------------------------------
using System;

namespace OMRON {
//--------------------------------------------------------------------------
/// KPCM2通信PCLのコマンド登録バッファに1個分登録するデータのクラス
//--------------------------------------------------------------------------
public class Kpcm2ComSendData {
	//
	public static int DefaultRetryInterval = 2000 ;
	//
	public int Command ; ///< 登録するコマンド値
	public int Num1 ; ///< 登録する数値その１
	public int Num2 ; ///< 登録する数値その２
	/// <summary>
	/// RetryCount starts at 0 in every constructor.
	/// </summary>
	public int RetryCount ; ///< 現在のリトライ回数
	/// <summary>
	/// This is 2000 in every constructor except the one that takes an interval argument.
	/// </summary>
	public int RetryInterval ; ///< リトライ間隔
	/// <summary>
	/// Starts at DateTime.MinValue in every constructor until a caller assigns it.
	/// </summary>
	public DateTime LastSendTime ; ///< 最後に送信した時間
	//
	public byte[] Data ; ///< 登録するデータ
	/// <summary>
	/// AllData is stored as a reference and not copied, unlike Data.
	/// </summary>
	public object AllData ;  ///< 登録するオブジェクトデータ	
	//
	public Kpcm2ComSendData( int cmd , int n1,  int n2, byte[] data , object alldata ){
		Command = cmd ;
		Num1 = n1 ;
		Num2 = n2 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = alldata ;
		RetryInterval = 2000 ;
	}
	public Kpcm2ComSendData( int cmd , int n1,  int n2, byte[] data  ){
		Command = cmd ;
		Num1 = n1 ;
		Num2 = n2 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = null ;
		RetryInterval = 2000 ;
	}
	//
	public Kpcm2ComSendData( int cmd , int n1, byte[] data , object alldata , int interval ){
		Command = cmd ;
		Num1 = n1 ;
		Num2 = 0 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = alldata ;
		RetryInterval = interval ;
	}
	public Kpcm2ComSendData( int cmd , int n1, byte[] data , object alldata  ){
		Command = cmd ;
		Num1 = n1 ;
		Num2 = 0 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = alldata ;
		RetryInterval = 2000 ;
	}
	public Kpcm2ComSendData( int cmd , int n1, byte[] data  ){
		Command = cmd ;
		Num1 = n1 ;
		Num2 = 0 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = null ;
		RetryInterval = 2000 ;
	}
	/// <summary>
	/// Num1 and Num2 are both 0 here.
	/// </summary>
	public Kpcm2ComSendData( int cmd , byte[] data , object alldata ){
		Command = cmd ;
		Num1 = 0 ;
		Num2 = 0 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = alldata ;
		RetryInterval = 2000 ;
	}
	public Kpcm2ComSendData( int cmd , byte[] data  ){
		Command = cmd ;
		Num1 = 0 ;
		Num2 = 0 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = (byte[])data.Clone() ;
		AllData = null ;
		RetryInterval = 2000 ;
	}
	/// <summary>
	/// Data stays null, so the caller must assign it before use.
	/// </summary>
	public Kpcm2ComSendData(){
		Command = 0 ;
		Num1 = 0 ;
		Num2 = 0 ;
		RetryCount = 0 ;
		LastSendTime = DateTime.MinValue ;
		Data = null ;
		AllData = null ;
		RetryInterval = 2000 ;
	}
} // public class Kpcm2ComSendData
//--------------------------------------------------------------------------
/// KPCM2通信の受信データクラス
//--------------------------------------------------------------------------
public class Kpcm2ComRecvData{
	public DateTime RecvTime ; ///< 受信時間
	public byte[] Data ; ///< 受信データ
	//
	public Kpcm2ComRecvData( byte[] data ){
		// The time is taken when the object is built, in local time.
		this.RecvTime = DateTime.Now ;
		// The bytes are cloned, so a buffer the caller reuses does not change the stored data.
		this.Data = (byte[])data.Clone() ;
	}
	public Kpcm2ComRecvData(){
		this.RecvTime = DateTime.Now ;
		this.Data = null ;
	}
} // public class Kpcm2ComRecvData
//--------------------------------------------------------------------------
/// KPCM2の共通関数
//--------------------------------------------------------------------------
public class Kpcm2Funcs {
	/// <summary>
	/// Returns 8 bytes: the array length, low byte first, in bytes 0 to 3, then the sum of all
	/// bytes, low byte first, in bytes 4 to 7. For example, {0x01,0xFF} gives 02 00 00 00 00 01 00
	/// 00.
	/// </summary>
	public static byte[] GetSizeSum( byte[] data ){
		int i ;
		uint sum , nSize ;
		byte[] ret ;
		nSize = (uint)(data.Length) ;
		sum = 0 ;
		for( i = 0 ; i < data.Length ; i ++ ){
			// uint addition wraps modulo 2^32 in the default unchecked context.
			sum = data[i] + sum ;
		}
		ret = new byte[8] ;
		ret[0] = (byte)( nSize ) ;
		ret[1] = (byte)(( nSize >> 8 ) ) ;
		ret[2] = (byte)(( nSize >> 16 ) ) ;
		ret[3] = (byte)(( nSize >> 24 ) ) ;		
		ret[4] = (byte)( sum ) ;
		ret[5] = (byte)(( sum >> 8 ) ) ;
		ret[6] = (byte)(( sum >> 16 ) ) ;
		ret[7] = (byte)(( sum >> 24 ) ) ;
		return ret ;
	}
	/// <summary>
	/// Returns the same sum that GetSizeSum writes into bytes 4 to 7, as a uint. An empty array
	/// gives 0.
	/// </summary>
	public static uint GetSum( byte[] data ){
		int i ;
		uint sum ;
		sum = 0 ;
		for( i = 0 ; i < data.Length ; i ++ ){
			sum = data[i] + sum ;
		}
		return sum ;
	}
} // public class Kpcm2Funcs
//--------------------------------------------------------------------------
/// 表示値と返却値を持つアイテムクラス
//--------------------------------------------------------------------------
public class ItemData{
	//
	private string m_strDisplay ; ///< 表示文字列
	private string m_strValue ; ///< 返却値
	//
	public ItemData( string value , string disp ){
		this.m_strValue = value ;
		this.m_strDisplay = disp ;
	}
	//
	public string Display {
		get { return this.m_strDisplay ; }
		set { this.m_strDisplay = value ; }
	}
	public string Value {
		get { return this.m_strValue ; }
		set { this.m_strValue = value ; }
	}
} // public class ItemData
} // namespace OMRON
