/*
 * An immutable menu entry that holds display text, a target screen number and an optional comment,
 * all of which are set only through the constructors.
 */
namespace ExCtrls
{
	/// <summary>
	/// メニュー項目（表示文字列、移動先の画面番号、説明）です.
	/// </summary>
	public class MenuInfo
	{
		private string m_Text;
		private int m_DispNo;
		private string m_Comment;

		/// <summary>
		/// The two-argument form leaves Comment null.
		/// </summary>
		public MenuInfo(string text, int dispNo)
			: this(text, dispNo, null)
		{
		}

		public MenuInfo(string text, int dispNo, string comment)
		{
			m_Text = text;
			m_DispNo = dispNo;
			m_Comment = comment;
		}

		public string Text
		{
			get { return m_Text; }
		}

		public int DispNo
		{
			get { return m_DispNo; }
		}

		public string Comment
		{
			get { return m_Comment; }
		}
	}
}
