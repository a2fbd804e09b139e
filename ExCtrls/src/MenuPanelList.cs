using System.Collections;

namespace ExCtrls
{
	/// <summary>
	/// Wizardのパネルリストクラスです.
	/// </summary>
	public class MenuPanelList : ArrayList
	{
		public MenuPanelList()
		{
		}

		/// <summary>
		/// Returns null, not an exception, when the stored item is not a MenuPanel.
		/// </summary>
		public new ExCtrls.MenuPanel this[int index] 
		{  
            get 
			{  
                return base[index] as MenuPanel;  
			} 
		} 
	}
}
