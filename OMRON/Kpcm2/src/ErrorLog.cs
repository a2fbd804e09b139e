// ---------------------------------------------------------------------------
/**
 *  @file
 *  @brief	エラーログデータクラスメソッドの定義
 *  @date   	2012.12.20	Ver1.0
 *  @date   	2013.09.01	Ver1.01	時刻値がFF時のバグ修正
 */
// ---------------------------------------------------------------------------
using System;
using System.Text;
//---------------------------------------------------------------------------
namespace OMRON {
//====================================================================
/// エラーログ処理用構造体
public struct ErrorLog{
	/// <summary>
	/// Set only when the 12 date characters are exactly "000000000000"; ToCsvString then prints a
	/// placeholder date instead of m_Date.
	/// </summary>
	private bool m_NoDate ;
	private DateTime m_Date ;
	private int m_Node ;
	private int m_Kind ;
	/// <summary>
	/// ERRCODES is indexed directly by m_Kind and holds 256 entries, so any Kind taken from a byte
	/// (0 to 255) is in range; an empty entry gives an empty code column in the CSV.
	/// </summary>
	private static string [] ERRCODES = { // 最大256つまり0～255
		"", // 0 未使用
		"E5-6", //1
		"E5-5", //2
		"E5-4",
		"E5-3",
		"E5-2",
		"E5-1",
		"E4-8",
		"E4-7",
		"E4-6",
		"E4-5",
		"E4-4",
		"E4-3",
		"E4-2",
		"E3-4",
		"E3-3",
		"E3-2",
		"E3-1",
		"E2-3",
		"E2-1",
		"E1-8",
		"E1-7",
		"E1-6",
		"E1-5",
		"E1-4",
		"E1-3",
		"E1-2",
		"E1-1",
		"A1-5",
		"A2-7", //29
		"", "", "", "", "", "", "", "", "", "", // 30-39
		"", "", "", "", "", "", "", "", "", "", // 40-49
		"", // 50
		"E9-2", // 51
		"E9-3",
		"E9-4",
		"E9-5",
		"E9-6",
		"A9-1",
		"A9-2",
		"A9-3",
		"", // 59
		"E9-7", // 60
		"", "", "", "", "", "", "", "", "", // 61-69
		"E8-1", // 70
		"E8-2",
		"E8-3",
		"A8-1", // 73
		"", "", "", "", "", "", // 74-79
		"", "", "", "", "", "", "", "", "", "", // 80-89
		"", "", "", "", "", "", "", "", "", "", // 90-99
		"", "", "", "", "", "", "", "", "", "", // 100-109
		"", "", "", "", "", "", "", "", "", "", // 110-119
		"", "", "", "", "", "", "", "", "", "", // 120-129
		"", "", "", "", "", "", "", "", "", "", // 130-139
		"", "", "", "", "", "", "", "", "", "", // 140-149
		"", "", "", "", "", "", "", "", "", "", // 150-159
		"", "", "", "", "", "", "", "", "", "", // 160-169
		"", "", "", "", "", "", "", "", "", "", // 170-179
		"", "", "", "", "", "", "", "", "", "", // 180-189
		"", "", "", "", "", "", "", "", "", "", // 190-199
		"", "", "", "", "", "", "", "", "", "", // 200-209
		"", "", "", "", "", "", "", "", "", "", // 210-219
		"", "", "", "", "", "", "", "", "", "", // 220-229
		"", "", "", "", "", "", "", "", "", "", // 230-239
		"", "", "", "", "", "", "", "", "", "", // 240-249
		"", "", "", "", "", "" // 250-255
		};
	//
	public ErrorLog( byte[] data , int idx ) : this() {
		// The this() call zero-initializes every struct field so that an instance method can be
		// called from the constructor.
		SetValues( data , idx ) ;
	}
	public ErrorLog( byte [] data ) : this() {
		SetValues( data , 0 ) ;		
	} 
	/// <summary>
	/// Clear sets the same defaults that SetValues starts from.
	/// </summary>
	public void Clear(){
		this.m_Date = DateTime.MinValue ;
		this.m_Node = 0 ;
		this.m_Kind = 0 ;
		this.m_NoDate = false ;
	}
	/// <summary>
	/// A record is 14 bytes from idx: 12 ASCII characters in the order YYMMDDhhmmss, then a node
	/// byte, then a kind byte. If fewer than 14 bytes remain, the fields keep the defaults set
	/// below.
	/// </summary>
	public void SetValues( byte[] data, int idx ){
		// Resetting first means a short buffer leaves a cleared record rather than the values of
		// an earlier call.
		this.m_Date = DateTime.MinValue ;
		this.m_Node = 0 ;
		this.m_Kind = 0 ;
		this.m_NoDate = false ;
		if( data.Length >= idx + 14 ){
			string sTmp = Encoding.ASCII.GetString( data , idx , 12 ) ; // 文字列化
			if( sTmp.CompareTo( "000000000000") == 0 ){ // 日付が０の場合
				this.m_NoDate = true ;
			}
			else{
				this.m_NoDate = false ;
			}
			//
			string[] sDate = { 
				sTmp.Substring( 0, 2 ) ,  sTmp.Substring( 2, 2 ) , sTmp.Substring( 4, 2 ) ,
				sTmp.Substring( 6, 2 ) ,  sTmp.Substring( 8, 2 ) , sTmp.Substring( 10, 2 )
			} ;
			// For example, "131220093000" becomes "2013/12/20 09:30:00". The all-zero date gives
			// month 00, so TryParse fails and m_Date falls back to MinValue.
			string s = string.Format("20{0}/{1}/{2} {3}:{4}:{5}" , sDate ) ;
			if( ! DateTime.TryParse( s , out this.m_Date ) ){
				this.m_Date = DateTime.MinValue ;
			}
			// Node and kind are raw bytes, so both are always in the range 0 to 255.
			this.m_Node = data[idx+12] ;
			this.m_Kind = data[idx+13] ;
		}
	}
	//
	public DateTime Date	{
		get { return this.m_Date; }
		set { this.m_Date = value ; }
	}
	public int Node {
		get { return this.m_Node ; } 
		set { this.m_Node = value ; }
	}
	public int Kind {
		get { return this.m_Kind ; }
		set { this.m_Kind = value ; }
	}
	//
	public string ToCsvString(){
		string sDatetime = "----/--/--,--:--:--" ;
		string sNode = "--" ;
		// If the date was not all zeros but failed to parse, m_Date is MinValue and is printed as
		// year 0001.
		if( ! m_NoDate ){
			// Date and time become two separate CSV columns, for example "2013/12/20,09:30:00".
			sDatetime = string.Format("{0:yyyy/MM/dd},{0:HH:mm:ss}" , this.m_Date ) ;
		}
		int iNode = this.m_Node ;
		// A node value of 0xFF is printed as "--" instead of "255".
		if( iNode != 0xFF ){  
			sNode = iNode.ToString() ;
		}
		// The column order is node, code, date, time. For example, node 3 with kind 1 gives
		// "3,E5-6,2013/12/20,09:30:00".
		return string.Format( "{0},{1},{2}" , sNode , ERRCODES[ this.m_Kind ] , sDatetime ) ;
	}
} // public struct ErrorLog
} // namespace OMRON
