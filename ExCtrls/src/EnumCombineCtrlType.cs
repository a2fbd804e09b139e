/*
 * Lists four control kinds numbered 0 to 3. The short aliases reuse the same values, so TextBox
 * and TypeTextBox compare equal.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ExCtrls
{
	public enum EnumCombineCtrlType
	{
		TypeTextBox,			// テキストボックス
		TypeComboBox,			// コンボボックス
		TypeCheckBox,			// チェックボックス
        TypeNumericUpDown,      // ヌメリックアップダウン

        TextBox = TypeTextBox,
        ComboBox = TypeComboBox,
        NumUpDown = TypeNumericUpDown,
	}
}
