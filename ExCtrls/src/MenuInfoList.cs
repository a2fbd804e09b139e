/*
 * An ArrayList whose indexer returns items as MenuInfo, giving null for any item of another type.
 */
using System.Collections;

namespace ExCtrls
{
	/// <summary>
	/// メニュー項目のリストクラスです.
	/// </summary>
	public class MenuInfoList : ArrayList
	{
		public MenuInfoList()
		{
		}

		public new ExCtrls.MenuInfo this[int index]
		{
			get
			{
				return base[index] as MenuInfo;
			}
		}
	}
}
